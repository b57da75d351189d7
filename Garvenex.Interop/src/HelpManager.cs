/*
 * Gets a native help manager at construction and creates Help objects from URIs. CreateHelp passes
 * the URI's text to native code, wraps a nonzero result in a Help that then owns it, and returns
 * null for zero. Disposing the manager releases only its own pointer, so each Help it created must
 * be disposed separately.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class HelpManager : GarvenexBase
    {
        protected const string DllName = "garvenex.dll";

        /// Return Type: IHelpManager*
        [DllImportAttribute(DllName, EntryPoint = "GARVENEX_getIHelpManager", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern global::System.IntPtr GARVENEX_getIHelpManager();

        /// Return Type: IHelp*
        ///pHelpManager: IHelpManager*
        ///sUri: wchar_t*
        [DllImportAttribute(DllName, EntryPoint = "GARVENEX_IHELPMANAGER_CreateHelp", ExactSpelling = true)]
        private static extern global::System.IntPtr GARVENEX_IHELPMANAGER_CreateHelp(global::System.IntPtr pHelpManager, [MarshalAsAttribute(UnmanagedType.LPWStr)] string sUri);

        /// Return Type: void
        ///pHelpManager: IHelpManager*
        [DllImportAttribute(DllName, EntryPoint = "GARVENEX_IHELPMANAGER_Release", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern void GARVENEX_IHELPMANAGER_Release(global::System.IntPtr pHelpManager);

        public HelpManager()
        {
            this.instance = GARVENEX_getIHelpManager();
        }

        public Help CreateHelp(Uri uri)
        {
            // A null uri throws here before any native call, and the URI is passed in its ToString
            // form.
            IntPtr HelpInstance = GARVENEX_IHELPMANAGER_CreateHelp(this.instance, uri.ToString());

            if (HelpInstance != IntPtr.Zero)
            {
                return new Help(HelpInstance);
            }
            else
            {
                // A zero pointer means no help object was created, so callers must check for null.
                return null;
            }
        }

        override public void Dispose()
        {
            if (this.instance != IntPtr.Zero)
            {
                // Releases through the manager-specific entry point, and any Help objects created
                // earlier are left alive.
                GARVENEX_IHELPMANAGER_Release(this.instance);
            }
            this.instance = IntPtr.Zero;
        }
    }

}
