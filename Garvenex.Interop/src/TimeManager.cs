/*
 * Static read-only properties over the native library's clock functions: two running times in
 * milliseconds and microseconds, three values tied by name to 1970 in micro-, milli- and whole
 * seconds, and a time-zone delta in microseconds. Every getter calls native on each read with no
 * caching, so two reads in one expression can differ.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class TimeManager : BaseObject
    {
        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int64 GARVENEX_TimeManager_getTimeMillis();

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int64 GARVENEX_TimeManager_getTimeMicros();

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int64 GARVENEX_TimeManager_getTime1970Micros();

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int64 GARVENEX_TimeManager_getTime1970Millis();

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int64 GARVENEX_TimeManager_getTime1970Seconds();

        [DllImport(Types.GarvenexDllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int64 GARVENEX_TimeManager_getTimeZoneDeltaMicros();


        /// <summary>
        /// No instance can be made outside the class; all members are static.
        /// </summary>
        private TimeManager() : base(IntPtr.Zero)
        {
        }


        public static Int64 TimeMillis
        {
            get
            {
                return GARVENEX_TimeManager_getTimeMillis();
            }
        }

        public static Int64 TimeMicros
        {
            get
            {
                return GARVENEX_TimeManager_getTimeMicros();
            }
        }

        /// <summary>
        /// Units differ between properties: 1,500,000 from this property is 1,500 in Time1970Millis
        /// terms, so divide by 1000 before mixing them.
        /// </summary>
        public static Int64 Time1970Micros
        {
            get
            {
                return GARVENEX_TimeManager_getTime1970Micros();
            }
        }

        public static Int64 Time1970Millis
        {
            get
            {
                return GARVENEX_TimeManager_getTime1970Millis();
            }
        }

        public static Int64 Time1970Seconds
        {
            get
            {
                return GARVENEX_TimeManager_getTime1970Seconds();
            }
        }

        public static Int64 TimeZoneDeltaMicros
        {
            get
            {
                return GARVENEX_TimeManager_getTimeZoneDeltaMicros();
            }
        }
    }
}
