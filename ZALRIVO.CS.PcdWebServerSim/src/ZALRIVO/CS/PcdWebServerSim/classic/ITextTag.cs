/*
 * Declares a parsed text tag, where Media picks what it refers to: time, date and week parts, IOs,
 * flags, counters, registers, timers, repeated characters, included texts, or saving and restoring
 * the output format.
 */
namespace ZALRIVO.CS.PcdWebServerSim.classic {

    public enum ETextTagMedia {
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
        StoreOutputFormat,
        RestoreOutputFormat,
    }

    public interface ITextTag {
        ETextTagMedia Media { get; set; }
        uint ElementNr { get; set; }
        char RepeatedChar { get; set; }
        uint Count { get; set; }
        bool Indirect { get; set; }

        bool Parse(IParserContext iParserContext);
    }
}
