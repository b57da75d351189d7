/*
 * Forwards album creation, album listing and photo upload on a native Picasa portal handle to
 * portal.dll, wrapping each returned handle in Album, AlbumList or Photo. Unlike the Facebook
 * wrapper, none of these methods checks the returned handle for zero before wrapping it.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Picasa
{
    public class Picasa : Portal
    {
        #region public ctor
        public Picasa(IntPtr instance) : base(instance)
        {
        }
        #endregion

        #region public methods

        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_Picasa_CreateAlbum(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] String sTitle, [MarshalAs(UnmanagedType.LPWStr)] String sDescription);

        public Album CreateAlbum(String title, String description)
        {
            // Title and description are marshalled as UTF-16 strings.
            return new Album(PORTAL_Picasa_CreateAlbum(Instance, title, description));
        }


        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_Picasa_GetAlbumList(IntPtr instance);

        public AlbumList GetAlbumList()
        {
            return new AlbumList(PORTAL_Picasa_GetAlbumList(Instance));
        }


        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_Picasa_UploadPhoto(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] String uri,
            [MarshalAs(UnmanagedType.LPWStr)] String title,
            [MarshalAs(UnmanagedType.LPWStr)] String description,
            [MarshalAs(UnmanagedType.LPWStr)] String albumId);

        public Photo UploadPhoto(String uri, String title, String description, String albumId)
        {
            // albumId selects the target album; uri is passed as a plain string.
            return new Photo(PORTAL_Picasa_UploadPhoto(Instance, uri, title, description, albumId));
        }
        #endregion
    }
}
