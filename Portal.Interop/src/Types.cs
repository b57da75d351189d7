/*
 * Gathers shared interop definitions: the native callback signature and its event arguments, the
 * error codes behind PortalManager.LastErrorCode, the parameter ids, and the integer truth values
 * that native calls return.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    public class Types
    {
        #region Delegate types

        public class PortalCallbackEventArgs : EventArgs
        {
            public PortalCallbackEventArgs(CallbackData _data)
            {
                this.Data = _data;
                // Result starts as true; a handler must set it to false explicitly.
                this.Result = true;
            }

            public bool Result { get; set; }

            public CallbackData Data { get; set; }

        }


        #region Callback  -Must be the same as C
        /// <summary>
        /// A delegate of this type that is passed to native code must stay referenced on the
        /// managed side while native code may call it, or the garbage collector can reclaim it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int PORTAL_CallbackFunc(IntPtr pUserData, IntPtr pData);
        #endregion

        public enum ERROR_TYPE {
            PORTAL_NOERROR = 0,
            INTERNAL = 1,
            CREATING_PORTAL = 2,
            LOGIN_FAILED = 3,
            OAUTH_DEVELOPERKEY_MISSING = 4,
            OAUTH_CALLBACK_URL_MISSING = 5,
            OAUTH_REQUEST_FAILED = 6,
            OAUTH_AUTHORIZE_FAILED = 7,
            REQUEST_FAILED = 8
        };
        #endregion
        
        
        /// <summary>
        /// Values fall in separate bands: 0–2, 10–12, 100–103, 1000 and 10000.
        /// </summary>
        public enum Param
        {
            ParamLoginUsername = 0, // string
            ParamLoginPassword = 1, // string
            ParamLoginHostURI = 2, // string
            ParamAppName = 10, // string
            ParamAppVersion = 11, // string
            ParamAppKey = 12, // string
            ParamOAuthClientID = 100, // string
            ParamOAuthClientSecret = 101, // string
            ParamOAuthParamCallbackURL = 102, // string
            ParamOAuthParamScope = 103, // string
            ParamProductKey = 1000, // string
            ParamFeatureFileSystemConnect = 10000,
        }


        public static int PORTAL_FALSE = 0;
        /// <summary>
        /// PortalManager compares native Int32 results against PORTAL_TRUE, so only 1 counts as
        /// true there.
        /// </summary>
        public static int PORTAL_TRUE = 1;
    }
}
