/*
 * Converts one PDP value between its text form and the stored object form chosen by the tag's
 * Format. Most formats store a uint holding the raw 32 bits, and the two text formats store the
 * string unchanged. A Datablocks tag stores a uint[] built from a semicolon-separated list.
 * Create(pdp, text) picks the parser and ToString picks the matching printer, both through the
 * CreateValue and ValueToString switches, so a new format needs a case in both. ToString needs
 * m_PDP, which Create or the two-argument constructor sets.
 */
using System;
using System.Text;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
  public class PdpValueClassic : PDPValue<PdpClassic>
  {
    private PdpClassic m_PDP;
    public PdpClassic PDP
    {
      get { return m_PDP; }
    }

    private object m_value;
    public object Value
    {
      get { return m_value; }
    }

    public PdpValueClassic()
    {
    }
    /// <summary>
    /// Stores the value as given, without parsing, so it must already have the object form ToString
    /// expects for the tag's format, such as a uint for Decimal_Signed.
    /// </summary>
    public PdpValueClassic(PdpClassic iPDP, object iPDPValue)
    {
      m_PDP = iPDP;
      m_value = iPDPValue;
    }

    /// <summary>
    /// Keeps only the rightmost width characters, so "101101" on a 4-element Inputs tag is read as
    /// "1101", which is 13. Characters other than 0 and 1 make Convert.ToUInt32 throw its own
    /// exception, not an EResponseException.
    /// </summary>
    protected uint ParseBinary(string iText)
    {
      string parseText = iText;
      uint length = 32;

      if (PdpClassic.EArea.Inputs == m_PDP.Area || PdpClassic.EArea.Outputs == m_PDP.Area || PdpClassic.EArea.Flags == m_PDP.Area)
      {
        length = m_PDP.NrOfElements;
      }

      if (iText.Length > length)
      {
        int start = iText.Length - (int)length;
        parseText = iText.Substring(start);
      }

      uint result = Convert.ToUInt32(parseText, 2);

      return result;
    }

    /// <summary>
    /// The mask uses a 64-bit shift because 1 &lt;&lt; 32 on an int would wrap. For width 32 the
    /// mask is 0xFFFFFFFF and for width 8 it is 0xFF. With leading zeros, 13 at width 8 prints
    /// "00001101".
    /// </summary>
    protected string BinaryToString(object iValue, bool iLeadingZeros)
    {
      uint val1 = (uint)iValue;
      uint mask = 0xffffffff;
      uint val2;
      uint len = 32;
      if (PdpClassic.EArea.Inputs == m_PDP.Area || PdpClassic.EArea.Outputs == m_PDP.Area || PdpClassic.EArea.Flags == m_PDP.Area)
      {
        len = m_PDP.NrOfElements;
      }
      mask = (uint)((1L << (int)len) - 1L);
      val2 = val1 & mask;
      string result = Convert.ToString(val2, 2);
      if (iLeadingZeros && result.Length < len)
      {
        result = new string('0', (int)len - result.Length) + result;
      }
      return result;
    }

    /// <summary>
    /// Digits accumulate until a unit of h, m, ms or s, and each unit adds to a millisecond total
    /// that is then stored as microseconds. "1h2m3s" gives 3,723,000 ms and 3,723,000,000 us, while
    /// "2h" overflows uint in the checked multiply and is reported as invalid. A unit with no
    /// digits before it fails UInt32.Parse, and digits after the last unit are not counted. Any
    /// inner error, including the unknown-letter one, is re-wrapped as "invalid t format".
    /// </summary>
    protected uint ParseTime(string iText)
    {
      uint result = 0;
      try
      {
        uint ms = 0;
        int i = 0;
        string strInt = string.Empty;
        while (i < iText.Length)
        {
          char c = iText[i];
          if (char.IsDigit(c))
          {
            strInt += c;
          }
          else
          {
            switch (c)
            {
              case 'h':
                {
                  ms += UInt32.Parse(strInt) * 60 * 60 * 1000;
                  break;
                }
              case 'm':
                {
                  if (i + 1 < iText.Length && 's' == iText[i + 1])
                  {
                    ms += UInt32.Parse(strInt);
                    i++;
                  }
                  else
                  {
                    ms += UInt32.Parse(strInt) * 60 * 1000;
                  }
                  break;
                }
              case 's':
                {
                  ms += UInt32.Parse(strInt) * 1000;
                  break;
                }
              default:
                {
                  string s = "invalid b format {0}";
                  throw new EResponseException(string.Format(s, iText));
                }
            }

            strInt = string.Empty;
          }

          i++;
        }

        result = checked(ms * 1000); // Return us as uint
      }
      catch (Exception ex)
      {
        string s = "invalid t format: {0}";
        throw new EResponseException(string.Format(s, ex.Message));
      }
      return result;
    }
    /// <summary>
    /// Prints whole seconds only, so milliseconds are dropped. Hours appear only when non-zero, and
    /// minutes appear when hours or minutes are non-zero. 3,723,000,000 prints "1h2m3s" and
    /// 65,000,000 prints "1m5s".
    /// </summary>
    protected string TimeToString(object iValue)
    {
      uint val = (uint)iValue;
      uint sec = val / 1000000; // us to s
      uint h = sec / 3600;
      sec -= 3600 * h;
      uint m = sec / 60;
      uint s = sec - m * 60;
      string result = "";
      if (0 != h) result = h + "h";
      if (0 != h || 0 != m) result += m + "m";
      result += s + "s";

      return result;
    }

    /// <summary>
    /// Requires exactly "HH:MM" and stores hour*100+minute, so "16:22" becomes 1622. The range
    /// errors are thrown inside the try and so reach the caller re-wrapped as "invalid K format".
    /// </summary>
    protected uint ParseInterpretedTime(string iText)
    {
      uint intTime = 0;
      string[] parts = iText.Split(':');
      if (2 != parts.Length || 2 != parts[0].Length || 2 != parts[1].Length)
      {
        string se = "invalid T format: {0}";
        throw new EResponseException(string.Format(se, iText));
      }

      try
      {
        byte hour = Byte.Parse(parts[0]);
        if (hour < 0 || hour > 23)
        {
          string se = "hour out of range: {0}";
          throw new EResponseException(string.Format(se, iText));
        }
        byte minute = Byte.Parse(parts[1]);
        if (minute < 0 || minute > 59)
        {
          string se = "minute out of range: {0}";
          throw new EResponseException(string.Format(se, iText));
        }

        intTime = (uint)(hour * 100 + minute); // Return uint in form 1622
      }
      catch (Exception ex)
      {
        string se = "invalid K format: {0}";
        throw new EResponseException(string.Format(se, ex.Message));
      }
      return intTime;
    }
    /// <summary>
    /// Reverses ParseInterpretedTime, so 905 prints "09:05"; values above 2359 print a message
    /// instead of throwing.
    /// </summary>
    protected string InterpretedTimeToString(object iValue)
    {
      string result;
      uint val = (uint)iValue;
      if (val >= 0 && val <= 2359)
      {
        uint hour = val / 100;
        uint min = val % 100;
        result = string.Format("{0:00}:{1:00}", hour, min);
      }
      else
      {
        result = "value out of range";
      }

      return result;
    }

    /// <summary>
    /// Joins the integer and fraction digits and parses them as one signed number. "12,5" and
    /// "12.5" give 125, "12" gives 120, and "-1,5" gives -15, stored as its uint bit pattern.
    /// </summary>
    protected uint ParseDecimal_WithComma(string iText)
    {
      uint result;
      string[] parts = iText.Split(new char[] { '.', ',' });
      if (parts.Length > 2 || parts.Length == 0)
      {
        string se = "invalid Decimal_WithComma format: {0}";
        throw new EResponseException(string.Format(se, iText));
      }
      try
      {
        result = (uint)Int32.Parse(parts[0] + (parts.Length > 1 ? parts[1] : "0"));
      }
      catch (Exception ex)
      {
        string se = "invalid Decimal_WithComma format: {0}";
        throw new EResponseException(string.Format(se, ex.Message));
      }
      return result;
    }
    /// <summary>
    /// Reads the bits back as signed and prints one decimal digit, so 125 gives "12,5" and -15
    /// gives "-1,5".
    /// </summary>
    protected string Decimal_WithCommaToString(object iValue)
    {
      int val = (int)(uint)iValue;
      bool isNegative = (val < 0);
      val = Math.Abs(val);

      int part1 = val / 10;
      int part2 = val % 10;

      string result;

      if (isNegative)
      {
        result = string.Format("-{0},{1}", part1, part2);
      }
      else
      {
        result = string.Format("{0},{1}", part1, part2);
      }

      return result;
    }

    /// <summary>
    /// Accepts plain hex digits with no "0x" prefix and no sign; "ff" and "FF" both give 255.
    /// </summary>
    protected uint ParseHex(string iText)
    {
      try
      {
        return UInt32.Parse(iText, System.Globalization.NumberStyles.AllowHexSpecifier);
      }
      catch
      {
        throw new EResponseException("invalid x,X format: {0}", iText);
      }
    }
    /// <summary>
    /// ValueToString always asks for capitals, so 255 prints "FF".
    /// </summary>
    protected string HexToString(object iValue, bool iCapitalLetters)
    {
      uint val = (uint)iValue;
      string result = iCapitalLetters ? val.ToString("X") : val.ToString("x");
      return result;
    }

    /// <summary>
    /// Signed text keeps its bit pattern, so "-1" is stored as 0xFFFFFFFF and Int32ToString prints
    /// it back as "-1".
    /// </summary>
    protected uint ParseInt32(string iText)
    {
      int d;
      try
      {
        d = Int32.Parse(iText);
      }
      catch
      {
        throw new EResponseException("invalid d format: {0}", iText);
      }
      return (uint)d;
    }
    protected string Int32ToString(object iValue)
    {
      return ((int)(uint)iValue).ToString();
    }

    /// <summary>
    /// PCDConv does the conversion from text; the exponent it also returns is not used, and any
    /// failure becomes "invalid f format".
    /// </summary>
    protected uint ParseFloatingPoint(string iText)
    {
      uint result;
      try
      {
        int exp;
        result = ZALRIVO.CS.SBUtils.PCDConv.PcdAToFFP(iText, out exp);
      }
      catch
      {
        throw new EResponseException("invalid f format: {0}", iText);
      }
      return result;
    }
    /// <summary>
    /// Non-negative values get an explicit leading '+' in the scientific pattern, and negative ones
    /// keep their minus sign.
    /// </summary>
    protected string FloatingPointToString(object iValue)
    {
      uint ffp = (uint)iValue;
      float ieee = ZALRIVO.CS.SBUtils.PCDConv.PcdFFPToIEEE(ffp);
      if (ieee < 0)
      {
        return string.Format("{0:.00000000E+00}", ieee);
      }
      else
      {
        return string.Format("{0:+.00000000E+00}", ieee);
      }
    }

    /// <summary>
    /// The two text formats return the string as is, and every other format returns a uint.
    /// </summary>
    virtual protected object CreateValue(string iPDPValue)
    {
      switch (m_PDP.Format)
      {
        case PdpClassic.EFormat.Hex_Uppercase:
          return ParseHex(iPDPValue);
        case PdpClassic.EFormat.Decimal_Signed:
          return ParseInt32(iPDPValue);
        case PdpClassic.EFormat.Decimal_WithComma:
          return ParseDecimal_WithComma(iPDPValue);
        case PdpClassic.EFormat.Binary:
          return ParseBinary(iPDPValue);
        case PdpClassic.EFormat.Time:
          return ParseTime(iPDPValue);
        case PdpClassic.EFormat.FloatingPoint:
          return ParseFloatingPoint(iPDPValue);
        case PdpClassic.EFormat.Text:
          return iPDPValue;
        case PdpClassic.EFormat.InterpretedText:
          return iPDPValue;
        case PdpClassic.EFormat.InterpretedTime:
          return ParseInterpretedTime(iPDPValue);
      }
      return null; // error!
    }

    virtual protected string ValueToString(Object iValue)
    {
      string result = "";
      switch (m_PDP.Format)
      {
        case PdpClassic.EFormat.Hex_Uppercase:
          result = HexToString(iValue, true);
          break;
        case PdpClassic.EFormat.Decimal_Signed:
          result = Int32ToString(iValue);
          break;
        case PdpClassic.EFormat.Decimal_WithComma:
          result = Decimal_WithCommaToString(iValue);
          break;
        case PdpClassic.EFormat.Binary:
          result = BinaryToString(iValue, true);
          break;
        case PdpClassic.EFormat.Time:
          result = TimeToString(iValue);
          break;
        case PdpClassic.EFormat.FloatingPoint:
          result = FloatingPointToString(iValue);
          break;
        case PdpClassic.EFormat.Text:
          result = (string)iValue;
          break;
        case PdpClassic.EFormat.InterpretedText:
          result = (string)iValue;
          break;
        case PdpClassic.EFormat.InterpretedTime:
          result = InterpretedTimeToString(iValue);
          break;
      }
      return result;
    }

    /// <summary>
    /// Makes one element per ';'-separated item, so the array length follows the text and not
    /// NrOfElements, and "1;2;3" on a Decimal_Signed tag gives {1,2,3}. Items whose parser returns
    /// no uint, as with the text formats, leave 0 in their slot.
    /// </summary>
    protected object CreateUIntArray(string iValue)
    {
      string[] sArray = iValue.Split(';');

      uint[] uArray = new uint[sArray.Length];

      for (int i = 0; i < sArray.Length; i++)
      {
        object o = CreateValue(sArray[i]);

        if (o is uint)
        {
          uArray[i] = (uint)o;
        }
      }
      return uArray;
    }
    /// <summary>
    /// Joins each element's formatted text with ';'; a value that is not a uint[] is printed as a
    /// single value.
    /// </summary>
    protected string UIntArrayToString(object iValue)
    {
      if (iValue is uint[])
      {
        StringBuilder sb = new StringBuilder();

        foreach (uint val in (uint[])iValue)
        {
          if (0 != sb.Length)
          {
            sb.Append(';');
          }

          string s = ValueToString(val);

          sb.Append(s);
        }

        return sb.ToString();
      }

      return ValueToString(iValue);
    }

    //
    // PDPValue interface 
    //
    public override void Create(PdpClassic iPDP, string iPDPValue)
    {

      // The Datablocks area decides here between an array and a single value, and ToString must
      // see the same area to read the value back.
      m_PDP = iPDP;
      if (PdpClassic.EArea.Datablocks == iPDP.Area)
        m_value = CreateUIntArray(iPDPValue);
      else
        m_value = CreateValue(iPDPValue);
    }
    public override string ToString()
    {
      string result;
      if (PdpClassic.EArea.Datablocks == m_PDP.Area)
        result = UIntArrayToString(m_value);
      else
        result = ValueToString(m_value);

      return result;
    }
  }
}
