/*
 * Declares a tag's resolved value, rendered as text through a parser context.
 */
namespace ZALRIVO.CS.PcdWebServerSim.classic {
    public interface ITextTagValue {
        string GetValue(IParserContext iParserContext);

        ITextTag TextTag { get; }

        object RawValue { get; }
    }
}
