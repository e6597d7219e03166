/*
 * Keeps a file's bytes in m_Memory and lets a DataHandler read and change them. Subclasses choose
 * the file layout through Load, Save and IsValid, move bytes between file and image with
 * ReadMemory and WriteMemory, and must assign m_DataHandler. GetValue and SetValue pass PDP
 * requests to that handler while holding m_SyncObject. The explicit IMemoryBase byte writers
 * change the image and then call StoreData. StoreData saves at once, or, while a SetValue call is
 * running, registers this memory with the caller's DelayedSaveCollector instead.
 */
using System;
using System.Text;
using System.IO;

namespace ZALRIVO.CS.PcdWebServerSim
{
  public abstract class MemoryBase<T, V> : IMemoryBase<T, V>, ISaveAble
    where T : PDP, new()
    where V : PDPValue<T>, new()
  {
    public abstract void Save();
    public abstract bool IsValid();
    public abstract void Load();

    #region properties
      public string FileName
      {
        get
        {
          return m_FileName;
        }
      }
      protected string m_FileName = String.Empty;
    #endregion

    #region variables
      /// <summary>
      /// The path that Open uses; m_FileName is only handed out through FileName.
      /// </summary>
      protected string m_FullFileName = String.Empty;
      /// <summary>
      /// Assigned only by ReadMemory, so it stays null until a subclass's Load reads the file.
      /// </summary>
      protected byte[] m_Memory;
      protected object m_SyncObject = new object();
      protected DataHandler<T, V> m_DataHandler;
      protected Database<T, V> m_Database;
      protected bool m_LittleEndian;
      /// <summary>
      /// Non-null only while SetValue runs; StoreData checks it to choose between saving now and
      /// deferring.
      /// </summary>
      ZALRIVO.CS.PcdWebServerSim.Database.DelayedSaveCollector delayedSaveCollector;
    #endregion variables

    #region constructors
      public MemoryBase(string iFileName, string iFullFileName, bool iLittleEndian, Database<T, V> iDatabase)
      {
        this.m_FileName = iFileName;
        this.m_FullFileName = iFullFileName;
        this.m_LittleEndian = iLittleEndian;
        this.m_Database = iDatabase;
      }
    #endregion constructors

    #region methods
      /// <summary>
      /// FileMode.Open requires the file to exist already. Any failure is rethrown as
      /// EResponseException with the original exception as inner, so callers catch one type.
      /// </summary>
      protected FileStream Open(FileAccess iFileAccess)
      {
        FileStream fs = null;
        try
        {
          fs = new FileStream(m_FullFileName, FileMode.Open, iFileAccess);
        }
        catch (Exception e)
        {
          throw new EResponseException(e.Message, e);
        }
        return fs;
      }
      /// <summary>
      /// Replaces the whole image with the bytes read. Near the end of the file ReadBytes returns
      /// fewer than iCount, so the image can come out shorter.
      /// </summary>
      protected void ReadMemory(int iOffset, int iCount)
      {
        FileStream fs = Open(FileAccess.Read);
        if (fs != null)
        {
          try
          {
            BinaryReader br = new BinaryReader(fs);
            br.BaseStream.Position = iOffset;
            m_Memory = br.ReadBytes(iCount);
          }
          finally
          {
            fs.Close();
          }
        }
      }
      /// <summary>
      /// Writes the entire image starting at iOffset without truncating the file, so any file bytes
      /// past the end of the image keep their old values.
      /// </summary>
      protected void WriteMemory(int iOffset)
      {
        FileStream fs = Open(FileAccess.ReadWrite);
        if (fs != null)
        {
          try
          {
            BinaryWriter bw = new BinaryWriter(fs);
            bw.BaseStream.Position = iOffset;
            bw.Write(m_Memory);
          }
          finally
          {
            fs.Close();
          }
        }
      }
      /// <summary>
      /// Only EResponseException, the type Open raises, is swallowed; any other exception from Save
      /// reaches the caller.
      /// </summary>
      public void UnLoad()
      {
        try
        {
          Save();
        }
        catch (EResponseException)
        { } // each change was saved when it was made: a file gone since then leaves nothing unsaved
      }

    #endregion methods

    #region interface IMemoryBase

      /// <summary>
      /// returns the value from the DB that matches to the PDP.
      /// </summary>
      public virtual V GetValue(T iPDP)
      {
        V value;
        lock (m_SyncObject)
        {
          value = m_DataHandler.GetValue(iPDP);
        }
        return value;
      }

      /// <summary>
      /// set the value of the PDP in the DB.
      /// </summary>
      public virtual void SetValue(T iPDP, V iValue, ZALRIVO.CS.PcdWebServerSim.Database.DelayedSaveCollector delayedSaveCollector)
      {
        lock (m_SyncObject)
        {
          // The collector is parked in a field so that StoreData, reached during the handler's
          // write, can defer the save. It is cleared afterwards so later byte writes save at once.
          this.delayedSaveCollector = delayedSaveCollector;
          m_DataHandler.SetValue(iPDP, iValue);
          this.delayedSaveCollector = null;
        }
      }

      /// <summary>
      /// Indexes m_Memory directly; an offset past the image makes the runtime throw, and a null
      /// image (before Load) does too.
      /// </summary>
      byte IMemoryBase<T,V>.GetByte(uint iOffset)
      {
        return m_Memory[iOffset];
      }
      byte[] IMemoryBase<T,V>.GetBytes(uint iOffset, uint iCount)
      {
        byte[] data = new byte[iCount];
        Array.Copy(m_Memory, (int)iOffset, data, 0, (int)iCount);
        return data;
      }
      void IMemoryBase<T,V>.SetByte(uint iOffset, byte iByte)
      {
        m_Memory[iOffset] = iByte;
        StoreData();
      }
      void IMemoryBase<T,V>.SetBytes(uint iOffset, byte[] iBytes)
      {
        Array.Copy(iBytes, 0, m_Memory, (int)iOffset, iBytes.Length);
        StoreData();
      }
      /// <summary>
      /// Copies only the first iCount bytes of iBytes, unlike the overload above, which copies the
      /// whole array.
      /// </summary>
      void IMemoryBase<T,V>.SetBytes(uint iOffset, byte[] iBytes, uint iCount)
      {
        Array.Copy(iBytes, 0, m_Memory, (int)iOffset, (int)iCount);
        StoreData();
      }

      /// <summary>
      /// With no collector set, every byte write rewrites the file through Save; with one, the
      /// collector is left to save this memory later.
      /// </summary>
      void StoreData()
      {
        if (delayedSaveCollector == null)
        {
          Save();
        }
        else
        {
          delayedSaveCollector.AddToSave(this);
        }
      }


      bool IMemoryBase<T,V>.LittleEndian
      {
        get { return m_LittleEndian; }
      }
      int IMemoryBase<T,V>.Length
      {
        get
        {
          return m_Memory.Length;
        }
      }
      Database<T, V> IMemoryBase<T, V>.GetDatabase()
      {
        return m_Database;
      }
    #endregion interface IMemoryBase
  }
}
