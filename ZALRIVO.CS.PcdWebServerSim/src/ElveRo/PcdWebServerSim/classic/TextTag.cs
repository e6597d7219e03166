#region Using Directives

using System;


#endregion

namespace ElveRo.PcdWebServerSim.classic
{
  /// <summary>
  /// Bilden von Werten OutputFormat und TextTag
  /// </summary>
  public enum EFormatBase
  {
    Decimal, Octal, Hexadecimal, Binary
  };

  /// <summary>
  /// Auffuelen mit Space oder Zeros
  /// </summary>
  public enum EFillUpWith
  {
    Spaces, Zeros
  };

  /// <summary>
  /// TextTage Media 
  /// </summary>
  public enum ETextTagMedia
  {
    /// <summary>
    /// Members are numbered from 0 in declared order; inserting one shifts the numbers of all later
    /// members.
    /// </summary>
    Time_hhmmss,
    Time_hh,
    Time_mm,
    Time_ss,
    Date_yymmdd,
    Date_ddmmyy,
    Date_dd,
    Date_mm,
    Date_yy,
    Week_wwdd,
    Week_ww,
    Week_dd,
    Input,
    Output,
    Flag,
    Inputs8,
    Outputs8,
    Flags8,
    Counter,
    Register,
    RegisterAsAscii,
    Timer,
    RepeatedChar,
    IncludeText,
    /// <summary>
    /// These two media pair with IParserContext.StoreOutputFormat and RestoreOutputFormat.
    /// </summary>
    StoreOutputFormat,
    RestoreOutputFormat,
  };

  /// <summary>
  /// Text Tag Element
  /// </summary>
  public interface ITextTag
  {
    ETextTagMedia Media { get; set; }
    UInt32 ElementNr { get; set; }               // n

    char RepeatedChar { get; set; }
    UInt32 Count { get; set; }                   // c

    bool Indirect { get; set; }                  // i

    /// <summary>
    /// Parsing state and errors are kept in the parser context, not in the tag.
    /// </summary>
    bool Parse(IParserContext iParserContext);
  }
}
