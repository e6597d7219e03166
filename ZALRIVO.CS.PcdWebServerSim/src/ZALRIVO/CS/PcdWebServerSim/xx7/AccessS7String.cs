/*
 * Reads and writes length-prefixed strings in a memory image, laid out as a maximum-length byte, a
 * current-length byte and then the characters. Reading clamps the current length to the maximum.
 * Writing truncates the string to the maximum and rewrites only the current-length byte and the
 * characters, leaving the maximum-length byte as it is.
 */
using System;
using System.Text;

using ZALRIVO.CS.Core;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
    public class AccessS7String : AccessBase<PdpXx7, PdpValueXx7>
    {
        public AccessS7String(IMemoryBase<PdpXx7, PdpValueXx7> iMemoryBase, bool iIsLittleEndian)
                : base(iMemoryBase, iIsLittleEndian)
        {
        }

        public override PdpValueXx7 GetValue(PdpXx7 pdp)
        {
            try
            {
                uint offset = pdp.Offset;
                byte lMaxLength = m_MemoryBase.GetByte(offset);
                byte lLength = m_MemoryBase.GetByte(offset + 1);
                // A stored length above the maximum is clamped: maximum 10 with length 12 reads
                // only 10 characters.
                if (lLength > lMaxLength)
                {
                    lLength = lMaxLength;
                }

                byte[] lByteData = m_MemoryBase.GetBytes(offset + 2, lLength);

                var lValue = ASCIIEncoding.Default.GetString(lByteData, 0, lLength);

                return new PdpValueXx7(pdp, lValue);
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
                string lValue = (string)value.Value;
                uint offset = pdp.Offset;
                byte lMaxLength = m_MemoryBase.GetByte(offset);

                byte[] lCharAry = System.Text.Encoding.Default.GetBytes(lValue);
                byte lUsedLength = (byte)lCharAry.Length;

                // The check uses the full encoded length, so a 300-byte string with maximum 254 is
                // cut to 254 instead of wrapping in the byte cast.
                if (lCharAry.Length > lMaxLength)
                {
                    lUsedLength = lMaxLength;
                }

                byte[] lByteAry = new byte[lUsedLength + 1];

                Array.Copy(lCharAry, 0, lByteAry, 1, lUsedLength);
                lByteAry[0] = lUsedLength;

                // Writing starts at offset + 1: "HELLO" with maximum 3 writes 3, 'H', 'E', 'L'.
                m_MemoryBase.SetBytes(offset + 1, lByteAry);
            }
            catch (IndexOutOfRangeException)
            {
                string lError = (PdpXx7.EArea.Datablocks == pdp.Area) ? "Memory range invalid in DB" : "Memory range invalid";
                throw new EResponseException(lError);
            }
        }
    }
}
