/*
 * Wraps a native Win32 file system handle and converts URIs into file URIs through it. The
 * constructor stores the handle in the inherited instance field, and ToFileUri reads it back
 * through Instance, so conversion works only on a successfully built object.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex.FileSystems
{
	public class FileSystemWin32 : FileSystem
	{
		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_FileSystemCreateWin32();

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_FileSystemWin32toFileURI( IntPtr pFileSystem, [MarshalAs(UnmanagedType.LPWStr)] string sUri );

		public FileSystemWin32()
			: base( IntPtr.Zero )
		{
			// The base is given a zero handle, and the real handle is assigned here. A zero result
			// throws, so a constructed object always holds a non-zero handle.
			instance = GARVENEX_FileSystemCreateWin32();
			if( instance == IntPtr.Zero )
			{
				throw new Exception( "Could not create garvenex::win32::CFileManager" );
			}
		}

		/// <summary>
		/// Returns null if the input is null, the native call yields a zero pointer, or string
		/// conversion gives null. Otherwise it parses the result, and new Uri throws
		/// UriFormatException on an invalid string.
		/// </summary>
		public Uri ToFileUri( Uri uri )
		{
			if( uri == null )
			{
				return null;
			}

			IntPtr pUri = GARVENEX_FileSystemWin32toFileURI( Instance, uri.ToString() );
			if( pUri == IntPtr.Zero )
			{
				return null;
			}

			string strUri = Utils.getStringFromIntPtr( pUri );
			if( strUri == null )
			{
				return null;
			}

			return new Uri( strUri );
		}
	}
}
