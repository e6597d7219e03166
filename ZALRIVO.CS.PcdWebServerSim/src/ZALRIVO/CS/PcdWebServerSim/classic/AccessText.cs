/*
 * Reads and writes the whole memory base as one plain string in the system default encoding, with
 * no markup interpretation.
 */
using System;
using System.Text;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class AccessText : AccessBase<PdpClassic, PdpValueClassic>
    {
        public AccessText(IMemoryBase<PdpClassic, PdpValueClassic> iMemoryBase, bool iIsLittleEndian)
            : base(iMemoryBase, iIsLittleEndian)
        {
        }

        public override PdpValueClassic GetValue(PdpClassic pdp)
        {
            byte[] bytes = m_MemoryBase.GetBytes(0, (UInt32)m_MemoryBase.Length);
            // Trailing NUL bytes are padding and are trimmed from the returned string.
            string textValue = System.Text.Encoding.Default.GetString(bytes, 0, bytes.Length).TrimEnd('\0');
            return new PdpValueClassic(pdp, textValue);
        }

       public override void SetValue(PdpClassic pdp,PdpValueClassic value)
       {
           String text = (String)value.Value;
           byte[] bytes = System.Text.Encoding.Default.GetBytes(text);
           // Text longer than the memory base is rejected before anything is written.
           if (bytes.Length > m_MemoryBase.Length)
           {
               throw new EResponseException("Memory range invalid");
           }
           // With 8 bytes of memory, "abc" is written as three bytes plus five zeros, which
           // GetValue trims again.
           Array.Resize(ref bytes, m_MemoryBase.Length); // the rest of the old text is cleared
           m_MemoryBase.SetBytes(0, bytes);
       }
    }
}
