/*
 * Runs the station commands against a live core over HTTP and checks the answers, and for writes
 * the bytes left in the station files. The constructor builds two data directories of fixture
 * files, one in the PCD register layout and one as S7 data block files, and registers them as
 * stations plc1 and plc7 through AddStation. xUnit makes a new instance per test, so every test
 * starts from fresh fixtures, and Dispose stops the core afterwards. The Core collection keeps
 * these tests from running in parallel with others in that collection.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// the station commands (readVal, writeVal, getValues, setValues, OrderValues, ReadFile) over HTTP,
    /// on a CLASSIC and an XX7 station
    /// </summary>
    [Collection("Core")]
    public sealed class StationCommandTests : IDisposable
    {
        private readonly RunningCore m_Core = new RunningCore();
        private readonly string m_Classic;
        private readonly string m_Xx7;

        public StationCommandTests()
        {
            // The trailing separator lets file names be appended by plain concatenation.
            m_Classic = m_Core.Dir + "plc1" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(m_Classic);
            // Eight registers of four bytes each, so R5 is bytes 20-23 (5 × 4), which readVal
            // expects as 123 and writeVal checks after writing.
            File.WriteAllBytes(m_Classic + "R00001", BigEndian(0, 0, -7, 0, 0, 123, 0, 0));
            // Two bytes give sixteen flags, F0 to F15, so a read of F16 answers "Offset out of
            // range".
            File.WriteAllBytes(m_Classic + "F0001", new byte[] { 0x02, 0x00 });
            File.WriteAllBytes(m_Classic + "DB3", BigEndian(11, -22));
            File.WriteAllText(m_Classic + "X1", "R5=$R0005");
            File.WriteAllText(m_Classic + "X2", "ab@R12");
            Assert.Equal("0|Station successful added", m_Core.Setup("AddStation?station=plc1&type=classic&datadir=" + m_Classic));

            m_Xx7 = m_Core.Dir + "plc7" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(m_Xx7);
            // Data bytes: DBW0 is 0x00 0x2A (42), DBB2 is 0x81 (so DBX2.0 is 1), and from DBB3 an
            // S7 string of maximum length 10 and current length 3 holding "abc".
            File.WriteAllBytes(m_Xx7 + "DB0001", S7DataBlock(1, 0, 42, 0x81, 10, 3, (byte)'a', (byte)'b', (byte)'c', 0, 0, 0, 0, 0, 0, 0));
            // The file is named DB0002 but its header carries block number 3; the test expects DB2
            // reads to answer "DB not loaded".
            File.WriteAllBytes(m_Xx7 + "DB0002", S7DataBlock(3, 0, 9));
            // One input byte, read back as 90 in decimal and as "5A" in hex.
            File.WriteAllBytes(m_Xx7 + "I0001", new byte[] { 0x5A });
            Assert.Equal("0|Station successful added", m_Core.Setup("AddStation?station=plc7&type=xx7&datadir=" + m_Xx7));
        }

        /// <summary>
        /// registers as the PCD holds them: 32 bits, big-endian
        /// </summary>
        public static byte[] BigEndian(params int[] iValues)
        {
            // Each value takes four bytes at offset i × 4; BigEndian(11, -22) gives 00 00 00 0B FF
            // FF FF EA.
            byte[] lBytes = new byte[iValues.Length * 4];
            for (int i = 0; i < iValues.Length; i++)
            {
                System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(lBytes.AsSpan(i * 4), iValues[i]);
            }
            return lBytes;
        }

        /// <summary>
        /// an S7 data block file: the 36-byte header (0x70 0x70, block type 5 at 4, number at 6-7, length at 34-35) and the data
        /// </summary>
        public static byte[] S7DataBlock(int iNumber, params byte[] iData)
        {
            // S7DataBlock(3, 0, 9) gives 38 bytes, with 00 03 at 6-7 and length 00 02 at 34-35;
            // numbers and lengths above 65535 lose their high bits.
            byte[] lFile = new byte[36 + iData.Length];
            lFile[0] = 0x70;
            lFile[1] = 0x70;
            lFile[4] = 0x05;
            lFile[6] = (byte)(iNumber >> 8);
            lFile[7] = (byte)iNumber;
            lFile[34] = (byte)(iData.Length >> 8);
            lFile[35] = (byte)iData.Length;
            iData.CopyTo(lFile, 36);
            return lFile;
        }

        public void Dispose()
        {
            m_Core.Dispose();
        }

        [Fact]
        public void ReadVal_AnswersARegisterTheStatusAndADataBlockWord()
        {
            Assert.Equal("123", m_Core.Get("/plc1/cgi-bin/readVal.exe?PDP,,R5,D"));
            Assert.Equal("Pcd3.MSim V1.0    RUN", m_Core.Get("/plc1/cgi-bin/readVal.exe?PDP,,STATUS,A"));
            Assert.Equal("42", m_Core.Get("/plc7/cgi-bin/readVal.exe?PDP,,DB1.DBW0,d"));
            Assert.Equal("DB not loaded", m_Core.Get("/plc7/cgi-bin/readVal.exe?PDP,,DB2.DBW0,d"));
            Assert.Equal("Offset out of range", m_Core.Get("/plc1/cgi-bin/readVal.exe?PDP,,F16,B"));
            // A station that was never added answers "404".
            Assert.Equal("404", m_Core.Get("/plc9/cgi-bin/readVal.exe?PDP,,R5,D"));
        }

        [Fact]
        public void WriteVal_ChangesTheFile()
        {
            Assert.Equal("-456", m_Core.Get("/plc1/cgi-bin/writeVal.exe?PDP,,R5,D=-456"));
            Assert.Equal(BigEndian(-456), File.ReadAllBytes(m_Classic + "R00001")[20..24]);

            Assert.Equal("1", m_Core.Get("/plc7/cgi-bin/writeVal.exe?PDP,,DB1.DBX2.1,b=1"));
            // Setting DBX2.1 turns 0x81 into 0x83; the data starts after the 36-byte header.
            Assert.Equal(0x83, File.ReadAllBytes(m_Xx7 + "DB0001")[36 + 2]);

            Assert.Equal("abc", m_Core.Get("/plc1/cgi-bin/writeVal.exe?PDP,,X1,A=abc"));
            Assert.Equal("abc", m_Core.Get("/plc1/cgi-bin/readVal.exe?PDP,,X1,A"));
            File.Delete(m_Classic + "F0001");
            Assert.StartsWith("Could not find file", m_Core.Get("/plc1/cgi-bin/writeVal.exe?PDP,,F1,B=1"));
        }

        [Fact]
        public void GetValues_AnswersEachTagJoinedByAmpersands()
        {
            // Answers come in request order, one per tag, joined by '&'.
            Assert.Equal("0010&11;-22&R5=$R0005&R5=123&ab",
                m_Core.Get("/plc1/cgi-bin/getValues.exe?PDP,,F0/4,B&PDP,,DB3.0/2,D&PDP,,X1,A&PDP,,X1,I&PDP,,X2,I"));
            Assert.Equal("1&abc&90&Pcd3.MSim V1.0    RUN",
                m_Core.Get("/plc7/cgi-bin/getValues.exe?PDP,,DB1.DBX2.0,b&PDP,,DB1.DBB3,n&PDP,,IB0,d&PDP,,STATUS,s"));
        }

        [Fact]
        public void SetValues_WritesEachTag()
        {
            // H=FF is read back as 255 in decimal.
            Assert.Equal("Done.", m_Core.Get("/plc1/cgi-bin/setValues.exe?PDP,,R1,H=FF&PDP,,F4/2,B=11"));
            Assert.Equal("255&00110010", m_Core.Get("/plc1/cgi-bin/getValues.exe?PDP,,R1,D&PDP,,F0/8,B"));

            Assert.Equal("Done.", m_Core.Get("/plc7/cgi-bin/setValues.exe?PDP,,DB1.DBW0,d=7&PDP,,DB1.DBB3,n=xy"));
            Assert.Equal("7&xy", m_Core.Get("/plc7/cgi-bin/getValues.exe?PDP,,DB1.DBW0,d&PDP,,DB1.DBB3,n"));
        }

        [Fact]
        public void OrderValues_MakesAListThatReadFileAnswers()
        {
            // A list is unknown until OrderValues has made it, so ReadFile answers "404".
            Assert.Equal("404", m_Core.Get("/plc1/cgi-bin/ReadFile.exe?list1"));

            Assert.Equal("Done.", m_Core.Get("/plc1/cgi-bin/OrderValues.exe?list1+x+2+PDP,,R5,D+PDP,,F0/4,B"));
            // Each ordered tag gives one line "tag=value", in the order the tags were given.
            Assert.Equal("PDP,,R5,D=123\nPDP,,F0/4,B=0010\n", m_Core.Get("/plc1/cgi-bin/ReadFile.exe?list1"));

            Assert.Equal("Done.", m_Core.Get("/plc7/cgi-bin/OrderValues.exe?list7+x+2+PDP,,DB1.DBW0,d+PDP,,IB0,X"));
            Assert.Equal("PDP,,DB1.DBW0,d=42\nPDP,,IB0,X=5A\n", m_Core.Get("/plc7/cgi-bin/ReadFile.exe?list7"));
        }
    }
}
