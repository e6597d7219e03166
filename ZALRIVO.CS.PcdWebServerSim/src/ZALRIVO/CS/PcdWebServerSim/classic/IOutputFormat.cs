/*
 * Declares rendering settings for tag values (field width, decimal places, number base, fill
 * character), which Parse reads through an IParserContext and Format applies.
 */
namespace ZALRIVO.CS.PcdWebServerSim.classic {

    public enum EFormatBase {
        Decimal,
        Octal,
        Hexadecimal,
        Binary,
    }
    public enum EFillUpWith {
        Spaces,
        Zeros,
    }
    public interface IOutputFormat {
        uint FieldWidth { get; }
        uint DecimalPlaces { get; }
        EFormatBase FormatBase { get; }
        EFillUpWith FillUpWith { get; }

        string Format(ITextTagValue iTagValue);

        bool Parse(IParserContext iParserContext);
    }
}
