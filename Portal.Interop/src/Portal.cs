/*
 * Base wrapper for a native portal. It reads the name and URI, sets and gets numbered parameters,
 * logs in, clears the cache, creates a file system, and forwards native callbacks to a .NET event.
 * The constructor registers one static delegate with portal.dll, passing a COM IUnknown pointer
 * for this object as user data. On each native callback the static path turns that pointer back
 * into the Portal and raises Callback with a CallbackData. Dispose unregisters the callback before
 * releasing the pointer.
 */
using System;
using System.Runtime.InteropServices;
using Garvenex;

namespace Portal
{
	public class Portal : BaseObject
	{
		/// <summary>
		/// IUnknown pointer for this object. It is handed to native code as callback user data and
		/// released in Dispose.
		/// </summary>
		private IntPtr thisComPointer;

		#region Private Data

		EventHandler<Types.PortalCallbackEventArgs> m_callback;

		#endregion

		public event EventHandler<Types.PortalCallbackEventArgs> Callback
		{
			// Lock-free add: the combined delegate is stored only if m_callback still holds the
			// value that was read. If another thread changed it meanwhile, the loop retries with
			// the newer value. Remove works the same way.
			add
			{
				EventHandler<Types.PortalCallbackEventArgs> callback;
				EventHandler<Types.PortalCallbackEventArgs> localCallback = m_callback;
				do
				{
					callback = localCallback;
					EventHandler<Types.PortalCallbackEventArgs> tempCallback = (EventHandler<Types.PortalCallbackEventArgs>)System.Delegate.Combine(callback, value);
					localCallback = System.Threading.Interlocked.CompareExchange(ref m_callback, tempCallback, callback);
				} while ((object)localCallback != (object)callback);
			}
			remove
			{
				EventHandler<Types.PortalCallbackEventArgs> callback;
				EventHandler<Types.PortalCallbackEventArgs> localCallback = m_callback;
				do
				{
					callback = localCallback;
					EventHandler<Types.PortalCallbackEventArgs> tempCallback = (EventHandler<Types.PortalCallbackEventArgs>)System.Delegate.Remove(callback, value);
					localCallback = System.Threading.Interlocked.CompareExchange(ref m_callback, tempCallback, callback);
				} while ((object)localCallback != (object)callback);
			}
		}

		public Portal(IntPtr _Instance) : base(_Instance)
		{
			// m_PORTAL_Callback is a static field, so it is initialised before this first use. It
			// also stays reachable for as long as native code may call it.
			thisComPointer = Marshal.GetIUnknownForObject(this);
			PORTAL_PortalSetCallback(_Instance, m_PORTAL_Callback, thisComPointer);
		}

		public override void Dispose()
		{
			// The callback is cleared first, so native code cannot call back with a pointer that
			// is about to be released.
			PORTAL_PortalSetCallback(this.Instance, null, System.IntPtr.Zero);
			if (!Environment.HasShutdownStarted) Marshal.Release(thisComPointer);   // Mono has freed the CCW by then
			base.Dispose();
		}

		#region P/Invoke
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr PORTAL_PortalGetName(IntPtr	instance);
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		private static extern int PORTAL_PortalClearCache(IntPtr	instance);
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		private static extern int PORTAL_PortalSetParam(IntPtr	instance, int nName, [MarshalAs(UnmanagedType.LPWStr)] string sValue);
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr PORTAL_PortalGetParam(IntPtr	instance, int nName, [MarshalAs(UnmanagedType.LPWStr)] string sValue);
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		private static extern int PORTAL_PortalLogin(IntPtr	instance, IntPtr pParentWindow);
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr PORTAL_PortalCreateFileSystem(IntPtr instance);
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr PORTAL_PortalGetURI(IntPtr	instance);
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int PORTAL_PortalSetCallback(IntPtr instance, Types.PORTAL_CallbackFunc callback, IntPtr pUserData);

		#endregion

		#region Properties

		public string Name
		{
			get
			{
				return Utils.getStringFromIntPtr(PORTAL_PortalGetName(instance));
			}
		}

		public Garvenex.Uri URI
		{
			get
			{
				return new Garvenex.Uri(Utils.getStringFromIntPtr(PORTAL_PortalGetURI(instance)));
			}
		}

		#endregion

		#region Interface

		public void ClearCache()
		{
			PORTAL_PortalClearCache(instance);
		}

		public bool SetParam(Types.Param name, string value)
		{
			return PORTAL_PortalSetParam(Instance, (int)name, value) == Types.PORTAL_TRUE;
		}

		public string GetParam(Types.Param name, string defaultValue)
		{
			// defaultValue goes to native code along with the parameter number. The returned
			// pointer is converted without a null check.
			IntPtr result = PORTAL_PortalGetParam(Instance, (int)name, defaultValue);
			return Utils.getStringFromIntPtr(result);
		}

		public bool Login(IntPtr parentWindow)
		{
			return PORTAL_PortalLogin(Instance, parentWindow) == Types.PORTAL_TRUE;
		}

		public FileSystem CreateFileSystem()
		{
			return new FileSystem( PORTAL_PortalCreateFileSystem( Instance ) );
		}

		/// <summary>
		/// With no handlers this returns 0. Otherwise the handlers run synchronously; then
		/// args.Result true gives 0 and false gives 1.
		/// </summary>
		int PORTAL_Callback(IntPtr pData)
		{
			EventHandler<Types.PortalCallbackEventArgs> callback = this.m_callback;
			if (callback != null)
			{
				Types.PortalCallbackEventArgs args = new Types.PortalCallbackEventArgs(new CallbackData(pData));
				callback(this, args);
				if (args.Result)
					return 0;

				return 1;
			}
			return 0;
		}

		public static int PORTAL_CallbackStatic(IntPtr pUserData, IntPtr pData)
		{
			//call our static callback
			Portal component = (Portal)Marshal.GetObjectForIUnknown(pUserData);
			return component.PORTAL_Callback(pData);
		}

		protected static Types.PORTAL_CallbackFunc m_PORTAL_Callback = new Types.PORTAL_CallbackFunc((System.IntPtr userData, System.IntPtr pData) =>
			{
				return PORTAL_CallbackStatic(userData, pData);
			});
		#endregion
	}
}
