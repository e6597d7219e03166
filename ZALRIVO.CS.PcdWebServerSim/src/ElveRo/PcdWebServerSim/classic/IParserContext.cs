/*
 * State shared while tag text is interpreted: the input Text is read from RdIndex onward, output
 * is appended to InterpretedText, and Failed records an Error.
 */
#region Using Directives

using System;
using System.Text;

#endregion

namespace ElveRo.PcdWebServerSim.classic
{
  public interface IParserContext
  {
    IOutputFormat OutputFormat { get; set; }

    int RdIndex { get; set; }                                   // read index 

    string Text { get; }                                      // input
    int IncludeLevel { get; }                                   // for #includes counter
    bool IncludePossible { get; }                                // only true while parsing

    StringBuilder InterpretedText { get; }                    // results


    bool IsFailed { get; }
    string Error { get; }
    void Append(char iChar);
    void Append(string iString);
    string ReadText(UInt32 iTextNr);
    int ReadRegister(UInt32 iNumber);
    int ReadTC(UInt32 iNumber);
    bool ReadFlag(UInt32 iNumber);
    bool ReadIO(UInt32 iNumber);

    bool BeginIncludeText(string iText);
    void EndIncludeText();
    void Failed(string iError);
    /// <summary>
    /// Keeps the current OutputFormat under a numbered position so RestoreOutputFormat can bring it
    /// back; ETextTagMedia has matching StoreOutputFormat and RestoreOutputFormat kinds.
    /// </summary>
    bool StoreOutputFormat(UInt32 iStoragePosition);
    bool RestoreOutputFormat(UInt32 iStoragePosition);
  }
}
