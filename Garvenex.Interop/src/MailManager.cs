/*
 * Offers static entry points for mail. IsMailerAvailable reports the library's answer, and
 * CreateMail returns a new Mail, or null when the library gives back a zero pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class MailManager : BaseObject
    {
        #region "IMail"

        [DllImport("garvenex.dll", EntryPoint = "GARVENEX_CreateMail", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_CreateMail();

        [DllImport("garvenex.dll", EntryPoint = "GARVENEX_IsMailerAvailable", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern Boolean GARVENEX_IsMailerAvailable();

        #endregion

        #region "Constructors / destructors"

        /// <summary>
        /// Private and given a zero pointer, so code outside the class cannot create one and only
        /// the static methods are used.
        /// </summary>
        private MailManager()
            : base(IntPtr.Zero)
        {
        }

        #endregion

        #region "Member Functions"

        public static Boolean IsMailerAvailable()
        {
            return GARVENEX_IsMailerAvailable();
        }

        public static Mail CreateMail()
        {
            IntPtr instance = GARVENEX_CreateMail();
            // Returns null instead of throwing, so callers check the result before use.
            if (instance == IntPtr.Zero)
                return null;
            return new Mail(instance);
        }

        #endregion

    }
}
