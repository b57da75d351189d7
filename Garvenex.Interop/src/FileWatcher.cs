using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Garvenex.Interfaces;

namespace Garvenex
{
    /// <summary>
    /// Wrapper for internal system FileObject watcher of the generic Garvenex::FileWatcher object
    /// </summary>
    unsafe public class FileWatcher : BaseObject
    {
        // Incapsulates internal storage of listeners, since these are C#-side GC'd, and have to be stored in here explicitly,
        // since C# Garvenex.object does not have a one-to-one relationship to the underlying c++ instance        
        protected Dictionary<IFileWatcherListener, FileWatcherListenerDataHolder> m_aWatcherListenerMap;

        /// <summary>
        /// Wrapper for the Garvenex.FileWatcher::createWin32 method
        /// </summary>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileWatcherCreateWin32();

        /// <summary>
        /// Wrapper around the Garvenex.FileWatcher::createWin32 method with the specified URI and the bWithSubdirs paramater
        /// </summary>
        /// <param name="sFolderUri"></param>
        /// <param name="bWithSubdirs"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileWatcherCreateWithUriWin32([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sFolderUri, bool bWithSubdirs);

        /// <summary>
        /// Wrapper for the Garvenex.FileWatcher::addUri method
        /// </summary>
        /// <param name="pWatcher"></param>
        /// <param name="sFolderUri"></param>
        /// <param name="bWithSubdirs"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern Int32 GARVENEX_FileWatcherAddUri(IntPtr pWatcher, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sFolderUri, bool bWithSubdirs);

        /// <summary>
        /// Wrapper for the Garvenex.FileWatcher::clear method
        /// </summary>
        /// <param name="pWatcher"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern Int32 GARVENEX_FileWatcherClear(IntPtr pWatcher);

        /// <summary>
        /// Wrapper for the Garvenex::FileWatcher::addListener method
        /// </summary>
        /// <param name="pWatcher"></param>
        /// <param name="changedCallback"></param>
        /// <param name="renamedCallback"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileWatcherAddListener(IntPtr pWatcher, FileWatcherListenerDataHolder.OnChangedCallback changedCallback, FileWatcherListenerDataHolder.OnRenamedCallback renamedCallback );

        /// <summary>
        /// Wrapper for the Garvenex::FileWatcher::removeListener method
        /// </summary>
        /// <param name="pWatcher"></param>
        /// <param name="internalListener"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_FileWatcherRemoveListener(IntPtr pWatcher, IntPtr internalListener);


        /// <summary>
        /// Constructor initialized the internal instance
        /// </summary>
        public FileWatcher( IntPtr _Instance ) : base(_Instance)
        {
            // init runs in every constructor, so the listener map exists even when the instance is
            // zero.
            init();
        }

        /// <summary>
        /// Constructor to create a Win32 FileWatcher instance
        /// </summary>
        public FileWatcher() : base(IntPtr.Zero)
        {
            // Creation is not checked here. IsValid reports whether the native watcher was
            // created.
            instance = GARVENEX_FileWatcherCreateWin32();
            init();
        }

        /// <summary>
        /// Constructor to create a FileWatcher for the given folder
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="bWithSubDirs"></param>
        public FileWatcher(Uri folder, bool bWithSubDirs) : base(IntPtr.Zero)
        {
            // init runs before the early return, so the map exists even when no watcher is
            // created. A null, empty or non-folder Uri leaves the instance zero and IsValid false.
            init();
            if((folder == null) || (folder.IsEmpty == true) || (folder.IsFolder == false) )
            {
                return;
            }
            this.instance = GARVENEX_FileWatcherCreateWithUriWin32( folder.ToString(), bWithSubDirs );
        }

        private void init()
        {
            m_aWatcherListenerMap = new Dictionary<IFileWatcherListener, FileWatcherListenerDataHolder>();
        }

        /// <summary>
        /// Determines if the instance of the file watcher is set
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return ( instance != IntPtr.Zero );
        }

        /// <summary>
        /// Method takes the folder path and recursion - sets up the listener topology in Windows
        /// </summary>
        /// <returns></returns>
        public bool AddUri(Uri folder, bool bWithSubDirs)
        {
            // Invalid folders are rejected before the native call. Success is reported only when
            // the native call returns exactly 1.
            if ((folder == null) || (folder.IsEmpty == true) || ( folder.IsFolder == false ))
            {
                return false;
            }
            return ( GARVENEX_FileWatcherAddUri( this.instance, folder.ToString(), bWithSubDirs ) == 1  );
        }

        /// <summary>
        /// Clears the watcher
        /// </summary>
        /// <returns></returns>
        public bool Clear()
        {
            // Only native state is cleared. The C# listener map is left untouched.
            return ( GARVENEX_FileWatcherClear( this.instance ) == 1 );
        }

