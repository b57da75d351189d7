/*
 * Exposes the system's audio input devices as a live, index-based collection. Count, the indexer
 * and the two default-device properties each go straight to a garvenex.dll export, and any nonzero
 * handle is wrapped in a new AudioInDevice. No list is held, so each read reflects the native
 * state at that moment, and repeated reads return distinct wrapper objects for the same device.
 */
using System;

namespace Garvenex.Media
{
    public class AudioInDevices 
    {
        #region Extern true calls to Managed C++

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_System_GetAudioInDeviceCount", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern int GARVENEX_MEDIA_GetAudioInDeviceCount();

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_System_GetAudioInSystemDefault", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_GetAudioInSystemDefault();

        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_System_GetAudioIn", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_GetAudioIn(int index);
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", EntryPoint = "GARVENEX_MEDIA_System_GetAudioInLoopBackDefault", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_System_GetAudioInLoopBackDefault();

        #endregion

        /// <summary>
        /// Read from native on each access. Nothing ties a Count value to later indexer calls, so
        /// the two reads can disagree if the device set changes in between.
        /// </summary>
        public int Count
        {
            get{return GARVENEX_MEDIA_GetAudioInDeviceCount();}
            
        }
        
        /// <summary>
        /// The index is passed to native without a range check. A zero handle from native comes
        /// back as null rather than as an exception.
        /// </summary>
        public AudioInDevice this[int index]
        {
            get
            {
                IntPtr ptr = GARVENEX_MEDIA_GetAudioIn(index);
                if (ptr != global::System.IntPtr.Zero)
                {
                    return new AudioInDevice(ptr);
                }
                return null;
            }
        }

        /// <summary>
        /// Null when native reports no default input device handle (zero); otherwise a fresh
        /// wrapper on every read.
        /// </summary>
        public AudioInDevice SystemDefault
        {
            get
            {
                IntPtr ptr = GARVENEX_MEDIA_GetAudioInSystemDefault();
                if (ptr != global::System.IntPtr.Zero)
                {
                    return new AudioInDevice(ptr);
                }
                return null;
            }
        }

        /// <summary>
        /// Uses a separate export from SystemDefault and also maps a zero handle to null.
        /// </summary>
        public AudioInDevice DefaultLoopBackDevice
        {
            get
            {
                IntPtr ptr = GARVENEX_MEDIA_System_GetAudioInLoopBackDefault();
                if (ptr != global::System.IntPtr.Zero)
                {
                    return new AudioInDevice(ptr);
                }
                return null;
            }
        }
    }
}
