/*
 * Wraps a native file or folder item and exposes its properties through one native call per
 * getter, each passing the stored handle. String results are read from the pointers the library
 * returns. The URI getters build a Uri from that text and return null when no string comes back.
 * FileObjectCursor adds attribute bits and child cursors on top of these getters.
 */
using Garvenex;
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
	public class FileObject : BaseObject
    {
		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall, ExactSpelling = true)]
		protected extern static int GARVENEX_FileObjectGetType(IntPtr pFileObject);

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall,
						ExactSpelling = true)]
		protected extern static bool GARVENEX_FileObjectIsFile(IntPtr pFileObject);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall, ExactSpelling = true)]
		protected extern static bool GARVENEX_FileObjectIsFolder(IntPtr pFileObject);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall, ExactSpelling = true)]
		protected extern static bool GARVENEX_FileObjectMightContainFolders(IntPtr pFileObject);

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall,
						ExactSpelling = true)]
		protected extern static bool GARVENEX_FileObjectMightContainNonVirtualItems(IntPtr pFileObject);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall, ExactSpelling = true)]
		protected extern static IntPtr GARVENEX_FileObjectGetName(IntPtr pFileObject);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall, ExactSpelling = true)]
		protected extern static Int64 GARVENEX_FileObjectGetModifiedTimeMicros(IntPtr pFileObject);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall, ExactSpelling = true)]
		protected extern static Int64 GARVENEX_FileObjectGetCreatedTimeMicros(IntPtr pFileObject);

        [DllImport("garvenex.dll", CallingConvention =
                        CallingConvention.StdCall, ExactSpelling = true)]
        protected extern static IntPtr GARVENEX_FileObjectGetURI(IntPtr pFileObject);

        [DllImport("garvenex.dll", CallingConvention =
                        CallingConvention.StdCall, ExactSpelling = true)]
        protected extern static IntPtr GARVENEX_FileObjectGetIconURI(IntPtr pFileObject, int bOpen);

        public FileObject(IntPtr _Instance) : base(_Instance)
        {
        }

		/// <summary>
		/// Returns the library's raw integer type code unchanged.
		/// </summary>
		public int GetFileType()
		{
			return GARVENEX_FileObjectGetType(instance);
		}

		public bool IsFile()
		{
			return GARVENEX_FileObjectIsFile(instance);
		}

		public bool IsFolder()
		{
			return GARVENEX_FileObjectIsFolder(instance);
		}

		public bool MightContainFolders()
		{
			return GARVENEX_FileObjectMightContainFolders(instance);
		}

		public bool MightContainNonVirtualItems()
		{
			return GARVENEX_FileObjectMightContainNonVirtualItems(instance);
		}

		/// <summary>
		/// The name is read from the pointer the library returns; whatever Utils yields for it,
		/// including null, is returned as is.
		/// </summary>
		public string GetName()
		{
			return Utils.getStringFromIntPtr(GARVENEX_FileObjectGetName(instance));
		}

		/// <summary>
		/// Returns the raw 64-bit microsecond count from the library; no conversion to DateTime is
		/// done here, and the created time below works the same way.
		/// </summary>
		public Int64 GetModifiedTimeMicros()
        {
			return GARVENEX_FileObjectGetModifiedTimeMicros(instance);
		}

		public Int64 GetCreatedTimeMicros()
		{
			return GARVENEX_FileObjectGetCreatedTimeMicros(instance);
		}

        /// <summary>
        /// A string that is not a valid absolute URI makes the Uri constructor throw
        /// UriFormatException.
        /// </summary>
        public Uri GetURI()
        {
            string sUri = Utils.getStringFromIntPtr(GARVENEX_FileObjectGetURI(instance));
            return sUri == null ? null : new Uri(sUri);
        }

        /// <summary>
        /// The flag crosses as an int rather than a marshalled bool, so true becomes 1. The call
        /// uses the Instance property, which returns the same handle field.
        /// </summary>
        public Uri GetIconURI(bool bOpen)
        {
            string sUri = Utils.getStringFromIntPtr(GARVENEX_FileObjectGetIconURI(Instance, bOpen ? 1 : 0));
            return sUri == null ? null : new Uri(sUri);
		}
    }
}
