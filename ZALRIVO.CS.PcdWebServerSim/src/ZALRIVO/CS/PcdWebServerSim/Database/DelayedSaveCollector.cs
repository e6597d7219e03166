using System;
using System.Collections.Generic;

namespace ZALRIVO.CS.PcdWebServerSim.Database
{
    /// <summary>
    /// Собиратель данных, которые должны быть сохранены по завершению запроса
    /// пример:
    /// using (DelayedSaveCollector lDelayedSaveCollector = new DelayedSaveCollector())
    /// {
    ///  lDelayedSaveCollector.AddToSave(m_Queue);
    /// }
    /// все что добавлено будет записано на диск в том числе и при исключения внутри блока.
    /// </summary>
    public class DelayedSaveCollector : IDisposable
    {
        /// <summary>
        /// Objects are saved in dictionary order. If one Save throws, the rest are not saved, and
        /// that exception replaces any thrown inside the using block.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<ISaveAble, object> toSaveObj in toSaveObjs)
            {
                toSaveObj.Key.Save();
            }
        }

        /// <summary>
        /// Добавить объект сохранения
        /// </summary>
        /// <param name="toSave"></param>
        public void AddToSave(ISaveAble toSave)
        {
            // Indexer assignment makes a repeated add harmless: each object is saved once.
            toSaveObjs[toSave] = null;
        }

        private readonly Dictionary<ISaveAble, Object> toSaveObjs = new Dictionary<ISaveAble, Object>();
    }
}
