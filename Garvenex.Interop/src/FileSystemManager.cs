using System;
using System.Collections.Generic;
using Garvenex.Interfaces;

namespace Garvenex
{
    /// <summary>
    /// Static access to the file system: root URIs, volumes, file objects, folder cursors
    /// and listeners that are notified when volumes are added or removed
    /// </summary>
    public class FileSystemManager
    {
        #region DLL IMPORTS

        /// <summary>
        /// Imported from garvenex.dll to enumerate the volume roots
        /// Simply returns an enumeration of all the Root Uris in the Garvenex.FileSystem
        /// </summary>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemManagerGetRootURIEnum();

        /// <summary>
        /// Imported from garvenex.dll. Iterates over the enumeration created by Garvenex.FileSystemManager.GARVENEX_FileSystemManagerGetRootURIEnum()
        /// method. This method gets called repeatedly, from C#, until the returned Uri is empty, in which case object iteration ends
        /// </summary>
        /// <param name="myEnum"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemGetNextRootUri(IntPtr myEnum);

        /// <summary>
        /// Imported from garvenex.dll
        /// Given a Garvenex.URI returns the sequence of root URIs needed to lead to it
        /// </summary>
        /// <param name="sUri"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemManagerTraceFromRootEnum([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri);

        /// <summary>
        /// Imported from garvenex.dll
        /// Iterates over the object that is returned by Garvenex.FileSystemManager.GARVENEX_FileSystemManagerTraceFromRootEnum method
        /// </summary>
        /// <param name="myEnum"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemGetNextTraceFromRootUri(IntPtr myEnum);

        /// <summary>
        /// Imported from garvenex.dll
        /// Returns the file object instance that is described by the sUri string, or NULL
        /// </summary>
        /// <param name="sUri"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemManagerGetFileObject([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri);

        /// <summary>
        /// Imported from garvenex.dll
        /// Returns the file object cursor over the contents of the folder, filtered by the mask
        /// </summary>
        /// <param name="sUri"></param>
        /// <param name="sMask"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemManagerCreateFolderContentsCursor([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sMask);


        /// <summary>
        /// Imported from garvenex.dll
        /// Returns the file object cursor over the contents of the virtual folder
        /// </summary>
        /// <param name="sUri"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemManagerCreateVirtualFolderContentsCursor([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri);

        /// <summary>
        /// C# wrapper for Garvenex.FileSystemManager::isVolumeID
        /// </summary>
        /// <param name="sId"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern int GARVENEX_FileSystemManagerIsVolumeID([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sId);

        /// <summary>
        /// Wrapper for Garvenex.FileSystemManager::getVolumeIDEnum
        /// </summary>
        /// <param name="sURIScheme"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemManagerGetVolumeIDEnum([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sURIScheme);

        /// <summary>
        /// Wrapper for Garvenex.FileSystemGetNextVolumeID( Garvenex.Enum myEnum )
        /// </summary>
        /// <param name="myEnum"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemGetNextVolumeID(IntPtr myEnum);

        /// <summary>
        /// Returns the FileSystemManagerVolume object specified by the given ID
        /// </summary>
        /// <param name="sId"></param>
        /// <returns> This is the internal object of the GARVENEX_FileSystemVolume_t type, which is wrapped into the Garvenex.FileSystemVolume object in the C# code</returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemManagerGetVolume([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sId);

        /// <summary>
        /// Returns the FileSystemManagerObject object, which is the given URI is located on
        /// Returns GARVENEX_FileSystemVolume_t object, which we then wrap into Garvenex.FileSystemVolume object in the C# code
        /// </summary>
        /// <param name="sUri"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern IntPtr GARVENEX_FileSystemManagerGetVolumeFromURI([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri);

        /// <summary>
        /// Wraps the Garvenex.FileSystemManager::FileExists method into an externally callable function import
        /// </summary>
        /// <param name="sUri"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern int GARVENEX_FileSystemManagerFileExists([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri);

        /// <summary>
        /// Wraps the Garvenex.FileSystemManager::FolderExists method into an externally callable function import
        /// </summary>
        /// <param name="sUri"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern int GARVENEX_FileSystemManagerFolderExists([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri);

        /// <summary>
        /// Wraps the Garvenex.FileSystemManager::GetAvailablerSpaceInFolder method into an externally callable function import
        /// </summary>
        /// <param name="sUri"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        unsafe protected static extern long GARVENEX_FileSystemManagerGetAvailableSpaceInFolder([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri);

        /// <summary>
        /// Wraps the Garvenex.FileSystemManager::AddVolumeListener into an externally callable function import
        /// </summary>
        /// <param name="addCallback"></param>
        /// <param name="removeCallback"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        unsafe private static extern IntPtr GARVENEX_FileSystemManagerAddVolumeListener(FileSystemVolumeListenerDataHolder.OnVolumeAddedCallback addCallback, FileSystemVolumeListenerDataHolder.OnVolumeRemovedCallback removeCallback);

