/*
 * Parses one classic PDP variable tag of the form "PDP,,Address[/Nr][,Format]" into a memory area,
 * offset, data block number, element count and output format, which PdpValueClassic then uses to
 * read and print values. Create checks the fixed "PDP" field and the empty second field, then
 * dispatches on the first address letter to one of the Parse…Address helpers. It picks the format
 * last and checks it against the area already set. Every rejection is an EResponseException whose
 * text comes from GetErrorText, and a failed Create can leave some fields already changed.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
  public class PdpClassic : PDP
  {
    /// <summary>
    /// Keeps the exact text passed to Create, which ToString returns; the field-based constructor
    /// leaves it unset.
    /// </summary>
    private string m_AsString;
    public PdpClassic() { }

    /// <summary>
    /// Sets every property directly, without validation and without tag text.
    /// </summary>
    public PdpClassic(EArea iArea, uint iOffset, uint iDBNumber, uint iNrOfElements, EFormat iFormat)
    {
      m_Area = iArea;
      m_Offset = iOffset;
      m_DBNumber = iDBNumber;
      m_NrOfElements = iNrOfElements;
      m_Format = iFormat;
    }
    #region Classic PDP
    /// <summary>
    /// Inputs, Outputs and Flags are the areas whose binary width in PdpValueClassic is
    /// NrOfElements instead of 32.
    /// </summary>
    public enum EArea
    {
      Inputs = 0,
      Outputs = 1,
      Flags = 2,
      Registers = 3,
      Timers = 4,
      Counters = 5,
      Texts = 6,
      Datablocks = 7,
      Status = 8,
    }
    private EArea m_Area;
    public EArea Area
    {
      get { return m_Area; }
    }

    private uint m_Offset;
    public uint Offset
    {
      get { return m_Offset; }
    }

    private uint m_DBNumber;
    public uint DBNumber
    {
      get { return m_DBNumber; }
    }

    private uint m_NrOfElements;
    public uint NrOfElements
    {
      get { return m_NrOfElements; }
    }

    /// <summary>
    /// Chosen by one letter in ParseFormat; a tag without a format field gets Decimal_Signed.
    /// </summary>
    public enum EFormat
    {
      Hex_Uppercase,
      Decimal_Signed,
      Decimal_WithComma,
      Binary,
      Time,
      FloatingPoint,
      Text,
      InterpretedText,
      InterpretedTime
    }

    private EFormat m_Format;
    public EFormat Format
    {
      get { return m_Format; }
    }

    public enum EPDPParserErrors
    {
      TAG_OK = 0,
      TAG_STRINGS_ONLY_IN_DB = -20,
      TAG_SYNTAX_ERROR = -19,
      TAG_INVALID_FORMAT = -18,
      TAG_NO_VARIABLE = -17,
      TAG_VARIABLE_ONLY = -16,
      TAG_READ_ONLY = -15,
      TAG_NOT_SUPPORTED = -14
    }

    /// <summary>
    /// TAG_OK, TAG_VARIABLE_ONLY and TAG_READ_ONLY have no text of their own and fall through to
    /// the generic message.
    /// </summary>
    static public string GetErrorText(EPDPParserErrors iError)
    {
      switch (iError)
      {
        case EPDPParserErrors.TAG_NO_VARIABLE:
          return "No such variable found";
        case EPDPParserErrors.TAG_STRINGS_ONLY_IN_DB:
          return "String cannot be read in specified memory area";
        case EPDPParserErrors.TAG_INVALID_FORMAT:
          return "Invalid format (for specified area)";
        case EPDPParserErrors.TAG_NOT_SUPPORTED:
          return "Not supported feature";
        case EPDPParserErrors.TAG_SYNTAX_ERROR:
          return "Syntax error in tag";
        default:
          return "Unknown error in PLC Web-Access";
      }
    }

    /// <summary>
    /// Reads "DB&lt;n&gt;.&lt;offset&gt;[/&lt;count&gt;]", so "DB0.0/64" gives DBNumber 0, Offset 0
    /// and NrOfElements 64, and "DB3.8" gives a count of 1. "DB" must open the text. A missing '.'
    /// or any number that UInt32.Parse rejects is a syntax error, and the area is already set to
    /// Datablocks before the numbers are checked.
    /// </summary>
    protected virtual void ParseDBAddress(string iAddress)
    {
      string[] parts = iAddress.Split(new char[] { '.' });
      if (parts.Length < 2)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
      string part1 = parts[0];
      if (part1.IndexOf("DB") != 0)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
      m_Area = EArea.Datablocks;
      try
      {
        m_DBNumber = UInt32.Parse(part1.Substring(2));
      }
      catch
      {
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
      }

      string part2 = parts[1];
      string[] parts2 = part2.Split(new char[] { '/' });
      if (parts2.Length == 0 || parts2.Length > 2)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
      string part21 = parts2[0];
      try
      {
        m_Offset = UInt32.Parse(part21);
      }
      catch
      {
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
      }

      m_NrOfElements = 1;

      if (parts2.Length == 2)
      {
        try
        {
          m_NrOfElements = UInt32.Parse(parts2[1]);
        }
        catch
        {
          throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
        }
      }

    }

    /// <summary>
    /// Reads "&lt;I|O|F&gt;&lt;offset&gt;[/&lt;count&gt;]"; Create calls it only for those three
    /// letters, so the switch always sets an area. "I2/10" gives Inputs, Offset 2 and NrOfElements
    /// 10, while "I2" gives a count of 1. Fewer than two characters before '/' or a second '/' is a
    /// syntax error.
    /// </summary>
    protected virtual void ParseIOFAddress(string iAddress)
    {
      string[] parts = iAddress.Split(new char[] { '/' });
      if (parts.Length == 0 || parts.Length > 2)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

      string part1 = parts[0];

      if (part1.Length < 2)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

      switch (part1[0])
      {
        case 'I':
          m_Area = EArea.Inputs;
          break;
        case 'O':
          m_Area = EArea.Outputs;
          break;
        case 'F':
          m_Area = EArea.Flags;
          break;
      }
      try
      {
        String tmp = part1.Substring(1);
        m_Offset = UInt32.Parse(tmp);
      }
      catch
      {
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
      }

      m_NrOfElements = 1;
      if (parts.Length == 2)
      {
        try
        {
          m_NrOfElements = UInt32.Parse(parts[1]);
        }
        catch
        {
          throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
        }
      }
    }
    /// <summary>
    /// Same shape as ParseIOFAddress for R, T and C, so "R5/10" gives Registers, Offset 5 and 10
    /// elements. Offset and count share one try, so a failure in either gives the same syntax
    /// error.
    /// </summary>
    protected virtual void ParseRTCAddress(string iAddress)
    {
      if (iAddress.Length < 2)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
      char c = iAddress[0];
      switch (c)
      {
        case 'R':
          m_Area = EArea.Registers;
          break;
        case 'T':
          m_Area = EArea.Timers;
          break;
        case 'C':
          m_Area = EArea.Counters;
          break;
      }
      string[] parts = iAddress.Split(new char[] { '/' });
      if (parts.Length > 2)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
      try
      {
        String tmp = parts[0].Substring(1);
        m_Offset = UInt32.Parse(tmp);
        m_NrOfElements = (2 == parts.Length) ? UInt32.Parse(parts[1]) : 1;
      }
      catch
      {
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
      }
    }
    /// <summary>
    /// Takes the number after the prefix as DBNumber and always leaves Area as Texts. The prefix is
    /// four characters for a tag starting with 'T' ("TEXT") and one character otherwise, so "TEXT2"
    /// and "X2" both give DBNumber 2. Any text after the prefix that Convert.ToUInt32 rejects is a
    /// syntax error.
    /// </summary>
    protected virtual void ParseTextAddress(string iAddress)
    {
      if (iAddress.Length < 1)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

      int indOffset = 2;

      char c = iAddress[0];
      switch (c)
      {
        case 'T':
          indOffset = 5;
          break;
        case 'X':
          m_Area = EArea.Counters;
          break;
      }

      m_Area = EArea.Texts;
      if (iAddress.Length < indOffset)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

      try
      {
        m_DBNumber = Convert.ToUInt32(iAddress.Substring(indOffset - 1));
      }
      catch
      {
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
      }
    }

    /// <summary>
    /// Accepts only the exact word "STATUS"; Create passes any area starting with "STATUS", so
    /// "STATUS1" fails here with TAG_NO_VARIABLE instead of a syntax error.
    /// </summary>
    protected virtual void ParseStatus(string iAddress)
    {
      if ("STATUS" != iAddress)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_NO_VARIABLE));

      m_Area = EArea.Status;
    }

    /// <summary>
    /// Must run after the address parser, because each case checks m_Area. Letters are
    /// case-insensitive, and B/Y, H/X and A/S are synonyms. "K" is allowed only on Registers and
    /// "T" only on Timers, while "A"/"S" and "I" need Texts or Status. B/Y is allowed everywhere
    /// except Counters, Timers and Status, and D, H, F and C everywhere except Texts. m_Format is
    /// written before the check, so a rejected letter still leaves it changed.
    /// </summary>
    protected virtual void ParseFormat(string iFormat)
    {
      if (iFormat.Length != 1)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));

      switch (Char.ToUpper(iFormat[0]))
      {
        case 'B':
        case 'Y':
          m_Format = EFormat.Binary;
          if (EArea.Counters == m_Area || EArea.Timers == m_Area || EArea.Status == m_Area)
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
          }
          break;
        case 'D':
          m_Format = EFormat.Decimal_Signed;
          if (EArea.Texts == m_Area)
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
          }
          break;
        case 'H':
        case 'X':
          m_Format = EFormat.Hex_Uppercase;
          if (EArea.Texts == m_Area)
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
          }
          break;
        case 'F':
          m_Format = EFormat.FloatingPoint;
          if (EArea.Texts == m_Area)
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
          }
          break;
        case 'T':
          m_Format = EFormat.Time;
          if (EArea.Timers != m_Area)
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
          }
          break;
        case 'A':
        case 'S':
          m_Format = EFormat.Text;
          if (m_Area != EArea.Texts && m_Area != EArea.Status)
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
          }
          break;
        case 'C':
          m_Format = EFormat.Decimal_WithComma;
          if (EArea.Texts == m_Area)
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
          }
          break;
        case 'I':
          m_Format = EFormat.InterpretedText;
          if (m_Area != EArea.Texts && m_Area != EArea.Status)
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
          }
          break;
        case 'K':
          m_Format = EFormat.InterpretedTime;
          if (m_Area != EArea.Registers)
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
          }
          break;
        default:
          throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
      }
    }

    #endregion Classic PDP
    #region PDP
    /// <summary>
    /// Construct PDP based on string in format:
    /// 
    /// PDP,,Address[/Nr][,Format]
    /// 
    /// PDP,,IMB 
    /// PDP,,I0/10,D
    /// PDP,,I2/10
    /// PDP,,DB0.0/64,C
    /// PDP,,R5/10,K
    /// PDP,,TEXTDB0 
    /// PDP,,TEXT0002/10,H
    /// PDP,,XD0020,I
    /// STATUS
    /// 
    /// </summary>
    public override void Create(string iPDP)
    {
      // Splitting on commas turns "PDP,,I0/10,D" into four parts: "PDP", the required empty field,
      // the address "I0/10" and the format "D". Three parts means there is no format field. The
      // address is parsed first because ParseFormat checks the area it sets.
      m_AsString = iPDP;

      string[] parts = iPDP.Split(new char[] { ',' });

      if (parts.Length != 4 && parts.Length != 3)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

      if ("PDP" != parts[0]) //new sequence check due to one parse functino for all S7 request
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

      if ("" != parts[1])
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

      string area = parts[2];

      if (area.Length < 1)
        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_NO_VARIABLE));

      // A 'T' tag is a text tag only when it starts with "TEXT". A 'T' followed by a digit and any
      // 'C' tag are TAG_NOT_SUPPORTED, and an unknown first letter is TAG_NO_VARIABLE.
      switch (area[0])
      {
        case 'F':
        case 'I':
        case 'O':
          ParseIOFAddress(area);
          break;
        case 'R':
          ParseRTCAddress(area);
          break;
        case 'X':
          ParseTextAddress(area);
          break;
        case 'D':
          ParseDBAddress(area);
          break;
        case 'T':
          if (area.IndexOf("TEXT") == 0)
          {
            ParseTextAddress(area);
          }
          else if (area.Length > 1 && Char.IsDigit(area[1]))
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_NOT_SUPPORTED));
          }
          else
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
          }
          break;
        case 'C':
          throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_NOT_SUPPORTED));
        case 'S':
          if (area.IndexOf("STATUS") == 0)
          {
            ParseStatus(area);
          }
          else
          {
            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
          }
          break;
        default:
          throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_NO_VARIABLE));
      }

      // A three-part tag such as "PDP,,I2/10" gets Decimal_Signed directly, without going through
      // ParseFormat.
      if (3 == parts.Length)
      {
        m_Format = EFormat.Decimal_Signed;
      }
      else
      {
        ParseFormat(parts[3]);
      }
    }
    /// <summary>
    /// Returns the raw tag given to Create rather than a rebuilt one, so it keeps the caller's
    /// spelling, such as a lowercase format letter.
    /// </summary>
    public override string ToString()
    {
      return m_AsString;
    }
    #endregion PDP
  }
}
