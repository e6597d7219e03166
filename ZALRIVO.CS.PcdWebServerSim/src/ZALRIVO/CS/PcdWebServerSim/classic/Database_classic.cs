/*
 * Fills the classic database from a directory. Each recognised file becomes a memory base, is
 * loaded, and is registered under the key AccessKeyClassic derives from its file name. Data block
 * and text files are found by prefix. I/O, flags, registers and timers are looked up under fixed
 * names and skipped if absent or invalid. Once the directory exists, a STATUS memory base is
 * always added without a file. Registers, timers and data blocks use PlainBinaryDWordClassic; the
 * other files use PlainBinaryClassic.
 */
using System;
using System.IO;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class Database_classic : Database<PdpClassic, PdpValueClassic>
    {
    	//settings
    	private const bool cLittleEndian = true;

        protected override String GetAccessKey(PdpClassic iPDP)
        {
            return AccessKeyClassic.GetKey(iPDP);
        }

        protected override String GetAccessKey(String iName)
        {
            return AccessKeyClassic.GetKey(iName);
        }
        
        /// <summary>
        /// Calling Load again without UnLoad re-adds the same keys and throws from Dictionary.Add.
        /// </summary>
        public override void Load(String iDirectory)
        {
        	DirectoryInfo dirInfo = new DirectoryInfo(iDirectory);
        	if(!dirInfo.Exists)
        	{
        		// A missing directory fails before anything is added.
        		throw new ArgumentException("invalid directory");
        	}
        	
            //datablocks
        	FileInfo[] fileInfos = dirInfo.GetFiles("DB*");
        	// Each DB file yields its own key, so "DB0012" maps to "Datablocks12". Two files whose
        	// numbers parse equal, such as "DB12" and "DB012", collide, and the second throws from
        	// Dictionary.Add.
        	foreach(FileInfo fileInfo in fileInfos)
        	{
        		PlainBinaryDWordClassic memory = new PlainBinaryDWordClassic(fileInfo.Name,fileInfo.FullName,cLittleEndian,this);
        		// A file that fails IsValid is skipped without error, so its PDPs later fail with
        		// "DB not loaded".
        		if(memory.IsValid())
        		{
        			memory.Load();
        			AddMemoryBase(fileInfo.Name,memory);
        		}
        	}

            //texts
            fileInfos = dirInfo.GetFiles("X*");
            foreach (FileInfo fileInfo in fileInfos)
            {
                PlainBinaryClassic memory = new PlainBinaryClassic(fileInfo.Name, fileInfo.FullName, cLittleEndian, this);
                if (memory.IsValid())
                {
                    memory.Load();
                    AddMemoryBase(fileInfo.Name, memory);
                }
            }

            //inputs/ouputs
            {
                // Only this exact name is tried. Its key "InputsOutputs0" serves both input and
                // output PDPs.
                String[] names = new String[] {"IO0001"};
                foreach (String name in names)
                {
                    FileInfo fileInfo = new FileInfo(Path.Combine(iDirectory, name));
                    if (fileInfo.Exists)
                    {
                        PlainBinaryClassic memory = new PlainBinaryClassic(fileInfo.Name, fileInfo.FullName, cLittleEndian, this);
                        if (memory.IsValid())
                        {
                            memory.Load();
                            AddMemoryBase(fileInfo.Name, memory);
                        }
                    }
                }
            }        
            
            //flags
            {
                String[] names = new String[] { "F0001"};
                foreach (String name in names)
                {
                    FileInfo fileInfo = new FileInfo(Path.Combine(iDirectory, name));
                    if (fileInfo.Exists)
                    {
                        PlainBinaryClassic memory = new PlainBinaryClassic(fileInfo.Name, fileInfo.FullName, cLittleEndian, this);
                        if (memory.IsValid())
                        {
                            memory.Load();
                            AddMemoryBase(fileInfo.Name, memory);
                        }
                    }
                }
            }

            //registers

            {
                // The digits in this name do not reach the key; any register file name gives
                // "Registers0".
                String[] names = new String[] { "R00001"};
                foreach (String name in names)
                {
                    FileInfo fileInfo = new FileInfo(Path.Combine(iDirectory, name));
                    if (fileInfo.Exists)
                    {
                        PlainBinaryDWordClassic memory = new PlainBinaryDWordClassic(fileInfo.Name, fileInfo.FullName, cLittleEndian, this);
                        if (memory.IsValid())
                        {
                            memory.Load();
                            AddMemoryBase(fileInfo.Name, memory);
                        }
                    }
                }
            }

            //timers
            {
                // One file holds both timers and counters, under the key "TimersCounters0".
                String[] names = new String[] { "TC0001" };
                foreach (String name in names)
                {
                    FileInfo fileInfo = new FileInfo(Path.Combine(iDirectory, name));
                    if (fileInfo.Exists)
                    {
                        PlainBinaryDWordClassic memory = new PlainBinaryDWordClassic(fileInfo.Name, fileInfo.FullName, cLittleEndian, this);
                        if (memory.IsValid())
                        {
                            memory.Load();
                            AddMemoryBase(fileInfo.Name, memory);
                        }
                    }
                }
            }

            //status
            AddMemoryBase("STATUS", new StatusMemoryBaseClassic("STATUS", "STATUS", cLittleEndian, this));
        }
        }
}
