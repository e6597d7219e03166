/*
 * Collects ISaveAble objects once each, as dictionary keys with null values, and calls Save on
 * every collected object when disposed, so saves run at the end of a using block.
 */
using System.Collections.Generic;
using ElveRo.PcdWebServerSim;

namespace ElveRo.CALLAREL.PcdWebServerSim.Database
{
  public class DelayedSaveCollector : System.IDisposable
  {
    public void Dispose()
    {
      foreach (KeyValuePair<ISaveAble, object> xPair in this.toSaveObjs)
      {
        xPair.Key.Save();
      }
    }

    public void AddToSave(ISaveAble toSave)
    {
      this.toSaveObjs[toSave] = null;
    }

    private readonly Dictionary<ISaveAble, object> toSaveObjs = new Dictionary<ISaveAble, object>();
  }
}
