/*
 * Static wrappers over the native library's display and process queries. Monitor data comes back
 * in a packed MonitorInformationStruct filled through an out parameter. It is copied into a
 * MonitorInformation, read-only to outside callers, which also computes 96-DPI-scaled bounds,
 * while a second native call decides which monitor is primary. Process queries return native node
 * pointers wrapped as ProcessInformatioNode objects. These come either one at a time or as a
 * TypedEnum that advances with ProcessInformatioNode.GetNextProcessInformatioNode. FindProcessFor
 * bridges a managed predicate to a native callback.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class SystemInformation : BaseObject
    {
        public class MonitorInformation
        {
            public MonitorInformation(int x, int y, int width, int height, int bitsPerPixel, int dpi, bool bIsPrimary)
            {
                Bounds = new Rectangle(x, y, width, height);
                // Bounds are rescaled to 96 DPI: each value is multiplied by 96 and divided by dpi
                // in double, then truncated toward zero. At dpi 144 a width of 2880 becomes 1920
                // and an x of -1 becomes 0. A dpi of 0 makes the doubles infinite or NaN, and
                // their conversion to int is unspecified.
                VirtualBounds = new Rectangle((int)((double)x*96/dpi), (int)((double)y*96/dpi), (int)((double)width*96/dpi), (int)((double)height*96/dpi));
                BitsPerPixel = bitsPerPixel;
                DotsPerInch = dpi;
                IsPrimary = bIsPrimary;
            }

            public Rectangle Bounds
            {
                get; protected set;
            }

            public Rectangle VirtualBounds
            {
                get; protected set;
            }

            public bool IsPrimary
            {
                get; protected set;
            }

            public int BitsPerPixel
            {
                get; protected set;
            }

            public int DotsPerInch
            {
                get; protected set;
            }
        };

        /// <summary>
        /// Field order and sizes must match the native layout exactly: six 4-byte ints with Pack =
        /// 1, 24 bytes in all. The struct carries no primary flag.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        protected struct MonitorInformationStruct
        {
            public int x;
            public int y;
            public int width;
            public int height;
            public int bitsPerPixel;
            public int dpi;
        };

        /// <summary>
        /// The native-facing form of the predicate, invoked with a raw node pointer; FindProcessFor
        /// builds one from a managed FindProcessConditionCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool FindProcessCondition(IntPtr processNode);

        public delegate bool FindProcessConditionCallback(ProcessInformation process);


        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ISYSTEMINFORMATION_GetMonitorCount();

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ISYSTEMINFORMATION_GetPrimaryMonitorIndex();

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ISYSTEMINFORMATION_GetMonitorInformation(
            int nMonitor,
            out MonitorInformationStruct infoStruct
        );

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int GARVENEX_ISYSTEMINFORMATION_GetMonitorDPI(
            int nMonitor
        );

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern bool GARVENEX_ISYSTEMINFORMATION_CheckAvailableDisplaySize(
            int nMinWidth,
            int nMinHeight
        );

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern bool GARVENEX_ISYSTEMINFORMATION_CheckAvailableDisplaySizeByPos(
            int nPosX,
            int nPosY,
            int nMinWidth,
            int nMinHeight
        );


        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_ISYSTEMINFORMATION_GetProcesses();

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_ISYSTEMINFORMATION_FindProcessById(int nProcessId);

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_ISYSTEMINFORMATION_FindProcessFor(
            FindProcessCondition conditionCallback
        );


        private SystemInformation() : base(IntPtr.Zero)
        {
        }


        public static int GetMonitorCount()
        {
            return GARVENEX_ISYSTEMINFORMATION_GetMonitorCount();
        }

        public static int GetPrimaryMonitorIndex()
        {
            return GARVENEX_ISYSTEMINFORMATION_GetPrimaryMonitorIndex();
        }

        public static MonitorInformation GetPrimaryMonitorInformation()
        {
            // Returns null when the native side has no information for the primary index.
            return GetMonitorInformationByIndex(GetPrimaryMonitorIndex());
        }

        public static MonitorInformation GetMonitorInformationByIndex(int nMonitor)
        {
            MonitorInformationStruct infoStruct;
            // A zero status means failure and returns null, so the out struct's contents are not
            // read.
            if (GARVENEX_ISYSTEMINFORMATION_GetMonitorInformation(nMonitor, out infoStruct) == 0)
            {
                return null;
            }

            // IsPrimary comes from a second native call, so it reflects the primary index at that
            // moment rather than anything in the struct.
            return new MonitorInformation(
                    infoStruct.x, 
                    infoStruct.y, 
                    infoStruct.width,
                    infoStruct.height,
                    infoStruct.bitsPerPixel,
                    infoStruct.dpi,
                    GetPrimaryMonitorIndex()== nMonitor
                );
        }

        public static int GetMonitorDPI(int nMonitor)
        {
            return GARVENEX_ISYSTEMINFORMATION_GetMonitorDPI(nMonitor);

        }

        public static bool CheckAvailableDisplaySize(int nMinWidth, int nMinHeight)
        {
           return GARVENEX_ISYSTEMINFORMATION_CheckAvailableDisplaySize(nMinWidth, nMinHeight);
        }

        /// <summary>
        /// The four-argument overload routes to a different export that also takes a position.
        /// </summary>
        public static bool CheckAvailableDisplaySize(int nPosX, int nPosY, int nMinWidth, int nMinHeight)
        {
            return GARVENEX_ISYSTEMINFORMATION_CheckAvailableDisplaySizeByPos(nPosX, nPosY, nMinWidth, nMinHeight);
        }

        public static TypedEnum<ProcessInformatioNode> GetProcesses()
        {
            // A zero pointer means no list and returns null; otherwise each GetNext passes this
            // pointer to GetNextProcessInformatioNode.
            IntPtr ptr = GARVENEX_ISYSTEMINFORMATION_GetProcesses();
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return new TypedEnum<ProcessInformatioNode>(
                ptr, 
                ProcessInformatioNode.GetNextProcessInformatioNode
            );
        }

        public static ProcessInformatioNode FindProcessById(int processId)
        {
            IntPtr ptr = GARVENEX_ISYSTEMINFORMATION_FindProcessById(processId);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return new ProcessInformatioNode(ptr);
        }

        public static ProcessInformatioNode FindProcessFor(FindProcessConditionCallback conditionCallback)
        {
            // The anonymous delegate wraps each raw pointer in a ProcessInformation that is
            // disposed as soon as the predicate returns, so the predicate must not keep that
            // object. The marshaller keeps the delegate alive only for this call.
            IntPtr ptr = GARVENEX_ISYSTEMINFORMATION_FindProcessFor(
                delegate (IntPtr pInstance)
                {
                    using (var info = new ProcessInformation(pInstance))
                    {
                        return conditionCallback(info);
                    }
                }
            );

            // A zero pointer means no process matched and yields null.
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return new ProcessInformatioNode(ptr);
        }
    }
}
