/*
 * Wraps one native audio input device handle, held in the inherited instance field, and forwards
 * each property and method to a matching garvenex.dll export with that handle as the first
 * argument. Nothing is cached on the managed side, so every property read is a fresh native call
 * and two reads can return different values. Open takes an AudioFormat, which
 * FindBestFittingAudioFormat can supply. The wrapper checks neither call order nor open state
 * before forwarding Open, the recording calls or Close.
 */
using static Garvenex.Types;
using System;

namespace Garvenex.Media
{
    public class AudioInDevice : BaseObject 
    {
        #region Extern true calls to Managed C++
        /// <summary>
        /// ExactSpelling makes the runtime bind only this literal entry point name, with no A or W
        /// suffixed variant. The returned pointer is converted by Garvenex.String.getString in the
        /// Name getter, and the same applies to the device id export below.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_GetName", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioInDevice_GetName(IntPtr device);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_GetDeviceId", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioInDevice_GetDeviceId(IntPtr device);

        /// <summary>
        /// A bool return with no MarshalAs is marshalled as a 4-byte Win32 BOOL, so any nonzero
        /// native value reads as true; the same holds for the other bool exports in this class.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_IsOpened", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern bool GARVENEX_MEDIA_AudioInDevice_IsOpened(IntPtr device);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_IsLoopBack", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern bool GARVENEX_MEDIA_AudioInDevice_IsLoopBack(IntPtr device);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_IsDefaultDevice", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern bool GARVENEX_MEDIA_AudioInDevice_IsDefaultDevice(IntPtr device);

        /// <summary>
        /// The format goes across as the native handle taken from AudioFormat.Instance. The export
        /// returns nothing, so the outcome of opening is not reported here; IsOpened or State can
        /// be read afterwards.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_Open", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern void GARVENEX_MEDIA_AudioInDevice_Open(IntPtr device, IntPtr format);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_Close", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern void GARVENEX_MEDIA_AudioInDevice_Close(IntPtr device);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_StartRecording", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern void GARVENEX_MEDIA_AudioInDevice_StartRecording(IntPtr device);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_PauseRecording", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern void GARVENEX_MEDIA_AudioInDevice_PauseRecording(IntPtr device);
        /// <summary>
        /// Comes back as a raw int, which the State getter converts to AudioDeviceState.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_GetState", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern int GARVENEX_MEDIA_AudioInDevice_GetState(IntPtr device);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_StopRecording", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern void GARVENEX_MEDIA_AudioInDevice_StopRecording(IntPtr device);

        /// <summary>
        /// Comes back as a raw int, which the MediaAPI getter converts to the MediaAPI enum.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_GetMediaAPI", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern int GARVENEX_MEDIA_AudioInDevice_GetMediaAPI(IntPtr device);

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_GetVolume", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern double GARVENEX_MEDIA_AudioInDevice_GetVolume(IntPtr device);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_SetVolume", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern void GARVENEX_MEDIA_AudioInDevice_SetVolume(IntPtr device, double fVolume);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_GetCurrentPeakVolume", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern double GARVENEX_MEDIA_AudioInDevice_GetCurrentPeakVolume(IntPtr device);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_HasActiveSessions", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern bool GARVENEX_MEDIA_AudioInDevice_HasActiveSessions(IntPtr device);
        /// <summary>
        /// Takes the requested sample rate, bytes per sample and channel count, and returns a
        /// native AudioFormat handle, or zero when none is produced.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_AudioInDevice_FindBestFittingAudioFormat", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioInDevice_FindBestFittingAudioFormat(IntPtr device, int nSampleRate, int nBytesPerSample, int nChannels);

        #endregion

        /// <summary>
        /// The handle is passed to the BaseObject constructor and later read back through instance.
        /// It is not checked for zero here, so a zero handle would be forwarded to every export.
        /// </summary>
        public AudioInDevice(IntPtr device) : base(device) { }

        /// <summary>
        /// Each read calls native and converts the string again. Unlike AudioProcess.ExePath,
        /// nothing is cached.
        /// </summary>
        public string Name
        {
            get
            {
                return Garvenex.String.getString(GARVENEX_MEDIA_AudioInDevice_GetName(instance));
            }
        }

