/*
 * Reads and writes consecutive 32-bit elements starting at Offset, with the same byte-order
 * handling as AccessDWord. Read results are always UInt32 arrays.
 */
using System;
using System.Text;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class AccessDWords : AccessBase<PdpClassic, PdpValueClassic>
    {
        public AccessDWords(IMemoryBase<PdpClassic, PdpValueClassic> iMemoryBase, bool iIsLittleEndian)
            : base(iMemoryBase, iIsLittleEndian)
        {
        }

        public override PdpValueClassic GetValue(PdpClassic pdp)
        {
            try
            {
                // The array length follows NrOfElements, so 1 still gives a one-element array and
                // 0 gives an empty one.
                UInt32[] values = new UInt32[pdp.NrOfElements];
                for (UInt32 i = 0; i < pdp.NrOfElements; i++)
                {
                    UInt32 offset = pdp.Offset * 4U;
                    // Element i sits at byte Offset * 4 + i * 4. Offset 2 with three elements
                    // reads four bytes each from bytes 8, 12 and 16.
                    byte[] bytes = m_MemoryBase.GetBytes(offset + i * 4U, 4);
                    UInt32 dw = BitConverter.ToUInt32(bytes, 0);
                    values[i] = SwapDW(dw);
                }
                return new PdpValueClassic(pdp, values);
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

                UInt32[] values;

                // A single UInt32 is wrapped into a one-element array so both value shapes share
                // the write loop.
                if (value.Value is UInt32)
                {
                    values = new UInt32[1] { (UInt32)value.Value };
                }
                else
                {
                    values = (UInt32[])value.Value;
                }

                // The number of elements written is the length of the value, independent of
                // NrOfElements.
                for (UInt32 i = 0; i < values.Length; i++)
                {
                    UInt32 tempVal = values[i];
                    tempVal = SwapDW(tempVal);
                    byte[] bytes = BitConverter.GetBytes(tempVal);
                    m_MemoryBase.SetBytes(offset + i * 4, bytes);
                }

            }
            catch (IndexOutOfRangeException)
            {
                throw new EResponseException("Offset out of range");
            }
        }
    }
}
