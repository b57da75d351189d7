/*
 * Wraps a native audio-format handle, which the constructor passes to BaseObject, and exposes its
 * sample rate, bits value and channel count as read-only integers. Each property calls into
 * garvenex.dll on every access, so nothing is cached on the managed side.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex.Media
{
	public class AudioFormat : BaseObject
	{
		#region Interop Methods

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
		protected static extern int GARVENEX_MEDIA_AudioFormat_GetSampleRate(IntPtr format);

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
		protected static extern int GARVENEX_MEDIA_AudioFormat_GetBits(IntPtr format);

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
		protected static extern int GARVENEX_MEDIA_AudioFormat_GetChannels(IntPtr format);

		#endregion
		public AudioFormat(IntPtr format) : base(format)
		{
		}

		#region properties
		public int SampleRate
		{
			get
			{
				return GARVENEX_MEDIA_AudioFormat_GetSampleRate(instance);
			}
		}

		/// <summary>
		/// Returns the result of the native GetBits call unchanged.
		/// </summary>
		public int BitRate
		{
			get
			{
				return GARVENEX_MEDIA_AudioFormat_GetBits(instance);
			}
		}

		public int Channels
		{
			get
			{
				return GARVENEX_MEDIA_AudioFormat_GetChannels(instance);
			}
		}
		#endregion
	}
}
