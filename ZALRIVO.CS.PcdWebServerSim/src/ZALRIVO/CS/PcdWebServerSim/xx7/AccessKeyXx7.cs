/*
 * Builds lookup keys so a PDP and a data file name map to the same string. The key is the area
 * name followed by the data block number, or 0 outside data blocks, e.g. Datablocks12 or Inputs0.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
   public static class AccessKeyXx7
   {
      public static string GetKey (PdpXx7 iPDP)
      {
         uint lDBNumber = 0;
         PdpXx7.EArea lArea = iPDP.Area;
         if (lArea == PdpXx7.EArea.Datablocks)
         {
            lDBNumber = iPDP.DBNumber;
         }

         return lArea.ToString () + lDBNumber;

      }

      public static string GetKey (string iFileName)
      {
         PdpXx7.EArea lArea = GetArea (iFileName);
         uint lDBNumber = 0;

         if (lArea == PdpXx7.EArea.Datablocks)
         {
            // DBxxxx to xxxx
            string lNumber = iFileName.Substring (iFileName.Length - 4);
            lDBNumber = uint.Parse (lNumber);
         }

         return lArea.ToString () + lDBNumber;
      }

      private static PdpXx7.EArea GetArea (string iFileName)
      {
         // DB is tested first and the matching is case-sensitive. Any other prefix throws
         // NotImplementedException.
         if (iFileName.StartsWith ("DB"))
         {
            return PdpXx7.EArea.Datablocks;
         }

         if (iFileName.StartsWith ("I"))
         {
            return PdpXx7.EArea.Inputs;
         }

         if (iFileName.StartsWith ("Q"))
         {
            return PdpXx7.EArea.Outputs;
         }

         if (iFileName.StartsWith ("M"))
         {
            return PdpXx7.EArea.Merkers;
         }

         if (iFileName.StartsWith ("STATUS"))
         {
            return PdpXx7.EArea.Status;
         }

         throw new NotImplementedException ();
      }

   }
}
