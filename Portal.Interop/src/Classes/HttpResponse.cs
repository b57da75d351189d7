/*
 * Wraps a native HTTP response handle and returns its body text and status code from portal.dll.
 */
using System;
using System.Runtime.InteropServices;
using Garvenex;

namespace Portal.Classes
{
	public class HttpResponse : BaseObject
	{
		#region Constructor
		public HttpResponse(IntPtr _instance) : base(_instance) {}
		#endregion

		#region P/Invoke
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr PORTAL_HttpResponse_getResponseAsString(IntPtr instance);
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern int PORTAL_HttpResponse_getHttpStatusCode(IntPtr instance);

		#endregion

		#region Interface

		public string GetResponseAsString()
		{
			IntPtr result = PORTAL_HttpResponse_getResponseAsString(Instance);
			// A null native string becomes string.Empty here rather than null, so callers can use
			// the body without a null check.
			if (result == System.IntPtr.Zero)
				return string.Empty;
			return Utils.getStringFromIntPtr(result);
		}

		public int GetStatusCode()
		{
			// The code is returned exactly as the native int, with no checking.
			return PORTAL_HttpResponse_getHttpStatusCode(Instance);
		}
		#endregion
	}
}
