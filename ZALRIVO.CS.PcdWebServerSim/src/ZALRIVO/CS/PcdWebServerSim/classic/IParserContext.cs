/*
 * Declares the state a template parser shares with tags and output formats: the source Text with a
 * writable read index, the InterpretedText builder fed by Append, a failure flag with its message,
 * and numbered reads of texts, registers, TCs, flags and IOs.
 */
using System.Text;

namespace ZALRIVO.CS.PcdWebServerSim.classic {
    public interface IParserContext {
        IOutputFormat OutputFormat { get; set; }

    	int RdIndex { get; set; }

        string Text { get; }
    	int IncludeLevel { get; }
    	bool IncludePossible { get; }
	    StringBuilder InterpretedText { get; }

        bool IsFailed { get; }
        string Error { get; }

        void Append(char iChar);

        void Append(string iString);
        string ReadText(uint iTextNr);
        int ReadRegister(uint iNumber);
        int ReadTC(uint iNumber);
        bool ReadFlag(uint iNumber);
        bool ReadIO(uint iNumber);
        bool BeginIncludeText(string iText);
        void EndIncludeText();
        void Failed(string iError);

		bool StoreOutputFormat(uint iStoragePosition);
		bool RestoreOutputFormat(uint iStoragePosition);
    }


}