        public string ID
        {
            get
            {
                return Garvenex.String.getString(GARVENEX_MEDIA_AudioInDevice_GetDeviceId(instance));
            }
        }

        public bool IsLoopBack
        {
            get
            {
                return GARVENEX_MEDIA_AudioInDevice_IsLoopBack(instance);
            }
        }

        /// <summary>
        /// Reflects the native open state at the moment of the call, so it can be checked after
        /// Open to see whether opening took effect.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return GARVENEX_MEDIA_AudioInDevice_IsOpened(instance);
            }
        }
        public bool IsDefaultDevice
        {
            get
            {
                return GARVENEX_MEDIA_AudioInDevice_IsDefaultDevice(instance);
            }
        }

        /// <summary>
        /// If format is null, reading format.Instance throws NullReferenceException before any
        /// native call is made.
        /// </summary>
        public void Open(AudioFormat format)
        {
            GARVENEX_MEDIA_AudioInDevice_Open(instance, format.Instance);
        }

        public void Close()
        {
            GARVENEX_MEDIA_AudioInDevice_Close(instance);
        }

        public void StartRecording()
        {
            GARVENEX_MEDIA_AudioInDevice_StartRecording(instance);
        }

        public void PauseRecording()
        {
            GARVENEX_MEDIA_AudioInDevice_PauseRecording(instance);
        }

        /// <summary>
        /// Both branches return the same cast, so the getter is a plain conversion. For example, a
        /// native 2 becomes (AudioDeviceState)2, and a value with no matching member passes through
        /// as an unnamed enum value rather than being mapped to UNKNOWN.
        /// </summary>
        public AudioDeviceState State
        {
            get
            {
                int state = GARVENEX_MEDIA_AudioInDevice_GetState(instance);
                if (state == (int)AudioDeviceState.UNKNOWN)
                    return AudioDeviceState.UNKNOWN;
                else
                    return (AudioDeviceState)state;
            }
        }

        /// <summary>
        /// Forwards to the GARVENEX_MEDIA_AudioInDevice_StopRecording export; callers reach it
        /// under the member name as written.
        /// </summary>
        public void StopReording()
        {
            GARVENEX_MEDIA_AudioInDevice_StopRecording(instance);
        }

        /// <summary>
        /// The getter and setter each make one native call. No range check is done here: the setter
        /// forwards value unchanged.
        /// </summary>
        public double Volume
        {
            get
            {
                return GARVENEX_MEDIA_AudioInDevice_GetVolume(instance);
            }
            set
            {
                GARVENEX_MEDIA_AudioInDevice_SetVolume(instance, value);
            }
        }

        /// <summary>
        /// Read live on every access, so polling it gives a changing level rather than a stored
        /// one.
        /// </summary>
        public double CurrentPeakVolume
        {
            get
            {
                return GARVENEX_MEDIA_AudioInDevice_GetCurrentPeakVolume(instance);
            }
        }

        /// <summary>
        /// Works like State: both branches produce the same cast, so an unknown native code passes
        /// through as an unnamed MediaAPI value.
        /// </summary>
        public MediaAPI MediaAPI
        {
            get
            {
                int media = GARVENEX_MEDIA_AudioInDevice_GetMediaAPI(instance);
                if (media == (int)MediaAPI.UNKNOWN)
                    return MediaAPI.UNKNOWN;
                else
                    return (MediaAPI)media;
            }
        }

        public bool HasActiveSessions
        {
            get
            {
                return GARVENEX_MEDIA_AudioInDevice_HasActiveSessions(instance);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when native yields zero. A nonzero pointer is wrapped
        /// in a new AudioFormat on every call, so repeated calls give distinct objects.
        /// </summary>
        public AudioFormat FindBestFittingAudioFormat(int sampleRate, int bytesPerSample, int channels)
        {
            IntPtr ptr = GARVENEX_MEDIA_AudioInDevice_FindBestFittingAudioFormat(instance, sampleRate, bytesPerSample, channels);
            if (ptr != global::System.IntPtr.Zero)
            {
                return new AudioFormat(ptr);
            }
            return null;
        }

        /// <summary>
        /// List controls and debug output show the device Name, which costs one native call for
        /// each ToString.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
