/*
 * Generic base for a store of memory blocks held under access keys that subclasses derive two
 * ways: from a block name when a block is added, and from a PDP when it is read or written. Both
 * GetAccessKey overloads must therefore give the same key for a block to be found. Load fills the
 * container, and reads and writes are routed to the matching MemoryBase. UnLoad releases every
 * block and empties the container.
 */
using System.Collections.Generic;
using ElveRo.CALLAREL.PcdWebServerSim.Database;

namespace ElveRo.PcdWebServerSim
{
    public abstract class Database<T, V>
        where T : PDP, new()
        where V : PDPValue<T>, new()
    {
        protected Dictionary<string, MemoryBase<T, V>> m_DataContainer = new Dictionary<string, MemoryBase<T, V>>();

        protected abstract string GetAccessKey(T iPDP);

        protected abstract string GetAccessKey(string iName);

        protected void AddMemoryBase(string iName, MemoryBase<T, V> iMemoryBase)
        {
            // Dictionary.Add throws when two names map to the same key, so a duplicate block name,
            // or a second Load without UnLoad, aborts the load.
            m_DataContainer.Add(GetAccessKey(iName), iMemoryBase);
        }

        public bool TryToGetMemory(T iPDP, out MemoryBase<T, V> oMemoryBase)
        {
            return m_DataContainer.TryGetValue(GetAccessKey(iPDP), out oMemoryBase);
        }


        public virtual V ReadPDP(T iPDP)
        {
            V result = default(V);
            MemoryBase<T, V> memory = null;

            if (TryToGetMemory(iPDP, out memory))
            {
                result = memory.GetValue(iPDP);
            }
            else
            {
                // A PDP that has no block raises this exception rather than returning a default
                // value; this includes every PDP after UnLoad has emptied the container.
                throw new EResponseException("DB not loaded");
            }
 
            return result;
        }

        public virtual void WritePDP(T iPDP, V iPDPValue)
        {
            WritePDP(iPDP, iPDPValue, null);
        }

        public virtual void WritePDP(T iPDP, V iPDPValue, DelayedSaveCollector collector)
        {
            MemoryBase<T, V> memory = null;

            if (TryToGetMemory(iPDP, out memory))
            {
                memory.SetValue(iPDP, iPDPValue, collector);
            }
            else
            {
                throw new EResponseException("DB not loaded");
            }
        }

        public void UnLoad()
        {
            foreach (MemoryBase<T, V> memory in m_DataContainer.Values)
            {
                memory.UnLoad();
            }
            // Clearing only after each block has been unloaded lets a later Load register the same
            // keys again.
            m_DataContainer.Clear();
        }

        public abstract void Load(string iDirectory);
    }
}
