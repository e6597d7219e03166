// Stand-in for the core's component SDK (ZALRIVO.CS.Core.Interfaces.Component): the interface every
// component of the core implements and the base class that starts and stops it.
using ZALRIVO.CS.Core.Interfaces.Loader;

namespace ZALRIVO.CS.Core.Interfaces.Component
{
    public delegate void ComponentStateChangedHandler(IComponent iComponent);

    public interface IComponent
    {
        string ID { get; }
        bool IsRunning { get; }

        void Start(ILoader iLoader);
        void Stop();
    }

    public abstract class AComponent : IComponent
    {
        private string m_ID;
        private bool m_IsRunning;

        /// <summary>
        /// the stand-in keeps the ID only: name, priority and the start flags serve the core's component management
        /// </summary>
        protected AComponent(string iID, string iName, int iPrio, bool iStartByDefault, bool iDisablable)
        {
            m_ID = iID;
        }

        public string ID
        {
            get { return m_ID; }
        }

        public bool IsRunning
        {
            get { return m_IsRunning; }
        }

        public void Start(ILoader iLoader)
        {
            DoStart(iLoader);
            m_IsRunning = true;
        }

        public void Stop()
        {
            m_IsRunning = false;
            DoStop();
        }

        protected abstract void DoStart(ILoader iLoader);
        protected abstract void DoStop();
    }
}
