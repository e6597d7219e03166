/*
 * Reads and writes one byte at the PDP's offset. The memory base's IndexOutOfRangeException
 * becomes an EResponseException, with separate text for data blocks.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
   public class AccessByte : AccessBase<PdpXx7, PdpValueXx7>
   {
      public AccessByte (IMemoryBase<PdpXx7, PdpValueXx7> iMemoryBase, bool iIsLittleEndian) :
          base (iMemoryBase, iIsLittleEndian)
      {
      }


      public override PdpValueXx7 GetValue (PdpXx7 pdp)
      {
         try
         {
            // The byte is widened to UInt32 without sign extension, so 0xFF reads as 255.
            UInt32 value = m_MemoryBase.GetByte (pdp.Offset);
            return new PdpValueXx7 (pdp, value);
         }
         catch (IndexOutOfRangeException)
         {
            string error;

            if (PdpXx7.EArea.Datablocks == pdp.Area)
            {
               error = "Memory range invalid in DB";
            }
            else
            {
               error = "Memory range invalid";
            }

            throw new EResponseException (error);
         }
      }

      public override void SetValue (PdpXx7 pdp, PdpValueXx7 value)
      {
         try
         {
            // In the default unchecked context only the low eight bits are written, e.g. 300 is
            // stored as 44.
            byte b = (byte) (UInt32) value.Value;
            m_MemoryBase.SetByte (pdp.Offset, b);
         }
         catch (IndexOutOfRangeException)
         {
            string error;

            if (PdpXx7.EArea.Datablocks == pdp.Area)
            {
               error = "Memory range invalid in DB";
            }
            else
            {
               error = "Memory range invalid";
            }

            throw new EResponseException (error);
         }
      }
   }
}
