// Stand-in for the core's configuration (ZALRIVO.CS.Core.Configuration): each component's memento is kept
// as one element, keyed by the component's ID, in configuration.xml in the program's folder:
//   <configuration><component id="ID"> memento's root element </component>...</configuration>
using System.IO;
using System.Xml;
using ZALRIVO.CS.Core.Interfaces.Component;
using ZALRIVO.CS.Core.Interfaces.Configuration;
using ZALRIVO.CS.Core.Interfaces.Loader;

namespace ZALRIVO.CS.Core.Interfaces.Configuration
{
    public interface IMemento
    {
        void WriteToXmlDoc(XmlDocument doc);
        void RestoreFormXmlDoc(XmlDocument doc);
    }

    public interface IConfiguration : IComponent
    {
        void GetSettings(IComponent iComponent, IMemento iMemento);
        void SetSettings(IComponent iComponent, IMemento iMemento);
    }
}

namespace ZALRIVO.CS.Core.Configuration
{
    public class Configuration : AComponent, IConfiguration
    {
        private const string cFileName = "configuration.xml";
        private readonly object m_SynchObj = new object();

        public Configuration()
            : base("ZALRIVO.CS.Core.Configuration", "Configuration", 0, true, false)
        {
        }

        private string FilePath
        {
            get { return Path.Combine(ZALRIVO.CS.Core.Util.Environment.AppPath, cFileName); }
        }

        protected override void DoStart(ILoader iLoader)
        {
        }

        protected override void DoStop()
        {
        }

        public void GetSettings(IComponent iComponent, IMemento iMemento)
        {
            XmlDocument lDoc = new XmlDocument();
            lock (m_SynchObj)
            {
                XmlElement lElement = FindComponent(Load(), iComponent.ID);
                if (lElement == null || lElement.FirstChild == null)
                {
                    return;
                }
                lDoc.AppendChild(lDoc.ImportNode(lElement.FirstChild, true));
            }
            iMemento.RestoreFormXmlDoc(lDoc);
        }

        public void SetSettings(IComponent iComponent, IMemento iMemento)
        {
            XmlDocument lSettings = new XmlDocument();
            iMemento.WriteToXmlDoc(lSettings);
            lock (m_SynchObj)
            {
                XmlDocument lDoc = Load();
                XmlElement lElement = FindComponent(lDoc, iComponent.ID);
                if (lElement == null)
                {
                    lElement = lDoc.CreateElement("component");
                    lDoc.DocumentElement.AppendChild(lElement);
                }
                lElement.RemoveAll();
                lElement.SetAttribute("id", iComponent.ID);
                lElement.AppendChild(lDoc.ImportNode(lSettings.DocumentElement, true));
                lDoc.Save(FilePath);
            }
        }

        private XmlDocument Load()
        {
            XmlDocument lDoc = new XmlDocument();
            if (File.Exists(FilePath))
            {
                lDoc.Load(FilePath);
            }
            else
            {
                lDoc.AppendChild(lDoc.CreateElement("configuration"));
            }
            return lDoc;
        }

        private static XmlElement FindComponent(XmlDocument iDoc, string iID)
        {
            foreach (XmlNode lNode in iDoc.DocumentElement.ChildNodes)
            {
                XmlElement lElement = lNode as XmlElement;
                if (lElement != null && lElement.Name == "component" && lElement.GetAttribute("id") == iID)
                {
                    return lElement;
                }
            }
            return null;
        }
    }
}
