/*
 * Base wrapper for a native handle: it stores the pointer, releases it through the library on
 * Dispose or finalization when it owns it, and compares wrappers by handle.
 */
using System.Runtime.InteropServices;
using System;
using System.Runtime.CompilerServices;

namespace Garvenex
{
	public class BaseObject : IDisposable
	{
		[DllImport("garvenex.dll", EntryPoint = "GARVENEX_IBase_Release", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
		static extern private void GARVENEX_IBase_Release(IntPtr pBase);

		public bool OwnsInstance { get; set; /* default = true */ }
		public bool IgnoreDefaultDestructorWarnings { get; set; /* default = false */ }

		~BaseObject()
		{
			if (OwnsInstance) {
				Dispose();
			}
		}

		/// <summary>
		/// Compares handles, not references. A null side counts as equal to a wrapper whose handle
		/// is zero, so a disposed object == null is true, and two nulls are equal.
		/// </summary>
		public static bool operator ==(BaseObject first, BaseObject second)
		{
			Type baseObjectType = typeof(BaseObject);
			bool bFirstIsBaseObject = baseObjectType.IsInstanceOfType(first);
			bool bSecondIsBaseObject = baseObjectType.IsInstanceOfType(second);

			if (bFirstIsBaseObject && bSecondIsBaseObject) {
				return first.Instance == second.Instance;
			}
			else if (bFirstIsBaseObject) {
				return first.Instance == IntPtr.Zero;
			}
			else if (bSecondIsBaseObject) {
				return second.Instance == IntPtr.Zero;
			}

			return true;
		}

		public static bool operator !=(BaseObject first, BaseObject second)
		{
			return !(first == second);
		}

		public BaseObject(IntPtr _Instance)
		{
			IgnoreDefaultDestructorWarnings = false;
			OwnsInstance = true;
			instance = _Instance;
		}

		/// <summary>
		/// Locked on this object, so concurrent calls release the handle at most once; the handle
		/// is zeroed even when it is not owned, which turns later calls into no-ops.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void DisposeInstance()
		{
			if (OwnsInstance && instance != IntPtr.Zero) {
				GARVENEX_IBase_Release(instance);
			}

			instance = IntPtr.Zero;
		}

		public virtual void Dispose()
		{
			DisposeInstance();

			GC.SuppressFinalize(this);
		}

		public IntPtr Instance {
			get {
				return instance;
			}
		}

		protected IntPtr instance = IntPtr.Zero;
	}
}
