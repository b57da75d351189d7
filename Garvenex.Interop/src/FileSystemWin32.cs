using System;

namespace Garvenex
{
    /// <summary>
    /// Wraps the native Win32 file manager. The native instance is created by the constructor
    /// itself, not passed in.
    /// </summary>
    public unsafe class FileSystemWin32 : FileSystem
    {
        /// <summary>
        /// Creates the internal Win32 file system instance
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileSystemCreateWin32();

        /// <summary>
        /// Thin wrapper around the Garvenex.FileSystemWin32toFileURI method
        /// Will convert an Uri such as computer://mydocs/test_file.txt to file:///C:\Users\user\Documents\test_file.txt
        /// </summary>
        /// <param name="pFileSystem"></param>
        /// <param name="sUri"></param>
        /// <returns>Returns the C++-wrapped Garvenex Uri string. The string will be Null if errors occurred, but has to be Null-checkec by the C# caller</returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileSystemWin32toFileURI(IntPtr pFileSystem, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri);


        /// <summary>
        /// The base receives a zero handle, and the real one is assigned right after. A zero result
        /// throws, so a constructed object never holds a zero instance.
        /// </summary>
        public FileSystemWin32() : base(IntPtr.Zero)
        {
            this.instance = GARVENEX_FileSystemCreateWin32();
            if(instance == IntPtr.Zero)
            {
                throw new global::System.Exception("Could not create garvenex::win32::CFileManager");
            }
        }

        public Uri ToFileUri( Uri uri )
        {
            if (uri == null)
            {
                return null;
            }

            // A null pointer and a null string are both reported as null. Callers must check for
            // null rather than catch an exception.
            IntPtr pStr = GARVENEX_FileSystemWin32toFileURI(this.Instance, uri.ToString());
            if (pStr == IntPtr.Zero)
            {
                return null;
            }
            string tmpStr = Utils.getStringFromIntPtr(pStr);
            if (tmpStr == null)
            {
                return null;
            }


            return new Uri(tmpStr);
        }
    }
}
