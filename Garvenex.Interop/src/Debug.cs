/*
 * Sends text to native debug output through two static wrappers that pass the string as UTF-16 and
 * return the library's boolean result. The constructor only wraps a handle, and neither static
 * method touches it.
 */
using Garvenex;
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
	public class Debug : BaseObject
	{
		[DllImport("garvenex.dll", CallingConvention =
								CallingConvention.StdCall)]
		protected extern static bool GARVENEX_DEBUG_OutputDebugString([MarshalAs(UnmanagedType.LPWStr)] string sComponent);

		[DllImport("garvenex.dll", CallingConvention =
								CallingConvention.StdCall)]
		protected extern static bool GARVENEX_DEBUG_WriteLine([MarshalAs(UnmanagedType.LPWStr)] string sComponent);

		public Debug(IntPtr instance) : base(instance)
		{
		}

		public static bool OutputDebugString(string sComponent)
		{
			return GARVENEX_DEBUG_OutputDebugString(sComponent);
		}

		public static bool WriteLine(string sComponent)
		{
			return GARVENEX_DEBUG_WriteLine(sComponent);
		}
	}
}
