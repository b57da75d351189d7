/*
 * Shared constants for the interop wrappers: enums mirroring native integer codes, and the library
 * file name that every DllImport in these files uses.
 */
namespace Garvenex
{
    //--------------------------------------------------
    // constants of garvenex
    //
    public class Types
    {
        public enum AudioDeviceState
        {
            UNKNOWN = -1,
            STOPPED,
            RUNNING,
            PAUSED
        };

        public enum MediaAPI
        {
            UNKNOWN = -1,
            MMSYSTEM,
            DIRECTSHOW,
            WASAPI,
            APP_RECORDING
        };

        public enum Bool
        {
            TRUE = 1,
            FALSE = 0
        };

        /// <summary>
        /// Changing this value retargets all those imports at once.
        /// </summary>
        public const string GarvenexDllName = "garvenex.dll";
    }
}
