/*
 * Wraps a native image handle from garvenex.dll so managed code can read its pixel buffer pointer,
 * width, height and row stride, and creates such wrappers by loading an icon from a URI at a
 * requested size. Every instance accessor passes the handle held by the base object straight to
 * the matching native export. LoadIcon returns null instead of a wrapper when the URI is null,
 * when the native load yields no handle, or when the native validity check fails.
 */
using System.Runtime.InteropServices;
using System;

namespace Garvenex
{
    public class GarvenexImageObject : BaseObject
    {
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern bool GARVENEX_ImageObject_IsValid(IntPtr pImageObject);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr GARVENEX_ImageObject_GetBuffer(IntPtr pImageObject);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int32 GARVENEX_ImageObject_GetWidth(IntPtr pImageObject);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int32 GARVENEX_ImageObject_GetHeight(IntPtr pImageObject);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int32 GARVENEX_ImageObject_GetStride(IntPtr pImageObject);

        /// <summary>
        /// Unlike the other imports this one sets no calling convention, so the platform default
        /// for DllImport applies.
        /// </summary>
        [DllImport("garvenex.dll", ExactSpelling = true)]
        static extern IntPtr GARVENEX_ImageObject_LoadIcon([MarshalAs(UnmanagedType.LPWStr)] string sUri, Int32 nWidth, Int32 nHeight);

        public GarvenexImageObject(IntPtr _Instance) : base(_Instance) { }

        public IntPtr GetBuffer()
        {
            return GARVENEX_ImageObject_GetBuffer(instance);
        }

        public bool IsValid()
        {
            return GARVENEX_ImageObject_IsValid(instance);
        }

        public Int32 GetWidth()
        {
            return GARVENEX_ImageObject_GetWidth(instance);
        }

        public Int32 GetHeight()
        {
            return GARVENEX_ImageObject_GetHeight(instance);
        }

        public Int32 GetStride()
        {
            return GARVENEX_ImageObject_GetStride(instance);
        }

        public static GarvenexImageObject LoadIcon(Uri uri, global::System.Drawing.Size size)
        {
            if (uri == null)
            {
                return null;
            }

            // The URI goes to native code as its ToString form, and the size as separate width and
            // height, so a 32 by 32 Size passes 32 and 32.
            IntPtr pObject = GARVENEX_ImageObject_LoadIcon(uri.ToString(), size.Width, size.Height);
            if (pObject == IntPtr.Zero)
            {
                return null;
            }

            // The handle is wrapped before validation because IsValid queries through the
            // wrapper's instance; a wrapper that fails the check is dropped and null is returned.
            GarvenexImageObject garvenexImageObject = new GarvenexImageObject(pObject);
            if (garvenexImageObject == null || !garvenexImageObject.IsValid())
            {
                return null;
            }

            return garvenexImageObject;
        }
    }
}
