/*
 * Wraps a native photo handle, as returned by the Facebook and Picasa upload calls, and reads its
 * id, name and times from portal.dll on each property access.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    public class Photo : Garvenex.BaseObject
    {
        public Photo(IntPtr _instance)
            : base(_instance)
        {
        }

        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_PhotoGetId(IntPtr instance);

        public String Id { 
            get 
            {
                // The helper copies the native string and then releases it, so the pointer is
                // never kept.
                return Utils.getStringFromIntPtr(PORTAL_PhotoGetId(Instance));                
            }
        }
        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_PhotoGetName(IntPtr instance);

        public String Name
        {
            get
            {
                return Utils.getStringFromIntPtr(PORTAL_PhotoGetName(Instance));                
            }
        }

        [DllImport(GlobalDefines.DllName)]
        protected static extern Int64 PORTAL_PhotoGetModifiedTime(IntPtr instance);
        
        public DateTime ModifiedTime
        {
            get
            {
                // The native 64-bit time value is converted by
                // Garvenex.Utils.getDateTimeFromGarvenexTime, which holds the conversion rules.
                return Garvenex.Utils.getDateTimeFromGarvenexTime(PORTAL_PhotoGetModifiedTime(Instance));
            }
        }

        [DllImport(GlobalDefines.DllName)]
        protected static extern Int64 PORTAL_PhotoGetCreatedTime(IntPtr instance);

        public DateTime CreatedTime
        {
            get
            {
                return Garvenex.Utils.getDateTimeFromGarvenexTime(PORTAL_PhotoGetCreatedTime(Instance));
            }
        }
    }
}
