/*
 * Wraps a native album handle and reads its id, name, and modified and created times from
 * portal.dll. Nothing is cached, so every property read is a fresh native call.
 */
using System;
using System.Runtime.InteropServices;
using Garvenex;

namespace Portal
{
    public class Album : BaseObject
    {
        #region Constructor
        /// <summary>
        /// Shares the list item's handle and clears OwnsInstance on the album, so the ListItem
        /// keeps the flag. AlbumList.GetAlbum does the reverse: it uses the IntPtr constructor and
        /// then clears the item's flag.
        /// </summary>
        public Album(ListItem item) : base (item.Instance)
        {
            OwnsInstance = false;
        }

        public Album(IntPtr _instance) : base(_instance) {}
        #endregion

        #region P/Invoke
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_AlbumGetId(IntPtr instance);
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_AlbumGetName(IntPtr instance);
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern long PORTAL_AlbumGetModifiedTime(IntPtr instance);
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern long PORTAL_AlbumGetCreatedTime(IntPtr instance);
        #endregion

        #region Properties
        public string Id
        {
            get { return Utils.getStringFromIntPtr( PORTAL_AlbumGetId(Instance));}
        }

        public string Name
        {
            get { return Utils.getStringFromIntPtr(PORTAL_AlbumGetName(Instance)); }
        }

        /// <summary>
        /// The native time comes back as a long and is turned into a DateTime by the Garvenex
        /// helper. CreatedTime below does the same.
        /// </summary>
        public DateTime ModifiedTime
        {
            get { return Garvenex.Utils.getDateTimeFromGarvenexTime(PORTAL_AlbumGetModifiedTime(Instance)); }
        }

        public DateTime CreatedTime
        {
            get { return Garvenex.Utils.getDateTimeFromGarvenexTime(PORTAL_AlbumGetCreatedTime(Instance)); }

        }
        #endregion
    }
}
