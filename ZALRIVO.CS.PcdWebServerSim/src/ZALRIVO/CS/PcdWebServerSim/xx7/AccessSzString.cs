/*
 * Reads and writes zero-terminated strings in a memory image. Reading collects bytes from the
 * PDP's offset until the first zero byte. Writing encodes the string and stores it with a trailing
 * zero; its length is limited only by the image bounds.
 */
using System;
using System.Text;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
    public class AccessSzString : AccessBase<PdpXx7, PdpValueXx7>
    {
        public AccessSzString(IMemoryBase<PdpXx7, PdpValueXx7> iMemoryBase, bool iIsLittleEndian)
                : base(iMemoryBase, iIsLittleEndian)
        {
        }

        public override PdpValueXx7 GetValue(PdpXx7 pdp)
        {
            try
            {
                uint offset = pdp.Offset;
                StringBuilder stringBuilder = new StringBuilder();

                byte lByte;

                do
                {
                    lByte = m_MemoryBase.GetByte(offset++);
                    // Each byte becomes the char with the same code, and the terminating zero is
                    // not appended. A string with no zero byte before the end of the image runs
                    // into the range error below.
                    if (lByte != 0)
                    {
                        stringBuilder.Append((char)lByte);
                    }
                }
                while (lByte != 0);


                return new PdpValueXx7(pdp, stringBuilder.ToString());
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
                string lValue = (string) value.Value;

                byte[] lByteAry = System.Text.Encoding.Default.GetBytes(lValue);
                // One extra byte holds the terminator: "AB" is written as 0x41, 0x42, 0x00.
                byte[] lByteAry2 = new byte[lByteAry.Length + 1];

                lByteAry.CopyTo(lByteAry2, 0);
                lByteAry2[lByteAry.Length] = 0;

                m_MemoryBase.SetBytes(pdp.Offset, lByteAry2);
            }
            catch (IndexOutOfRangeException)
            {
                string lError = (PdpXx7.EArea.Datablocks == pdp.Area) ? "Memory range invalid in DB" : "Memory range invalid";
                throw new EResponseException(lError);
            }

        }
    }
}
