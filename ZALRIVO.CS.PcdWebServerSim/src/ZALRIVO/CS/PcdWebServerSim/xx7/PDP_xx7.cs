/*
 * Implements the tag syntax and value formats for the XX7 station kind. PdpXx7.Create parses a tag
 * of the form "PDP,,address[,format]" into area, data block number, size, offset, bit number and
 * format, and throws EResponseException with a fixed message on any mismatch. PdpValueXx7.Create
 * takes such a parsed tag and a text and converts the text to an internal value picked by the
 * tag's format: a string, a UInt32 holding raw bits, or a byte array of BCD digits. ToString
 * reverses the conversion with the same format, so the tag must be set first, through Create or
 * the two-argument constructor. CommandFactoryXx7 and StationXx7 bind the generic commands, the
 * station and the database to these two types.
 */
using System;
using System.Text;

using System.Xml.Serialization;


namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
  /// <summary>
  /// Holds one parsed tag together with its value, and converts between the value's text form and
  /// its internal form.
  /// </summary>
  public class PdpValueXx7 : PDPValue<PdpXx7>
  {
    /// <summary>
    /// Time base in milliseconds, indexed by bits 12 and 13 of an encoded timer value: index 0
    /// means 10 ms steps and index 3 means 10000 ms steps.
    /// </summary>
    static uint[] S7TimeGrid = new uint[]{ 10, 100, 1000, 10000 };

    private PdpXx7 m_PDP;
    /// <summary>
    /// Its runtime type depends on the tag's format. It is a string for S7String and SzString, a
    /// Byte[] for Date_DT and Time_DT, and a UInt32 for every other format.
    /// </summary>
    private object m_value;

    public PdpXx7 PDP
    {
      get { return m_PDP; }
    }
    public object Value
    {
      get { return m_value; }
    }
    public PdpValueXx7()
    {
    }
    /// <summary>
    /// iPDPValue must already have the internal type that ToString expects for iPDP's format,
    /// because ToString casts it without checking.
    /// </summary>
    public PdpValueXx7(PdpXx7 iPDP,object iPDPValue)
    {
      m_PDP=iPDP;
      m_value=iPDPValue;
    }
    /// <summary>
    /// Keeps only the rightmost digits that fit the tag's size and parses them as base 2. For
    /// example, with a BYTE tag, "101100110" is cut to "01100110", which gives 102.
    /// </summary>
    protected UInt32 ParseBinary(string iText)
    {
      string s=iText;
      // A DT size has no case, so the whole text is parsed.
      switch ( m_PDP.Size )
      {
        case PdpXx7.ESize.BIT:
          if ( 1 < iText.Length )
          {
            s=iText.Substring( iText.Length-1 );
          }
          break;
        case PdpXx7.ESize.BYTE:
          if ( 8 < iText.Length )
          {
            int pos=iText.Length-8;
            s=iText.Substring( pos );
          }
          break;
        case PdpXx7.ESize.WORD:
          if ( 16 < iText.Length )
          {
            int pos=iText.Length-16;
            s=iText.Substring( pos );
          }
          break;
        case PdpXx7.ESize.DWORD:
          if ( 32 < iText.Length )
          {
            int pos=iText.Length-32;
            s=iText.Substring( pos );
          }
          break;
      }
      UInt32 ret=Convert.ToUInt32( s,2 );
      return ret;
    }
    /// <summary>
    /// Writes the value in base 2 without leading zeros, so 5 becomes "101".
    /// </summary>
    protected string BinaryToString(object iValue)
    {
      UInt32 v=(UInt32)iValue;
      string ret=Convert.ToString( v,2 );
      return ret;
    }
    /// <summary>
    /// Reads a duration made of number and unit pairs, using h, m, s and ms, and sums it in
    /// milliseconds. It then encodes the total as a count in bits 0 to 11 plus a time base index in
    /// bits 12 and 13. For example, "1h2m3s4ms" sums to 3723004 ms, which falls in the 10000 ms
    /// band and gives 372|0x3000 = 0x3174.
    /// </summary>
    protected UInt32 ParseS7Time(string iText)
    {
      UInt32 ret=0;
      try
      {
        UInt32 time=0;
        int pos=0;
        string number=string.Empty;
        // Digits pile up in number until a unit letter consumes them. Digits left at the end with
        // no unit are ignored.
        while ( 0 < ( iText.Length-pos ) )
        {
          char c=iText[pos];
          if ( char.IsDigit( c ) )
          {
            number+=c;
          }
          else
          {
            switch ( c )
            {
              case 'h':
                time+=( UInt32.Parse( number ) )*3600*1000;
                break;
              // An 'm' directly followed by 's' means milliseconds. Any other 'm' means minutes.
              case 'm':
                if ( (pos+1) < iText.Length && 's'==iText[pos+1] )
                {
                  time+=UInt32.Parse( number );
                  // Skips the 's' of "ms" so that it is not read again as seconds.
                  pos++;
                }
                else
                {
                  time+=( UInt32.Parse( number ) )*60*1000;
                }
                break;
              case 's':
                time+=( UInt32.Parse( number ) )*1000;
                break;
              // A unit letter with no digits before it makes UInt32.Parse fail on the empty
              // string. That failure, like this throw, ends up in the catch below.
              default:
                throw new EResponseException( "invalid b format {0}",iText );
            }
            number=string.Empty;
          }
          pos++;
        }
        // Picks the finest base whose three-digit count can still hold the total, and drops the
        // remainder. For example, 2000 ms becomes 200 in 10 ms steps, and 12345 ms becomes
        // 123|0x1000, which stands for 12300 ms. Totals above 9990000 leave ret at 0.
        if ( 9990 >= time )
        {
          ret=time/10;
        }
        else if ( 99900 >= time )
        {
          ret=( time/100 )|0x1000;
        }
        else if ( 999000 >= time )
        {
          ret=( time/1000 )|0x2000;
        }
        else if ( 9990000 >= time )
        {
          ret=( time/10000 )|0x3000;
        }
      }
      catch (Exception ex)
      {
        // Every parse or format failure in the block comes out as one EResponseException.
        throw new EResponseException( "invalid t format: {1}",ex.Message );
      }
      return ret;
    }
    /// <summary>
    /// Decodes an encoded timer value to milliseconds and writes hours, minutes, seconds and
    /// milliseconds one after another as plain numbers. Leading parts that are zero are left out.
    /// </summary>
    protected string S7TimeToString(object iValue)
    {
      UInt32 v=(UInt32)iValue;
      // Bits 12 and 13 pick the time base from S7TimeGrid, and the low 10 bits give the count. For
      // example, 0x1005 means 100 ms times 5, which is 500 ms.
      UInt32 time=S7TimeGrid[( v>>12 )&0x3]*( v&0x3FF );
      UInt32 ms=time%1000;
      time/=1000;
      UInt32 h=time/3600;
      time-=3600*h;
      UInt32 m=time/60;
      UInt32 s=time-m*60;
      string ret="";
      if ( 0 != h )
      {
        ret=h.ToString();
      }
      if ( ( 0 != h ) || ( 0 != m ) )
      {
        ret+=m.ToString();
      }
      if ( ( 0 != h ) || ( 0 != m ) || ( 0 != s ) )
      {
        ret+=s.ToString();
      }
      // Milliseconds are written when they are non-zero, or when everything else is zero. So 500
      // ms gives "500" and a zero value gives "0".
      if ( ( 0 != ms ) || ( ( 0==h ) && ( 0==m ) && ( 0==s ) ) )
      {
        ret+=ms.ToString();
      }
      return ret;
    }
    /// <summary>
    /// Packs 0 to 99 as two BCD digits: 45 gives (4&lt;&lt;4)|5 = 0x45.
    /// </summary>
    protected Byte ConvertByte2BCD(Byte iByte)
    {
      if ( 99 < iByte )
      {
        throw new EResponseException( "Byte2BCD, value out of range: {0}",iByte );
      }
      Byte bcd=(Byte)( ( iByte/10 )<<4 );
      bcd|=(Byte)( iByte%10 );
      return bcd;
    }
    /// <summary>
    /// Reverses the BCD packing: 0x45 gives 5 + 4*10 = 45. Nibbles above 9 are not checked.
    /// </summary>
    protected Byte ConvertBCD2Byte(Byte iBCD)
    {
      Byte ret=(Byte)( iBCD & 0xF );
      ret+=(Byte)( ( ( iBCD & 0xF0 )>>4 )*10 );
      return ret;
    }
    /// <summary>
    /// Parses "day.month.year" into three BCD bytes. Index 0 holds the year, index 1 the month and
    /// index 2 the day.
    /// </summary>
    protected Byte[] ParseDate_DT(string iText)
    {
      Byte[] ret=new Byte[3];
      string[] fields=iText.Split( '.' );
      if ( 3!=fields.Length )
      {
        throw new EResponseException( "invalid D format: {0}",iText );
      }
      try
      {
        UInt32 val;
        val=UInt32.Parse( fields[0] );
        if ( ( 1>val ) || ( 31<val ) )
        {
          throw new EResponseException( "day out of range: {0}",iText );
        }
        ret[2]=ConvertByte2BCD( (Byte)val );
        val=UInt32.Parse( fields[1] );
        if ( ( 1>val ) || ( 12<val ) )
        {
          throw new EResponseException( "month out of range: {0}",iText );
        }
        ret[1]=ConvertByte2BCD( (Byte)val );
        val=UInt32.Parse( fields[2] );
        // A four-digit year must lie between 1990 and 2089 and is cut to two digits. For example,
        // 1995 becomes 95 and 2005 becomes 5.
        if ( 100<val )
        {
          if ( ( 1990>val ) || ( 2089<val ) )
          {
            throw new EResponseException( "year out of range: {0}",iText );
          }
          if ( 2000<=val )
          {
            val-=2000;
          }
          else
          {
            val-=1900;
          }
        }
        // A year of 100 or less is kept as given. 100 itself then fails the BCD range check, and
        // that failure is rewrapped by the catch below.
        ret[0]=ConvertByte2BCD( (Byte)val );
      }
      catch (Exception ex)
      {
        throw new EResponseException( "invalid D format: {0}",ex.Message );
      }
      return ret;
    }
    /// <summary>
    /// Two-digit years above 89 map to the 1900s and all others to the 2000s. This matches the 1990
    /// to 2089 window of the parser, so 95 reads back as 1995 and 5 as 2005.
    /// </summary>
    protected string Date_DTToString(object iValue)
    {
      Byte[] v=(Byte[])iValue;
      UInt32 year=ConvertBCD2Byte( v[0] );
      if ( 89<year )
      {
        year+=1900;
      }
      else
      {
        year+=2000;
      }
      Byte month=ConvertBCD2Byte( v[1] );
      Byte day=ConvertBCD2Byte( v[2] );
      string ret=String.Format( "{0:00}.{1:00}.{2:0000}",day,month,year );
      return ret;
    }
    /// <summary>
    /// Parses "hh:mm:ss" into BCD bytes for hour, minute and second. The fourth byte stays zero.
    /// Byte.Parse rejects negative numbers and numbers above 255 before the range checks run.
    /// </summary>
    protected byte[] ParseTime_DT(string iText)
    {
      Byte[] ret=new Byte[4];
      string[] fields=iText.Split( ':' );
      if ( 3!=fields.Length )
      {
        throw new EResponseException( "invalid T format: {0}",iText );
      }
      try
      {
        Byte val;
        val=Byte.Parse( fields[0] );
        if ( ( 0>val ) || ( 23<val ) )
        {
          throw new EResponseException( "hour out of range: {0}",iText );
        }
        ret[0]=ConvertByte2BCD( val );
        val=Byte.Parse( fields[1] );
        if ( ( 0>val ) || ( 59<val ) )
        {
          throw new EResponseException( "minute out of range: {0}",iText );
        }
        ret[1]=ConvertByte2BCD( val );
        val=Byte.Parse( fields[2] );
        if ( ( 0>val ) || ( 59<val ) )
        {
          throw new EResponseException( "second out of range: {0}",iText );
        }
        ret[2]=ConvertByte2BCD( val );
      }
      catch (Exception ex)
      {
        throw new EResponseException( "invalid T format: {0}",ex.Message );
      }
      return ret;
    }
    /// <summary>
    /// Reads only the first three bytes and writes each one with two digits.
    /// </summary>
    protected string Time_DTToString(object iValue)
    {
      Byte[] v=(Byte[])iValue;
      Byte hour=ConvertBCD2Byte( v[0] );
      Byte min=ConvertBCD2Byte( v[1] );
      Byte sec=ConvertBCD2Byte( v[2] );
      string ret=String.Format( "{0:00}:{1:00}:{2:00}",hour,min,sec );
      return ret;
    }
    /// <summary>
    /// Accepts bare hex digits in either case, with no "0x" prefix. For example, "1A" gives 26.
    /// </summary>
    protected UInt32 ParseHex(string iText)
    {
      try
      {
        return UInt32.Parse( iText,System.Globalization.NumberStyles.AllowHexSpecifier );
      }
      catch
      {
        throw new EResponseException( "invalid x,X format: {0}",iText );
      }
    }
    /// <summary>
    /// The flag selects the letter case, so 26 gives "1a" or "1A".
    /// </summary>
    protected string HexToString(object iValue,bool iCapitalLetters)
    {
      UInt32 v=(UInt32)iValue;
      string ret;
      if ( iCapitalLetters )
      {
        ret=v.ToString( "X" );
      }
      else
      {
        ret=v.ToString( "x" );
      }
      return ret;
    }
    /// <summary>
    /// Builds the value digit by digit in base 8, so "17" gives 15. An empty string gives 0.
    /// </summary>
    protected UInt32 ParseOctal(string iText)
    {
      UInt32 ret=0;
      foreach ( Char c in iText )
      {
        if ( ( '0'>c ) || ( '7'<c ) )
        {
          throw new EResponseException( "invalid o format: {0}",iText );
        }
        ret*=8;
        ret+=( (UInt32)( c-'0' ) );
      }
      return ret;
    }
    protected string OctalToString(object iValue)
    {
      UInt32 v=(UInt32)iValue;
      string ret=Convert.ToString( v,8 );
      return ret;
    }
    /// <summary>
    /// Stores the signed number's two's-complement bits, so "-1" is kept as 0xFFFFFFFF.
    /// </summary>
    protected UInt32 ParseInt32(string iText)
    {
      Int32 i;
      try
      {
        i=Int32.Parse( iText );
      }
      catch
      {
        throw new EResponseException( "invalid d format: {0}",iText );
      }
      return ( (UInt32)i );
    }
    /// <summary>
    /// Turns the stored bits back into a signed number, so 0xFFFFFFFF reads as -1.
    /// </summary>
    protected string Int32ToString(object iValue)
    {
      Int32 i=(Int32)( (UInt32)iValue );
      return ( i.ToString() );
    }
    protected UInt32 ParseUInt32(string iText)
    {
      try
      {
        return UInt32.Parse( iText );
      }
      catch
      {
        throw new EResponseException( "invalid u format: {0}",iText );
      }
    }
    protected string UInt32ToString(object iValue)
    {
      return ( ( (UInt32)iValue ).ToString() );
    }
    /// <summary>
    /// Parses the text with the current culture and stores the raw IEEE single bits, so "1.5" is
    /// kept as 0x3FC00000.
    /// </summary>
    protected UInt32 ParseFloatingPoint(string iText)
    {
      UInt32 ret;
      try
      {
        Single p=Single.Parse( iText );
        Byte[] b=BitConverter.GetBytes( p );
        ret=BitConverter.ToUInt32( b,0 );
      }
      catch
      {
        throw new EResponseException( "invalid f format: {0}",iText );
      }
      return ret;
    }
    /// <summary>
    /// Reinterprets the stored bits as a single and writes that number.
    /// </summary>
    protected string FloatingPointToString(object iValue)
    {
      UInt32 v=(UInt32)iValue;
      Byte[] b=BitConverter.GetBytes( v );
      return ( BitConverter.ToSingle( b,0 ).ToString() );
    }
    /// <summary>
    /// Sets the tag and converts the text with the parser that matches the tag's format. Parse
    /// errors are thrown as EResponseException and leave the tag already replaced.
    /// </summary>
    public override void Create(PdpXx7 iPDP,string iPDPValue)
    {
      m_PDP=iPDP;
      switch ( m_PDP.Format )
      {
        case PdpXx7.EFormat.S7String:
          m_value=iPDPValue;
          break;
        case PdpXx7.EFormat.SzString:
          m_value=iPDPValue;
          break;
        case PdpXx7.EFormat.Binary:
          m_value=ParseBinary( iPDPValue );
          break;
        case PdpXx7.EFormat.S7Timer:
          m_value=ParseS7Time( iPDPValue );
          break;
        case PdpXx7.EFormat.Date_DT:
          m_value=ParseDate_DT( iPDPValue );
          break;
        case PdpXx7.EFormat.Time_DT:
          m_value=ParseTime_DT( iPDPValue );
          break;
        case PdpXx7.EFormat.Hex_Lowercase:
        case PdpXx7.EFormat.Hex_Uppercase:
          m_value=ParseHex( iPDPValue );
          break;
        case PdpXx7.EFormat.Octal:
          m_value=ParseOctal( iPDPValue );
          break;
        case PdpXx7.EFormat.Decimal_Unsigned:
          m_value=ParseUInt32( iPDPValue );
          break;
        case PdpXx7.EFormat.Decimal_Signed:
          m_value=ParseInt32( iPDPValue );
          break;
        case PdpXx7.EFormat.FloatingPoint:
          m_value=ParseFloatingPoint( iPDPValue );
          break;
      }
    }
    /// <summary>
    /// Uses m_PDP.Format to choose the writer, so Create or the two-argument constructor must have
    /// set the tag beforehand.
    /// </summary>
    public override string ToString()
    {
      string ret="";
      switch ( m_PDP.Format )
      {
        case PdpXx7.EFormat.S7String:
          ret=(string)m_value;
          break;
        case PdpXx7.EFormat.SzString:
          ret=(string)m_value;
          break;
        case PdpXx7.EFormat.Binary:
          ret=BinaryToString( m_value );
          break;
        case PdpXx7.EFormat.S7Timer:
          ret=S7TimeToString( m_value );
          break;
        case PdpXx7.EFormat.Date_DT:
          ret=Date_DTToString( m_value );
          break;
        case PdpXx7.EFormat.Time_DT:
          ret=Time_DTToString( m_value );
          break;
        case PdpXx7.EFormat.Hex_Lowercase:
          ret=HexToString( m_value,false );
          break;
        case PdpXx7.EFormat.Hex_Uppercase:
          ret=HexToString( m_value,true );
          break;
        case PdpXx7.EFormat.Octal:
          ret=OctalToString( m_value );
          break;
        case PdpXx7.EFormat.Decimal_Unsigned:
          ret=UInt32ToString( m_value );
          break;
        case PdpXx7.EFormat.Decimal_Signed:
          ret=Int32ToString( m_value );
          break;
        case PdpXx7.EFormat.FloatingPoint:
          ret=FloatingPointToString( m_value );
          break;
      }
      return ret;
    }
  }
  /// <summary>
  /// Parses and holds one tag. After Create, the getters expose its area, data block number, size,
  /// offset, bit number and format.
  /// </summary>
  public class PdpXx7 : PDP
  {
    /// <summary>
    /// Maps parser error codes to message text. The codes that have no case here fall back to the
    /// generic message.
    /// </summary>
    static public string GetErrorText(EPDPParserErrors iError)
    {
      switch ( iError )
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
      }
      return "Unknown error in PLC Web-Access";
    }
    /// <summary>
    /// Negative values are errors, 0 means success and 1 marks a status result.
    /// </summary>
    public enum EPDPParserErrors
    {
      TAG_STRINGS_ONLY_IN_DB=-20,
      TAG_SYNTAX_ERROR=-19,
      TAG_INVALID_FORMAT=-18,
      TAG_NO_VARIABLE=-17,
      TAG_VARIABLE_ONLY=-16,
      TAG_READ_ONLY=-15,
      TAG_NOT_SUPPORTED=-14,
      TAG_OK=0,
      TAG_STATUS=1
    }

    public enum EArea
    {
      Inputs,Outputs,Merkers,Datablocks,Timers,Counters,Status
    }
    public enum ESize
    {
      BIT,BYTE,WORD,DT,DWORD
    }
    public enum EFormat
    {
      Hex_Lowercase,
      Hex_Uppercase,
      Octal,
      Time_DT,
      Date_DT,
      Decimal_Signed,
      Decimal_Unsigned,
      Binary,
      S7Timer,
      FloatingPoint,
      S7String,
      SzString
    };
    /// <summary>
    /// The raw tag text, kept for ToString. It is stored before any validation runs.
    /// </summary>
    private string m_AsString;
    private EArea m_Area;
    private UInt32 m_DBNumber;
    private ESize m_Size;
    private UInt32 m_Offset;
    private UInt32 m_BitNumber;
    private EFormat m_Format;

    public EArea Area
    {
      get { return m_Area; }
    }
    public UInt32 DBNumber
    {
      get { return m_DBNumber; }
    }
    public ESize Size
    {
      get { return m_Size; }
    }
    public UInt32 Offset
    {
      get { return m_Offset; }
    }
    public UInt32 BitNumber
    {
      get { return m_BitNumber; }
    }
    public EFormat Format
    {
      get { return m_Format; }
    }
    /// <summary>
    /// Expects "PDP,,address" or "PDP,,address,format", for example "PDP,,DB1.DBW4,x". The address
    /// is parsed before the format, because ParseFormat checks the area and size that the address
    /// sets.
    /// </summary>
    public override void Create(string iPDP)
    {
      m_AsString=iPDP;
      // separate address and format
      string[] fields=iPDP.Split( ',' );
			if ( 4!=fields.Length &&  3!=fields.Length )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      // part 0: PDP
			if ( "PDP"!=fields[0] )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      // part 1: Universal
			if ( ""!=fields[1] )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      // part 2: Adress (Inputs, Outputs, Merkers, Datablocks, Timers, Counters, Status)
      string address=fields[2];
      if ( 1 > address.Length )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_NO_VARIABLE ) );
      }
      // parse address
      switch ( address[0] )
      {
        case 'D':
          ParseDBAddress( address );
          break;
        case 'I':
        case 'Q':
        case 'M':
          ParseIQMAddress( address );
          break;
        case 'T':
        case 'C':
          throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_NOT_SUPPORTED ) );
        case 'S':
          ParseStatus( address );
          break;
        default:
          throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_NO_VARIABLE ) );
      }
      // part 3: Format (x, X, o, d, t, T, b, u, f, s)
      if ( 3==fields.Length )
      {
        m_Format=EFormat.Decimal_Signed;
      }
      else
      {
        ParseFormat( fields[3] );
      }
    }
    public override string ToString()
    {
      return m_AsString;
    }
    /// <summary>
    /// Parses "DBn.DBsOffset[.bit]". For example, "DB5.DBW10" gives data block 5, WORD size and
    /// offset 10. "DB5.DBX2.7" gives BIT size, offset 2 and bit 7.
    /// </summary>
    protected virtual void ParseDBAddress(string iAddress)
    {
      string[] fields=iAddress.Split( '.' );
      if ( 2 > fields.Length )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      // adress part 0: DatabaseNumber
      string db=fields[0];
      // Both parts must start with "DB". IndexOf returning anything other than 0 means that either
      // the prefix is missing or it appears later in the string.
      if ( db.IndexOf( "DB" )!=0 )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      m_Area=EArea.Datablocks;
      try
      {
        m_DBNumber=UInt32.Parse( db.Substring( 2 ) );
      }
      catch
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      // address part 1: DataBlockSize + DataBlockOffset
      string dbAddress=fields[1];
      // The third character of the second part is the size letter, so the part needs at least
      // three characters.
      if ( dbAddress.IndexOf( "DB" )!=0 || 3>dbAddress.Length )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      switch ( dbAddress[2] )
      {
        case 'B':
          m_Size=ESize.BYTE;
          break;
        case 'W':
          m_Size=ESize.WORD;
          break;
        case 'D':
          m_Size=ESize.DWORD;
          break;
        case 'X':
          m_Size=ESize.BIT;
          break;
        default:
          throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      try
      {
        m_Offset=UInt32.Parse( dbAddress.Substring( 3 ) );
      }
      catch
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      // address part 2: BitNumber
      if ( ESize.BIT==m_Size )
      {
        if ( 3!=fields.Length )
        {
          throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
        }
        try
        {
          string bit=fields[2];
          m_BitNumber=UInt32.Parse( bit );
          if ( 7 < m_BitNumber )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
          }
        }
        catch
        {
          throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
        }
      }
      else
      {
        // Byte, word and double word addresses must not carry a bit part.
        if ( 3==fields.Length )
        {
          throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
        }
      }
    }
    /// <summary>
    /// Parses an I, Q or M address. "MW20" gives WORD size at offset 20, "M10.3" gives BIT size at
    /// offset 10 with bit 3, and "IX0.1" is the explicit-bit form of "I0.1".
    /// </summary>
    protected virtual void ParseIQMAddress(string iAddress)
    {
      string[] fields=iAddress.Split( '.' );
      if ( 1 > fields.Length )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      string addr=fields[0];
      if ( 2 > addr.Length )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      int tPos=0;
      char c=addr[tPos];
      // There is no default case, because Create only calls this method for 'I', 'Q' and 'M'.
      switch ( c )
      {
        case 'I':
          m_Area=EArea.Inputs;
          break;
        case 'Q':
          m_Area=EArea.Outputs;
          break;
        case 'M':
          m_Area=EArea.Merkers;
          break;
      }
      tPos++;
      c=addr[tPos];
      switch ( c )
      {
        case 'B':
          tPos++;
          m_Size=ESize.BYTE;
          break;
        case 'D':
          tPos++;
          m_Size=ESize.DWORD;
          break;
        case 'W':
          tPos++;
          m_Size=ESize.WORD;
          break;
        // After 'X', the offset must start with a digit. tPos then points at that digit for the
        // offset parse.
        case 'X':
          tPos++;
          if ( tPos>=addr.Length )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
          }
          c=addr[tPos];
          if ( ( '0'>c ) || ( '9'<c ) )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
          }
          m_Size=ESize.BIT;
          break;
        // A digit right after the area letter means a bit address without the 'X'. tPos stays at
        // 1, so the offset starts there.
        default:
          if ( ( '0'>c ) || ( '9'<c ) )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
          }
          m_Size=ESize.BIT;
          break;
      }
      try
      {
        string addrNum=addr.Substring( tPos );
        m_Offset=UInt32.Parse( addrNum );
      }
      catch
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      // A bit address needs exactly one '.'-separated bit part from 0 to 7, and the other sizes
      // must have none.
      if ( ESize.BIT==m_Size )
      {
        if ( 2!=fields.Length )
        {
          throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
        }
        try
        {
          string bit=fields[1];
          m_BitNumber=UInt32.Parse( bit );
          if ( 7 < m_BitNumber )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
          }
        }
        catch
        {
          throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
        }
      }
      else
      {
        if ( 2==fields.Length )
        {
          throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
        }
      }
    }
    protected virtual void ParseTCAddress(string iAddress)
    {
      int pos;
      if ( 2 > iAddress.Length )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
      char c=iAddress[0];
      switch ( c )
      {
        case 'C':
          m_Area=EArea.Counters;
          break;
        case 'T':
          m_Area=EArea.Timers;
          break;
      }
      m_Size=ESize.DT;
      pos=1;
      try
      {
        m_Offset=UInt32.Parse( iAddress.Substring( pos ) );
      }
      catch
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_SYNTAX_ERROR ) );
      }
    }
    /// <summary>
    /// The only status address accepted is the exact text "STATUS".
    /// </summary>
    protected virtual void ParseStatus(string iAddress)
    {
      if ( "STATUS"!=iAddress )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_NO_VARIABLE ) );
      }
      m_Area=EArea.Status;
    }
    /// <summary>
    /// Maps a one-letter format to EFormat and rejects formats that the parsed area or size does
    /// not allow. m_Format is assigned before the check, so a rejected format still overwrites the
    /// field.
    /// </summary>
    protected virtual void ParseFormat(string iFormat)
    {
      if ( 1 != iFormat.Length )
      {
        throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
      }
      switch ( iFormat[0] )
      {
        case 'x':
          m_Format=EFormat.Hex_Lowercase;
          if ( EArea.Status == m_Area )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
          }
          break;
        case 'X':
          m_Format=EFormat.Hex_Uppercase;
          if ( EArea.Status == m_Area )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
          }
          break;
        case 'o':
          m_Format=EFormat.Octal;
          if ( EArea.Status == m_Area )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
          }
          break;
        case 'T':
          m_Format=EFormat.Time_DT;
          if ( ( EArea.Counters==m_Area ) || ( EArea.Timers==m_Area ) || ( EArea.Status==m_Area ) )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
          }
          break;
        case 'D':
          m_Format=EFormat.Date_DT;
          if ( ( EArea.Counters==m_Area ) || ( EArea.Timers==m_Area ) || ( EArea.Status==m_Area ) )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
          }
          break;
        case 'd':
          m_Format=EFormat.Decimal_Signed;
          if ( ( EArea.Counters==m_Area ) || ( EArea.Timers==m_Area ) || ( EArea.Status==m_Area ) )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
          }
          break;
        case 'b':
          m_Format=EFormat.Binary;
          if ( ( EArea.Counters==m_Area ) || ( EArea.Timers==m_Area ) || ( EArea.Status==m_Area ) )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
          }
          break;
        // Unlike the other numeric formats, 'u' is still accepted for counters.
        case 'u':
          m_Format=EFormat.Decimal_Unsigned;
          if ( ( EArea.Timers==m_Area ) || ( EArea.Status==m_Area ) )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
          }
          break;
        // The timer format is accepted only for the Timers area.
        case 't':
          m_Format=EFormat.S7Timer;
          if ( EArea.Timers!=m_Area )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
          }
          break;
        // A floating point value needs the 32 bits of a DWORD, so any other size is rejected.
        case 'f':
          m_Format=EFormat.FloatingPoint;
          if ( ( ESize.DWORD!=m_Size ) || ( EArea.Timers==m_Area ) || ( EArea.Counters==m_Area ) || ( EArea.Status==m_Area ) )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
          }
          break;
        case 'n':
          m_Format=EFormat.S7String;
          if ( EArea.Datablocks!=m_Area )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_STRINGS_ONLY_IN_DB ) );
          }
          break;
        // A zero-terminated string is allowed for data blocks and for the status tag. The 'n'
        // string form is allowed only for data blocks.
        case 's':
          m_Format=EFormat.SzString;
          if ( ( EArea.Datablocks!=m_Area ) && ( EArea.Status!=m_Area ) )
          {
            throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_STRINGS_ONLY_IN_DB ) );
          }
          break;
        default:
          throw new EResponseException( GetErrorText( EPDPParserErrors.TAG_INVALID_FORMAT ) );
      }
    }
  }
  /// <summary>
  /// Passes each request name, with its generic command type closed over PdpXx7 and PdpValueXx7, to
  /// AddCommand.
  /// </summary>
  public class CommandFactoryXx7 : CommandFactory
  {
    public CommandFactoryXx7()
    {
      AddCommand( "OrderValues.exe",typeof( CmdOrderValues<PdpXx7,PdpValueXx7> ) );
      AddCommand( "ReadFile.exe",typeof( CmdReadFile<PdpXx7,PdpValueXx7> ) );
      AddCommand( "readVal.exe",typeof( CmdReadValue<PdpXx7,PdpValueXx7> ) );
      AddCommand( "setValues.exe",typeof( CmdSetValues<PdpXx7,PdpValueXx7> ) );
      AddCommand( "getValues.exe",typeof( CmdGetValues<PdpXx7,PdpValueXx7> ) );
      AddCommand( "writeVal.exe",typeof( CmdWriteValue<PdpXx7,PdpValueXx7> ) );
    }
  }
  /// <summary>
  /// A station whose commands and database use the XX7 tag and value types. Each constructor
  /// forwards its arguments unchanged to the base class.
  /// </summary>
  public class StationXx7 : StationWithDatabase<PdpXx7,PdpValueXx7>
  {
    /// <summary>
    /// The type name that GetStationType returns.
    /// </summary>
    public const string StationType="XX7";
    public StationXx7(IStationContext iStationContext,string iStationName) :
      base( iStationContext,iStationName )
    {
    }
    public StationXx7(IStationContext iStationContext,string iStationName,bool iActive) :
      base( iStationContext,iStationName,iActive )
    {
    }
    public StationXx7(IStationContext iStationContext,string iStationName,string iDataDir) :
      base( iStationContext,iStationName,iDataDir )
    {
    }
    public StationXx7(IStationContext iStationContext,string iStationName,string iDataDir,
      bool iActive) :
      base( iStationContext,iStationName,iDataDir,iActive )
    {
    }
    /// <summary>
    /// Builds a new factory, with its command list, on every call.
    /// </summary>
    protected override CommandFactory GetCommandFactory()
    {
      return ( new CommandFactoryXx7() );
    }
    /// <summary>
    /// Returns a new DatabaseXx7 on every call, not a shared instance.
    /// </summary>
    override public Database<PdpXx7,PdpValueXx7> GetDatabase()
    {
      return ( new DatabaseXx7() );
    }
    override public string GetStationType()
    {
      return ( StationType );
    }
  }
}
