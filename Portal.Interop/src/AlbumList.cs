/*
 * Exposes a native list as a count plus indexed items, and specialises it into an album list that
 * foreach can walk. List asks portal.dll for the count and for raw item handles. AlbumList turns
 * an item into an Album. Its private enumerator calls GetAlbum on every Current read, so each read
 * yields a new wrapper over the same native item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Portal
{
    public class List : Garvenex.BaseObject
    {
        #region Constructor
        public List(IntPtr _instance) : base(_instance)
        {}
        #endregion

        #region P/Invoke
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_ListGetCount(IntPtr instance);
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_ListGetAt(IntPtr instance, int index);
        #endregion

        #region Properties
        public int Count
        {
            get { return PORTAL_ListGetCount(Instance); }
        }
        #endregion

        #region Interface
        /// <summary>
        /// No range check is made here. The index goes straight to PORTAL_ListGetAt, and the
        /// returned pointer is wrapped as it is.
        /// </summary>
        public ListItem GetItemAt(int i)
        {
            return new ListItem(PORTAL_ListGetAt(Instance, i));
        }
        #endregion
    }

    public class AlbumList : List
    {
        #region Constructor
        public AlbumList(IntPtr _instance) : base(_instance) {}
        #endregion

        #region Enumerator
        public IEnumerator GetEnumerator()
        {
            return new AlbumEnumerator(this);
        }
        #endregion

        #region Interface

        public Album GetAlbum(int i)
        {
            ListItem item = GetItemAt(i);
            if (item == null)
                return null;

            // The album is built from the raw pointer, and then the item's OwnsInstance is
            // cleared, so only the album holds that flag for the shared handle.
            Album album = new Album(item.Instance);
            item.OwnsInstance = false;
            return album;
        }
        #endregion

        private class AlbumEnumerator : IEnumerator<Album>
        {
            public AlbumEnumerator(AlbumList list)
            {
                this.list = list;
            }

            int position = -1;


            AlbumList list;

            public Album Current
            {
                get { return list.GetAlbum(position); }
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// Count is queried again on every step. For a list of 3 this yields positions 0, 1 and
            /// 2, and stops when position reaches 3.
            /// </summary>
            public bool MoveNext()
            {
                position++;
                return (position < list.Count);
            }

            public void Reset()
            {
                position = -1;
            }

             object System.Collections.IEnumerator.Current
            {
                get { return list.GetAlbum(position); }
            }

        }

    }

}
