/*
 * Reads the fields of one FreeDB match from its native handle. Each property makes a fresh native
 * call and converts the returned wide string through Utils.getStringFromIntPtr, which also
 * releases it. ID and Genre are the two values FreeDB.Read needs to fetch the full entry.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.FreeDB
{
    public class QueryResult : Garvenex.BaseObject
    {
        public QueryResult(IntPtr instance)
            : base(instance)
        {

        }


        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_QueryResult_getGenre(IntPtr instance);
        public String Genre
        {
            get
            {
                // The string is released after copying, so each read costs a native call and a new
                // allocation; cache the value if it is read in a loop.
                return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getGenre(Instance));
            }
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_QueryResult_getID(IntPtr instance);
        public String ID
        {
            get
            {
                return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getID(Instance));
            }
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_QueryResult_getArtist(IntPtr instance);
        public String Artist
        {
            get
            {
                return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getArtist(Instance));
            }
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_QueryResult_getAlbumName(IntPtr instance);
        public String AlbumName
        {
            get
            {
                return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getAlbumName(Instance));
            }
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_QueryResult_getYear(IntPtr instance);
        public String Year
        {
            get
            {
                // Year comes back as text, not as a number, so callers must parse it themselves if
                // they need a number.
                return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getYear(Instance));
            }
        }
    }
}
