/*
 * Picasa album wrapper built either from a native handle or from an existing Album whose handle it
 * shares with OwnsInstance set to false.
 */
using System;

namespace Portal.Picasa
{
    public class Album : global::Portal.Album
    {
        public Album(global::Portal.Album album) : base(album.Instance)
        {
			this.OwnsInstance = false;
        }

        public Album(IntPtr _instance) : base(_instance)
        {
        }
    }
}
