/*
 * Creates a native string comparer of a numeric type through garvenex.dll and compares pairs of
 * managed strings with it. Both strings are marshalled as UTF-16 pointers to the native compare
 * call. CreateStringComparer returns null when no native comparer is produced.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class StringComparer : BaseObject
    {
        // Returns: BaseObject *
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr GARVENEX_StringComparer_CreateComparer(
            Int32 nComparerType);

        // Returns: Int32
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int GARVENEX_StringComparer_Compare(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string s1,
            [MarshalAs(UnmanagedType.LPWStr)] string s2);

        public StringComparer(IntPtr _Instance) : base(_Instance) { }

        public static StringComparer CreateStringComparer(int nComparerType)
        {
            IntPtr pObject = GARVENEX_StringComparer_CreateComparer(nComparerType);
            if (pObject == IntPtr.Zero)
            {
                return null;
            }

            return new StringComparer(pObject);
        }

        /// <summary>
        /// If either string is null the method returns 0, the same result as for equal strings, and
        /// native code is not called.
        /// </summary>
        public int CompareStrings(string s1, string s2)
        {
            if (s1 == null || s2 == null)
            {
                return 0;
            }

            return GARVENEX_StringComparer_Compare(Instance, s1, s2);
        }
    }
}
