/*
 * Exposes the library's process-wide log manager as a lazily created singleton that inherits Log.
 * Because of that, Log's logging members and MinLogLevel act on the global manager pointer
 * returned by GARVENEX_ILOGMANAGER_getInstance. The static Instance property builds the wrapper on
 * first read and returns that same object afterwards. GetGlobalLogmanagerInstancePtr asks the
 * library for the raw pointer on each call without touching the cached wrapper. The add methods
 * forward a component name, and for modules a file name or URI, to manager exports that take no
 * instance pointer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Garvenex
{
    /// <summary>
    /// Realizes the log Manager for the given application instance.
    /// <para>
    /// This LogManager has a 'known' instance id in the garvenex.dll. This means,
    /// that all access from all other garvenex.dll instances can access this
    /// log manager. This is in contrast to all other GarveNex-interfaces, which
    /// are normally only accessable from the same garvenex.dll instance, that
    /// created them.
    /// </para>
    /// <para>
    /// Note, that the interface ILogManager does not offer the given global
    /// instance. Therefore this Class must publishe it's own facades
    /// </para>
    /// </summary>
    public class LogManager : Log
    {
        #region "Static Attributes"

        /// <summary>
        /// Null until Instance is first read, then holds the one shared wrapper.
        /// </summary>
        static LogManager _instance = null;

        #endregion

        #region "Interface ILogManager_public"

        #region "Manager"
        /// <summary>
        /// Supplies the global manager pointer to both the private constructor and
        /// GetGlobalLogmanagerInstancePtr.
        /// </summary>
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_ILOGMANAGER_getInstance();

        #endregion

        #region "Standard Content statements"

        /// <summary>
        /// These exports take only a component name; they address the global manager themselves,
        /// without an instance pointer.
        /// </summary>
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_addAllInfos(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_addMainExecutableInfos(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_addGraphicsAdapterInfo(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_addDisplayInfo(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_addSystemInfo(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_addProcessList(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_addProcessorInfo(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_addModuleInfo(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sFilename);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_addModuleInfoUri(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sUri);


        #endregion

        #endregion

        #region "Constructors / destructors"

        /// <summary>
        /// The first read calls the private constructor and later reads return the cached object.
        /// Inside LogManager this static member hides the inherited Instance pointer, while Log's
        /// own methods still use the inherited one.
        /// </summary>
        public static LogManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new LogManager();

                return _instance;
            }
        }

        /// <summary>
        /// Private, so the static Instance property is the only way to get a LogManager. The base
        /// constructor receives the pointer from the native getter.
        /// </summary>
        private LogManager()
            : base(GARVENEX_ILOGMANAGER_getInstance())
        {
            IgnoreDefaultDestructorWarnings = true;
        }

        #endregion

        /// <summary>
        /// Calls the native getter afresh each time and neither creates nor reads the cached
        /// wrapper.
        /// </summary>
        public static IntPtr GetGlobalLogmanagerInstancePtr()
        {
            return GARVENEX_ILOGMANAGER_getInstance();
        }

        #region "Index Properties"

        /// <summary>
        /// Each add method forwards its arguments straight to the matching manager export; this
        /// object's pointer is not passed.
        /// </summary>
        public void addAllInfos(string sComponent) {
            GARVENEX_ILOGMANAGER_addAllInfos(sComponent);
        }

        public void addMainExecutableInfos(string sComponent) {
            GARVENEX_ILOGMANAGER_addMainExecutableInfos(sComponent);
        }

        public void addGraphicsAdapterInfo(string sComponent) {
            GARVENEX_ILOGMANAGER_addGraphicsAdapterInfo(sComponent);
        }

        public void addDisplayInfo(string sComponent) {
            GARVENEX_ILOGMANAGER_addDisplayInfo(sComponent);
        }

        public void addSystemInfo(string sComponent) {
            GARVENEX_ILOGMANAGER_addSystemInfo(sComponent);
        }

        public void addProcessList(string sComponent) {
            GARVENEX_ILOGMANAGER_addProcessList(sComponent);
        }

        public void addProcessorInfo(string sComponent) {
            GARVENEX_ILOGMANAGER_addProcessorInfo(sComponent);
        }

        public void addModuleInfo(string sComponent, string sFilename) {
            GARVENEX_ILOGMANAGER_addModuleInfo(sComponent, sFilename);
        }

        /// <summary>
        /// Sends uri.ToString() to a separate export. A null uri throws NullReferenceException
        /// before the call, while the string overload passes a null file name on.
        /// </summary>
        public void addModuleInfo(string sComponent, Uri uri) {
            GARVENEX_ILOGMANAGER_addModuleInfoUri(sComponent, uri.ToString());
        }


        #endregion


    }
}
