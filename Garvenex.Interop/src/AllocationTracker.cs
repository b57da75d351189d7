/*
 * Forwards native allocation and free notifications into the .NET garbage collector's
 * memory-pressure accounting. Init hands the library two static callbacks, and each reported byte
 * count is added to or removed from GC pressure. The singleton wraps no native handle, so
 * disposing it releases nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
	public class AllocationTracker : BaseObject
	{
		[DllImport("garvenex.dll")]
		private static extern int GARVENEX_AllocationTracker_Init([MarshalAs(UnmanagedType.FunctionPtr)] OnAllocFunc AddMemoryPressureCallbackPtr, [MarshalAs(UnmanagedType.FunctionPtr)] OnFreeFunc RemoveMemoryPressureCallbackPtr, IntPtr pUserData);

		private static AllocationTracker _instance = null;
		public static AllocationTracker Instance
		{
			get
			{
				if (_instance == null) {
					_instance = new AllocationTracker();
				}

				return _instance;
			}
		}

		private AllocationTracker() : base(IntPtr.Zero)
		{
		}

		public void Init()
		{
			GARVENEX_AllocationTracker_Init(m_OnAllocCallbackFunc, m_OnFreeCallbackFunc, IntPtr.Zero);
		}

		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
		delegate void OnAllocFunc(uint nValue, IntPtr pUserData);

		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
		delegate void OnFreeFunc(uint nValue, IntPtr pUserData);

		/// <summary>
		/// Held in a static field so the delegate stays reachable while native code may call it; a
		/// size of zero is skipped, and the free callback below follows the same rule.
		/// </summary>
		static OnAllocFunc m_OnAllocCallbackFunc = (uint nValue, IntPtr pUserData) =>
		{
			if (nValue > 0) {
				GC.AddMemoryPressure(nValue);
			}
		};

		static OnFreeFunc m_OnFreeCallbackFunc = (uint nValue, IntPtr pUserData) =>
		{
			if (nValue > 0) {
				GC.RemoveMemoryPressure(nValue);
			}
		};
	}
}
