/*
 * Adds a video upload call to the Portal wrapper. It passes the file URI, message and description
 * to portal.dll as wide strings.
 */
using System;
using System.Runtime.InteropServices;

using Portal.Classes;

namespace Portal.Dailymotion
{
    public class Dailymotion : Portal
    {
		#region P/Invoke

		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern int PORTAL_Dailymotion_uploadVideo(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]string pFileUri, [MarshalAs(UnmanagedType.LPWStr)]string pMessage, [MarshalAs(UnmanagedType.LPWStr)]string pDescription);

        #endregion

        #region Constructor
		public Dailymotion(IntPtr instance) : base(instance) { }
		#endregion
        #region Interface

		public bool uploadVideo(Garvenex.Uri fileURI, string sMessage, string sDescription)
		{
			// Only a native result equal to Types.PORTAL_TRUE counts as success; any other value
			// gives false. fileURI must not be null, since ToString is called on it.
			return PORTAL_Dailymotion_uploadVideo( Instance, fileURI.ToString(), sMessage, sDescription ) == Types.PORTAL_TRUE;
		}
		#endregion
    }
}
