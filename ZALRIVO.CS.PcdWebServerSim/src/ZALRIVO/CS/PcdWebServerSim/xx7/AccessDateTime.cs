/*
 * Reads and writes date/time PDPs as raw bytes in a memory image. A read takes three bytes and
 * wraps them unchanged; a write stores the value's byte array at the same offset. An out-of-range
 * access becomes an EResponseException whose text mentions data blocks when the PDP lies in one.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
    public class AccessDateTime : AccessBase<PdpXx7, PdpValueXx7>
    {
        public AccessDateTime(IMemoryBase<PdpXx7, PdpValueXx7> iMemoryBase, bool iIsLittleEndian)
                : base(iMemoryBase, iIsLittleEndian)
        {
        }

        public override PdpValueXx7 GetValue(PdpXx7 pdp)
        {
            try
            {
                uint offset = GetOffset(pdp);
                byte[] lByteAry = m_MemoryBase.GetBytes(offset, 3);

                return new PdpValueXx7(pdp, lByteAry);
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
                uint offset = GetOffset(pdp);
                // The value must hold a byte array, and its full length is written, not just three
                // bytes.
                byte[] lByteAry = (byte[]) value.Value;
                m_MemoryBase.SetBytes(offset, lByteAry);
            }
            catch (IndexOutOfRangeException)
            {
                string lError = (PdpXx7.EArea.Datablocks == pdp.Area) ? "Memory range invalid in DB" : "Memory range invalid";
                throw new EResponseException(lError);
            }
        }

        private static uint GetOffset(PdpXx7 pdp)
        {
            uint offset = pdp.Offset;
            // Time_DT is read three bytes further on: offset 10 gives bytes 10–12 for Date_DT and
            // bytes 13–15 for Time_DT.
            if (pdp.Format == PdpXx7.EFormat.Time_DT)
            {
                offset += 3;
            }
            return offset;
        }
    }
}
