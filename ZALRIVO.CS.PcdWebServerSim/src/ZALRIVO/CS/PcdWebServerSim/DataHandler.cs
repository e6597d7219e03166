/*
 * Routes each value read or write for a PDP to the accessor the subclass picks in GetAccesser,
 * then delegates to it. No accessor is cached here, so the choice is made again on every call.
 */
namespace ZALRIVO.CS.PcdWebServerSim
{
    public abstract class DataHandler<T,V> where T : PDP, new()
                          where V : PDPValue<T>, new()
    {
        IMemoryBase<T,V> m_MemoryBase;
        protected abstract AccessBase<T, V> GetAccesser(T iPDP);

        public DataHandler(IMemoryBase<T,V> iMemoryBase)
        {
            m_MemoryBase = iMemoryBase;
        }

        public V GetValue(T iPDP)
        {
            AccessBase<T,V> accessor = GetAccesser(iPDP);
            return accessor.GetValue(iPDP);
        }

        public void SetValue(T iPDP,V iValue)
        {
            AccessBase<T,V> accessor = GetAccesser(iPDP);
            accessor.SetValue(iPDP,iValue);
        }
    }    
}
