/*
 * Wraps a native value store from garvenex.dll. Static factories open an empty XML value store or
 * a store addressed by a Uri, and OpenSubStore opens a child store through an existing handle;
 * each returns null when the native open gives a zero handle, and otherwise a new wrapper. Store
 * and Load methods pass the handle, the value name and the value or default straight to the native
 * functions. LoadString and the name enumeration also copy and free returned native strings
 * through Utils.getStringFromIntPtr.
 */
using System.Runtime.InteropServices;
using System;

namespace Garvenex
{
	public class ValueStore : BaseObject
	{
		/// <summary>
		/// Cast to int for the native open calls. Read and Write are separate bits, and ReadWrite
		/// is 1 | 2 = 3. RegistryDisableWow64Redirect sits outside those bits and can be combined
		/// with them, for example ReadWrite | RegistryDisableWow64Redirect = 0x1003.
		/// </summary>
		public enum Access
		{
			Read						= 1,
			Write						= 2,
			ReadWrite					= 3,
			RegistryDisableWow64Redirect= 0x1000
		}	

		#region Interop Methods

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_OpenEmptyXmlValueStore();


		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_OpenValueStore([MarshalAs(UnmanagedType.LPWStr)] string sURI, int access);


		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_OpenSubValueStore(IntPtr valuestore, [MarshalAs(UnmanagedType.LPWStr)] string sName, int access);


		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern void GARVENEX_ValueStoreStoreString(IntPtr pValueStore, [MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sValue);


		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern void GARVENEX_ValueStoreStoreInt(IntPtr pValueStore, [MarshalAs(UnmanagedType.LPWStr)] string sName, int nValue);


		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern void GARVENEX_ValueStoreStoreDouble(IntPtr pValueStore, [MarshalAs(UnmanagedType.LPWStr)] string sName, double fValue);


		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern void GARVENEX_ValueStoreStoreBool(IntPtr pValueStore, [MarshalAs(UnmanagedType.LPWStr)] string sName, bool bValue);


		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_ValueStoreLoadString(IntPtr pValueStore, [MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sDefault);

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_ValueStoreLoadInt(IntPtr pValueStore, [MarshalAs(UnmanagedType.LPWStr)] string sName, int defValue);

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern double GARVENEX_ValueStoreLoadDouble(IntPtr pValueStore, [MarshalAs(UnmanagedType.LPWStr)] string sName, double defValue);

		/// <summary>
		/// Takes a bool default but returns an int, which LoadBool converts.
		/// </summary>
		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_ValueStoreLoadBool(IntPtr pValueStore, [MarshalAs(UnmanagedType.LPWStr)] string sName, bool defValue);


		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_ValueStoreGetValueNameEnum(IntPtr pValueStore);

		[DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_ValueStoreGetValueNameEnumGetNext(IntPtr pValueStoreEnum);

		#endregion

		#region static methods
		public static ValueStore CreateEmptyXmlValueStore()
        {
			IntPtr pValueStore = GARVENEX_OpenEmptyXmlValueStore();
			if (pValueStore == IntPtr.Zero)
				return null;
			return new Garvenex.ValueStore(pValueStore);
		}

		/// <summary>
		/// The Uri is passed as its ToString text, so a Uri without a handle is opened as "". A
		/// null uri throws NullReferenceException. Combined Access bits reach the native call
		/// unchanged through the int cast.
		/// </summary>
		public static ValueStore CreateValueStore(Garvenex.Uri uri, ValueStore.Access access)
        {
			IntPtr pInstance = GARVENEX_OpenValueStore(uri.ToString(), (int)access);
			if (pInstance == IntPtr.Zero)
				return null;
			return new ValueStore(pInstance);
		}

		#endregion

		#region Constructs
		/// <summary>
		/// Accepts any handle, including zero. The factories and OpenSubStore check for zero before
		/// calling this.
		/// </summary>
		public ValueStore(IntPtr _instance) : base(_instance)
        {
        }
        #endregion

		#region public methodes
		/// <summary>
		/// Opens the named child through this store's handle. The child gets its own wrapper, and a
		/// zero handle gives null.
		/// </summary>
		public ValueStore OpenSubStore(string name, ValueStore.Access access)
        {
			IntPtr pSubInstance = GARVENEX_OpenSubValueStore(instance, name, (int)access);
			if (pSubInstance == IntPtr.Zero)
            {
				return null;
            }

			return new Garvenex.ValueStore(pSubInstance);
        }

		/// <summary>
		/// The native store calls return nothing, so these methods cannot report whether the write
		/// took effect.
		/// </summary>
		public void StoreString(string sName,string sValue)
        {
			GARVENEX_ValueStoreStoreString(Instance, sName, sValue);
        }

		public void StoreInt(string sName,int nValue)
        {
			GARVENEX_ValueStoreStoreInt(Instance, sName, nValue);
        }

		public void StoreDouble(string sName,double fValue)
        {
			GARVENEX_ValueStoreStoreDouble(Instance, sName, fValue);
        }

		public void StoreBool(string sName,bool bValue)
        {
			GARVENEX_ValueStoreStoreBool(Instance, sName, bValue);
        }

		/// <summary>
		/// The default goes to the native call as well. A zero pointer returns the caller's
		/// sDefault object itself; otherwise the native string is copied and freed, so it is not
		/// used again.
		/// </summary>
		public string LoadString(string sName, string sDefault)
        {
			IntPtr pChar = GARVENEX_ValueStoreLoadString(Instance, sName, sDefault);
			if (pChar == IntPtr.Zero)
				return sDefault;
			return Garvenex.Utils.getStringFromIntPtr(pChar);
        }

		public int LoadInt(string sName, int nDefault)
        {
			return GARVENEX_ValueStoreLoadInt(Instance, sName, nDefault);
        }

		public double LoadDouble(string sName, double fDefault)
        {
			return GARVENEX_ValueStoreLoadDouble(Instance, sName, fDefault);
        }

		/// <summary>
		/// Only a native result of exactly 1 counts as true. For example, a result of 2 yields
		/// false.
		/// </summary>
		public bool LoadBool(string sName, bool bDefault)
        {
			return GARVENEX_ValueStoreLoadBool(Instance, sName, bDefault) == 1;
        }

		/// <summary>
		/// Returns null when the native call gives no enumerator. Otherwise the enumerator handle
		/// is paired with GetNextValueStoreName as its callback.
		/// </summary>
		public TypedEnum<string> GetValueNameEnum()
        {
			IntPtr pValueMapEnumInstance = GARVENEX_ValueStoreGetValueNameEnum(Instance);
			if (pValueMapEnumInstance == IntPtr.Zero)
				return null;
			return new TypedEnum<string>(pValueMapEnumInstance, GetNextValueStoreName);
		}

		/// <summary>
		/// Returns string.Empty for a zero enumerator or a zero name pointer. A real name is copied
		/// and its native buffer freed by getStringFromIntPtr.
		/// </summary>
		private static string GetNextValueStoreName(IntPtr enumInstance)
        {

			if (enumInstance == IntPtr.Zero)
				return string.Empty;
			IntPtr pName = GARVENEX_ValueStoreGetValueNameEnumGetNext(enumInstance);
			if (pName == IntPtr.Zero)
				return string.Empty;
			
			return Utils.getStringFromIntPtr(pName);
		}
		#endregion
	}

}
