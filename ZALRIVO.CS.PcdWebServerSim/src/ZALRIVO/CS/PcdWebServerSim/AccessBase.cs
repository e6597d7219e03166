/*
 * Base for accessors that read and write PDP values in one IMemoryBase. Subclasses implement
 * GetValue and SetValue, and use the protected swap helpers for multi-byte values.
 */
using System;
using ZALRIVO.CS.SBUtils;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public abstract class AccessBase<T,V> where T : PDP, new()
                          where V : PDPValue<T>, new()
    {
        public abstract V GetValue(T pdp);
        public abstract void SetValue(T pdp, V value);
        
        protected AccessBase(IMemoryBase<T, V> iMemoryBase, bool iIsLittleEndian)
        {
            m_MemoryBase = iMemoryBase;
            m_LittleEndian = iIsLittleEndian;
        }        protected IMemoryBase<T, V> m_MemoryBase;
        protected bool m_LittleEndian;

        /// <summary>
        /// Returns iValue unchanged unless the accessor was built with iIsLittleEndian true; in
        /// that case the value goes through Globals.SwapW. SwapDW does the same for 32-bit values
        /// with Globals.SwapDw.
        /// </summary>
        protected ushort SwapW(ushort iValue)
        {
            UInt16 result = iValue;
            if (m_LittleEndian)
            {
                result = Globals.SwapW(iValue);
            }
            return result;
        }
        protected uint SwapDW(uint iValue)
        {
            UInt32 result = iValue;
            if (m_LittleEndian)
            {
                result = Globals.SwapDw(iValue);
            }
            return result;
        }
    }
}
