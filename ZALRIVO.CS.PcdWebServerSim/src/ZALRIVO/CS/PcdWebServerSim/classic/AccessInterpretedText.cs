/*
 * Produces the text of a memory base after expanding its embedded markup. The raw bytes are
 * decoded, pushed onto a ParserContext, and scanned character by character. Plain characters are
 * copied to the output. A '$' or '@' starts one of three things: a doubled-character escape, an
 * output-format spec after "$%", or a tag. A tag inserts a value, includes another text, or stores
 * or restores the current output format. Included texts run through the same InterpretText loop,
 * so nesting recurses through IncludeText, and a failure recorded on the context stops every
 * level.
 */
using System;
using System.Linq;
using System.Text;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class AccessInterpretedText : AccessBase<PdpClassic, PdpValueClassic>
    {
        public AccessInterpretedText(IMemoryBase<PdpClassic, PdpValueClassic> iMemoryBase, bool iIsLittleEndian)
            : base(iMemoryBase, iIsLittleEndian)
        {
        }

        #region parser
        protected void IncludeText(UInt32 iTextNumber, IParserContext iParserContext)
        {
            String nestedText = iParserContext.ReadText(iTextNumber);
            bool inputIsNew = iParserContext.BeginIncludeText(nestedText);
            if (!inputIsNew)
            {
                //recursion or to many nested input
                String parameter = String.Format("$L{0:0000}", iTextNumber);
                iParserContext.Append(parameter);
                return;
            }

            // EndIncludeText runs in finally so that every accepted BeginIncludeText is matched,
            // even if interpretation throws.
            try
            {
                InterpretText(iParserContext);
            }
            finally
            {
                iParserContext.EndIncludeText();
            }
        }
        protected void ParseParameterAndOutputFormat(IParserContext iParserContext)
        {
            try
            {

                // Two characters decide the branch. A '$' or '@' as the last character makes
                // Substring throw, which the catch turns into a parser failure.
                String escape = iParserContext.Text.Substring(iParserContext.RdIndex, 2);

                switch (escape)
                {
                    case "$$":
                        iParserContext.Append('$');
                        // The escapes advance RdIndex themselves. The other branches rely on
                        // OutputFormat.Parse and TextTag.Parse to move it past what they consume,
                        // since InterpretText does not advance on '$' or '@'.
                        iParserContext.RdIndex += 2;
                        break;
                    case "@@":
                        iParserContext.Append('@');
                        iParserContext.RdIndex += 2;
                        break;
                    case "$%":
                        OutputFormat outputFormat = new OutputFormat();
                        outputFormat.Parse(iParserContext);
                        if (iParserContext.IsFailed)
                        {
                            return;
                        }
                        // The new format is applied only after a successful parse, so a failed
                        // spec leaves the previous one in effect.
                        iParserContext.OutputFormat = outputFormat;
                        break;
                    default:
                        //standard parameter
                        TextTag textTag = new TextTag();
                        textTag.Parse(iParserContext);
                        if (iParserContext.IsFailed)
                        {
                            return;
                        }

                        if (ETextTagMedia.IncludeText == textTag.Media)
                        {
                            UInt32 toIncludeText = textTag.ElementNr;
                            IncludeText(toIncludeText, iParserContext);
                            if (iParserContext.IsFailed)
                            {
                                return;
                            }
                        }
                        else if (ETextTagMedia.StoreOutputFormat == textTag.Media)
                        {
                            iParserContext.StoreOutputFormat(textTag.ElementNr);
                        }
                        else if (ETextTagMedia.RestoreOutputFormat == textTag.Media)
                        {
                            iParserContext.RestoreOutputFormat(textTag.ElementNr);
                        }
                        else
                        {
                            // Any other media is resolved to a string through TextTagValue and
                            // appended.
                            TextTagValue textTagValue = new TextTagValue(textTag);
                            String value = textTagValue.GetValue(iParserContext);
                            iParserContext.Append(value);
                        }
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception in this step becomes a failure on the context instead of
                // propagating, which ends the loop in InterpretText.
                iParserContext.Failed("parsing parameter or output format failed");
            }
        }

        protected void InterpretText(IParserContext iParserContext)
        {
            // Reading starts at index 0 of the context's current Text. It ends at the text's
            // length, at the first NUL, or at the first failure.
            iParserContext.RdIndex = 0;
            while ((iParserContext.RdIndex < iParserContext.Text.Length) && !iParserContext.IsFailed)
            {
                Char character = iParserContext.Text[iParserContext.RdIndex];
                switch (character)
                {
                    case '\0':
                        //end of text reached
                        return;
                    case '$':
                    case '@':
                        //parameter or escape
                        ParseParameterAndOutputFormat(iParserContext);
                        if (iParserContext.IsFailed)
                        {
                            return;
                        }
                        break;
                    default:
                        //take normal text
                        iParserContext.Append(character);
                        ++iParserContext.RdIndex;
                        break;
                }

            }
        }
        #endregion
       public override PdpValueClassic GetValue(PdpClassic pdp)
        {
            byte[] bytes = m_MemoryBase.GetBytes(0, (UInt32)m_MemoryBase.Length);
            // Trailing NULs are not trimmed here because the '\0' case in InterpretText already
            // stops at the first one.
            string interpText = System.Text.Encoding.Default.GetString(bytes, 0, bytes.Length);

            ParserContext context = new ParserContext(m_MemoryBase);
            context.BeginIncludeText(interpText);
            try
            {
                InterpretText(context);
            }
            finally
            {
                context.EndIncludeText();
            }
            String result = context.InterpretedText.ToString();

            return new PdpValueClassic(pdp, result);
        }

       public override void SetValue(PdpClassic pdp,PdpValueClassic value)
       {
           //N/A
       }
    }
}
