/*
 * Static entry point to portal.dll. The static constructor initializes the library, and the Create
 * methods get a native portal handle by index, URI or name and wrap it in the most specific
 * managed class the native side reports. The remaining members set the language and product number
 * and read the native side's last error code, message and type. Every member is static, and the
 * finalizer does nothing.
 */
using System;
using System.Runtime.InteropServices;
using Portal.Classes;

namespace Portal
{
    public class PortalManager
    {
        #region Explicit constuctor

        /// <summary>
        /// The runtime runs a static constructor once, before the first access to any static
        /// member, so PORTAL_Init comes before every other native call made through this class; its
        /// Int32 result is ignored.
        /// </summary>
        static PortalManager()
        {
            PORTAL_Init();
        }

        ~PortalManager()
        {
        }
        #endregion

        #region public properties

        [DllImport(GlobalDefines.DllName)]
        private static extern int PORTAL_GetPortalCount();

        public static int Count
        {
            get
            {
                return PORTAL_GetPortalCount();
            }
        }
        #endregion

        #region public methods

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_CreatePortal(int nIndex);

        /// <summary>
        /// Factory method that wraps the native instance
        /// in the matching portal type.
        /// </summary>
        private static Portal createExplicitPortal(IntPtr instance)
        {
            // The predicates are tried in a fixed order, and the first one returning PORTAL_TRUE
            // decides the type, so a handle reporting both FreeDB and Facebook would become
            // FreeDB. Only an exact 1 counts as true. A new portal kind needs both an extern
            // predicate below and a branch here, placed before the fallback.
            if (PORTAL_FreeDB_isFreeDBPortal(instance) == Types.PORTAL_TRUE)
            {
                return new global::Portal.FreeDB.FreeDB(instance);
            }
            else if (PORTAL_Discogs_isDiscogsPortal(instance) == Types.PORTAL_TRUE)
            {
                return new global::Portal.Discogs.Discogs(instance);
            }
            else if (PORTAL_Facebook_isFacebookPortal(instance) == Types.PORTAL_TRUE)
            {
                return new global::Portal.Facebook.Facebook(instance);
            }
            else if (PORTAL_Picasa_isPicasaPortal(instance) == Types.PORTAL_TRUE)
            {
                return new global::Portal.Picasa.Picasa(instance);
            }
            else if (PORTAL_ElriNex_isElriNexPortal(instance) == Types.PORTAL_TRUE)
            {
                // The ElriNex predicate maps to the Ellavo wrapper class.
                return new global::Portal.Ellavo.Ellavo(instance);
            }
            else if (PORTAL_Youtube_isYoutubePostPortal(instance) == Types.PORTAL_TRUE)
            {
                return new global::Portal.Youtube.Youtube(instance);
            }
            else if (PORTAL_Dailymotion_isDailymotionPortal(instance) == Types.PORTAL_TRUE)
            {
                return new global::Portal.Dailymotion.Dailymotion(instance);
            }

            // Handles that no predicate recognises are wrapped as the base Portal type.
            return new Portal(instance);
        }

        public static Portal CreatePortal(int index)
        {
            // The index goes to the native side unchanged; no range check against Count is made
            // here.
            return createExplicitPortal(PORTAL_CreatePortal(index));
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_CreatePortalByURI([MarshalAs(UnmanagedType.LPWStr)] String sUri);

        public static Portal CreatePortalByURI(String uri)
        {
            return createExplicitPortal(PORTAL_CreatePortalByURI(uri));
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_CreatePortalByName([MarshalAs(UnmanagedType.LPWStr)] String sName);

        public static Portal CreatePortalByName(String name)
        {
            return createExplicitPortal(PORTAL_CreatePortalByName(name));
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_SetLanguagePath([MarshalAs(UnmanagedType.LPWStr)] String sUri);

        public static bool SetLanguagePath(String uri)
        {
            // Returns true only when the native result equals PORTAL_TRUE (1); a result of 0, or
            // any other value such as 2, gives false.
            return PORTAL_SetLanguagePath(uri) == Types.PORTAL_TRUE;
        }


        [DllImport(GlobalDefines.DllName)]
        private static extern int PORTAL_SetLanguage([MarshalAs(UnmanagedType.LPWStr)] String sLanguageID);

        public static bool SetLanguage(String languageId)
        {
            // Same mapping as SetLanguagePath: only a native 1 yields true.
            return PORTAL_SetLanguage(languageId) == Types.PORTAL_TRUE;
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern  void PORTAL_SetProductNumber([MarshalAs(UnmanagedType.LPWStr)] String sProductNumber);

        public static void SetProductNumber(String productNumber)
        {
            // The native call returns nothing, so this method cannot report failure.
            PORTAL_SetProductNumber(productNumber);
        }

        #endregion

        #region public property

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_GetLastErrorCode();

        public static Types.ERROR_TYPE LastErrorCode
        {
            // The cast does not validate: a native 3 becomes LOGIN_FAILED, while an unlisted value
            // such as 42 stays an unnamed ERROR_TYPE.
            get { return (Types.ERROR_TYPE)PORTAL_GetLastErrorCode(); }
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_GetLastErrorMessage();

        public static String LastErrorMessage
        {
            // The message pointer is copied into a managed string and then released by
            // Utils.getStringFromIntPtr.
            get { return Utils.getStringFromIntPtr(PORTAL_GetLastErrorMessage()); }
        }

        [DllImport(GlobalDefines.DllName)]
        private static extern IntPtr PORTAL_GetLastErrorType();

        public static String LastErrorType
        {
            get { return Utils.getStringFromIntPtr(PORTAL_GetLastErrorType()); }
        }
        #endregion 
 
        #region DLL Portal Functions [Explicit purpose]
        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_Init();

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_FreeDB_isFreeDBPortal(IntPtr instance);

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_Discogs_isDiscogsPortal(IntPtr instance);

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_Facebook_isFacebookPortal(IntPtr instance);

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_Picasa_isPicasaPortal(IntPtr instance);

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_ElriNex_isElriNexPortal(IntPtr instance);

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_Youtube_isYoutubePostPortal(IntPtr instance);

        [DllImport(GlobalDefines.DllName)]
        private static extern Int32 PORTAL_Dailymotion_isDailymotionPortal(IntPtr instance);

        #endregion

    }
}
