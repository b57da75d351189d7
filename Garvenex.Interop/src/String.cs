/*
 * Copies the text of a native string object into a managed string once, at construction, and then
 * calls Dispose. After that, ToString returns the cached copy without any further native call. A
 * zero handle gives an empty string.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class String : BaseObject
    {
        string m_sValue;

        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern IntPtr GARVENEX_getString(IntPtr instance);

        public static string getString(IntPtr instance)
        {
            using (String value = new String(instance))
            {
                return value.ToString();
            }
        }

        public String(IntPtr instance) : base(instance)
        {
            if (instance == IntPtr.Zero)
            {
                m_sValue = string.Empty;
                return;
            }

            IntPtr pString = GARVENEX_getString(instance);
            m_sValue = Marshal.PtrToStringUni(pString);
            Dispose();
        }

        public override string ToString()
        {
            return m_sValue;
        }
    }
}
