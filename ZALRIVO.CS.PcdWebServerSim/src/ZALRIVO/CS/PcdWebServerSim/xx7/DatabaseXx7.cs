/*
 * Loads an xx7 station's memory images from a directory. First come the files whose names start
 * with "DB", each added only when its header validates. Next come the I0001, Q0001 and M0001 files
 * when they exist, and last an in-memory STATUS image. Each image is registered under its file
 * name and gets the little-endian setting.
 */
using System;
using System.IO;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
    public class DatabaseXx7 : Database<PdpXx7, PdpValueXx7>
    {
        private const bool cLittleEndian = true;

        protected override string GetAccessKey(PdpXx7 iPDP)
        {
            return AccessKeyXx7.GetKey(iPDP);
        }

        protected override string GetAccessKey(string iName)
        {
            return AccessKeyXx7.GetKey(iName);
        }

        public override void Load(string iDirectory)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(iDirectory);

            if (!dirInfo.Exists)
            {
                // A missing directory throws ArgumentException before anything is added.
                throw new ArgumentException("invalid directory");
            }

            FileInfo[] files = dirInfo.GetFiles("DB*");

            foreach (FileInfo fileInfo in files)
            {
                DbXx7 newDb = new DbXx7(fileInfo.Name, fileInfo.FullName, cLittleEndian, this);
                // A DB file that fails validation is skipped without an error, although a
                // malformed file name can still throw during validation.
                if (newDb.IsValid())
                {
                    newDb.Load();
                    AddMemoryBase(fileInfo.Name, newDb);
                }
            }

            // These names are looked up exactly as written; a file that does not exist is simply
            // left out.
            string[] lBinaryFileNames = { "I0001", "Q0001", "M0001" };

            foreach (string lBinaryFileName in lBinaryFileNames)
            {
                FileInfo fileInfo = new FileInfo(Path.Combine(iDirectory, lBinaryFileName));

                if (fileInfo.Exists)
                {
                    PlainBinaryXx7 newMemory = new PlainBinaryXx7(fileInfo.Name, fileInfo.FullName, cLittleEndian, this);

                    if (newMemory.IsValid())
                    {
                        newMemory.Load();
                        AddMemoryBase(fileInfo.Name, newMemory);
                    }
                }
            }

            // create stations STATUS Memory Base
            AddMemoryBase("STATUS", new StatusMemoryBaseXx7("STATUS", "STATUS", cLittleEndian, this));
        }
    }
}
