/*
 * Wraps the native list of matches returned by FreeDB.Query, giving the count and each match as a
 * QueryResult.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.FreeDB
{
    public class QueryResponse : Garvenex.BaseObject
    {
        public QueryResponse(IntPtr instance)
            : base(instance)
        {
 
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_FreeDB_QueryResponse_getResultCount(IntPtr instance);

        public Int32 Count
        {
            get
            {
                // Read from the native side on every access, not cached.
                return PORTAL_FreeDB_QueryResponse_getResultCount(Instance);
            }
        }


        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_QueryResponse_getResult(IntPtr instance, Int32 index);

        public QueryResult getResult(int index)
        {
            // No range check is made here; the native side receives the index as given.
            return new QueryResult(PORTAL_FreeDB_QueryResponse_getResult(Instance, index));
        }
    }
}
