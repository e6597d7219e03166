/*
 * Reads and writes runs of single bits in a byte-based memory base, packing them into one UInt32
 * with the first addressed bit as bit 0.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class AccessBits : AccessBase<PdpClassic, PdpValueClassic>
    {
        public AccessBits(IMemoryBase<PdpClassic, PdpValueClassic> iMemoryBase, bool iIsLittleEndian)
            : base(iMemoryBase, iIsLittleEndian)
        {
        }

        public override PdpValueClassic GetValue(PdpClassic pdp)
        {
            try
            {
                UInt32 result = 0;
                int offset = (int)pdp.Offset;
                // Bit i of the result takes the bit at Offset + i. For example, Offset 13 with 3
                // elements reads bits 13, 14 and 15 into result bits 0, 1 and 2.
                for (int i = 0; i < pdp.NrOfElements; i++)
                {
                    int bit = GetBit(offset++) ? 1 : 0;
                    bit <<= i;
                    result |= (UInt32)bit;
                }

                return new PdpValueClassic(pdp, result);
            }
            catch (IndexOutOfRangeException)
            {
                // An IndexOutOfRangeException from memory access becomes an EResponseException for
                // the response.
                throw new EResponseException("Offset out of range");
            }
        }

        public override void SetValue(PdpClassic pdp, PdpValueClassic value)
        {
            try
            {
                UInt32 setValue = (UInt32)value.Value;

                int offset = (int)pdp.Offset;
                for (int i = 0; i < pdp.NrOfElements; i++)
                {
                    int bitVal = 1 << i;
                    bool bitSet = (setValue & bitVal) == 0 ? false : true;
                    SetBit(offset++, bitSet);
                }
            }
            catch (IndexOutOfRangeException)
            {
                throw new EResponseException("Offset out of range");
            }
        }

        protected bool GetBit(int iOffset)
        {
            // Converts a bit address to a byte and a bit: offset 13 gives byte 1, bit 5. Bits are
            // numbered from the least significant bit of each byte.
            int offsetBytes = iOffset / 8;
            int offsetBits = iOffset % 8;
            int oneBytes = m_MemoryBase.GetByte((UInt32)offsetBytes);
            int bitVal = 1 << offsetBits;
            bool result = (oneBytes & bitVal) == 0 ? false : true;
            return result;
        }

        protected void SetBit(int iOffset, bool iValue)
        {
            int offsetBytes = iOffset / 8;
            int offsetBits = iOffset % 8;
            // Read-modify-write: the other seven bits of the byte are kept. Only the addressed bit
            // is cleared, then set again if requested.
            int oneByte = m_MemoryBase.GetByte((UInt32)offsetBytes);
            int bitVal = 1 << offsetBits;
            oneByte &= ~(bitVal);
            if (iValue)
            {
                oneByte |= 1 << offsetBits;
            }
            m_MemoryBase.SetByte((UInt32)offsetBytes, (byte)oneByte);
        }
    }
}
