using System;
using System.Globalization;

namespace ElveRo.PcdWebServerSim.xx7
{
  /// <summary>
  /// Keys are the area name followed by the DB number, for example "Datablocks12", or "Inputs0" for
  /// any area that is not a datablock. Both overloads must build the same form so that keys from
  /// files match keys from requests.
  /// </summary>
  public static class AccessKeyXx7
  {
    /// <summary>
    /// Generates a dictionary key based on either a Datablock or a known Area
    /// </summary>
    /// <param name="iPDP">The PDP Requested data</param>
    /// <returns>The area name followed by the datablock number (0 for all other areas)</returns>
    public static string GetKey(PdpXx7 iPDP)
    {
      uint xDBNumber = 0;
      PdpXx7.EArea xArea = iPDP.Area;
      if (xArea == PdpXx7.EArea.Datablocks)
      {
        xDBNumber = (uint)iPDP.DBNumber;
      }

      string xKey = xArea.ToString() + xDBNumber;
      return xKey;
    }

    /// <summary>
    /// The area name followed by the datablock number (0 for all other areas)
    /// </summary>
    /// <param name="iFileName"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException">Bad area lookup</exception>
    public static string GetKey(string iFileName)
    {
      PdpXx7.EArea xArea = GetArea(iFileName);
      uint xDBNumber = 0;
      if (xArea == PdpXx7.EArea.Datablocks)
      {
        // The last four characters give the DB number, for example "DB0012" gives 12. Shorter
        // names throw ArgumentOutOfRangeException, and non-digits throw FormatException.
        string xDBNumberString = iFileName.Substring(iFileName.Length - 4);
        xDBNumber = UInt32.Parse(xDBNumberString);
      }

      string xKey = xArea.ToString() + xDBNumber;
      return xKey;
    }

    private static PdpXx7.EArea GetArea(string iFileName)
    {
      string xUpperFileName = iFileName.ToUpper(CultureInfo.InvariantCulture);
      // Prefixes are matched case-insensitively. "DB" is tested first, and none of "I", "Q" or "M"
      // can also match "STATUS".
      if (xUpperFileName.StartsWith("DB"))
        return PdpXx7.EArea.Datablocks;
      if (xUpperFileName.StartsWith("I"))
        return PdpXx7.EArea.Inputs;
      if (xUpperFileName.StartsWith("Q"))
        return PdpXx7.EArea.Outputs;
      if (xUpperFileName.StartsWith("M"))
        return PdpXx7.EArea.Merkers;
      if(xUpperFileName.StartsWith("STATUS"))
        return PdpXx7.EArea.Status;
      throw new ArgumentException("unknown area", "iFileName");
    }
  }
}
