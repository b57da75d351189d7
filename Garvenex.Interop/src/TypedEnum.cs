/*
 * Pairs a native enumeration handle with a callback that produces each next typed value; GetNext
 * passes the base class's instance to that callback.
 */
using System;


namespace Garvenex
{
    public class TypedEnum<T> : Enum
    {
        public delegate T GetNextHandler(IntPtr enumInstance);

        private GetNextHandler m_getNextValueCallback;


        public TypedEnum(IntPtr _Instance, GetNextHandler getNextValueCallback) : base(_Instance)
        {
            m_getNextValueCallback = getNextValueCallback;
        }


        public T GetNext()
        {
            // A null callback yields default(T), which is null for reference types.
            if (m_getNextValueCallback == null)
            {
                return default(T);
            }

            return m_getNextValueCallback(instance);
        }
    }
}
