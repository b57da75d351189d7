/*
 * Wraps a native mail object so a message can be built and sent through garvenex.dll. An instance
 * comes from a pointer, such as the one MailManager.CreateMail returns. Subject, note, attachments
 * and recipients are then set one call at a time before Send. Each setter skips the native call
 * when its argument is null, leaving the native object as it was, whereas Clear and Send always
 * reach the library.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class Mail: BaseObject
    {
        #region "Interface IMail"

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_IMAIL_clear(IntPtr instance);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_IMAIL_setSubject(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string sSubject);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_IMAIL_setNote(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string sNote);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_IMAIL_addAttachmentFile(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string sAttachment);

        /// <summary>
        /// Takes the attachment as a URI string, alongside the plain file-path export above.
        /// </summary>
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_IMAIL_addAttachmentFileUri(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string sAttachmentUri);
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_IMAIL_addTORecipient(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string sRecipient);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_IMAIL_addCCRecipient(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string sRecipient);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_IMAIL_addBCCRecipient(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string sRecipient);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_IMAIL_send(IntPtr instance);

        #endregion

        #region "Constructors / destructors"

        /// <summary>
        /// Stores the pointer as given; MailManager.CreateMail calls this only with a non-zero
        /// pointer.
        /// </summary>
        public Mail(IntPtr _instance)
            : base(_instance)
        {
        }

        #endregion

        #region "Member Functions"

        public void Clear()
        {
            GARVENEX_IMAIL_clear(Instance);
        }

        /// <summary>
        /// A null subject returns early without a native call; an empty string is still sent.
        /// </summary>
        public void SetSubject(string sSubject)
        {
            if (sSubject == null)
                return;

            GARVENEX_IMAIL_setSubject(Instance, sSubject);
        }

        public void SetNote(string sNote)
        {
            if (sNote == null)
                return;

            GARVENEX_IMAIL_setNote(Instance, sNote);
        }

        public void AddAttachmentFile(string sAttachment)
        {
            if (sAttachment == null)
                return;

            GARVENEX_IMAIL_addAttachmentFile(Instance, sAttachment);
        }

        /// <summary>
        /// Checks the Uri itself for null, then sends its ToString form through the URI export
        /// rather than the file-path one.
        /// </summary>
        public void AddAttachmentFile(Uri uri)
        {
            if (uri == null)
                return;

            GARVENEX_IMAIL_addAttachmentFileUri(Instance, uri.ToString());
        }

        /// <summary>
        /// Recipients go to three separate exports by kind. A null is skipped, and any other string
        /// is passed unchanged, with no splitting or checks here.
        /// </summary>
        public void AddTORecipient(string sRecipient)
        {
            if (sRecipient == null)
                return;

            GARVENEX_IMAIL_addTORecipient(Instance, sRecipient);
        }

        public void AddCCRecipient(string sRecipient)
        {
            if (sRecipient == null)
                return;

            GARVENEX_IMAIL_addCCRecipient(Instance, sRecipient);
        }

        public void AddBCCRecipient(string sRecipient)
        {
            if (sRecipient == null)
                return;

            GARVENEX_IMAIL_addBCCRecipient(Instance, sRecipient);
        }

        /// <summary>
        /// Any non-zero native result gives true and zero gives false; for example, both 1 and -1
        /// map to true.
        /// </summary>
        public bool Send()
        {
            return (GARVENEX_IMAIL_send(Instance) != 0);
        }

        #endregion
    }

}