        /// <summary>
        /// Wraps the Garvenex.FileSystemManager::RemoveVolumeListener into an externally callable function import
        /// </summary>
        /// <param name="internalListener"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true)]
        private static extern int GARVENEX_FileSystemManagerRemoveVolumeListener(IntPtr internalListener);

        #endregion        


        #region STATIC METHODS

        // Incapsulates internal storage of listeners, since these are C#-side GC'd, and have to be stored in here explicitly,
        // since C# Garvenex object does not have a one-to-one relationship to the underlying c++ instance
        protected static Dictionary<IFileSystemVolumeListener, FileSystemVolumeListenerDataHolder> m_aVolumeListenerMap = new Dictionary<IFileSystemVolumeListener, FileSystemVolumeListenerDataHolder>();

        /// <summary>
        /// Method returns the Enum object in C#, if the call executed properly.
        /// </summary>
        /// <returns></returns>
        public static Enum GetRootURIEnum()
        {
            // A zero handle means no enumeration was created, and null is returned. The returned
            // Enum owns its handle, so dispose it after iterating.
            IntPtr instance = GARVENEX_FileSystemManagerGetRootURIEnum();
            if (instance == IntPtr.Zero)
            {
                return null;
            }

            return new Enum(instance);
        }

        /// <summary>
        /// Returns null if the passed in enum was null, returns the URi
        /// </summary>
        /// <param name="myEnum"></param>
        /// <returns></returns>
        public static Uri GetNextRootURI( Garvenex.Enum myEnum)
        {
            // A null enum gives null, which is read the same as the end of the sequence, so a loop
            // over this method stops at once.
            if (myEnum == null)
            {
                return null;
            }

            // get string first
            IntPtr pStr = GARVENEX_FileSystemGetNextRootUri(myEnum.Instance);
            // A zero pointer marks the end of the roots. Callers keep calling until null comes
            // back.
            if (pStr == IntPtr.Zero)
            {
                return null;
            }
            string sUri = Utils.getStringFromIntPtr(pStr);
            if (sUri == null)
            {
                return null;
            }
                        
            return new Uri( sUri );
        }

        /// <summary>
        /// Returns the tracing enumeration from the given root Uri
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static Enum GetTraceFromRootEnum(Uri uri)
        {
            // A null uri returns null before any native call.
            if (uri == null)
            {
                return null;
            }

            // The Uri is passed in its ToString form as a UTF-16 string.
            IntPtr pEnum = GARVENEX_FileSystemManagerTraceFromRootEnum(uri.ToString());
            if (pEnum == IntPtr.Zero)
            {
                return null;
            }
            return new Enum(pEnum);
        }

        /// <summary>
        /// If the input enum is null, returns null, otherwise returns the value from the enumerated object
        /// </summary>
        /// <param name="myEnum"></param>
        /// <returns></returns>
        public static Uri GetNextTraceFromRootUri( Garvenex.Enum myEnum )
        {
            // if no enum, nothing to iterate over - exit
            if (myEnum == null)
            {
                return null;
            }

            // Same rule as GetNextRootURI: a zero pointer or a null string ends the trace.
            IntPtr pStr = GARVENEX_FileSystemGetNextTraceFromRootUri(myEnum.Instance);
            if (pStr == IntPtr.Zero)
            {
                return null;
            }
            string sUri = Utils.getStringFromIntPtr(pStr);
            if (sUri == null)
            {
                return null;
            }
            return new Uri( sUri );
        }

        /// <summary>
        /// Returns a FileObject from the given Uri. Returns null
        /// if there was an error
        /// </summary>
        /// <param name="rootUri"></param>
        /// <returns></returns>
        public static FileObject GetFileObject(Uri rootUri)
        {
            if (rootUri == null)
            {
                return null;
            }

            // A null rootUri and a zero native handle both give null, so the caller cannot tell
            // which one happened.
            IntPtr pFileObject = GARVENEX_FileSystemManagerGetFileObject(rootUri.ToString());
            if (pFileObject == IntPtr.Zero)
            {
                return null;
            }
            return new FileObject(pFileObject);
        }

        /// <summary>
        /// Retrieves FileObjectCursor primed up for iterating over contents of Folder on the respective Volume via URI defined object
        /// </summary>
        /// <param name="rootUri"></param>
        /// <param name="sMask"></param>
        /// <returns></returns>
        public static FileObjectCursor CreateFolderContentsCursor(Uri rootUri, string sMask = null)
        {
            if (rootUri == null)
            {
                return null;
            }

            // A null sMask is passed on and reaches native code as a null pointer. GetVolumeIDEnum
            // instead replaces a null scheme with an empty string.
            IntPtr pFileObjectCursor = GARVENEX_FileSystemManagerCreateFolderContentsCursor(rootUri.ToString(), sMask);
            if (pFileObjectCursor == IntPtr.Zero)
            {
                return null;
            }
            // wrap up the cursor instance
            return new FileObjectCursor(pFileObjectCursor);
        }

