/*
 * Reads and writes one 32-bit value per PDP, with Offset counting four-byte elements rather than
 * bytes.
 */
using System;
using System.Text;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class AccessDWord : AccessBase<PdpClassic, PdpValueClassic>
    {
        public AccessDWord(IMemoryBase<PdpClassic, PdpValueClassic> iMemoryBase, bool iIsLittleEndian)
            : base(iMemoryBase, iIsLittleEndian)
        {
        }

        public override PdpValueClassic GetValue(PdpClassic pdp)
        {
            try
            {
                // Offset 3 addresses bytes 12 to 15.
                UInt32 offset = pdp.Offset * 4U;
                byte[] bytes = m_MemoryBase.GetBytes(offset, 4);
                // BitConverter decodes in the host byte order; SwapDW then applies Globals.SwapDw
                // when the base was built little-endian.
                UInt32 dw = BitConverter.ToUInt32(bytes, 0);
                dw = SwapDW(dw);
                return new PdpValueClassic(pdp, dw);
            }
            catch (IndexOutOfRangeException)
            {
                throw new EResponseException("Offset out of range");
            }

        }

        public override void SetValue(PdpClassic pdp, PdpValueClassic value)
        {
            try
            {
                UInt32 offset = pdp.Offset * 4U;
                UInt32 setValue = (UInt32)value.Value;
                // The same swap runs before encoding, so a value written here reads back unchanged
                // through GetValue.
                setValue = SwapDW(setValue);
                byte[] bytes = BitConverter.GetBytes(setValue);

                m_MemoryBase.SetBytes(offset, bytes);
            }
            catch (IndexOutOfRangeException)
            {
                throw new EResponseException("Offset out of range");
            }
        }
    }
}
