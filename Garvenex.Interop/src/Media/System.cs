/*
 * Static entry point for system-wide audio. It shares one AudioInDevices collection, reports
 * whether app recording is supported, enumerates or looks up recordable processes as AudioProcess
 * wrappers, and registers listeners for device and process changes. Registering wraps an
 * IAudioSystemListener's three handlers in delegates held by a ListChangedListenerDataHolder and
 * passes them to native. The holder is then stored, together with the native listener handle that
 * comes back, in a static dictionary keyed by the listener. Removal looks up that holder, drops it
 * from the dictionary and hands the stored handle back to native.
 */
using Garvenex.Interfaces;
using System;

namespace Garvenex.Media
{
    public class System :  BaseObject 
    {
        /// <summary>
        /// Created during type initialization and shared by all callers. AudioInDevices has no
        /// fields, so this one instance only forwards each call to native.
        /// </summary>
        private static AudioInDevices audioInDevices = new AudioInDevices();

        public static AudioInDevices AudioInDevices { get { return audioInDevices; } }

        #region extern methods
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_System_AddAudioSystemListener", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_System_AddAudioSystemListener(
                ListChangedListenerDataHolder.OnAudioDeviceListChangedCallback deviceCallback,
                ListChangedListenerDataHolder.OnAudioDeviceHasActiveSessionsChangedCallback deviceActiveSessionsCallback,
                ListChangedListenerDataHolder.OnAudioProcessChangedCallback processCallback);
        /// <summary>
        /// No CallingConvention is given here, so the DllImport default, Winapi, applies; the same
        /// holds for the export below.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_System_RemoveAudioSystemListener", ExactSpelling = true)]
        private static extern int GARVENEX_MEDIA_System_RemoveAudioSystemListener(IntPtr internalListener);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_System_IsAppRecordingSupported", ExactSpelling = true)]
        private static extern int GARVENEX_MEDIA_System_IsAppRecordingSupported();

        #endregion

        #region extern true calls

        #region AudioEnumRecordableApps
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_System_GetRecordableApps", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_System_GetRecordableApps();
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_System_GetNextRecordableApp", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_System_GetNextRecordableApp(IntPtr enumPtr);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_System_GetRecordableAppByProcessId", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_System_GetRecordableAppByProcessId(int nProcessId, int bCreateIfNotExist);

        #endregion


        #endregion

        /// <summary>
        /// The private constructor prevents instances, so the class is used only through its static
        /// members.
        /// </summary>
        private System() : base(IntPtr.Zero) { }

        public static bool IsAppRecordingSupported{
            get
            {
                // Only a native 1 means supported; every other value, including other nonzero
                // values, reads as false.
                return (GARVENEX_MEDIA_System_IsAppRecordingSupported() == 1);
            }
        }

        /// <summary>
        /// bCreateIfNotExist goes to native as 1 or 0, and a zero handle comes back as null.
        /// </summary>
        public static AudioProcess GetRecordableAppByProcessId(int processID, bool bCreateIfNotExist = false)
        {
            IntPtr ptr = GARVENEX_MEDIA_System_GetRecordableAppByProcessId(processID, bCreateIfNotExist ? 1 : 0);
            if (ptr == IntPtr.Zero)
                return null;
            return new AudioProcess(ptr);
        }

        /// <summary>
        /// A zero enumeration handle gives null rather than an empty enumeration, so callers need a
        /// null check before iterating. Otherwise the handle and GetNextAudioProcess are handed to
        /// TypedEnum together.
        /// </summary>
        public static TypedEnum<AudioProcess> GetRecordableApps()
        {
            IntPtr recordableAppsPtr = GARVENEX_MEDIA_System_GetRecordableApps();
            if (recordableAppsPtr == global::System.IntPtr.Zero)
            {
                return null;
            }
            return new TypedEnum<AudioProcess>(recordableAppsPtr, GetNextAudioProcess);
        }

        /// <summary>
        /// Returns null both for a zero enumeration handle and when native yields no next app, so a
        /// null result does not tell these two cases apart.
        /// </summary>
        private static AudioProcess GetNextAudioProcess(IntPtr enumInstance)
        {
            if (enumInstance == IntPtr.Zero)
                return null;

            IntPtr appPtr = GARVENEX_MEDIA_System_GetNextRecordableApp(enumInstance);
            if (appPtr == IntPtr.Zero)
                return null;
            return new AudioProcess(appPtr);
        }

