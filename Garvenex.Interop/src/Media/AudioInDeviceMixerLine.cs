/*
 * Wraps one native mixer line handle and maps its name, volume and mute state onto properties.
 * Nothing is cached: each getter calls the native library and each setter forwards its value at
 * once, so reads show the current native state. The mute flag crosses the boundary as an int.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex.Media
{
    public class AudioInDeviceMixerLine : BaseObject
    {
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioInDeviceMixerLine_GetName(IntPtr mixerLine);
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void GARVENEX_MEDIA_AudioInDeviceMixerLine_SetMuted(IntPtr mixerLine, int nMuted);
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_MEDIA_AudioInDeviceMixerLine_IsMuted(IntPtr mixerLine);
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void GARVENEX_MEDIA_AudioInDeviceMixerLine_SetVolume(IntPtr mixerLine, double fVolume);
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern double GARVENEX_MEDIA_AudioInDeviceMixerLine_GetVolume(IntPtr mixerLine);

        public AudioInDeviceMixerLine(IntPtr mixerLine) : base(mixerLine)
        {

        }

        public string Name
        {
            get
            {
                return new String(GARVENEX_MEDIA_AudioInDeviceMixerLine_GetName(instance)).ToString();
            }
        }

        /// <summary>
        /// The double passes through unchanged in both directions, and this wrapper applies no
        /// clamping or scaling.
        /// </summary>
        public double Volume
        {
            get
            {
                return GARVENEX_MEDIA_AudioInDeviceMixerLine_GetVolume(instance);
            }
            set
            {
                GARVENEX_MEDIA_AudioInDeviceMixerLine_SetVolume(instance, value);
            }
        }

        /// <summary>
        /// Enabled is the inverse of mute. It reads true only when IsMuted returns 0, so 1 or any
        /// other nonzero value reads as false. Setting true sends 0 to SetMuted, and setting false
        /// sends 1.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return GARVENEX_MEDIA_AudioInDeviceMixerLine_IsMuted(instance) == 0;
            }
            set
            {
                GARVENEX_MEDIA_AudioInDeviceMixerLine_SetMuted(instance, value ? 0 : 1);
            }
        }
    }
}
