/*
 * Wraps a native audio-input mixer handle and exposes its name and lines as managed objects. The
 * constructor asks for the line count, then fetches each line handle by index and wraps it in an
 * AudioInDeviceMixerLine. The list is therefore a snapshot built once, while Name queries the
 * native mixer on every read.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Garvenex.Media
{
    public class AudioInDeviceMixer : BaseObject
    {
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioInDeviceMixer_GetName(IntPtr device);
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_MEDIA_AudioInDeviceMixer_GetLineCount(IntPtr device);
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MEDIA_AudioInDeviceMixer_GetLine(IntPtr device, int index);

        /// <summary>
        /// Filled by the constructor in index order, so element i wraps native line i.
        /// </summary>
        private List<AudioInDeviceMixerLine> mixerLines = new List<AudioInDeviceMixerLine>();

        public AudioInDeviceMixer(IntPtr mixer) : base(mixer)
        {
            // The count is read only once, and a zero or negative count leaves the list empty.
            int nCount = GARVENEX_MEDIA_AudioInDeviceMixer_GetLineCount(instance);

            for (int i = 0; i < nCount; ++i)
            {
                IntPtr lineInstance = GARVENEX_MEDIA_AudioInDeviceMixer_GetLine(instance, i);
                mixerLines.Add(new AudioInDeviceMixerLine(lineInstance));
            }
        }

        public string Name
        {
            get
            {
                return new String(GARVENEX_MEDIA_AudioInDeviceMixer_GetName(instance)).ToString();
            }
        }

        public List<AudioInDeviceMixerLine> MixerLines
        {
            get
            {
                return mixerLines;
            }

            set
            {
                // Replacing the list changes only what this object returns; no native call is
                // made.
                mixerLines = value;
            }
        }
    }
}
