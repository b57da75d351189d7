/*
 * Gives read-only access to the native data that comes with a status or progress callback: its
 * kind, a message text, and total bytes, current bytes and speed as longs. Portal wraps each
 * callback pointer in one of these for its Callback event. Every property read is a fresh call
 * into portal.dll.
 */
using System;
using System.Runtime.InteropServices;
using Garvenex;

namespace Portal
{
    public class CallbackData : BaseObject
    {
		#region Enums

		public enum CallbackType
		{
			StatusText = 0, 
			ProgressDownload = 1,
			ProgressUpload = 2
		};
		#endregion

        #region Constructor
        /// <summary>
        /// OwnsInstance is cleared on every instance, so this wrapper never holds that flag for the
        /// callback pointer it is given.
        /// </summary>
        public CallbackData(IntPtr _instance) : base(_instance) 
        {
            OwnsInstance = false;
        }
        #endregion

        #region P/Invoke
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern int PORTAL_CallbackDataGetType( IntPtr instance);
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_CallbackDataGetMessage( IntPtr instance);
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern long PORTAL_CallbackDataGetTotalBytes(IntPtr instance);
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern long PORTAL_CallbackDataGetCurrentBytes(IntPtr instance);
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern long PORTAL_CallbackDataGetCurrentSpeed(IntPtr instance);

        #endregion

        #region Properties
        public CallbackType Type
        {
            // The native int is cast to the enum without a check, so a value outside 0 to 2 comes
            // back as an unnamed CallbackType.
            get { return (CallbackType)PORTAL_CallbackDataGetType(Instance);}
        }

        public string Message
        {
            get { return Utils.getStringFromIntPtr(PORTAL_CallbackDataGetMessage(Instance));}
        }

        public long TotalBytes
        {
            get { return PORTAL_CallbackDataGetTotalBytes(Instance);}
        }

        public long CurrentBytes
        {
            get { return PORTAL_CallbackDataGetCurrentBytes(Instance);}
        }

        public long CurrentSpeed
        {
            get { return PORTAL_CallbackDataGetCurrentSpeed(Instance); }
        }

        #endregion

    }
}
