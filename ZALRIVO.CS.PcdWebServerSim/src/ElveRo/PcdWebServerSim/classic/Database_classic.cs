/*
 * Loads a classic station's memory from one directory in a fixed order. Every DB* file becomes a
 * PlainBinaryDWordClassic and every X* file a PlainBinaryClassic. IO0001 and F0001 become
 * PlainBinaryClassic blocks, and R00001 and TC0001 become PlainBinaryDWordClassic blocks. A STATUS
 * block with no file comes last. A file's block is loaded and added only when it reports IsValid.
 * AccessText reads and writes a whole block as one zero-terminated text.
 */
using System;
using System.Text;
using System.IO;

namespace ElveRo.PcdWebServerSim.classic
{
    public class Database_classic : Database<PdpClassic, PdpValueClassic>
    {
        /// <summary>
        /// Every block here is created little-endian.
        /// </summary>
        private const bool cLittleEndian = true;

        protected override string GetAccessKey(PdpClassic iPDP)
        {
            return AccessKeyClassic.GetKey(iPDP);
        }

        protected override string GetAccessKey(string iName)
        {
            return AccessKeyClassic.GetKey(iName);
        }

        public override void Load(string iDirectory)
        {
            DirectoryInfo directory = new DirectoryInfo(iDirectory);
            if (!directory.Exists)
            {
                // A missing directory aborts before any block is added.
                throw new ArgumentException("invalid directory");
            }
            //First the DBn files
            FileInfo[] files = directory.GetFiles("DB*");
            foreach (FileInfo file in files)
            {
                PlainBinaryDWordClassic pdwc = new PlainBinaryDWordClassic(file.Name, file.FullName, cLittleEndian,this);
                if (pdwc.IsValid())
                {
                    pdwc.Load();
                    // Keys come from AccessKeyClassic, and a duplicate key makes the add throw.
                    AddMemoryBase(file.Name, pdwc);
                }
            }
            //next the X8888 files
            files = directory.GetFiles("X*");
            foreach (FileInfo file in files)
            {
                PlainBinaryClassic pbc = new PlainBinaryClassic(file.Name, file.FullName, cLittleEndian, this);
                if (pbc.IsValid())
                {
                    pbc.Load();
                    AddMemoryBase(file.Name, pbc);
                }
            }
            //third the IO0001 file  
            string[] stationFileNames = new string[] { "IO0001", "F0001" };
            FileInfo fileInfo;
            PlainBinaryClassic pbcI;
            foreach (string stationFileName in stationFileNames)
            {
                fileInfo = new FileInfo(Path.Combine(iDirectory, stationFileName));
                if (fileInfo.Exists)
                {
                    pbcI = new PlainBinaryClassic(fileInfo.Name, fileInfo.FullName, cLittleEndian, this);
                    if (pbcI.IsValid())
                    {
                        pbcI.Load();
                        AddMemoryBase(fileInfo.Name, pbcI);
                    }
                }
            }
            //at the end the R00001
            PlainBinaryDWordClassic pdwcR;
            stationFileNames = new string[] { "R00001" ,"TC0001"};
            foreach (string stationFileName in stationFileNames)
            {
                fileInfo = new FileInfo(Path.Combine(iDirectory, stationFileName));
                if (fileInfo.Exists)
                {
                    pdwcR = new PlainBinaryDWordClassic(fileInfo.Name, fileInfo.FullName, cLittleEndian, this);
                    if (pdwcR.IsValid())
                    {
                        pdwcR.Load();
                        AddMemoryBase(fileInfo.Name, pdwcR);
                    }
                }
            }
            // Added without any file or validity check.
            this.AddMemoryBase("STATUS", new StatusMemoryBaseClassic("STATUS", "STATUS", cLittleEndian, this));
        }
    }

    public class AccessText : AccessBase<PdpClassic, PdpValueClassic>
    {
        public AccessText(IMemoryBase<PdpClassic, PdpValueClassic> iMemoryBase, bool iIsLittleEndian)
            : base(iMemoryBase, iIsLittleEndian)
        {
        }

        public override PdpValueClassic GetValue(PdpClassic pdp)
        {
            // The pdp only tags the result. The text always spans the block from offset 0 up to
            // the first zero byte, so bytes 41 42 00 43 give "AB", and a block with no zero byte
            // decodes in full.
            byte[] buffer = m_MemoryBase.GetBytes(0, (uint)m_MemoryBase.Length);
            int EOS = buffer.Length;

            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == 0)
                {
                    EOS = i;
                    break;
                }
            }
            string result = Encoding.Default.GetString(buffer, 0, EOS);

            return new PdpValueClassic(pdp, result);
        }

        public override void SetValue(PdpClassic pdp, PdpValueClassic value)
        {
            // Throws InvalidCastException when the value does not hold a string.
            string str = (string)value.Value;
            byte[] buffer = Encoding.Default.GetBytes(str);
            // The limit counts encoded bytes, not characters.
            if (buffer.Length > m_MemoryBase.Length)
            {
                throw new EResponseException("Memory range invalid");
            }
            m_MemoryBase.SetBytes(0, buffer);
            // A shorter text gets one zero byte after it: "ABC" in an 8-byte block writes bytes 0
            // to 3 and leaves bytes 4 to 7 unchanged. A text that fills the block exactly has no
            // terminator, which GetValue handles by reading to the end.
            if (buffer.Length < m_MemoryBase.Length)
            {
                m_MemoryBase.SetByte((uint)buffer.Length, 0);
            }
        }
    }
}