        public bool AddListener(IFileWatcherListener listener)
        {
            // Each listener is registered at most once. A second AddListener for the same object
            // returns false.
            if ((listener == null) || m_aWatcherListenerMap.ContainsKey(listener))
            {
                return false;
            }

            // Native code holds only function pointers to these delegates. The holder must stay
            // reachable through the map while the native listener is registered, or the GC may
            // collect the delegates.
            FileWatcherListenerDataHolder dataHolder = new FileWatcherListenerDataHolder(listener);
            IntPtr addedListener = GARVENEX_FileWatcherAddListener(this.Instance, dataHolder.ChangedCallback, dataHolder.RenamedCallback );
            // Zero means native registration failed. The holder is not stored, so its delegates
            // become collectable.
            if (addedListener != IntPtr.Zero)
            {
                dataHolder.InternalListenerObject = addedListener;

                // store the listener if the internal pointer was registered and  is valid
                m_aWatcherListenerMap.Add(listener, dataHolder );
                return true;
            }
            return false;
        }

        public void RemoveListener(IFileWatcherListener listener)
        {
            if( ( listener == null ) || ( m_aWatcherListenerMap.ContainsKey(listener) == false ) )
            {
                return;
            }
            // The map entry is removed before the native removal. A failed native removal is not
            // reported and does not restore the entry.
            FileWatcherListenerDataHolder dataHolder = m_aWatcherListenerMap[listener];
            m_aWatcherListenerMap.Remove(listener);
            if ((dataHolder == null) || (dataHolder.InternalListenerObject == IntPtr.Zero))
            {
                return;
            }
            GARVENEX_FileWatcherRemoveListener(this.Instance, dataHolder.InternalListenerObject);            
        }


        /// <summary>
        /// Synchronized locks on this instance, so concurrent dispose calls run one after another.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        protected new void DisposeInstance()
        {
            // Listeners are removed while the native watcher still exists, and
            // base.DisposeInstance runs afterwards. The map is set to null only when an instance
            // existed.
            if (this.instance != IntPtr.Zero)
            {
                // clean up all of the listeners first
                if (this.m_aWatcherListenerMap != null)
                {
                    if(this.m_aWatcherListenerMap.Count > 0)
                    {
                        // The values are copied before iterating, so the loop does not walk the
                        // dictionary while native calls run.
                        global::System.Collections.Generic.List<FileWatcherListenerDataHolder> listeners = this.m_aWatcherListenerMap.Values.ToList<FileWatcherListenerDataHolder>();
                        if (listeners != null)
                        {
                            foreach (FileWatcherListenerDataHolder listenerWrapper in listeners)
                            {
                                if ((listenerWrapper != null) && (listenerWrapper.InternalListenerObject != IntPtr.Zero))
                                {
                                    GARVENEX_FileWatcherRemoveListener(this.Instance, listenerWrapper.InternalListenerObject);
                                }
                            }
                        }
                        this.m_aWatcherListenerMap.Clear();
                    }
                }
                // After this the map is null, so AddListener and RemoveListener must not be called
                // on a disposed watcher.
                this.m_aWatcherListenerMap = null;
            }

            // dispose the rest of the stuff
            base.DisposeInstance();
        }

        /// <summary>
        /// Listeners in the C# root-owning Garvenex object require the 
        /// external reference to be GC'ed, since the underlying 
        /// instance is deleted in the c++ side, but C# owns the 
        /// internal object function call data pointers
        /// </summary>
        protected class FileWatcherListenerDataHolder
        {
            /// <summary>
            /// The method-group delegates hold the listener, so the listener stays reachable as
            /// long as this holder does.
            /// </summary>
            public FileWatcherListenerDataHolder(IFileWatcherListener listener)
            {
                m_changedCallback = new OnChangedCallback(listener.OnChanged);
                m_renamedCallback = new OnRenamedCallback(listener.OnRenamed);
                InternalListenerObject = IntPtr.Zero;
            }

            /// <summary>
            /// Specifies the unmanaged action to listen for the generic change in the file system path
            /// </summary>
            public OnChangedCallback ChangedCallback
            {
                get
                {
                    return m_changedCallback;
                }
            }

            /// <summary>
            /// Specifies the unmanaged action to listen for the file being renamed
            /// </summary>
            public OnRenamedCallback RenamedCallback
            {
                get
                {
                    return m_renamedCallback;
                }
            }



            /// <summary>
            /// This holds the internal pointer that means the watcher that should uniquely identify this 
            /// </summary>
            public IntPtr InternalListenerObject
            {
                // Zero until AddListener stores the native handle. Zero means the listener is not
                // registered with native code.
                get; set;
            }


            /// <summary>
            /// The event type crosses as an unsigned 32-bit value. Enum values must match the
            /// numbering native code sends.
            /// </summary>
            [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate void OnChangedCallback([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U4)] IFileWatcherListener.EventType type );

            [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate void OnRenamedCallback([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sNewUri);

            /// <summary>
            /// These fields are the only strong references to the delegates passed to native code.
            /// They must live as long as the native registration does.
            /// </summary>
            private OnChangedCallback m_changedCallback;

            private OnRenamedCallback m_renamedCallback;
            
        };
    }
}