        /// <summary>
        /// Keeps each registered listener's holder reachable while the listener is registered. The
        /// delegates given to native live in the holder, and a delegate reclaimed by the garbage
        /// collector while native still holds its function pointer would fail when called. Keys are
        /// matched using the listener's Equals and GetHashCode.
        /// </summary>
        protected static global::System.Collections.Generic.Dictionary<IAudioSystemListener,ListChangedListenerDataHolder> m_aAudioSystemListenerMap = new global::System.Collections.Generic.Dictionary<IAudioSystemListener, ListChangedListenerDataHolder>();

        protected class ListChangedListenerDataHolder
        {
            /// <summary>
            /// UnmanagedFunctionPointer fixes the function pointer that native receives to StdCall.
            /// The I4 MarshalAs means the change type arrives as a 4-byte integer that is mapped
            /// onto the enum; the other two delegates follow the same pattern.
            /// </summary>
            [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate void OnAudioDeviceListChangedCallback([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.I4)] AudioDeviceListChangeTypes nChangeTypes);
            [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate void OnAudioProcessChangedCallback(int nProcessId, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.I4)] AudioProcessChangeType nChangeType);
            [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate void OnAudioDeviceHasActiveSessionsChangedCallback(
                [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string deviceId,
                bool newValue);

            private OnAudioDeviceListChangedCallback m_deviceCallback;
            private OnAudioDeviceHasActiveSessionsChangedCallback m_activeSessionsCallback;
            private OnAudioProcessChangedCallback m_processCallback;
            /// <summary>
            /// Each delegate is bound to the listener instance, so the holder also keeps the
            /// listener alive. InternalListenerObject stays zero until native registration
            /// succeeds.
            /// </summary>
            public ListChangedListenerDataHolder(IAudioSystemListener listener)
            {
                m_deviceCallback = listener.OnAudioDeviceListChanged;
                m_activeSessionsCallback = listener.OnAudioDeviceHasActiveSessionsChanged;
                m_processCallback = listener.OnAudioProcessChanged;

                this.InternalListenerObject = IntPtr.Zero;
            }
            public OnAudioDeviceListChangedCallback DeviceListCallback
            {
                get { return m_deviceCallback; }
            }
            public OnAudioDeviceHasActiveSessionsChangedCallback DeviceHasActiveSessionsChangedCallback
            {
                get { return m_activeSessionsCallback; }
            }
            public OnAudioProcessChangedCallback ProcessCallback
            {
                get { return m_processCallback; }
            }
            public IntPtr InternalListenerObject { get; set; }
        }

        public static bool AddDeviceListChangedListener(IAudioSystemListener listener)
        {
            // A null listener, or one already in the map, is rejected, so each listener is
            // registered at most once.
            if (listener == null || m_aAudioSystemListenerMap.ContainsKey(listener))
                return false;
            
            ListChangedListenerDataHolder data = new ListChangedListenerDataHolder(listener);
            IntPtr result = GARVENEX_MEDIA_System_AddAudioSystemListener(data.DeviceListCallback, data.DeviceHasActiveSessionsChangedCallback, data.ProcessCallback);
            // The holder is stored only when native returns a nonzero handle. On failure it is
            // simply dropped, and nothing needs undoing on the managed side.
            if (result != IntPtr.Zero)
            {
                data.InternalListenerObject = result;
                m_aAudioSystemListenerMap.Add(listener, data);
                return true;
            }
            return false;
        }

        public static bool RemoveDeviceListChangedListener(IAudioSystemListener listener)
        {
            if (listener == null || !m_aAudioSystemListenerMap.ContainsKey(listener))
                return false;

            // The entry leaves the map before the native call. Even when native removal reports
            // failure, the listener is no longer tracked and can be added again.
            ListChangedListenerDataHolder data = m_aAudioSystemListenerMap[listener];
            m_aAudioSystemListenerMap.Remove(listener);
            if (data != null && data.InternalListenerObject != IntPtr.Zero)
            {
                // Only a native 1 counts as success; any other value returns false.
                return GARVENEX_MEDIA_System_RemoveAudioSystemListener(data.InternalListenerObject) == 1;
            }
            return false;
        }
    }
}
