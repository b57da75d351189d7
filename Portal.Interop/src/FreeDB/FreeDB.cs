/*
 * Drives CD lookups against a native FreeDB portal. CreateQuery yields a Query to which the caller
 * adds tracks, and Query sends it and returns a QueryResponse of matches. Read fetches one entry's
 * track details, taking the ID and genre either directly or from a QueryResult.
 */
using System;
using System.Runtime.InteropServices;
using Portal.Classes;

namespace Portal.FreeDB
{
    public class FreeDB : Portal
    {
        #region public Ctor

        public FreeDB(IntPtr _Instance)
            : base(_Instance)
        {
        }

        #endregion

        #region public Methods

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_createQuery(IntPtr instance);

        public Query CreateQuery()
        {
            IntPtr pQuery = PORTAL_FreeDB_createQuery(instance);
            return new Query(pQuery);
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_query(IntPtr instance, IntPtr query);

        public QueryResponse Query(Query query)
        {
            // Passes the query's native handle, not the managed wrapper.
            return new QueryResponse(PORTAL_FreeDB_query(Instance, query.Instance));
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_FreeDB_read(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sID, [MarshalAs(UnmanagedType.LPWStr)] string sGenre);

        public ReadResponse Read(QueryResult result)
        {
            // ID and Genre are each a separate native call that returns a fresh string.
            return Read(result.ID, result.Genre);
        }

        public ReadResponse Read(String ID, String Genre)
        {
            return new ReadResponse(PORTAL_FreeDB_read(Instance, ID, Genre));
        }
        #endregion


    }
}
