using System;

namespace Garvenex
{
    /// <summary>
    /// C# wrapper for the abstract Garvenex.FileSystemVolume class interface
    /// </summary>
    public unsafe class FileSystemVolume:BaseObject
    {
        /// <summary>
        /// Wraps the Garvenex.FileSystemVolume::getId method to return an Id string
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern IntPtr GARVENEX_FileSystemVolumeGetId(IntPtr instance);

        /// <summary>
        /// Wraps the Garvenex.FileSystemVolume::getLabel method to return a volume label string
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern IntPtr GARVENEX_FileSystemVolumeGetLabel(IntPtr instance);

        /// <summary>
        /// Wraps the Garvenex.FileSystemVolume::getMountURIEnum method to return a volume mount URI enumeration enumeration object
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern IntPtr GARVENEX_FileSystemVolumeGetMountURIEnum(IntPtr instance);

        /// <summary>
        /// Simple wrapper allows to iterate over the Garvenex Enum object
        /// </summary>
        /// <param name="pEnum"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern IntPtr GARVENEX_FileSystemGetNextMountURI(IntPtr pEnum);

        /// <summary>
        /// Simple wrapper to retrieve unsigned long long 
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern Int64 GARVENEX_FileSystemVolumeGetFreeSpace(IntPtr instance);

        /// <summary>
        /// Simple wrapper to retrieve std::wstring from Garvenex system
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern IntPtr GARVENEX_FileSystemVolumeGetDeviceName(IntPtr instance);

        /// <summary>
        /// Simple wrapper to retrieve physical serial number of an Uri on a given file volume
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="sUri"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern IntPtr GARVENEX_FileSystemVolumeGetPhysicalSerialNumber(IntPtr instance, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string sUri);
        
        /// <summary>
        /// Only constructor available. Is only called from the factory Garvenex.FileSystemManager object
        /// </summary>
        /// <param name="_Instance"></param>
        public FileSystemVolume(IntPtr _Instance) : base(_Instance) { }

        /// <summary>
        /// Retrieves the volume Id
        /// </summary>
        public string Id
        {
            get
            {
                // Each read calls into the native object again. Nothing is cached, so two reads
                // can differ if the volume changes in between.
                return Utils.getStringFromIntPtr(GARVENEX_FileSystemVolumeGetId(instance));
            }
        }

        /// <summary>
        /// Retrieves the volume label as defined by the Operating System
        /// </summary>
        public string Label
        {
            get
            {
                return Utils.getStringFromIntPtr(GARVENEX_FileSystemVolumeGetLabel(instance));
            }
        }


        /// <summary>
        /// Returns the MountURIEnum object that needs to then get Nexted over
        /// </summary>
        /// <returns></returns>
        public Garvenex.Enum GetMountURIEnum()
        {
            // A zero pointer means no enumeration is available. The caller gets null rather than
            // an Enum wrapping a zero handle.
            IntPtr pEnum = GARVENEX_FileSystemVolumeGetMountURIEnum(instance);
            if (pEnum == IntPtr.Zero)
            {
                return null;
            }
            return new Garvenex.Enum(pEnum);
        }


        /// <summary>
        /// This is a thin interface method that is used to wrap the getNextMountURI method
        /// </summary>
        /// <param name="myEnum"></param>
        /// <returns></returns>
        static public Uri GetNextMountURI(Garvenex.Enum myEnum)
        {
            // A null Enum gives null, the same result as reaching the end. A loop that stops on
            // null therefore also ends when GetMountURIEnum returned null.
            if (myEnum == null)
            {
                return null;
            }

            // Each call advances the native enumeration by one entry. A zero pointer marks the
            // end, so the same Enum cannot be rewound here.
            IntPtr pStr = GARVENEX_FileSystemGetNextMountURI(myEnum.Instance);
            if (pStr == IntPtr.Zero)
            {
                return null;
            }

            // A zero pointer and a null string both end iteration with null. No Uri is ever built
            // from a null string.
            string uriString = Utils.getStringFromIntPtr(pStr);
            if (uriString == null)
            {
                return null;
            }
            return new Uri(uriString);
        }

        /// <summary>
        /// Retrieves the free disk space
        /// </summary>
        public long FreeSpace
        {
            get
            {
                // The native result is passed through as a signed 64-bit value. No unit conversion
                // or range check happens on this side.
                return GARVENEX_FileSystemVolumeGetFreeSpace(instance);
            }
        }

        /// <summary>
        /// Retrieves the string representing the volume device name
        /// </summary>
        public string DeviceName
        {
            get
            {
                // The native call is repeated on every read, like the other string properties of
                // this class.
                return Utils.getStringFromIntPtr(GARVENEX_FileSystemVolumeGetDeviceName(instance));
            }
        }

        /// <summary>
        /// Retrieve the physical serial number of the drive(if available) for the specified Uri object
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public string GetPhysicalSerialNumber(Uri uri)
        {
            // A null Uri returns before ToString is reached, so the native call never receives a
            // null string.
            if (uri == null)
            {
                return null;
            }
            // The Uri crosses as its string form, marshalled as a UTF-16 (LPWStr) string. The
            // serial number refers to the drive holding that Uri on this volume.
            return Utils.getStringFromIntPtr(GARVENEX_FileSystemVolumeGetPhysicalSerialNumber(this.instance, uri.ToString()));
        }
    }
}
