/*
 * Exposes the track list of a FreeDB entry fetched by FreeDB.Read. TrackCount gives the number of
 * tracks, and getArtist and getTitle read one track by index. Year takes no index and applies to
 * the whole response.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.FreeDB
{
    public class ReadResponse : Garvenex.BaseObject
    {
        public ReadResponse(IntPtr instance)
            : base(instance)
        {

        }

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_FreeDB_ReadResponse_getTrackCount(IntPtr instance);
        public int TrackCount
        {
            get { return PORTAL_FreeDB_ReadResponse_getTrackCount(Instance); }
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_ReadResponse_getArtist(IntPtr instance, Int32 index);
        public String getArtist(int index)
        {
            // Each call returns a new managed string; the native copy is released inside
            // Utils.getStringFromIntPtr.
            return Utils.getStringFromIntPtr(PORTAL_FreeDB_ReadResponse_getArtist(Instance, index));
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_ReadResponse_getTitle(IntPtr instance, Int32 index);
        public String getTitle(int index)
        {
            // Takes the same index as getArtist and passes it on unchecked.
            return Utils.getStringFromIntPtr(PORTAL_FreeDB_ReadResponse_getTitle(Instance, index));
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_ReadResponse_getYear(IntPtr instance);
        public String Year
        {
            get
            {
                return Utils.getStringFromIntPtr(PORTAL_FreeDB_ReadResponse_getYear(Instance));
            }
        }

    }

}
