/*
 * Wraps a native help pointer handed in by the caller, such as HelpManager.CreateHelp, and shows
 * topics through it. Once constructed, this object owns the pointer and Dispose releases it.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class Help : GarvenexBase 
    {
        protected const string DllName = "garvenex.dll";

        /// Return Type: int
        ///pHelp: IHelp*
        ///sTopic: wchar_t*
        [DllImportAttribute(DllName, EntryPoint = "GARVENEX_IHELP_ShowTopic", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_IHELP_ShowTopic(global::System.IntPtr pHelp, [MarshalAsAttribute(UnmanagedType.LPWStr)] string sTopic);

        /// Return Type: void
        ///pHelp: IHelp*
        [DllImportAttribute(DllName, EntryPoint = "GARVENEX_IHELP_Release", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern void GARVENEX_IHELP_Release(global::System.IntPtr pHelp);

        /// <summary>
        /// The pointer is stored as given, and a zero pointer is accepted.
        /// </summary>
        public Help(IntPtr HelpInstance)
        {
            this.instance = HelpInstance;
        }

        public void ShowTopic(string sTopic)
        {
            // The topic is marshalled as a null-terminated wide string, and the int returned by
            // the native call is discarded.
            GARVENEX_IHELP_ShowTopic(this.instance, sTopic);
        }

        override public void Dispose()
        {
            if (this.instance != IntPtr.Zero)
            {
                // Uses the help-specific release rather than the base one.
                GARVENEX_IHELP_Release(this.instance);
            }
            this.instance = IntPtr.Zero;
        }
    }
}
