/*
 * Tests PDP tag parsing and value conversion for classic stations without starting a core.
 * PdpClassic.Create splits a tag of the form "PDP,,<area><address>[/count][,format]" into area,
 * offset, data-block number, element count and format, and ToString prints the same tag back.
 * PdpValueClassic.Create parses a value text against such a tag, and ToString formats it again.
 * Every failure arrives as an EResponseException whose Message is the answer text. The DateEx week
 * helpers are compared with .NET's ISOWeek.
 */
using System;
using Xunit;
using ZALRIVO.CS.PcdWebServerSim;
using ZALRIVO.CS.PcdWebServerSim.classic;

namespace Tests
{
    /// <summary>
    /// There is no Core collection attribute, because no test here starts a core or touches
    /// configuration.xml.
    /// </summary>
    public class PdpClassicTests
    {
        /// <summary>
        /// For a data block, the block goes into DBNumber and the element into Offset: DB2.3 gives
        /// block 2, offset 3. X7 and TEXT0002 put the text number into DBNumber with a count of 0,
        /// and STATUS has no address. Without "/n" the count is 1. Registers and outputs default to
        /// Decimal_Signed.
        /// </summary>
        [Theory]
        [InlineData("PDP,,R5", PdpClassic.EArea.Registers, 5u, 0u, 1u, PdpClassic.EFormat.Decimal_Signed)]
        [InlineData("PDP,,F10/4,B", PdpClassic.EArea.Flags, 10u, 0u, 4u, PdpClassic.EFormat.Binary)]
        [InlineData("PDP,,I3,H", PdpClassic.EArea.Inputs, 3u, 0u, 1u, PdpClassic.EFormat.Hex_Uppercase)]
        [InlineData("PDP,,O8/2", PdpClassic.EArea.Outputs, 8u, 0u, 2u, PdpClassic.EFormat.Decimal_Signed)]
        [InlineData("PDP,,DB2.3/4,C", PdpClassic.EArea.Datablocks, 3u, 2u, 4u, PdpClassic.EFormat.Decimal_WithComma)]
        [InlineData("PDP,,X7,A", PdpClassic.EArea.Texts, 0u, 7u, 0u, PdpClassic.EFormat.Text)]
        [InlineData("PDP,,TEXT0002,I", PdpClassic.EArea.Texts, 0u, 2u, 0u, PdpClassic.EFormat.InterpretedText)]
        [InlineData("PDP,,STATUS,S", PdpClassic.EArea.Status, 0u, 0u, 0u, PdpClassic.EFormat.Text)]
        [InlineData("PDP,,R5/10,K", PdpClassic.EArea.Registers, 5u, 0u, 10u, PdpClassic.EFormat.InterpretedTime)]
        public void Create_ReadsAreaAddressCountAndFormat(string iTag, PdpClassic.EArea iArea, uint iOffset, uint iDB, uint iCount, PdpClassic.EFormat iFormat)
        {
            PdpClassic lPdp = new PdpClassic();
            lPdp.Create(iTag);

            Assert.Equal(iArea, lPdp.Area);
            Assert.Equal(iOffset, lPdp.Offset);
            Assert.Equal(iDB, lPdp.DBNumber);
            Assert.Equal(iCount, lPdp.NrOfElements);
            Assert.Equal(iFormat, lPdp.Format);
            // The tag must print back exactly as given, including the zero-padded "TEXT0002".
            Assert.Equal(iTag, lPdp.ToString());
        }

        /// <summary>
        /// Syntax errors cover a missing empty field, a wrong prefix, a DB without an element, a
        /// non-numeric address and STATE in place of STATUS. A format letter the area does not
        /// allow gives "Invalid format". Areas C and T give "Not supported feature", and the
        /// unknown letter Z gives "No such variable found".
        /// </summary>
        [Theory]
        [InlineData("PDP,R5", "Syntax error in tag")]
        [InlineData("XYZ,,R5", "Syntax error in tag")]
        [InlineData("PDP,,DB2", "Syntax error in tag")]
        [InlineData("PDP,,Rx", "Syntax error in tag")]
        [InlineData("PDP,,R5,Q", "Invalid format (for specified area)")]
        [InlineData("PDP,,X7,D", "Invalid format (for specified area)")]
        [InlineData("PDP,,F1,K", "Invalid format (for specified area)")]
        [InlineData("PDP,,C5", "Not supported feature")]
        [InlineData("PDP,,T5", "Not supported feature")]
        [InlineData("PDP,,Z5", "No such variable found")]
        [InlineData("PDP,,STATE", "Syntax error in tag")]
        public void Create_AnswersTheErrorText(string iTag, string iError)
        {
            EResponseException lError = Assert.Throws<EResponseException>(() => new PdpClassic().Create(iTag));
            Assert.Equal(iError, lError.Message);
        }

        /// <summary>
        /// A value is always parsed against a created tag, because the tag's area and format decide
        /// how the text is read.
        /// </summary>
        private static PdpValueClassic Parse(string iTag, string iValue)
        {
            PdpClassic lPdp = new PdpClassic();
            lPdp.Create(iTag);
            PdpValueClassic lValue = new PdpValueClassic();
            lValue.Create(lPdp, iValue);
            return lValue;
        }

