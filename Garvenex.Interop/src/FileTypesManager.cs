using System;
using System.Runtime.InteropServices;
using Garvenex.Interfaces;
using System.Runtime.CompilerServices;

namespace Garvenex
{
    /// <summary>
    /// Holds no state. Every FileType it returns wraps a fresh native pointer.
    /// </summary>
    public unsafe class FileTypesManager
    {
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileTypeGetFileTypeFromExtension([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sExt);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileTypeGetFileTypeFromURI([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri);

        /// <summary>
        /// Returns the WIN32 FileType from the given extension string. Even for those that have no Extension
        /// </summary>
        /// <param name="sExt"></param>
        /// <returns></returns>
        public static FileType GetFileTypeFromExtension( string sExt )
        {
            // sExt is passed as given, with no null check. A null string is marshalled as a null
            // pointer.
            IntPtr pFileType = GARVENEX_FileTypeGetFileTypeFromExtension( sExt );
            // Zero means the native side found no file type. Null is returned instead of a
            // FileType with a zero handle.
            if (pFileType == IntPtr.Zero)
            {
                return null;
            }
            return new FileType(pFileType);
        }

        /// <summary>
        /// Returns the WIN32 FileType from a given URI string. Even for those that have no Extension
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static FileType GetFileTypeFromUri(Uri uri)
        {
            // uri must not be null, because ToString is called on it before the native call.
            IntPtr pFileType = GARVENEX_FileTypeGetFileTypeFromURI(uri.ToString());
            if (pFileType == IntPtr.Zero)
            {
                return null;
            }
            return new FileType(pFileType);
        }
    }
}
