/*
 * Builds a native zip-backed file system from a zip file's URI.
 */
using System;

using System.Runtime.InteropServices;

namespace Garvenex.FileSystems
{
	public class ZipFileSystem : FileSystem
	{
		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_FileSystem_CreateZipFileSystem( [MarshalAs(UnmanagedType.LPWStr)] string sUri );

		public ZipFileSystem( Uri zipFileUri )
			: base(IntPtr.Zero)
		{
			// A null zipFileUri throws NullReferenceException before the native call.
			instance = GARVENEX_FileSystem_CreateZipFileSystem( zipFileUri.ToString() );
		}
	}
}
