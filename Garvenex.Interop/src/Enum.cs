/*
 * Wraps a native enumeration handle; HasMore asks the library whether further items remain.
 * FileSystem.CreateRootURIEnum returns these.
 */
using Garvenex;
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
	public class Enum : BaseObject
    {
		[DllImport("garvenex.dll", CallingConvention =
						CallingConvention.StdCall, ExactSpelling = true)]
		protected extern static bool GARVENEX_EnumHasMore(IntPtr pEnum);

		public Enum(IntPtr _Instance) : base(_Instance)
        {
        }

		public bool HasMore()
		{
			return GARVENEX_EnumHasMore(instance);
		}
	}
}
