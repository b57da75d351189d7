/*
 * Gets a native system object from the library at construction and exposes its OS description and
 * processor count. Each query passes the stored pointer to a matching native entry point. Dispose
 * releases the pointer through the system-specific release function and clears it, so queries made
 * after Dispose pass a zero pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class GarvenexSystem : GarvenexBase 
    {
        protected const string DllName = "garvenex.dll";

        /// Return Type: ISystem*
        [DllImportAttribute(DllName, EntryPoint = "GARVENEX_getISystem", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern global::System.IntPtr GARVENEX_getISystem();

        /// Return Type: char*
        ///pSystem: ISystem*
        [DllImportAttribute(DllName, EntryPoint = "GARVENEX_ISYSTEM_GetOSDescription", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern global::System.IntPtr GARVENEX_ISYSTEM_GetOSDescription(global::System.IntPtr pSystem);

        /// Return Type: int
        ///pSystem: ISystem*
        [DllImportAttribute(DllName, EntryPoint = "GARVENEX_ISYSTEM_GetProcessorCount", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ISYSTEM_GetProcessorCount(global::System.IntPtr pSystem);

        /// Return Type: void
        ///pSystem: ISystem*
        [DllImportAttribute(DllName, EntryPoint = "GARVENEX_ISYSTEM_Release", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern void GARVENEX_ISYSTEM_Release(global::System.IntPtr pSystem);

        public GarvenexSystem()
        {
            // The returned pointer is not checked; if it is zero, Dispose later skips the release
            // call.
            this.instance = GARVENEX_getISystem();
        }

        public string GetOSDescription()
        {
            // The native result is read as a null-terminated UTF-16 string; a zero pointer gives
            // null.
            return Marshal.PtrToStringUni(GARVENEX_ISYSTEM_GetOSDescription(this.instance));
        }

        public int GetProcessorCount()
        {
            return GARVENEX_ISYSTEM_GetProcessorCount(this.instance);
        }

        /// <summary>
        /// Overrides the base release so the system-specific entry point is used, and does not call
        /// base.Dispose, so only one release happens per pointer.
        /// </summary>
        override public void Dispose()
        {
            if (this.instance != IntPtr.Zero)
            {
                GARVENEX_ISYSTEM_Release(this.instance);
            }
            this.instance = IntPtr.Zero;
        }
    }
}
