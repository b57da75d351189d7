/*
 * Builds up a native FreeDB query one track at a time before it is handed to FreeDB.Query.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.FreeDB
{
    public class Query : Garvenex.BaseObject
    {
        public Query(IntPtr instance)
            : base(instance)
        {

        }

        #region public methods

        /// <summary>
        /// EntryPoint binds this managed name to the native export PORTAL_FreeDB_Query_addTrack,
        /// whose casing differs.
        /// </summary>
        [DllImport(GlobalDefines.DllName, EntryPoint = "PORTAL_FreeDB_Query_addTrack")]
        protected static extern Int32 PORTAL_FreeDB_Query_AddTrack(IntPtr instance, Int64 StartBlock, Int64 LengthBlocks, Int64 Pregap);

        public void AddTrack(Int64 StartBlock, Int64 LengthBlocks, Int64 Pregap)
        {
            // The Int32 status from the native call is ignored.
            PORTAL_FreeDB_Query_AddTrack(instance, StartBlock, LengthBlocks, Pregap);
        }

        #endregion
    }
}
