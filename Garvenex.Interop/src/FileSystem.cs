/*
 * Wraps a native file system handle and creates the objects used to browse it: a root URI
 * enumeration, folder content cursors, single file objects, and a copy between URIs. Each call
 * sends the file system handle, and URIs cross as their ToString text in UTF-16.
 */
using Garvenex;
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
	public class FileSystem : BaseObject
	{
		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall)]
		protected extern static IntPtr GARVENEX_FileSystem_CopyFile(IntPtr pSrcFileSystem, [MarshalAs(UnmanagedType.LPWStr)] string pSrcUri, [MarshalAs(UnmanagedType.LPWStr)] string sDstUri);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall)]
		protected extern static IntPtr GARVENEX_FileSystemCreateRootURIEnum(IntPtr pFileSystem);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall)]
		protected extern static IntPtr GARVENEX_FileSystemRootURIGetNext(IntPtr pFileSystem, IntPtr pEnum);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall)]
		protected extern static IntPtr GARVENEX_FileSystemCreateFolderContentsCursor(IntPtr pFileSystem, [MarshalAs(UnmanagedType.LPWStr)] string sUri);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall)]
		protected extern static IntPtr GARVENEX_FileSystemCreateVirtualFolderContentsCursor(IntPtr pFileSystem, [MarshalAs(UnmanagedType.LPWStr)] string sUri);

        [DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall)]
        protected extern static IntPtr GARVENEX_FileSystemCreateFileObject(IntPtr pFileSystem, [MarshalAs(UnmanagedType.LPWStr)] string sUri);

		public FileSystem(IntPtr _Instance) : base(_Instance)
        {
        }

		/// <summary>
		/// A zero handle yields null; otherwise an Enum is returned, and GetNext reads items from
		/// it.
		/// </summary>
		public Enum CreateRootURIEnum()
		{
			IntPtr pEnumInstance = GARVENEX_FileSystemCreateRootURIEnum(instance);
			if (pEnumInstance == IntPtr.Zero) return null;
			return new Enum(pEnumInstance);
		}

		/// <summary>
		/// Passes both this handle and the enumeration's handle, and a null string from the library
		/// gives null. A null myEnum throws NullReferenceException before the native call.
		/// </summary>
		public Uri GetNext(Enum myEnum)
		{
			string sUri = Utils.getStringFromIntPtr(GARVENEX_FileSystemRootURIGetNext(instance, myEnum.Instance));
			return sUri == null ? null : new Uri(sUri);
		}

		/// <summary>
		/// A null uri returns null without a native call. Unlike CreateRootURIEnum, the returned
		/// handle is wrapped without a zero check, so the cursor may hold IntPtr.Zero.
		/// </summary>
		public FileObjectCursor CreateFolderContentsCursor(Uri uri)
		{
			if (uri == null) return null;
			IntPtr pFileObjectEnum = GARVENEX_FileSystemCreateFolderContentsCursor(instance, uri.ToString());
			return new FileObjectCursor(pFileObjectEnum);
		}

		public FileObjectCursor CreateVirtualFolderContentsCursor(Uri uri)
		{
            if (uri == null) return null;
			IntPtr pFileObjectEnum = GARVENEX_FileSystemCreateVirtualFolderContentsCursor(instance, uri.ToString());
			return new FileObjectCursor(pFileObjectEnum);
		}

        /// <summary>
        /// Follows the cursor factories: a null uri gives null, and the handle is wrapped as
        /// returned.
        /// </summary>
        public FileObject CreateFileObject(Uri uri)
        {
            if (uri == null) return null;
            IntPtr pFileObject = GARVENEX_FileSystemCreateFileObject(instance, uri.ToString());
            return new FileObject(pFileObject);
        }

		/// <summary>
		/// A null srcUri or dstUri throws NullReferenceException from ToString before anything
		/// reaches the library.
		/// </summary>
		public void CopyFile(Uri srcUri, Uri dstUri)
		{
			GARVENEX_FileSystem_CopyFile(Instance, srcUri.ToString(), dstUri.ToString());
		}
	}
}
