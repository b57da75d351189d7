/*
 * Holds a native pointer and releases it through an exported release function, from Dispose or the
 * finalizer. Subclasses set the protected pointer themselves and override Dispose to call their
 * own release entry point.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class GarvenexBase : IDisposable
    {
        /// Return Type: void
        ///pBase: ISystem*
        [DllImportAttribute("garvenex_d.dll", EntryPoint = "GARVENEX_IBase_Release", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void GARVENEX_IBase_Release(global::System.IntPtr pBase);

        /// <summary>
        /// Dispose is virtual, so the finalizer runs the subclass's own release.
        /// </summary>
        ~GarvenexBase()
        {
            this.Dispose();
        }

        /// <summary>
        /// Dispose of this object
        /// </summary>
        public virtual void Dispose()
        {
            if (this.instance != IntPtr.Zero)
            {
                GARVENEX_IBase_Release(this.instance);
            }
            // Zeroing the pointer makes a second Dispose, such as an explicit call followed by
            // finalization, skip the native release.
            this.instance = IntPtr.Zero;
        }

        /// <summary>
        /// Native pointer
        /// </summary>
        protected IntPtr instance = IntPtr.Zero;
    }
}
