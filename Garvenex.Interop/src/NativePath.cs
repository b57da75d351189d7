/*
 * Static helpers that hand path and URI strings to garvenex.dll to convert between native paths
 * and URIs and to extract the parent folder, scheme, file name and extension. Every method taking
 * a Uri passes its ToString form to native code. String results come back as native pointers that
 * Utils.getStringFromIntPtr turns into managed strings. Most methods return null or false for null
 * input without reaching native code, and the string overloads of GetScheme, HasFilename and
 * GetFilename treat an empty string the same way. GetFileNameWithoutExtension has no native export
 * of its own and combines two other calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class Pathes
    {
        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern IntPtr GARVENEX_NativePathToUri([MarshalAs(UnmanagedType.LPWStr)] string sNativePath);

        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern IntPtr GARVENEX_UriToNativePath([MarshalAs(UnmanagedType.LPWStr)] string sUri);

        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern bool GARVENEX_HasParentFolder([MarshalAs(UnmanagedType.LPWStr)] string sPath);

        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern IntPtr GARVENEX_GetParentFolder([MarshalAs(UnmanagedType.LPWStr)] string sPath);

        /// <summary>
        /// The native side answers with an integer rather than a bool, and IsChildOf counts only
        /// the value 1 as true.
        /// </summary>
        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern int GARVENEX_IPATHES_IsChildOf([MarshalAs(UnmanagedType.LPWStr)] string sParentUri, [MarshalAs(UnmanagedType.LPWStr)] string sChildUri);

        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern IntPtr GARVENEX_GetParentFolderUri([MarshalAs(UnmanagedType.LPWStr)] string sPath);

        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern IntPtr GARVENEX_GetScheme([MarshalAs(UnmanagedType.LPWStr)] string sUri);

        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern bool GARVENEX_HasFilename([MarshalAs(UnmanagedType.LPWStr)] string sPath);
        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern IntPtr GARVENEX_GetFilename([MarshalAs(UnmanagedType.LPWStr)] string sPath);

        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern bool GARVENEX_HasFileExtension([MarshalAs(UnmanagedType.LPWStr)] string sPath);
        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern IntPtr GARVENEX_GetFileExtension([MarshalAs(UnmanagedType.LPWStr)] string sPath);

        public static Uri NativePathToUri(string sNativePath)
        {
            if (sNativePath == null)
            {
                return null;
            }

            // A null string from the native conversion is returned as null, because constructing a
            // Uri from null would throw.
            string sUri = Utils.getStringFromIntPtr(GARVENEX_NativePathToUri(sNativePath));
            if (sUri == null)
            {
                return null;
            }

            // The Uri constructor throws if the native string is not an absolute URI.
            return new Uri(sUri);
        }

        public static string UriToNativePath(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            return Utils.getStringFromIntPtr(GARVENEX_UriToNativePath(uri.ToString()));
        }

        public static bool HasParentFolder(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            return GARVENEX_HasParentFolder(uri.ToString());
        }

        /// <summary>
        /// Returns the parent as a plain string, while GetParentFolderUri below parses the native
        /// result into a Uri.
        /// </summary>
        public static string GetParentFolder(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            return Utils.getStringFromIntPtr(GARVENEX_GetParentFolder(uri.ToString()));
        }

        public static Uri GetParentFolderUri(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            string sUri = Utils.getStringFromIntPtr(GARVENEX_GetParentFolderUri(uri.ToString()));
            if (sUri == null)
            {
                return null;
            }

            return new Uri(sUri);
        }

        public static string GetScheme(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            // Forwards to the string overload so both entry points share its empty-string check.
            return GetScheme(uri.ToString());
        }

        public static string GetScheme(string sUri)
        {
            if (string.IsNullOrEmpty(sUri))
            {
                return null;
            }

            return Utils.getStringFromIntPtr(GARVENEX_GetScheme(sUri));
        }

        public static bool HasFilename(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            return HasFilename(uri.ToString());
        }

        public static bool HasFilename(string sUri)
        {
            if (string.IsNullOrEmpty(sUri))
            {
                return false;
            }

            return GARVENEX_HasFilename(sUri);
        }

        public static string GetFilename(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            return GetFilename(uri.ToString());
        }

        public static string GetFilename(string sUri)
        {
            if (string.IsNullOrEmpty(sUri))
            {
                return null;
            }

            return Utils.getStringFromIntPtr(GARVENEX_GetFilename(sUri));
        }

        public static string GetFileNameWithoutExtension(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            // The extension is treated as a suffix of the filename and its length is cut from the
            // end, so a 10-character filename with a 4-character extension keeps its first 6
            // characters.
            string sFilename = GetFilename(uri);
            string sExtension = GetFileExtension(uri);

            Int32 nLength = sFilename.Length - sExtension.Length;
            // Null is returned for an empty filename or when the extension is longer than the
            // filename, which would make the length negative.
            if (sFilename.Length == 0 || nLength < 0 || nLength > sFilename.Length)
            {
                return null;
            }

            return sFilename.Substring(0, nLength);
        }

        public static bool HasFileExtension(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            // Calls native code directly with the URI text and has no empty-string overload,
            // unlike HasFilename.
            return GARVENEX_HasFileExtension(uri.ToString());
        }

        public static string GetFileExtension(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            return Utils.getStringFromIntPtr(GARVENEX_GetFileExtension(uri.ToString()));
        }

        /// <summary>
        /// Both arguments are dereferenced with ToString, so neither may be null.
        /// </summary>
        public static bool IsChildOf(Uri parentUri, Uri childUri)
        {
            return GARVENEX_IPATHES_IsChildOf(parentUri.ToString(), childUri.ToString()) == 1;
        }
    }
}
