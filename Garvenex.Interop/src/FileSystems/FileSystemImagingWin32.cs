using System;
using System.Runtime.InteropServices;
using Garvenex.FileSystems;


namespace Garvenex.FileSystems
{
    /// <summary>
    /// Wraps the native imaging file system. It can only be constructed when IsAvailable returns
    /// true.
    /// </summary>
    public class FileSystemImagingWin32 : FileSystem
    {
        #region Extern true calls to Managed C++

        /// <summary>
        /// EntryPoint names the native symbol explicitly. Renaming a C# method here does not change
        /// which export is bound.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_FileSystemIsImagingWin32Available", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern int GARVENEX_FileSystemIsImagingWin32Available();

        /// <summary>
        /// Flags cross as int, 1 for true and 0 for false. A return value of 1 means success.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_FileSystemRegisterImagingWin32ToFileSystemManager", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern int GARVENEX_FileSystemRegisterImagingWin32ToFileSystemManager(int bUseHumanReadableURIs);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_FileSystemCreateImagingWin32", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileSystemCreateImagingWin32();

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_FileSystemImagingWin32convertToSystemURI", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileSystemImagingWin32convertToSystemURI([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri, int bReturnOriginalUriOnError);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_FileSystemImagingWin32convertToHumanReadableURI", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileSystemImagingWin32convertToHumanReadableURI([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri, int bReturnOriginalUriOnError);

        #endregion

        public FileSystemImagingWin32() : base(IntPtr.Zero)
        {
            // Availability is checked first, so a missing host throws NotSupportedException. Only
            // a failed creation on an available host throws the general Exception below.
            if(!IsAvailable())
            {
                throw new NotSupportedException("The garvenex::imaging::win32::CImaging (WPD) file system is not available");
            }

            this.instance = GARVENEX_FileSystemCreateImagingWin32();
            if (this.instance == IntPtr.Zero)
            {
                throw new Exception("Could not create garvenex::imaging::win32::CImaging");
            }
        }

        /// <summary>
        /// Checks if Win32 Imaging / Media Transfer Protocol (MTP) / Windows Portable Device (WPD) is available
        /// </summary>
        /// <returns>Returns true if Win32 Imaging / Media Transfer Protocol (MTP) / Windows Portable Device (WPD) host is available</returns>
        public static bool IsAvailable()
        {
            // Only exactly 1 counts as available. Zero and any other value give false.
            if (GARVENEX_FileSystemIsImagingWin32Available() == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Registers this file system to the global Garvenex.FileSystemManager instance
        /// </summary>
        /// <param name="bUseHumanReadableURIs">Indicates whether Win32 Imaging / Media Transfer Protocol (MTP) / Windows Portable Device (WPD)
        /// should use its human readable URIs instead of its system-internal URIs.
        /// </param>
        public static bool RegisterToFileSystemManager(bool bUseHumanReadableURIs = false)
        {
            // Success is reported only when the native call returns exactly 1. The bool is
            // converted to 1 or 0 before crossing.
            if (GARVENEX_FileSystemRegisterImagingWin32ToFileSystemManager(bUseHumanReadableURIs ? 1 : 0) == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Converts a Win32 Imaging / Media Transfer Protocol (MTP) / Windows Portable Device (WPD) URI to its
        /// system-internal URI.
        /// </summary>
        /// <param name="uri"> The input URI</param>
        /// <param name="bReturnOriginalUriOnError"> Indicates whether the original input URI should be returned on conversion errors. If set to false null will be returned on conversion errors.</param>
        /// <returns>Returns the induced system-internal URI</returns>
        public static Uri ConvertToSystemURI(Uri uri, bool bReturnOriginalUriOnError = false)
        {
            if (uri == null) return null;

            // The flag is passed to native code and also applied again here. The same fallback
            // therefore holds even if native code returns zero.
            IntPtr pUri = GARVENEX_FileSystemImagingWin32convertToSystemURI(uri.ToString(), bReturnOriginalUriOnError ? 1 : 0);
            // A zero pointer and a null string are handled alike. With the flag set, the unchanged
            // input is returned; otherwise the result is null.
            if (pUri == IntPtr.Zero)
            {
                if (bReturnOriginalUriOnError)
                {
                    return uri;
                }
                return null;
            }

            string sReturnValue = Utils.getStringFromIntPtr(pUri);
            if (sReturnValue == null)
            {
                if (bReturnOriginalUriOnError)
                {
                    return uri;
                }
                return null;
            }

            return new Uri(sReturnValue);
        }

        /// <summary>
        /// Converts a Win32 Imaging / Media Transfer Protocol (MTP) / Windows Portable Device (WPD) URI to its
        /// human readable URI.
        /// </summary>
        /// <param name="uri"> The input URI</param>
        /// <param name="bReturnOriginalUriOnError"> Indicates whether the original input URI should be returned on conversion errors. If set to false null will be returned on conversion errors.</param>
        /// <returns>Returns the induced human readable URI</returns>
        public static Uri ConvertToHumanReadableURI(Uri uri, bool bReturnOriginalUriOnError = true)
        {
            // The default here is true, while ConvertToSystemURI defaults to false. Omitting the
            // argument returns the input on error here but null there.
            if (uri == null) return null;

            IntPtr pUri = GARVENEX_FileSystemImagingWin32convertToHumanReadableURI(uri.ToString(), bReturnOriginalUriOnError ? 1 : 0);
            if (pUri == IntPtr.Zero)
            {
                if (bReturnOriginalUriOnError)
                {
                    return uri;
                }
                return null;
            }

            // Same fallback as for a zero pointer: with the flag set, the input Uri itself is
            // returned, not a copy.
            string sReturnValue = Utils.getStringFromIntPtr(pUri);
            if (sReturnValue == null)
            {
                if (bReturnOriginalUriOnError)
                {
                    return uri;
                }
                return null;
            }

            return new Uri(sReturnValue);
        }
    }
}
