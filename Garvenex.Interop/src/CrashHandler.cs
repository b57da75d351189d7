/*
 * Registers the native crash handler with a crash log path, an application name and a version, all
 * passed as UTF-16 strings. The private constructor blocks instances, which leaves static init as
 * the class's entry point.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class CrashHandler : BaseObject
    {
        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern private IntPtr GARVENEX_initializeCrashhandler([MarshalAs(UnmanagedType.LPWStr)] string sTargetCrashfilePath, [MarshalAs(UnmanagedType.LPWStr)] string sApplicationName, [MarshalAs(UnmanagedType.LPWStr)] string sApplicationVersion);

        private CrashHandler() : base(IntPtr.Zero)
        {
        }

        public static void init(string crashlogFilePath, string applicationName, string applicationVersion)
        {
            GARVENEX_initializeCrashhandler(crashlogFilePath, applicationName, applicationVersion);
        }
    }
}
