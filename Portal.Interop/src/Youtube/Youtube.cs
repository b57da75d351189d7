/*
 * Uploads a video through a native YouTube portal handle, marshalling the tag list by hand as an
 * array of native string pointers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace Portal.Youtube
{
    public class Youtube : Portal
    {
        public Youtube(IntPtr instance) : base(instance)
        {
        }
        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_Youtube_uploadVideo(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] String pFileUri,
            [MarshalAs(UnmanagedType.LPWStr)] String pMessage,
            [MarshalAs(UnmanagedType.LPWStr)] String pDescription,
            IntPtr[] ppTags,
		    int nTagCount
        );

        public Video uploadVideo(Garvenex.Uri fileURI, String sMessage, String sDescription, List<String> aTags)
        {
            // Each tag is copied into CoTaskMem as UTF-16, so tags ["a","b"] give two pointers and
            // a count of 2. aTags must not be null, because its Count is read first.
            IntPtr[] tags = new IntPtr[aTags.Count];
            for (int i = 0; i < aTags.Count; i++)
            {
                tags[i] = Marshal.StringToCoTaskMemUni(aTags[i]);
            }


            IntPtr retVal = PORTAL_Youtube_uploadVideo(this.Instance, fileURI.ToString(), sMessage, sDescription, tags, tags.Length);

            // The copies are freed only after the native call returns, because the native side
            // receives only the pointers.
            for (int i = 0; i < tags.Length; i++)
                Marshal.FreeCoTaskMem(tags[i]);

            // Unlike the Facebook calls, a zero handle yields null rather than an exception.
            if (retVal != IntPtr.Zero)
                return new Video(retVal);
            else
                return null;
        }
    }

}
