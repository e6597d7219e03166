/*
 * Reads and writes 16-bit words in a memory image. A read converts the two bytes at the PDP's
 * offset with BitConverter, passes the result through the inherited SwapW and returns it as a uint
 * value. A write runs the same steps in reverse.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
    public class AccessWord : AccessBase<PdpXx7, PdpValueXx7>
    {
        public AccessWord(IMemoryBase<PdpXx7, PdpValueXx7> iMemoryBase, bool iIsLittleEndian)
                : base(iMemoryBase, iIsLittleEndian)
        {
        }

        public override PdpValueXx7 GetValue(PdpXx7 pdp)
        {
            try
            {
                byte[] lByteData = m_MemoryBase.GetBytes(pdp.Offset, 2);
                UInt16 lTempVal = BitConverter.ToUInt16(lByteData, 0);
                lTempVal = SwapW(lTempVal);

                return new PdpValueXx7(pdp, (uint)lTempVal);
            }
            catch (IndexOutOfRangeException)
            {
                string lError = (PdpXx7.EArea.Datablocks == pdp.Area) ? "Memory range invalid in DB" : "Memory range invalid";
                throw new EResponseException(lError);
            }
        }

        public override void SetValue(PdpXx7 pdp, PdpValueXx7 value)
        {
            try
            {
                // The value must box a uint, or the unboxing cast throws. It is then cut to 16
                // bits, so 70000 is stored as 4464.
                UInt16 lTempVal = (UInt16) ((uint) value.Value);
                lTempVal = SwapW(lTempVal);

                byte[] lByteData = BitConverter.GetBytes(lTempVal);

                m_MemoryBase.SetBytes(pdp.Offset, lByteData);
            }
            catch (IndexOutOfRangeException)
            {
                string lError = (PdpXx7.EArea.Datablocks == pdp.Area) ? "Memory range invalid in DB" : "Memory range invalid";
                throw new EResponseException(lError);
            }
        }
    }
}
