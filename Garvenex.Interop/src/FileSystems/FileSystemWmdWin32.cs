/*
 * Wraps a native file system handle created by its own factory call. It also exposes a static
 * registration call that needs no instance.
 */
using System;

using System.Runtime.InteropServices;

namespace Garvenex.FileSystems
{
	public class FileSystemWmdWin32 : FileSystem
	{
		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_FileSystemCreateWmdWin32();

		[DllImport( "garvenex.dll", CallingConvention = CallingConvention.StdCall )]
		protected static extern int GARVENEX_FileSystemRegisterWmdWin32ToFileSystemManager();

		public FileSystemWmdWin32()
			: base( IntPtr.Zero )
		{
			// A zero handle throws, so no object exists without a valid handle.
			instance = GARVENEX_FileSystemCreateWmdWin32();
			if( instance == IntPtr.Zero )
			{
				throw new Exception( "Could not create garvenex::filesystem::wmd::win32::IWMDFileSystem" );
			}
		}

		/// <summary>
		/// Returns true only when the native call returns exactly 1. Zero, 2 or any other value
		/// gives false.
		/// </summary>
		public static bool RegisterToFileSystemManager()
		{
			if( GARVENEX_FileSystemRegisterWmdWin32ToFileSystemManager() == 1 )
			{
				return true;
			}
			return false;
		}
	}
}
