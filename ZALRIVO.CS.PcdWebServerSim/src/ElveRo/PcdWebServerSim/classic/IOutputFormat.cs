/*
 * Settings Format applies when turning an ITextTagValue into text: field width, decimal places,
 * number base and fill kind.
 */
#region Using Directives

using System;

#endregion

namespace ElveRo.PcdWebServerSim.classic
{
  public interface IOutputFormat
  {
    UInt32    FieldWidth      { get; }
    UInt32    DecimalPlaces   { get; }
    EFormatBase FormatBase      { get; }
    EFillUpWith   FillUpWith      { get; }

    string Format(ITextTagValue iTagValue);
    bool Parse(IParserContext iParserContext);
  }
}
