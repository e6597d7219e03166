/*
 * Memory with no file behind it. GetValue builds a new classic value from the PDP and a fixed text
 * on each call, SetValue drops writes, and Load and Save do nothing.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
  public class StatusMemoryBaseClassic : MemoryBase<PdpClassic, PdpValueClassic>
  {
    public StatusMemoryBaseClassic(string iFileName, string iFullFileName, bool iLittleEndian, Database_classic iDatabase)
      : base(iFileName, iFullFileName, iLittleEndian, iDatabase)
    {

    }

    #region override MemoryBase methods
    public override PdpValueClassic GetValue(PdpClassic iPDP)
    {
        PdpValueClassic value;
        lock (m_SyncObject)
        {
            // A new value object is returned each time, so callers never share an instance.
            value = new PdpValueClassic(iPDP, "Pcd3.MSim V1.0    RUN");
        }
        return value;
    }
    /// <summary>
    /// Writes are dropped, so nothing reaches the byte image or a save collector.
    /// </summary>
    public override void SetValue(PdpClassic iPDP, PdpValueClassic iValue, ZALRIVO.CS.PcdWebServerSim.Database.DelayedSaveCollector delayedSaveCollector)
    {
    }
    #endregion override MemoryBase methods

    #region implementation of abstract Memory
    public override void Save()
    {
      return;
    }

    public override bool IsValid()
    {
      return true;
    }

    /// <summary>
    /// The image stays unloaded, so the inherited byte accessors would find it null.
    /// </summary>
    public override void Load()
    {
    }
    #endregion
  }
}