        /// <summary>
        /// Creates a Virtual Folder Contents Cursor and returns it if successful
        /// </summary>
        /// <param name="rootUri"></param>
        /// <returns></returns>
        public static FileObjectCursor CreateVirtualFolderContentsCursor(Uri rootUri)
        {
            if (rootUri == null)
            {
                return null;
            }

            IntPtr pFileObjectCursor = GARVENEX_FileSystemManagerCreateVirtualFolderContentsCursor(rootUri.ToString());
            if (pFileObjectCursor == IntPtr.Zero)
            {
                return null;
            }
            return new FileObjectCursor(pFileObjectCursor);
        }

        /// <summary>
        /// Given a string, determines if it is a valid volume ID
        /// </summary>
        /// <param name="sId"></param>
        /// <returns></returns>
        public static bool IsVolumeID(string sId)
        {
            // Null and empty IDs return false without a native call.
            if( (sId == null) || (sId.Length <= 0) )
            {
                return false;
            }

            // Only a native result of exactly 1 counts as true. Results of 0, -1 or 2 all give
            // false.
            if (GARVENEX_FileSystemManagerIsVolumeID(sId) == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the enumeration of Volume IDs
        /// </summary>
        /// <param name="sURIScheme"></param>
        /// <returns></returns>
        public static Garvenex.Enum GetVolumeIDEnum(string sURIScheme=null)
        {
            // make sure we pass an empty string in the default case
            if (sURIScheme == null)
            {
                // Replaced so native code always gets a string. A null LPWStr argument would
                // arrive as a null pointer.
                sURIScheme = "";
            }

            IntPtr instance = GARVENEX_FileSystemManagerGetVolumeIDEnum(sURIScheme);
            if (instance == IntPtr.Zero)
            {
                return null;
            }

            return new Enum(instance);

        }

        /// <summary>
        /// Returns the next volume ID of the enumeration, or null if the enumeration passed in is null
        /// or has no more elements
        /// </summary>
        /// <param name="myEnum"></param>
        /// <returns></returns>
        public static string GetNextVolumeID(Garvenex.Enum myEnum)
        {
            if (myEnum == null)
            {
                return null;
            }

            // this will return a pointer which will later on be converted to managed string
            // until a NULL pointer is returned, which will mean that we can stop the enumeration
            IntPtr pStr = GARVENEX_FileSystemGetNextVolumeID(myEnum.Instance);
            // A zero pointer ends the enumeration. The ID comes back as a raw string, not a Uri.
            if( pStr == IntPtr.Zero )
            {
                // if the string is empty return a null object
                return null;
            }
            return Utils.getStringFromIntPtr( pStr );
        }

        /// <summary>
        /// Calls the unmanaged function to return a C# wrapped FileSystemVolume object from the given ID
        /// </summary>
        /// <param name="sId"></param>
        /// <returns></returns>
        public static FileSystemVolume GetVolume(string sId)
        {
            // Null and empty IDs return null without a native call.
            if ((sId == null) || (sId.Length <= 0))
            {
                return null;
            }

            IntPtr pVolume = GARVENEX_FileSystemManagerGetVolume(sId);
            if (pVolume == IntPtr.Zero)
            {
                return null;
            }
            return new FileSystemVolume(pVolume);
        }

        /// <summary>
        /// Returns an internal-wrapped managed FileSystemVolume given the Uri, if no error
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static FileSystemVolume GetVolumeFromURI(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            IntPtr pVolume = GARVENEX_FileSystemManagerGetVolumeFromURI(uri.ToString());
            if (pVolume == IntPtr.Zero)
            {
                return null;
            }
            return new FileSystemVolume(pVolume);
        }


        public static bool FileExists(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }
            
            // A folder-form URI returns false without a native call, so FileExists never reports a
            // folder.
            if (uri.IsFolder == true)
            {
                return false;
            }

            if (GARVENEX_FileSystemManagerFileExists(uri.ToString()) == 1)
            {
                return true;
            }
            return false;
        }

        public static bool FolderExists(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            // The opposite of FileExists: only folder-form URIs reach the native check.
            if (uri.IsFolder == false)
            {
                return false;
            }

            // Only a native result of 1 counts as existing.
            if (GARVENEX_FileSystemManagerFolderExists(uri.ToString()) == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the available space in the given folder, or -1 if the uri is null or empty
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        unsafe static public long GetAvailableSpaceInFolder(Uri uri)
        {
            // -1 is returned only for a null or empty uri. For any other uri the native result is
            // returned unchanged.
            if ((uri == null) || (uri.IsEmpty == true))
            {
                return -1;
            }

            return GARVENEX_FileSystemManagerGetAvailableSpaceInFolder(uri.ToString());
        }

        static public bool AddVolumeListener( IFileSystemVolumeListener listener )
        {
            // Null listeners and listeners already in the map are rejected, so one listener is
            // registered at most once. The map is a plain Dictionary with no locking, so
            // concurrent add and remove calls need outside synchronization.
            if ((listener == null) || m_aVolumeListenerMap.ContainsKey(listener))
            {
                return false;
            }

            // The holder creates both delegates once. The same instances are passed to native code
            // and kept in the map.
            FileSystemVolumeListenerDataHolder dataHolder = new FileSystemVolumeListenerDataHolder(listener);

            // Delegates passed as function pointers must stay reachable while native code can call
            // them. Otherwise the garbage collector may reclaim them, and a callback would jump
            // into freed memory.
            IntPtr addedListener = GARVENEX_FileSystemManagerAddVolumeListener(dataHolder.AddCallback, dataHolder.RemoveCallback);
            if(addedListener != IntPtr.Zero)
            {
                // The holder is stored only after native registration returns a handle. On failure
                // nothing is kept and the holder can be collected. The handle is set before
                // storing so RemoveVolumeListener can read it from the map.
                dataHolder.InternalListenerObject = addedListener;
                // store the listener if the internal pointer was registered and  is valid
                m_aVolumeListenerMap.Add( listener, dataHolder );

                return true;
            }
            return false;
        }

        static public void RemoveVolumeListener( IFileSystemVolumeListener listener )
        {
            // Null or unknown listeners are ignored.
            if( (listener == null) || (m_aVolumeListenerMap.ContainsKey(listener) == false) )
            {
                return;
            }
            FileSystemVolumeListenerDataHolder dataHolder = m_aVolumeListenerMap[listener];
            // The map entry is removed before the native call. A holder with a zero handle is
            // therefore dropped from the map even though no native call is made.
            m_aVolumeListenerMap.Remove( listener );

            if( (dataHolder == null) || (dataHolder.InternalListenerObject == IntPtr.Zero) )
            {
                return;
            }
            GARVENEX_FileSystemManagerRemoveVolumeListener( dataHolder.InternalListenerObject );
        }

        #endregion


        #region NESTED CLASS


        /// <summary>
        /// Listeners in the C# root-owning Garvenex object require the 
        /// external reference to be GC'ed, since the underlying 
        /// instance is deleted in the c++ side, but C# owns the 
        /// internal object function call data pointers
        /// </summary>
        protected class FileSystemVolumeListenerDataHolder
        {
            /// <summary>
            /// The delegates bind the listener's own methods, so the holder also keeps the listener
            /// object reachable.
            /// </summary>
            public FileSystemVolumeListenerDataHolder(IFileSystemVolumeListener listener)
            {
                // Built once here and returned unchanged by the properties. Creating new delegates
                // on each read would give native code pointers that nothing keeps alive.
                m_addCallback = new OnVolumeAddedCallback(listener.OnVolumeAdded);
                m_removeCallback = new OnVolumeRemovedCallback(listener.OnVolumeRemoved);
                // Stays zero until AddVolumeListener receives a handle from native registration.
                InternalListenerObject = IntPtr.Zero;
            }

            /// <summary>
            /// This will specify the internal function that is going to react to the added listener event
            /// </summary>
            public OnVolumeAddedCallback AddCallback
            {
                get
                {
                    return m_addCallback;
                }
            }

            /// <summary>
            /// This will specify the internal function that is going to react to the removed listener event
            /// </summary>
            public OnVolumeRemovedCallback RemoveCallback
            {
                get
                {
                    return m_removeCallback;
                }
            }

            /// <summary>
            /// This holds the internal pointer that means the watcher that should uniquely identify this 
            /// </summary>
            public IntPtr InternalListenerObject
            {
                get;
                set;
            }


            /// <summary>
            /// This is the function prototype that is going to register the volume added listener with the internal Garvenex::FileSystemManager instance
            /// </summary>
            /// <param name="sAddedUri"></param>
            [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate void OnVolumeAddedCallback([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sAddedUri);

            /// <summary>
            /// This is the function prototype that is going to register the volume removed lisetner with the internal Garvenex::FileSystemManager instance
            /// </summary>
            /// <param name="sRemovedUri"></param>
            [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate void OnVolumeRemovedCallback([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sRemovedUri);


            /// <summary>
            /// These fields keep the callbacks alive while the holder is in the map.
            /// </summary>
            private OnVolumeAddedCallback m_addCallback;

            private OnVolumeRemovedCallback m_removeCallback;
        };

        #endregion

    }
}
