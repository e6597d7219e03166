/*
 * Reads and writes single bits of a byte in the memory base, at the PDP's offset and bit number.
 * An IndexOutOfRangeException from the memory base becomes an EResponseException whose text
 * separates data blocks from other areas.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
   public class AccessBit : AccessBase<PdpXx7, PdpValueXx7>
   {
      public AccessBit (IMemoryBase<PdpXx7, PdpValueXx7> iMemoryBase, bool iIsLittleEndian) :
         base (iMemoryBase, iIsLittleEndian)
      {
      }


      public override PdpValueXx7 GetValue (PdpXx7 pdp)
      {
         try
         {
            return new PdpValueXx7 (pdp, GetBitNumberValue (pdp.Offset, pdp.BitNumber));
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
            // Read-modify-write of one byte. Only a value of exactly 1 sets the bit; any other
            // value clears it. E.g. byte 0x24 with bit 1 and value 1 gives 0x26, and with bit 2
            // and value 0 gives 0x20.
            int memoryByte = m_MemoryBase.GetByte (pdp.Offset);
            uint bitValue = ((uint) value.Value);
            int bitOffset = (int) pdp.BitNumber;

            if (1 == bitValue)
            {
               memoryByte = memoryByte | (1 << bitOffset);
            }
            else
            {
               memoryByte = memoryByte & ~(1 << bitOffset);
            }

            m_MemoryBase.SetByte (pdp.Offset, (byte) memoryByte);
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

      private UInt32 GetBitNumberValue (uint iOffset, uint iBitNumber)
      {
         byte memoryByte = m_MemoryBase.GetByte (iOffset);
         int bitNumber = (int) iBitNumber;
         // get a signed int from memory byte
         int memoryBit = memoryByte & (1 << bitNumber);
         UInt32 ret = 0;

         if (0 < memoryBit)
         {
            ret = 1;
         }

         return ret;
      }
   }
}
