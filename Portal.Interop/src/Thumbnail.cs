/*
 * Wraps a native thumbnail handle and reads its URI, width, height and MIME type from portal.dll
 * on each call. The two string getters release the native copy after converting it.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    public class Thumbnail : Garvenex.BaseObject
    {
		public Thumbnail(IntPtr _Instance): base(_Instance)
        {
        }
		
		[DllImport(GlobalDefines.DllName)]
		protected static extern IntPtr PORTAL_ThumbnailGetURI(IntPtr instance);
		public string GetURI() {
			return Utils.getStringFromIntPtr( PORTAL_ThumbnailGetURI(Instance));
		}

		[DllImport(GlobalDefines.DllName )]
		protected static extern int PORTAL_ThumbnailGetWidth(IntPtr instance);
		public int GetWidth() {
			// Width and height come back as plain ints with no conversion.
			return PORTAL_ThumbnailGetWidth(Instance);
		}

		[DllImport(GlobalDefines.DllName )]
		protected static extern int PORTAL_ThumbnailGetHeight(IntPtr instance);
		public int GetHeight() {
			return PORTAL_ThumbnailGetHeight(Instance);
		}
		
		[DllImport(GlobalDefines.DllName )]
		protected static extern IntPtr PORTAL_ThumbnailGetMimeType(IntPtr instance);

		public string GetMimeType() {
			return Utils.getStringFromIntPtr( PORTAL_ThumbnailGetMimeType(Instance));
		}
    }
}
