/*
 * Wraps native process-information nodes so managed code can read a process's id, parent id and
 * executable name and walk its child processes. The ProcessInformation properties first check for
 * a zero handle and then return -1 for ids or an empty string for the name. ProcessInformatioNode
 * adds child enumeration: GetChildProcesses gets a native enumerator handle and passes it,
 * together with GetNextProcessInformatioNode, to a TypedEnum. That function wraps one child per
 * call and returns null once the native side yields no further handle.
 */
using System.Runtime.InteropServices;
using System;

namespace Garvenex
{
    public class ProcessInformation : BaseObject
    {
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetId(IntPtr instance);
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetParentId(IntPtr instance);
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetExecutable(IntPtr instance);

        internal ProcessInformation(IntPtr instance) : base(instance)
        {
        }

        public int ProcessId
        {
            get
            {
                if (instance == IntPtr.Zero)
                {
                    return -1;
                }

                return GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetId(instance);
            }
        }

        public int ParentProcessId
        {
            get
            {
                if (instance == IntPtr.Zero)
                {
                    return -1;
                }

                return GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetParentId(instance);
            }
        }

        public string ExecutableName
        {
            get
            {
                if (instance == IntPtr.Zero)
                {
                    return string.Empty;
                }

                // String here is the Garvenex.String wrapper, not System.String. Its getString
                // copies the native text into a managed string and returns an empty string for a
                // zero pointer.
                return String.getString(GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetExecutable(instance));
            }
        }
    }

    public class ProcessInformatioNode : ProcessInformation
    {
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetChildProcesses(IntPtr instance);
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr GARVENEX_ISYSTEMINFORMATION_GetNextProcessInformationNode(IntPtr enumInstance);

        internal ProcessInformatioNode(IntPtr instance) : base(instance) { }

        /// <summary>
        /// Null is returned when the native call yields no enumerator handle.
        /// </summary>
        public TypedEnum<ProcessInformatioNode> GetChildProcesses()
        {
            IntPtr pEnum = GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetChildProcesses(instance);
            if (pEnum == IntPtr.Zero)
            {
                return null;
            }

            return new TypedEnum<ProcessInformatioNode>(pEnum, GetNextProcessInformatioNode);
        }

        /// <summary>
        /// Each call advances the native enumerator by one step and wraps the result in a new node.
        /// A null result means either a zero enumerator or the end of the sequence.
        /// </summary>
        internal static ProcessInformatioNode GetNextProcessInformatioNode(IntPtr enumInstance)
        {
            if (enumInstance == IntPtr.Zero)
            {
                return null;
            }

            IntPtr pValue = GARVENEX_ISYSTEMINFORMATION_GetNextProcessInformationNode(enumInstance);
            if (pValue == IntPtr.Zero)
            {
                return null;
            }

            return new ProcessInformatioNode(pValue);
        }
    };
}
