/*
 * Walks the items of a folder: one native cursor is advanced with Next, and the inherited
 * FileObject getters are called with the cursor's own handle. Subfolder cursors and attribute
 * flags come from that same handle.
 */
using Garvenex;
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
	public class FileObjectCursor : FileObject
    {
		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall, ExactSpelling = true)]
		protected extern static bool GARVENEX_FileObjectCursorNext(IntPtr pCursor);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall, ExactSpelling = true)]
		protected extern static IntPtr GARVENEX_CreateSubFolderCursor(IntPtr pCursor);

		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall, ExactSpelling = true)]
		protected extern static int GARVENEX_FileObjectCursorGetAttributes(IntPtr pCursor);

		public FileObjectCursor(IntPtr _Instance) : base(_Instance)
        {
        }

		public bool Next()
		{
			return GARVENEX_FileObjectCursorNext(instance);
		}

		public FileObjectCursor CreateSubFolderCursor()
		{
			IntPtr pCursor = GARVENEX_CreateSubFolderCursor(instance);
			// A zero handle from the library gives null instead of a wrapper.
			if (pCursor == IntPtr.Zero) return null;
			return new FileObjectCursor(pCursor);
		}

		public int GetAttributes()
		{
			return GARVENEX_FileObjectCursorGetAttributes(instance);
		}

		/// <summary>
		/// Tests bit value 1 of the attributes, while IsReadOnly tests 2. Attributes of 3 make both
		/// true, and 2 makes only IsReadOnly true.
		/// </summary>
		public bool IsHidden()
		{
			return ((GetAttributes() & 1) == 1);
		}

		public bool IsReadOnly()
		{
			return ((GetAttributes() & 2) == 2);
		}
	}
}
