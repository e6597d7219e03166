/*
 * Builds lookup keys for classic memory areas, either from a parsed PdpClassic or from a file
 * name; both paths give the same shape, an area name followed by a number. Inputs and outputs
 * share one key prefix, and so do timers and counters. Only datablocks and texts carry their
 * number into the key, so keys for every other area end in '0'. The file-name path first maps the
 * leading letters to an area with GetArea and then reads the number from the rest of the name.
 */
using System;
using System.Linq;

namespace ElveRo.PcdWebServerSim.classic
{
    public static class AccessKeyClassic
    {


        /// <summary>
        /// Builds the key from a parsed address: a datablock with DBNumber 5 gives 'Datablocks5',
        /// and any input or output gives 'InputsOutputs0'.
        /// </summary>
        public static string GetKey(PdpClassic iPDP)
        {
            uint DBNo = 0;
            PdpClassic.EArea area = iPDP.Area;
            if (area == PdpClassic.EArea.Datablocks)
            {
                DBNo = iPDP.DBNumber;
            }
            else if (area == PdpClassic.EArea.Texts)
            {
                DBNo = iPDP.DBNumber;
            }


            string name;
            // Inputs and outputs get the same key no matter which of the two was asked for.
            if (area == PdpClassic.EArea.Inputs || PdpClassic.EArea.Outputs == area)
            {
                name = PdpClassic.EArea.Inputs.ToString() + PdpClassic.EArea.Outputs.ToString();
            }
            else if (PdpClassic.EArea.Timers == area || PdpClassic.EArea.Counters == area)
            {
                name = PdpClassic.EArea.Timers.ToString() + PdpClassic.EArea.Counters.ToString();
            }
            else
            {
                name = area.ToString();
            }

            // Appends the decimal text of DBNo; areas other than datablocks and texts keep 0 here.
            name = name + DBNo;

            return name;
        }




        #region AccessKey
        /// <summary>
        /// Creates an Access Key from the given file name.
        /// The name contains the memory type and the address, e.g. 'I123' as filename for a request to address 123 in inputs.
        /// </summary>
        /// <param name="iFileName"></param>
        /// <returns>the access key used for access</returns>
        public static string GetKey(string iFileName)
        {
            // GetArea throws an ArgumentException for an unrecognised start of the name, and that
            // exception leaves this method unchanged.
            PdpClassic.EArea area = GetArea(iFileName);
            uint DBNo = 0;
            if (area == PdpClassic.EArea.Datablocks)
            {
                // Skips the two-letter 'DB' prefix, so 'DB12' gives 12; an empty or non-numeric
                // rest makes Convert.ToUInt32 throw.
                string address = iFileName.Substring(2, iFileName.Length - 2);
                DBNo = Convert.ToUInt32(address);
            }
            else if (area == PdpClassic.EArea.Texts)
            {
                // Skips the one-letter 'X' prefix, so 'X7' gives the key 'Texts7'.
                string address = iFileName.Substring(1, iFileName.Length - 1);
                DBNo = Convert.ToUInt32(address);
            }

            string name;
            if (area == PdpClassic.EArea.Inputs || PdpClassic.EArea.Outputs == area)
            {
                name = PdpClassic.EArea.Inputs.ToString() + PdpClassic.EArea.Outputs.ToString();
            }
            else if (PdpClassic.EArea.Timers == area || PdpClassic.EArea.Counters == area)
            {
                name = PdpClassic.EArea.Timers.ToString() + PdpClassic.EArea.Counters.ToString();
            }
            else
            {
                name = area.ToString();
            }

            // Other areas ignore the number in the name: 'I123' and 'O5' both give
            // 'InputsOutputs0'.
            name = name + DBNo.ToString();

            return name;
        }

        #endregion AccessKey

        private static PdpClassic.EArea GetArea(string iFileName)
        {
            // Upper-casing with the invariant culture makes 'db3' and 'DB3' match the same way.
            string Name = iFileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

            if (Name.StartsWith("DB"))
                return PdpClassic.EArea.Datablocks;
            if (Name.StartsWith("X"))
                return PdpClassic.EArea.Texts;
            // Outputs are returned as Inputs, just as 'C' returns Timers below; the key is the
            // same because both members of each pair share one prefix.
            if (Name.StartsWith("I") || Name.StartsWith("O"))
                return PdpClassic.EArea.Inputs;
            if (Name.StartsWith("F"))
                return PdpClassic.EArea.Flags;
            if (Name.StartsWith("R"))
                return PdpClassic.EArea.Registers;
            if (Name.StartsWith("T") || Name.StartsWith("C"))
                return PdpClassic.EArea.Timers;
            // Only names starting with the full word STATUS match here; a name such as 'S1' falls
            // through to the exception.
            if (Name.StartsWith("STATUS"))
                return PdpClassic.EArea.Status;

            throw new ArgumentException("unknown memory area in file name", "iFileName");
        }





    }
}
