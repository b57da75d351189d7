/*
 * Holds the native library name that every DllImport in these wrappers loads.
 */
namespace Portal
{
    class GlobalDefines
    {
        public const string DllName = "portal.dll";

    }
}
