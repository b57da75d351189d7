/*
 * Exposes posting, album and photo operations of a native Facebook portal handle by forwarding
 * each call to portal.dll with the handle in Instance and wrapping the returned native handle in a
 * managed object. Album creation, album listing and photo upload treat a zero handle as failure
 * and throw PortalException. GetPosts wraps whatever handle it receives. The one-argument
 * overloads pass the profile id "me" to the two-argument ones.
 */
using System;
using System.Runtime.InteropServices;
using Portal.Classes;

namespace Portal.Facebook
{
    public class Facebook : Portal
    {
        #region public Ctor

        public Facebook(IntPtr instance)
            : base(instance)
        {
        }

        #endregion

        #region public methods

        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_Facebook_getPosts(IntPtr instance);

        /// <summary>
        /// Returns a paging result; GetPostsResult reads the posts and asks for further pages.
        /// </summary>
        public GetPostsResult GetPosts()
        {
            IntPtr pResult = PORTAL_Facebook_getPosts(Instance);
            return new GetPostsResult(pResult);
        }

        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_Facebook_CreateAlbum(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] String message, [MarshalAs(UnmanagedType.LPWStr)] String profileId);

        public Album CreateAlbum(String message)
        {
            return this.CreateAlbum(message, "me");
        }

        public Album CreateAlbum(String message, String profileId)
        {
            // Both strings are marshalled as UTF-16 (LPWStr), so the native side receives
            // wide-character strings.
            IntPtr hAlbum = PORTAL_Facebook_CreateAlbum(Instance, message, profileId);
            if (hAlbum == IntPtr.Zero)
            {
                throw new PortalException("could not create album");
            }
            return new Album(hAlbum);
        }


        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_Facebook_GetAlbumList(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] String profileId);

        public AlbumList GetAlbumList()
        {
            return this.GetAlbumList("me");
        }

        public AlbumList GetAlbumList(String profileId)
        {
            IntPtr albumList = PORTAL_Facebook_GetAlbumList(Instance, profileId);
            if (albumList == IntPtr.Zero)
            {
                throw new PortalException("could not fetch album list");
            }

            return new AlbumList(albumList);
        }


        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_Facebook_UploadPhoto(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] String uri,
            [MarshalAs(UnmanagedType.LPWStr)] String message,
            [MarshalAs(UnmanagedType.LPWStr)] String albumId);

        public Photo UploadPhoto(String uri, String message, String albumId)
        {
            // The album id selects the target album; a zero return becomes a PortalException
            // rather than a null Photo.
            IntPtr hPhoto = PORTAL_Facebook_UploadPhoto(Instance, uri, message, albumId);
            if (hPhoto == IntPtr.Zero)
            {
                throw new PortalException("could not upload photo");
            }

            return new Photo(hPhoto);
        }
        #endregion
    }
}
