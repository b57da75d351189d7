/*
 * Wraps a native log object in garvenex.dll behind a managed class. Each public method forwards
 * its arguments, together with this object's Instance pointer, to a StdCall export, and strings
 * cross as null-terminated UTF-16. A Log comes either from an existing pointer or from
 * CreateTextFileLog, which asks the library for a text-file log and throws when it gets back a
 * zero pointer. addLog and removeLog call manager-level exports that take no instance pointer.
 * They therefore attach or detach the given log by component name, whichever Log they are called
 * on.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class Log : BaseObject
    {
        /// <summary>
        /// MinLogLevel casts these members to and from int unchanged, so renumbering a member
        /// changes the number sent to the native side.
        /// </summary>
        public enum LogLevel
        {
            LevelDebug = 0,
            LevelInfo = 1,
            LevelWarning = 2,
            LevelError = 3,
        }

        #region Interface ILogManager

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_addLog(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            IntPtr pLog);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOGMANAGER_removeLog(
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            IntPtr pLog);

        #endregion

        #region ILog

        #region "GetterSetter"

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_setMinLogLevel(
            IntPtr pInstance,
            int nLevel);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_getMinLogLevel(IntPtr pInstance);

        #endregion

        #region "Log"

        /// <summary>
        /// indent, unindent and log share one signature: an explicit level as int, a component, the
        /// text and a time in milliseconds.
        /// </summary>
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_indent(
            IntPtr pInstance,
            int nLevel,
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sText,
            long timeMillis);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_unindent(
            IntPtr pInstance,
            int nLevel,
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sText,
            long timeMillis);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_log(
            IntPtr pInstance,
            int nLevel,
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sText,
            long timeMillis);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_logDebug(
            IntPtr pInstance,
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sText);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_logWarning(
            IntPtr pInstance,
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sText);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_logError(
            IntPtr pInstance,
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sText);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_logInfo(
            IntPtr pInstance,
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sText);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_logException(
            IntPtr pInstance,
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sText);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_logFeatureStart(
            IntPtr pInstance,
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sFeatureId);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_logFeatureEnd(
            IntPtr pInstance,
            [MarshalAs(UnmanagedType.LPWStr)] string sComponent,
            [MarshalAs(UnmanagedType.LPWStr)] string sFeatureId);

        /// <summary>
        /// Takes an info id and a value but, unlike the other logging exports, no component name.
        /// </summary>
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ILOG_logInfoValue(
            IntPtr pInstance,
            [MarshalAs(UnmanagedType.LPWStr)] string sInfoID,
            [MarshalAs(UnmanagedType.LPWStr)] string sValue);

        #endregion

        #endregion

        #region ILog_private

        /// <summary>
        /// Returns a new native log pointer, or zero, which CreateTextFileLog turns into an
        /// exception. The auto-flush flag is an int, not a bool.
        /// </summary>
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_createTextFileLog(
            [MarshalAs(UnmanagedType.LPWStr)] string sFileUri,
            [MarshalAs(UnmanagedType.LPWStr)] string sLockSuffix,
            [MarshalAs(UnmanagedType.LPWStr)] string sBackupSuffix,
            int backupCount,
            int bAutoFlush);

        #endregion

        #region "Constructors / destructors"

        /// <summary>
        /// Wraps the given pointer without checking it; a zero pointer is accepted here.
        /// </summary>
        public Log(IntPtr instance)
            : base(instance)
        {
        }

        public static Log CreateTextFileLog(
            Uri fileUri,
            string sLockSuffix, string sBackupSuffix, int backupCount = 0, bool bAutoFlush = true)
        {
            // The Uri is passed in its ToString form, so a null fileUri throws before any native
            // call. bAutoFlush becomes 1 or 0 because the export takes an int.
            IntPtr instance = GARVENEX_createTextFileLog(fileUri.ToString(), sLockSuffix, sBackupSuffix, backupCount, bAutoFlush ? 1 : 0);

            // A zero pointer means no log was created; the exception message appends the text from
            // Error.LastErrorMessage.
            if (instance == IntPtr.Zero)
                throw new Exception("Could not create textfile based log " + Error.LastErrorMessage);

            return new Log(instance);
        }

        #endregion

        #region "Member Functions"

        /// <summary>
        /// Passes the other log's pointer, not this object's, to the manager-level export, so the
        /// receiving Log makes no difference. A null log throws NullReferenceException when
        /// log.Instance is read.
        /// </summary>
        public void addLog(string sComponent, Log log)
        {
            GARVENEX_ILOGMANAGER_addLog(sComponent, log.Instance);
        }

        public void removeLog(string sComponent, Log log)
        {
            GARVENEX_ILOGMANAGER_removeLog(sComponent, log.Instance);
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Reads and writes the threshold through the native object on every access; nothing is
        /// cached. A native value outside 0..3 still casts to LogLevel without error and gives an
        /// unnamed enum value.
        /// </summary>
        public Log.LogLevel MinLogLevel
        {
            get
            {
                return (Log.LogLevel)GARVENEX_ILOG_getMinLogLevel(Instance);
            }
            set
            {
                GARVENEX_ILOG_setMinLogLevel(Instance, (int)value);
            }
        }

        #endregion


        /// <summary>
        /// Forwards level, component, text and time to the indent export. When the caller gives no
        /// time, -1 is passed as is.
        /// </summary>
        public void Intent(int level, string component, string text, long timeMillis = -1)
        {
            GARVENEX_ILOG_indent(Instance,
                level,
                component,
                text,
                timeMillis);
        }

        public void Unintent(int level, string component, string text, long timeMillis = -1)
        {
            GARVENEX_ILOG_unindent(Instance,
                level,
                component,
                text,
                timeMillis);
        }

        /// <summary>
        /// The level is a plain int, so callers cast a LogLevel themselves; for example,
        /// (int)Log.LogLevel.LevelWarning gives 2.
        /// </summary>
        public void Log_(int level, string component, string text, long timeMillis = -1)
        {
            GARVENEX_ILOG_log(Instance,
                level,
                component,
                text,
                timeMillis);
        }

        public void logDebug(string component, string text)
        {
            GARVENEX_ILOG_logDebug(Instance,
                component,
                text);
        }

        public void logInfo(string component, string text)
        {
            GARVENEX_ILOG_logInfo(Instance,
                component,
                text);
        }

        public void logWarning(string component, string text)
        {
            GARVENEX_ILOG_logWarning(Instance,
                component,
                text);
        }

        public void logError(string component, string text)
        {
            GARVENEX_ILOG_logError(Instance,
                component,
                text);
        }

        /// <summary>
        /// Takes text only, not an Exception object, so any exception details must already be in
        /// the string.
        /// </summary>
        public void logException(string component, string text)
        {
            GARVENEX_ILOG_logException(Instance,
                component,
                text);
        }

        /// <summary>
        /// The wrapper keeps no record of open features. Pairing a start with its logFeatureEnd by
        /// the same component and feature id is left to the caller.
        /// </summary>
        public void logFeatureStart(string component, string featureId)
        {
            GARVENEX_ILOG_logFeatureStart(Instance,
                component,
                featureId);

        }

        public void logFeatureEnd(string component, string featureId)
        {
            GARVENEX_ILOG_logFeatureEnd(Instance,
                component,
                featureId);
        }

        /// <summary>
        /// Forwards an info id and value pair, with no component, to the native object.
        /// </summary>
        public void logInfoValue(string infoId, string value)
        {
            GARVENEX_ILOG_logInfoValue(Instance, infoId, value);
        }

    }
}