        /// <summary>
        /// The rows trace each format. "-123" is stored in two's complement as 0xFFFFFF85. Hex
        /// input is case-insensitive and prints in upper case. Binary "101" gives 5, padded to the
        /// count as "0101". "111010" (58) keeps only its low four bits, giving 10. With comma
        /// format, "12,5" gives 125 and "-1.5" gives -15, printed with a comma. K "16:22" is stored
        /// as 1622.
        /// </summary>
        [Theory]
        [InlineData("PDP,,R5", "-123", 0xFFFFFF85u, "-123")]
        [InlineData("PDP,,R5,H", "1f", 0x1Fu, "1F")]
        [InlineData("PDP,,F0/4,B", "101", 5u, "0101")]
        [InlineData("PDP,,F0/4,B", "111010", 10u, "1010")]
        [InlineData("PDP,,R5,C", "12,5", 125u, "12,5")]
        [InlineData("PDP,,R5,C", "-1.5", 0xFFFFFFF1u, "-1,5")]
        [InlineData("PDP,,R5,K", "16:22", 1622u, "16:22")]
        [InlineData("PDP,,R5,F", "1.5", 0xC0000041u, "+.15000000E+01")]
        [InlineData("PDP,,R5,F", "-0.375", 0xC00000BFu, "-.37500000E+00")]
        [InlineData("PDP,,R5,F", "0", 0u, "+.00000000E+00")]
        public void Value_ParsesAndPrintsEachFormat(string iTag, string iText, uint iValue, string iPrinted)
        {
            PdpValueClassic lValue = Parse(iTag, iText);

            Assert.Equal(iValue, (uint)lValue.Value);
            Assert.Equal(iPrinted, lValue.ToString());
        }

        [Fact]
        public void Value_OfADataBlockIsAnArraySplitBySemicolons()
        {
            // A data block's Value is a uint[] with one element per ';'-separated text, and -2 is
            // stored as 0xFFFFFFFE.
            PdpValueClassic lValue = Parse("PDP,,DB1.0/3,D", "1;-2;3");

            Assert.Equal(new uint[] { 1u, 0xFFFFFFFEu, 3u }, (uint[])lValue.Value);
            Assert.Equal("1;-2;3", lValue.ToString());
        }

        [Fact]
        public void Value_TimeIsParsedToMicrosecondsAndPrintedBack()
        {
            // A timer tag with the Time format is built through the constructor, not from tag
            // text.
            PdpClassic lTimer = new PdpClassic(PdpClassic.EArea.Timers, 0, 0, 1, PdpClassic.EFormat.Time);
            PdpValueClassic lValue = new PdpValueClassic();
            lValue.Create(lTimer, "1h2m3s4ms");

            // 1 h 2 m 3 s 4 ms = 3,723,004 ms, which is 3,723,004,000 µs and fits in a uint
            // (maximum 4,294,967,295). The milliseconds are dropped when printing. "2h" would be
            // 7,200,000,000 µs.
            Assert.Equal((3723000u + 4u) * 1000u, (uint)lValue.Value);
            Assert.Equal("1h2m3s", lValue.ToString());
            // "x" is not a time unit.
            Assert.Throws<EResponseException>(() => lValue.Create(lTimer, "5x"));
            // more than a uint of microseconds
            Assert.Throws<EResponseException>(() => lValue.Create(lTimer, "2h"));
        }

        /// <summary>
        /// 2024-02-15 is a Thursday in ISO week 7. 2024-03-01, after the leap day, is a Friday in
        /// week 9. WeekDay runs from Monday = 1 to Sunday = 7, which the formula maps from
        /// DayOfWeek's Sunday = 0.
        /// </summary>
        [Theory]
        [InlineData(2024, 2, 15)]
        [InlineData(2024, 3, 1)]
        public void DateEx_GivesTheIsoWeekAndTheWeekdayOfTheTextTags(int iYear, int iMonth, int iDay)
        {
            DateTime lDate = new DateTime(iYear, iMonth, iDay);

            Assert.Equal(System.Globalization.ISOWeek.GetWeekOfYear(lDate), DateEx.ISOWeekNumber(lDate));
            Assert.Equal(((int)lDate.DayOfWeek + 6) % 7 + 1, DateEx.WeekDay(lDate));
        }

        /// <summary>
        /// The messages name the format, for example "d", "x,X" or "f". K input without a colon is
        /// answered with the "T format" text, and hour 24 is out of range. For a data block, only
        /// the failing element "x" is quoted.
        /// </summary>
        [Theory]
        [InlineData("PDP,,R5", "abc", "invalid d format: abc")]
        [InlineData("PDP,,R5,H", "xyz", "invalid x,X format: xyz")]
        [InlineData("PDP,,R5,C", "1,2,3", "invalid Decimal_WithComma format: 1,2,3")]
        [InlineData("PDP,,R5,K", "1622", "invalid T format: 1622")]
        [InlineData("PDP,,R5,K", "24:00", "invalid K format: hour out of range: 24:00")]
        [InlineData("PDP,,R5,F", "one", "invalid f format: one")]
        [InlineData("PDP,,R5,F", "1e30", "invalid f format: 1e30")]
        [InlineData("PDP,,DB1.0/2,D", "1;x", "invalid d format: x")]
        public void Value_AnswersABadValue(string iTag, string iText, string iError)
        {
            EResponseException lError = Assert.Throws<EResponseException>(() => Parse(iTag, iText));
            Assert.Equal(iError, lError.Message);
        }
    }
}
