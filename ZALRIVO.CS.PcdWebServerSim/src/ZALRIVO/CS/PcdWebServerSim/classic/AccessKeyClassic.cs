/*
 * Builds the dictionary key that links a PDP to the memory base loaded from a file. Both GetKey
 * overloads produce the area name followed by a number, so they must stay in step.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public static class AccessKeyClassic
    {
        public static String GetKey(PdpClassic iPDP)
        {
            UInt32 dbNr = 0;
            PdpClassic.EArea area = iPDP.Area;
            // Only data blocks and texts carry a number in the key; every other area uses 0.
            switch (area)
            {
                case PdpClassic.EArea.Datablocks:
                    dbNr = iPDP.DBNumber;
                    break;
                case PdpClassic.EArea.Texts:
                    dbNr = iPDP.DBNumber;
                    break;
                default:
                    break;
            }
            String key;
            // Inputs and outputs share one key, as do timers and counters, so each pair resolves
            // to one memory base. For example, an Outputs PDP gives "InputsOutputs0".
            if ((PdpClassic.EArea.Inputs == area) || (PdpClassic.EArea.Outputs == area))
            {
                key = PdpClassic.EArea.Inputs.ToString() + PdpClassic.EArea.Outputs.ToString();
            }
            else if ((PdpClassic.EArea.Timers == area) || (PdpClassic.EArea.Counters == area))
            {
                key = PdpClassic.EArea.Timers.ToString() + PdpClassic.EArea.Counters.ToString();
            }
            else
            {
                key = area.ToString();
            }

            key = key + dbNr;
            return key;
        }

        public static String GetKey(String iFileName)
        {
            PdpClassic.EArea area = GetArea(iFileName);
            UInt32 dbNr = 0;
            //get datablock    
            if (area == PdpClassic.EArea.Datablocks)
            {
                // The number follows the "DB" prefix, so "DB0012" gives 12 and the key
                // "Datablocks12". A non-numeric rest throws from UInt32.Parse.
                String substring = iFileName.Substring(2, iFileName.Length - 2);
                dbNr = UInt32.Parse(substring);
            }
            else if (area == PdpClassic.EArea.Texts)
            {
                // Texts drop the one-letter prefix: "X0005" gives the key "Texts5".
                String substring = iFileName.Substring(1, iFileName.Length - 1);
                dbNr = UInt32.Parse(substring);
            }
            String name;
            if ((PdpClassic.EArea.Inputs == area) || (PdpClassic.EArea.Outputs == area))
            {
                name = PdpClassic.EArea.Inputs.ToString() + PdpClassic.EArea.Outputs.ToString();
            }
            else if ((PdpClassic.EArea.Timers == area) || (PdpClassic.EArea.Counters == area))
            {
                name = PdpClassic.EArea.Timers.ToString() + PdpClassic.EArea.Counters.ToString();
            }
            else
            {
                name = area.ToString();
            }
            // For file names of other areas the digits are ignored, so "R00001" gives "Registers0"
            // and "IO0001" gives "InputsOutputs0".
            name = name + dbNr.ToString();
            return name;
        }

        /// <summary>
        /// Prefix tests run in this order, so "DB" is checked before any single letter, and
        /// "STATUS" only matches after the earlier letters fail. A name that matches no prefix
        /// throws NotImplementedException.
        /// </summary>
        private static PdpClassic.EArea GetArea(String iFileName)
        {
            if (iFileName.StartsWith("DB"))
            {
                return PdpClassic.EArea.Datablocks;
            }
            else if (iFileName.StartsWith("X"))
            {
                return PdpClassic.EArea.Texts;
            }
            else if (iFileName.StartsWith("I") || iFileName.StartsWith("O"))
            {
                return PdpClassic.EArea.Inputs;
            }
            else if (iFileName.StartsWith("F"))
            {
                return PdpClassic.EArea.Flags;
            }
            else if (iFileName.StartsWith("R"))
            {
                return PdpClassic.EArea.Registers;
            }
            else if (iFileName.StartsWith("T") || iFileName.StartsWith("C"))
            {
                return PdpClassic.EArea.Timers;
            }
            else if (iFileName.StartsWith("STATUS"))
            {
                return PdpClassic.EArea.Status;
            }
            throw new NotImplementedException();
        }
    }
}
