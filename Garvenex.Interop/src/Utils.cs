/*
 * Static helpers for garvenex.dll: copying and freeing native wide strings, converting the
 * library's integer timestamps to UTC DateTime values, and starting its global cleanup.
 */
using System.Runtime.InteropServices;
using System;
using System.Security.Cryptography;

namespace Garvenex
{
	public static class Utils
	{
		#region Interop Methods

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true)]
		static extern void GARVENEX_freeWideString(IntPtr pString);

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
		static extern void GARVENEX_CleanupGlobalInstances();

		#endregion

		public static string getStringFromIntPtr(IntPtr p)
		{
			if (p == IntPtr.Zero)
				return null;
			string s = Marshal.PtrToStringUni(p);
			// Frees the native buffer only after PtrToStringUni has copied it, so the pointer must
			// not be used again after this call.
			GARVENEX_freeWideString(p);
			return s;
		}

		/// <summary>
		/// Each input unit becomes 10000 ticks of 100 ns, which is one millisecond, and then the
		/// fixed offset is added. Example: 5 gives 50000 plus the offset before FromFileTimeUtc.
		/// </summary>
		public static DateTime getDateTimeFromGarvenexTime(long garvenexTimestamp)
		{
			long filetime100NS = garvenexTimestamp * 10000;
			filetime100NS += 94354848000000000;
			return DateTime.FromFileTimeUtc(filetime100NS);
		}

		public static void CleanupGlobalInstances()
		{
			GARVENEX_CleanupGlobalInstances();
		}
    }
}
