using System;

namespace Garvenex
{
    /// <summary>
    /// FileType class for FileTypeManager grouping
    /// </summary>
    public class FileType:BaseObject
    {
        /// <summary>
        /// These are the methods defined in C# wrapper
        /// that are imported from the dynamically linked library
        /// </summary>
        #region DLL IMPORTS

        /// <summary>
        /// Wrapper for the IGarvenexFileType::getIconURI method
        /// </summary>
        /// <param name="pFileType"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern IntPtr GARVENEX_FileTypeGetIconURI( IntPtr pFileType );

        /// <summary>
        /// Wrapper for the IGarvenexFileType::getDisplayName method
        /// </summary>
        /// <param name="pFileType"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern IntPtr GARVENEX_FileTypeGetDisplayName(IntPtr pFileType);

        /// <summary>
        /// Wrapper for the IGarvenexFileType::getAssociatedApplicationName method
        /// </summary>
        /// <param name="pFileType"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern IntPtr GARVENEX_FileTypeGetAssociatedApplicationName(IntPtr pFileType);

        /// <summary>
        /// Wrapper for the IGarvenexFileType::getAssociatedApplicationURI method
        /// </summary>
        /// <param name="pFileType"></param>
        /// <returns></returns>
        [global::System.Runtime.InteropServices.DllImport("garvenex.dll", ExactSpelling = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe protected static extern IntPtr GARVENEX_FileTypeGetAssociatedApplicationURI(IntPtr pFileType);
        

        #endregion

        /// <summary>
        /// Constructor used internally in the case of garvenex.dll returning an object instance
        /// </summary>
        /// <param name="_Instance"></param>
        public FileType(IntPtr _Instance ):base(_Instance)
        {
        }

        /// <summary>
        /// Retrieves the Icon URI of a particular file if available. Returns NULL
        /// otherwise or if errors encountered
        /// </summary>
        public Uri IconUri
        {
            get
            {  
                // A null string gives a null Uri, so callers see null for "no icon" and for errors
                // alike.
                string iconUriStr = Utils.getStringFromIntPtr(GARVENEX_FileTypeGetIconURI(this.instance));
                if (iconUriStr == null)
                {
                    return null;
                }
                // Each read queries native code again and builds a new Uri.
                return new Uri( iconUriStr );
            }
        }

        /// <summary>
        /// Retrieves the display name of the current FileType object
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Passed straight through. A missing name comes back as whatever
                // Utils.getStringFromIntPtr yields for the native result.
                return Utils.getStringFromIntPtr(GARVENEX_FileTypeGetDisplayName(this.instance));
            }
        }


        /// <summary>
        /// Retrieves the associated application name
        /// </summary>
        public string AssociatedApplicationName
        {
            get
            {
                // Like DisplayName, this makes no null check and does no conversion.
                return Utils.getStringFromIntPtr(GARVENEX_FileTypeGetAssociatedApplicationName(this.instance));
            }
        }

        /// <summary>
        /// Returns the Uri of the associated application, or NULL if not available
        /// </summary>
        public Uri AssociatedApplicationUri
        {
            get
            {
                // Same rule as IconUri: a null string maps to null, and a Uri is only built from a
                // non-null string.
                string retValString = Utils.getStringFromIntPtr(GARVENEX_FileTypeGetAssociatedApplicationURI(this.instance));
                if (retValString == null)
                {
                    return null;
                }
                return new Uri( retValString );
            }
        }

    }
}
