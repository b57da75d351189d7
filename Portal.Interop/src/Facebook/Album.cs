/*
 * Views a native album handle as a Facebook album; the copy constructor borrows it, never owning
 * it.
 */
using System;

namespace Portal.Facebook
{
    public class Album : global::Portal.Album
    {
        public Album(global::Portal.Album album) : base(album.Instance) 
        {
            OwnsInstance = false;    
        }

        public Album(IntPtr _instance) : base(_instance) {}
    }
}
