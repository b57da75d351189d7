/*
 * Wraps a native post handle and reads its id, message, and creation and update times from
 * portal.dll on each access. Facebook.Post extends it with more fields.
 */
using System;
using System.Runtime.InteropServices;
using Garvenex;

namespace Portal
{
    public class Post : BaseObject
    {
        #region Constructor
        /// <summary>
        /// Takes the raw pointer as it is. A Facebook.Post built over this object later takes over
        /// the handle and clears this object's OwnsInstance.
        /// </summary>
        public Post(IntPtr _Instance) : base(_Instance)
        {}
        #endregion

        #region P/Invoke
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Post_GetId(IntPtr instance);
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Post_GetMessage(IntPtr instance);
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern long PORTAL_Post_GetCreationTime(IntPtr instance);
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern long PORTAL_Post_GetUpdateTime(IntPtr instance);
        #endregion

        #region Properties
        public string Id
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Post_GetId(Instance));}
        }

        public string Message
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Post_GetMessage(Instance));}
        }

        public DateTime CreationTime
        {
            // The native long time is converted to a DateTime by the Garvenex helper. UpdateTime
            // does the same.
            get { return Garvenex.Utils.getDateTimeFromGarvenexTime( PORTAL_Post_GetCreationTime(Instance));}
        }

        public DateTime UpdateTime
        {
            get { return Garvenex.Utils.getDateTimeFromGarvenexTime(PORTAL_Post_GetUpdateTime(Instance));}
        }
        #endregion
    }
}
