/*
 * Holds the loaded memory bases of one PDP family in a dictionary keyed by access key. Subclasses
 * fill it in Load through AddMemoryBase and define how file names and PDPs map to keys. ReadPDP
 * and WritePDP then find the memory base for a PDP by the same key.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public abstract class Database<T, V> where T : PDP, new()
                          where V : PDPValue<T>, new()
    {
    	public abstract void Load(String iDirectory);
    	protected abstract String GetAccessKey(T iPDP);
    	protected abstract String GetAccessKey(String iName);
    	protected Dictionary<String, MemoryBase<T, V>> m_DataContainer = new Dictionary<String, MemoryBase<T, V>>();
        
    	//methods
    	protected void AddMemoryBase(String iName,MemoryBase<T,V> iMemoryBase)
    	{
    		// The key comes from the name, not from the memory base, so two names that produce the
    		// same key throw from Dictionary.Add.
    		m_DataContainer.Add(GetAccessKey(iName),iMemoryBase);
    	}
        //input pdp: any
        //out: memorybase
    	public bool TryToGetMemory(T iPDP,out MemoryBase<T,V> oMemoryBase)
    	{
    		return m_DataContainer.TryGetValue(GetAccessKey(iPDP),out oMemoryBase);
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
                // Having no memory base under this PDP's key, whether from never loading or from a
                // missing file, is reported as EResponseException.
                throw new EResponseException("DB not loaded");
            }

            return result;
        }
        
        public virtual void WritePDP(T iPDP, V iPDPValue)
        {
            WritePDP(iPDP, iPDPValue, null);
        }

        public virtual void WritePDP(T iPDP, V iPDPValue, Database.DelayedSaveCollector collector)
        {
            MemoryBase<T, V> memory;
            if(TryToGetMemory(iPDP, out memory))
            {
                memory.SetValue(iPDP, iPDPValue, collector);
            }
            else
            {
                throw new EResponseException("DB not loaded");
            }
        }
        //unload the database
        public void UnLoad()
        {
        	// Each memory base is unloaded before the container is cleared, so a following Load
        	// starts with no stale keys.
        	foreach(MemoryBase<T,V> memory in m_DataContainer.Values)
        	{
        		memory.UnLoad();
        	}
        	m_DataContainer.Clear();
        }
        protected Database()
        {
        }
    }
}
