/*
 * Converts UTF-16 strings returned by portal.dll into managed strings and then releases the native
 * memory.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    public static class Utils
    {
		[DllImport(GlobalDefines.DllName)]
		private static extern void PORTAL_ReleaseString(IntPtr pObject);

        public static String getStringFromIntPtr(IntPtr p)
        {
            String result = Marshal.PtrToStringUni(p);
			// The release must come after the copy, because the pointer is no longer valid once
			// released.
			PORTAL_ReleaseString(p);

            return result;
        }
    }
}
