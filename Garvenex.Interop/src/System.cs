/*
 * Static wrappers over the native library's system functions: file and folder queries, copy, move
 * and delete, temp items, OS and processor details, and thread execution state. Each public method
 * turns Uri arguments into strings with Uri.ToString and calls a protected stdcall import that
 * takes UTF-16 strings. It then maps the raw result back: returned string pointers go through
 * Utils.getStringFromIntPtr and usually into a new Uri, and int status codes count as success only
 * when they equal 1. Most wrappers answer null or empty input before any native call, with 0,
 * false, null or a silent return. No state is kept on the managed side.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    /// <summary>
    /// Inside namespace Garvenex this class name hides the framework's System namespace, so code in
    /// this namespace that spells out a framework type in full has to start it with global::System.
    /// </summary>
    public class System : BaseObject
    {
        /// <summary>
        /// Marshalled to a stdcall function pointer that the native copy and move calls invoke with
        /// a position and a byte total. The marshaller keeps the delegate alive only for the call
        /// it is passed to. Its bool result crosses as a 4-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool CopyFileProgressCallback(Int64 position, Int64 maxBytes);


        /// <summary>
        /// Bit flags sent as an int to SetThreadExecutionState. Combine them with | and cast:
        /// (int)(GARVENEX_FLAG_CONTINUOUS | GARVENEX_FLAG_SYSTEM_REQUIRED) is 2 | 8 = 10. No member
        /// uses bit 0.
        /// </summary>
        public enum ExecutionStates
        {
            GARVENEX_FLAG_CONTINUOUS      = 1<<1,
            GARVENEX_FLAG_DISPLAY_REQUIRED= 1<<2,
            GARVENEX_FLAG_SYSTEM_REQUIRED = 1<<3
        }


        /// <summary>
        /// Cast to int and passed as nType to the native folder lookup, so the numbering from 0
        /// (UserFilesGeneric) to 10 (Network) is part of the contract. Inserting or reordering
        /// members shifts every later value.
        /// </summary>
        public enum UserFilesFolderTypes
        {
            UserFilesGeneric = 0,
            UserFilesMusic,
            UserFilesMovies,
            UserFilesPictures,
            UserFilesDocuments,
            UserStartup,
            AllUserFilesPictures,
            AllUserFilesMovies,
            AllUserFilesMusic,
            Profile,
            Network
        }


        /// <summary>
        /// Each import binds by its exact method name in the library named by
        /// Types.GarvenexDllName, since no EntryPoint is given. Renaming one of these methods makes
        /// its first call fail with EntryPointNotFoundException.
        /// </summary>
        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_GetOSDescription();

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static int GARVENEX_ISYSTEM_GetProcessorCount();

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_getUserFilesFolder(int nType);

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_getOSFolder();


        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static Int64 GARVENEX_ISYSTEM_getFileSize([MarshalAs(UnmanagedType.LPWStr)] string sURI);

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_getMainExecutableFile();

        /// <summary>
        /// Returns an int status rather than a bool; the wrappers treat only exactly 1 as true.
        /// </summary>
        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static int GARVENEX_ISYSTEM_FileExists([MarshalAs(UnmanagedType.LPWStr)] string sURI);


        /// <summary>
        /// replaceExisting crosses as a 4-byte BOOL by default marshalling. Nothing is returned, so
        /// managed code gets no success or failure report.
        /// </summary>
        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static void GARVENEX_ISYSTEM_CopyFile(
            [MarshalAs(UnmanagedType.LPWStr)] string sourceURI,
            [MarshalAs(UnmanagedType.LPWStr)] string targetURI,
            bool replaceExisting,
            CopyFileProgressCallback callback
        );


        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static void GARVENEX_ISYSTEM_MoveFile(
            [MarshalAs(UnmanagedType.LPWStr)] string sourceURI,
            [MarshalAs(UnmanagedType.LPWStr)] string targetURI,
            bool replaceExisting
        );


        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static void GARVENEX_ISYSTEM_MoveFileWithProgress(
            [MarshalAs(UnmanagedType.LPWStr)] string sourceURI,
            [MarshalAs(UnmanagedType.LPWStr)] string targetURI,
            bool replaceExisting,
            CopyFileProgressCallback callback
        );

        /// <summary>
        /// Both strings are marshalled as UTF-16 pointers; a null string arrives on the native side
        /// as a null pointer.
        /// </summary>
        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_FixInvalidCharsInFilename(
            [MarshalAs(UnmanagedType.LPWStr)] string filename,
            [MarshalAs(UnmanagedType.LPWStr)] string replacement
        );

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_FixInvalidCharsInPath(
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            [MarshalAs(UnmanagedType.LPWStr)] string replacement,
            bool bStartsWithDriveLetter
        );

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static int GARVENEX_ISYSTEM_FolderExists([MarshalAs(UnmanagedType.LPWStr)] string sURI);

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_CreateTempFile(
            [MarshalAs(UnmanagedType.LPWStr)] string prefix,
            [MarshalAs(UnmanagedType.LPWStr)] string suffix
        );

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_CreateTempFolder(
            [MarshalAs(UnmanagedType.LPWStr)] string prefix,
            [MarshalAs(UnmanagedType.LPWStr)] string suffix
        );

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_createFolderWithUniqueName(
            [MarshalAs(UnmanagedType.LPWStr)] string parentURI,
            [MarshalAs(UnmanagedType.LPWStr)] string prefix,
            [MarshalAs(UnmanagedType.LPWStr)] string suffix
        );

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static void GARVENEX_ISYSTEM_DeleteAllCreatedTempFiles();


        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static int GARVENEX_ISYSTEM_DeleteFile([MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static int GARVENEX_ISYSTEM_DeleteFileToRecycleBin([MarshalAs(UnmanagedType.LPWStr)] string uri);


        /// <summary>
        /// Returns a pointer, but the CreateFolder wrappers discard it.
        /// </summary>
        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_CreateFolder([MarshalAs(UnmanagedType.LPWStr)] string uri, bool failExist);

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static int GARVENEX_ISYSTEM_DeleteNonEmptyFolder([MarshalAs(UnmanagedType.LPWStr)] string sURI);


        /// <summary>
        /// Declared as Boolean and marshalled from a 4-byte BOOL, so any nonzero native value reads
        /// as true, unlike the int imports that are compared with 1.
        /// </summary>
        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static Boolean GARVENEX_ISYSTEM_isWinXP();

        /// <summary>
        /// Takes the combined ExecutionStates bits as a plain int and returns an int status.
        /// </summary>
        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static int GARVENEX_ISYSTEM_SetThreadExecutionState(int newState);


        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_ISYSTEM_convertUriFromSourceToDestinationFolder(
            [MarshalAs(UnmanagedType.LPWStr)] string sURI,
            [MarshalAs(UnmanagedType.LPWStr)] string sAbsSrcFolderURI,
            [MarshalAs(UnmanagedType.LPWStr)] string sAbsDestFolderURI
        );


        /// <summary>
        /// A zero handle goes to BaseObject and the constructor is private, so no instance is
        /// created outside the class; every public member here is static.
        /// </summary>
        private System() : base(IntPtr.Zero)
        {
        }


        public static string GetOSDescription()
        {
            return Utils.getStringFromIntPtr(GARVENEX_ISYSTEM_GetOSDescription());
        }

        public static int GetProcessorCount()
        {
            return GARVENEX_ISYSTEM_GetProcessorCount();
        }

        public static Uri GetOSFolder()
        {
            // A null string from the helper returns null instead of reaching new Uri, which would
            // throw ArgumentNullException. A non-null string that is neither an absolute URI nor
            // an absolute path still throws UriFormatException.
            var s = Utils.getStringFromIntPtr(GARVENEX_ISYSTEM_getOSFolder());
            if (s == null)
            {
                return null;
            }

            return new Uri(s);
        }

        public static Uri GetUserFilesFolder(UserFilesFolderTypes nType)
        {
            // The enum's integer value is sent unchanged, so UserFilesPictures becomes 3.
            var s = Utils.getStringFromIntPtr(GARVENEX_ISYSTEM_getUserFilesFolder((int)nType));
            if (s == null)
            {
                return null;
            }

            return new Uri(s);
        }



        public static Int64 GetFileSize(Uri uri)
        {
            // A null Uri gives 0, the same value an empty file gives, so 0 alone does not tell the
            // two cases apart.
            if (uri == null)
            {
                return 0;
            }

            return GetFileSize(uri.ToString());
        }

        public static Int64 GetFileSize(string sUri)
        {
            // An empty string also short-circuits to 0 without a native call.
            if (string.IsNullOrEmpty(sUri))
            {
                return 0;
            }

            // The native Int64 is returned as is, and no separate status is checked.
            return GARVENEX_ISYSTEM_getFileSize(sUri);
        }

        public static Uri GetMainExecutableFile()
        {
            var s = Utils.getStringFromIntPtr(GARVENEX_ISYSTEM_getMainExecutableFile());
            if (s == null)
            {
                return null;
            }

            return new Uri(s);
        }


        public static Boolean FileExists(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }
            
            // Delegates to the string overload, so both overloads share its empty-string check.
            return FileExists(uri.ToString());
        }

        public static Boolean FileExists(string sUri)
        {
            if (string.IsNullOrEmpty(sUri))
            {
                return false;
            }

            // Only a native result of exactly 1 counts as existing; 0, -1 or 2 all give false.
            return GARVENEX_ISYSTEM_FileExists(sUri) == 1;
        }



        public static void CopyFile(Uri sourceUri, Uri targetURI, bool replaceExisting, CopyFileProgressCallback callback)
        {
            // If either Uri is null the method returns silently: no exception, no copy and no
            // callback.
            if (sourceUri == null || targetURI == null)
            {
                return;
            }

            // The callback, which may be null, is passed straight through and stays reachable for
            // the length of this blocking call.
            GARVENEX_ISYSTEM_CopyFile(sourceUri.ToString(), targetURI.ToString(), replaceExisting, callback);
        }


        public static void MoveFile(Uri sourceUri, Uri targetURI, bool replaceExisting)
        {
            if (sourceUri == null || targetURI == null)
            {
                return;
            }

            GARVENEX_ISYSTEM_MoveFile(sourceUri.ToString(), targetURI.ToString(), replaceExisting);
        }

        /// <summary>
        /// With a callback, the move goes to the separate MoveFileWithProgress import instead of
        /// the plain move.
        /// </summary>
        public static void MoveFile(Uri sourceUri, Uri targetURI, bool replaceExisting, CopyFileProgressCallback callback)
        {
            if (sourceUri == null || targetURI == null)
            {
                return;
            }

            GARVENEX_ISYSTEM_MoveFileWithProgress(sourceUri.ToString(), targetURI.ToString(), replaceExisting, callback);
        }

        public static string FixInvalidCharsInFilename(string filename, string replacement)
        {
            // There is no null check here; both strings go to native as given, and the result is
            // whatever the helper makes of the returned pointer.
            return Utils.getStringFromIntPtr(GARVENEX_ISYSTEM_FixInvalidCharsInFilename(filename, replacement));
        }

        public static string FixInvalidCharsInPath(string path, string replacement, bool bStartsWithDriveLetter=false)
        {
            // bStartsWithDriveLetter defaults to false, so callers with a drive-letter path must
            // pass true themselves.
            return Utils.getStringFromIntPtr(GARVENEX_ISYSTEM_FixInvalidCharsInPath(path, replacement, bStartsWithDriveLetter));
        }


        public static Boolean FolderExists(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            return FolderExists(uri.ToString());
        }

        public static Boolean FolderExists(string sUri)
        {
            if (string.IsNullOrEmpty(sUri))
            {
                return false;
            }

            // As with FileExists, only a native 1 means the folder exists.
            return GARVENEX_ISYSTEM_FolderExists(sUri) == 1;
        }

        /// <summary>
        /// Only a Uri overload exists. A null Uri gives false, and otherwise only a native 1 counts
        /// as success.
        /// </summary>
        public static Boolean DeleteNonEmptyFolder(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            return GARVENEX_ISYSTEM_DeleteNonEmptyFolder(uri.ToString()) == 1;
        }

        public static Uri CreateFolderWithUniqueName(Uri parentUri, string prefix, string suffix)
        {
            // parentUri is dereferenced without a null check, so a null parent throws
            // NullReferenceException before the native call.
            IntPtr ptr = GARVENEX_ISYSTEM_createFolderWithUniqueName(parentUri.ToString(), prefix, suffix);
            // A zero pointer means no folder was made and yields null; otherwise the returned
            // string is parsed into a Uri.
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return new Uri(Utils.getStringFromIntPtr(ptr));
        }


        public static Boolean DeleteFile(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            // Routes through the string overload, which also rejects empty strings.
            return DeleteFile(uri.ToString());
        }

        public static Boolean DeleteFile(string sUri)
        {
            if (string.IsNullOrEmpty(sUri))
            {
                return false;
            }

            // Returns true only for a native 1.
            return GARVENEX_ISYSTEM_DeleteFile(sUri) == 1;
        }

        public static Boolean DeleteFileToRecycleBin(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            return DeleteFileToRecycleBin(uri.ToString());
        }

        public static Boolean DeleteFileToRecycleBin(string sUri)
        {
            if (string.IsNullOrEmpty(sUri))
            {
                return false;
            }

            // Same contract as DeleteFile, with a separate native export for the recycle-bin path.
            return GARVENEX_ISYSTEM_DeleteFileToRecycleBin(sUri) == 1;
        }

        public static void CreateFolder(Uri uri, bool failExist)
        {
            if (uri == null)
            {
                return;
            }

            // A null Uri returns silently, as does an empty string in the overload below.
            CreateFolder(uri.ToString(), failExist);
        }

        public static void CreateFolder(string sUri, bool failExist)
        {
            if (string.IsNullOrEmpty(sUri))
            {
                return;
            }

            // The native result is discarded, so this method never reports whether the folder was
            // created; FolderExists can confirm it afterwards.
            GARVENEX_ISYSTEM_CreateFolder(sUri, failExist);
        }


        public static Uri CreateTempFile(string prefix, string suffix)
        {
            // A null string from the helper gives null; otherwise the native path is parsed into a
            // Uri, with the same UriFormatException risk as GetOSFolder.
            var s = Utils.getStringFromIntPtr(GARVENEX_ISYSTEM_CreateTempFile(prefix, suffix));
            if (s == null)
            {
                return null;
            }

            return new Uri(s);
        }

        public static Uri CreateTempFolder(string prefix, string suffix)
        {
            var s = Utils.getStringFromIntPtr(GARVENEX_ISYSTEM_CreateTempFolder(prefix, suffix));
            if (s == null)
            {
                return null;
            }

            return new Uri(s);
        }

        public static void DeleteAllCreatedTempFiles()
        {
            GARVENEX_ISYSTEM_DeleteAllCreatedTempFiles();
        }

        public static Boolean IsWinXP()
        {
            return GARVENEX_ISYSTEM_isWinXP();
        }

        /// <summary>
        /// Pass ExecutionStates values cast to int; only a native 1 returns true.
        /// </summary>
        public static Boolean SetThreadExecutionState(int newState)
        {
            return GARVENEX_ISYSTEM_SetThreadExecutionState(newState) == 1;
        }

        public static Uri ConvertUriFromSourceToDestinationFolder(Uri uri, Uri absoluteSourceFolderUri, Uri absoluteDestinationFolderUri)
        {
            // Each argument is converted with ToString without a null check, so any null Uri
            // throws NullReferenceException.
            return ConvertUriFromSourceToDestinationFolder(uri.ToString(), absoluteSourceFolderUri.ToString(), absoluteDestinationFolderUri.ToString());
        }


        public static Uri ConvertUriFromSourceToDestinationFolder(string uri, string absoluteSourceFolderUri, string absoluteDestinationFolderUri)
        {
            // A zero pointer gives null, and any other pointer is read as a string and parsed into
            // a Uri.
            IntPtr ptr = GARVENEX_ISYSTEM_convertUriFromSourceToDestinationFolder(uri, absoluteSourceFolderUri, absoluteDestinationFolderUri);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return new Uri(Utils.getStringFromIntPtr(ptr));
        }
    }
}
