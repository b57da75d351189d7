/*
 * Wraps a native audio process handle and exposes its ids, executable name and paths, display
 * name, volume, session state and peak level by forwarding to garvenex.dll exports with the
 * inherited instance handle. ExePath and IconPath are fetched once and cached in fields, and
 * IconPath falls back to ExePath; the other members query native on every access.
 * CreateAppRecorder turns the process into an AudioInDevice, so that class's Open and recording
 * calls then apply to it.
 */
using System;
using System.Runtime.CompilerServices;

namespace Garvenex.Media
{
    public class AudioProcess : BaseObject 
    {		
        #region Extern true calls to Managed C++

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_GetId", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern int GARVENEX_MEDIA_AudioProcess_GetId(IntPtr process);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_GetMediaProcessId", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern int GARVENEX_MEDIA_AudioProcess_GetMediaProcessId(IntPtr process);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_GetExeName", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioProcess_GetExeName(IntPtr process);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_GetExePath", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioProcess_GetExePath(IntPtr process);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_GetIconPath", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioProcess_GetIconPath(IntPtr process);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_GetDisplayName", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioProcess_GetDisplayName(IntPtr process);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_GetState", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern int GARVENEX_MEDIA_AudioProcess_GetState(IntPtr process);

        /// <summary>
        /// pbIsMuted is marshalled as a one-byte bool and passed by reference, so native can write
        /// the mute flag back into the caller's variable. fDefault is forwarded alongside it.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_GetVolume", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern double GARVENEX_MEDIA_AudioProcess_GetVolume(IntPtr process, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] ref bool pbIsMuted, double fDefault);

        /// <summary>
        /// Unlike pbIsMuted above, bIsMuted has no MarshalAs and goes out as a 4-byte Win32 BOOL,
        /// as does the bool result.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_SetVolume", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern bool GARVENEX_MEDIA_AudioProcess_SetVolume(IntPtr process, double fVolume, bool bIsMuted);

        /// <summary>
        /// bIncludeProcessTree travels as an int, either 1 or 0, converted in CreateAppRecorder.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_CreateAppRecorder", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioProcess_CreateAppRecorder(IntPtr process, int bIncludeProcessTree);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_GetCurrentPeakVolume", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern double GARVENEX_MEDIA_AudioProcess_GetCurrentPeakVolume(IntPtr process);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_HasActiveSessions", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern bool GARVENEX_MEDIA_AudioProcess_HasActiveSessions(IntPtr process);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioProcess_GetMainWindowHandle", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioProcess_GetMainWindowHandle(IntPtr process);

        #endregion

        /// <summary>
        /// The handle is handed to BaseObject without a zero check.
        /// </summary>
        public AudioProcess(IntPtr process) : base(process) { }

        public int ID
        {
            get{return GARVENEX_MEDIA_AudioProcess_GetId(instance);}
        }

        public int MediaProcessID
        {
            get { return GARVENEX_MEDIA_AudioProcess_GetMediaProcessId(instance); }
        }

        public string ExeName
        {
            get{return Garvenex.String.getString(GARVENEX_MEDIA_AudioProcess_GetExeName(instance));}
        }

        /// <summary>
        /// Null means not yet fetched. Once a field is set, even to an empty string, the getters
        /// below return it without calling native again.
        /// </summary>
        private string m_sExePath = null;
        private string m_sIconPath = null;

        public string ExePath
        {
            get
            {
                // Example: on a first read where native returns a zero pointer, "" is stored, so
                // every later read returns "" without another native call.
                if (m_sExePath == null)
                {
                    IntPtr ptr = GARVENEX_MEDIA_AudioProcess_GetExePath(instance);
                    if (ptr != global::System.IntPtr.Zero)
                    {
                        m_sExePath = Garvenex.String.getString(ptr);
                    }
                    else
                    {
                        m_sExePath = "";
                    }
                }
                return m_sExePath;
            }
        }

        public string IconPath
        {
            get
            {
                if (m_sIconPath == null)
                {
                    IntPtr ptr = GARVENEX_MEDIA_AudioProcess_GetIconPath(instance);
                    if (ptr != global::System.IntPtr.Zero)
                    {
                        m_sIconPath = Garvenex.String.getString(ptr);
                    }
                    else
                    {
                        // Fallback when native gives no icon path: reuse the executable path and
                        // append ",0", so app.exe becomes app.exe,0. This read also fills the
                        // ExePath cache. An empty ExePath stays empty and is cached as the icon
                        // path.
                        m_sIconPath = this.ExePath;
                        if(!string.IsNullOrEmpty(m_sIconPath))
                            m_sIconPath += ",0";
                    }
                }
                return m_sIconPath;
            }
        }

        public string DisplayName
        {
            get
            {
                return Garvenex.String.getString(GARVENEX_MEDIA_AudioProcess_GetDisplayName(instance));
            }
        }

        /// <summary>
        /// IsMuted is both input and output through ref. The return value is the volume reported by
        /// native, and fDefault is forwarded unchanged.
        /// </summary>
        public double GetVolume(ref bool IsMuted, double fDefault)
        {
            return GARVENEX_MEDIA_AudioProcess_GetVolume(instance, ref IsMuted, fDefault);
        }

        /// <summary>
        /// Only this member checks for a zero handle first and returns false without calling
        /// native; the other members forward the handle as it is.
        /// </summary>
        public Boolean SetVolume(double newVolume, bool isMuted)
        {
            if (instance == IntPtr.Zero)
                return false;
            return GARVENEX_MEDIA_AudioProcess_SetVolume(instance, newVolume, isMuted);
        }

        /// <summary>
        /// Names the native session state codes. State casts the raw int, so a code outside -2..1
        /// shows up as an unnamed SessionState value.
        /// </summary>
        public enum SessionState
        {
            Invalid = -2,
            Expired = -1,
            Inactive = 0,
            Active = 1
        }
        public SessionState State
        {
            get { return (SessionState)GARVENEX_MEDIA_AudioProcess_GetState(instance); }
        }

        /// <summary>
        /// Returns null when native yields a zero handle. Otherwise it returns a new AudioInDevice
        /// that is opened and recorded like any other input device.
        /// </summary>
        public AudioInDevice CreateAppRecorder(bool bIncludeProcessTree)
        {
            IntPtr inDevice = GARVENEX_MEDIA_AudioProcess_CreateAppRecorder(instance, bIncludeProcessTree ? 1 : 0);
            if (inDevice == IntPtr.Zero)
                return null;
            return new AudioInDevice(inDevice);
        }
        public double CurrentPeakVolume{
            get{return GARVENEX_MEDIA_AudioProcess_GetCurrentPeakVolume(instance);}
        }

        public bool HasActiveSessions
        {
            get{ return GARVENEX_MEDIA_AudioProcess_HasActiveSessions(instance);}
        }

        /// <summary>
        /// Returns the raw handle from native without a zero check or wrapping, so a zero result
        /// reaches the caller unchanged.
        /// </summary>
        public IntPtr GetMainWindowHandle(){
            return GARVENEX_MEDIA_AudioProcess_GetMainWindowHandle(instance);
        }
    }
}
