/*
 * Byte memory that is read and written by offset, one byte or a block at a time, and that reports
 * its endianness and length and hands out the Database typed by T and V.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim
{
  public interface IMemoryBase<T,V>
    where T : PDP,new()
    where V : PDPValue<T>,new()
  {
    Byte GetByte(uint iOffset);
    byte[] GetBytes(uint iOffset,uint iCount);
    void SetByte(uint iOffset,Byte iByte);
    void SetBytes(uint iOffset,byte[] iBytes);
    void SetBytes(uint iOffset,byte[] iBytes,uint iCount);
    bool LittleEndian
    {
      get;
    }
    int Length
    {
      get;
    }
    Database<T,V> GetDatabase();
  }
}
