/*
 * Declares an abstract callback contract: OnChanged receives a URI with one of the EventType
 * kinds, and OnRenamed receives the old and new URIs.
 */
namespace Garvenex.Interfaces
{
    public abstract class IFileWatcherListener
    {
        public enum EventType
        {
            InvalidWatcherEvent = 0x00,
            Created = 0x01,
            Deleted = 0x02,
            Changed = 0x03,
            Renamed = 0x04
        }

        public abstract void OnChanged(string sUri, IFileWatcherListener.EventType type);
        public abstract void OnRenamed(string sUri, string sNewUri);
    }
}
