/*
 * Reads and writes four-byte values at the PDP's offset, passing each value through SwapDW between
 * BitConverter and the memory. Range errors become EResponseException, with separate text for data
 * blocks.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{

   public class AccessDWord : AccessBase<PdpXx7, PdpValueXx7>
   {
      public AccessDWord (IMemoryBase<PdpXx7, PdpValueXx7> iMemoryBase, bool iIsLittleEndian) :
         base (iMemoryBase, iIsLittleEndian)
      {
      }


      public override PdpValueXx7 GetValue (PdpXx7 pdp)
      {
         try
         {
            byte[] bytes = m_MemoryBase.GetBytes (pdp.Offset, 4);
            // BitConverter reads in the machine's byte order. SetValue applies SwapDW before
            // writing, so a value written and read back has passed through SwapDW twice.
            UInt32 value = BitConverter.ToUInt32 (bytes, 0);

            value = SwapDW (value);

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
            // The value is cast to UInt32 before SwapDW. Exactly four bytes are written, because
            // GetBytes of a UInt32 returns four.
            UInt32 uiValue = (UInt32) value.Value;
            uiValue = SwapDW (uiValue);
            byte[] bytes = BitConverter.GetBytes (uiValue);

            m_MemoryBase.SetBytes (pdp.Offset, bytes);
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
