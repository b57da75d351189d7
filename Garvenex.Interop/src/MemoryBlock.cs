/*
 * Moves byte buffers between managed arrays and native memory blocks in garvenex.dll. An array or
 * MemoryStream is copied in by pinning it and passing its address and length to a create export.
 * Data copies out by reading Size, pinning a new array of that length and letting getData fill it.
 * toByteArray wraps a pointer in a temporary MemoryBlock and returns a copy of its bytes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Garvenex
{
    public class MemoryBlock : BaseObject
    {
        #region "Interface IMemoryBlock"

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MemoryBlock_create();

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MemoryBlock_create1(
            IntPtr rawData,
            Int32 dataLength);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 GARVENEX_MemoryBlock_getData(
            IntPtr instance,
            IntPtr buffer);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GARVENEX_MemoryBlock_getRawData(
            IntPtr instance);

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 GARVENEX_MemoryBlock_getSize(
            IntPtr instance);

        #endregion

        /// <summary>
        /// A zero pointer yields an empty array. Otherwise the bytes are copied through Data before
        /// the using block disposes the wrapper, so the returned array is managed memory separate
        /// from it.
        /// </summary>
        public static byte[] toByteArray(IntPtr pDataBlock)
        {
            if (pDataBlock == IntPtr.Zero)
                return new byte[0];

            using (MemoryBlock mb = new MemoryBlock(pDataBlock))
            {
                if (mb == null)
                    return new byte[0];

                return mb.Data;
            }
        }

        #region "Constructors"

        public MemoryBlock()
            : base(GARVENEX_MemoryBlock_create())
        {
        }

        /// <summary>
        /// Starts from a zero pointer and lets initWithData set instance. data must not be null,
        /// since its Length is read first.
        /// </summary>
        public MemoryBlock(Byte[] data)
            : base(IntPtr.Zero)
        {
            initWithData(data);
        }

        /// <summary>
        /// MemoryStream.ToArray copies the whole stream contents regardless of Position.
        /// </summary>
        public MemoryBlock(global::System.IO.MemoryStream memStream)
            : base(IntPtr.Zero)
        {
            initWithData(memStream.ToArray());
        }

        public MemoryBlock(IntPtr _instance)
            : base(_instance)
        {
        }

        private void initWithData(Byte[] rawData)
        {
            // An empty array goes to the parameterless create export, so a zero length is never
            // passed to create1.
            if (rawData.Length == 0)
            {
                instance = GARVENEX_MemoryBlock_create();
                return;
            }

            // Pinning keeps the garbage collector from moving the array while the native call
            // reads its address. The handle is freed once the call returns.
            GCHandle h = GCHandle.Alloc(
                rawData,
                GCHandleType.Pinned);

            IntPtr data = h.AddrOfPinnedObject();

            instance = GARVENEX_MemoryBlock_create1(
                data,
                rawData.Length);

            h.Free();
        }
        #endregion


        #region "Properties"

        public Byte[] Data
        {
            get
            {
                // Size and getData are two separate native calls; the first sizes the array and
                // the second fills it.
                Byte[] result = new Byte[Size];

                GCHandle h = GCHandle.Alloc(
                    result,
                    GCHandleType.Pinned);

                IntPtr data = h.AddrOfPinnedObject();

                int size = GARVENEX_MemoryBlock_getData(instance, data);

                h.Free();

                // A zero return from getData gives an empty array even when Size was larger.
                if (size == 0)
                    return new byte[0];

                return result;
            }
        }

        /// <summary>
        /// Returns the pointer from the native getRawData export, with no copying on the managed
        /// side.
        /// </summary>
        public IntPtr RawData
        {
            get
            {
                return GARVENEX_MemoryBlock_getRawData(Instance);
            }
        }

        public Int32 Size
        {
            get
            {
                return GARVENEX_MemoryBlock_getSize(Instance);
            }
        }

        #endregion
    }
}
