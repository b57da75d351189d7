/*
 * Adds a photo upload to the Portal wrapper. The URI string goes to portal.dll, and the native
 * response handle comes back as an HttpResponse.
 */
using System;
using System.Runtime.InteropServices;

using Portal.Classes;

namespace Portal.Ellavo
{
	public class Ellavo : Portal
	{
		#region P/Invoke
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr PORTAL_AshFormPost_uploadItem(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string uri);

		#endregion

		#region Constructor
		public Ellavo( IntPtr instance) : base( instance) {}
		#endregion

		#region Interface

		public HttpResponse UploadPhoto(string uri)
		{
			IntPtr result = PORTAL_AshFormPost_uploadItem(this.Instance, uri);
			// A zero pointer means no response object. That is raised as a PortalException rather
			// than returned as null.
			if (result == System.IntPtr.Zero)
				throw new PortalException( "could not upload photo" );
			return new HttpResponse(result);

		}
		#endregion
	}
}
