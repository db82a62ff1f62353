/*
 * Base class for installer utility actions stored as XML elements named after TypeId. LoadXml and
 * SaveXml handle the shared Id, Before and After attributes, then call LoadActionProperties or
 * SaveActionProperties, which subclasses override for their own settings. Install, Uninstall and
 * Repair do nothing and return true unless overridden.
 */
using System;
using System.Xml;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    public class BootstrapperUtilityAction
    {
        public BootstrapperUtilityAction() { }
        public BootstrapperUtilityAction(string id)
        {
            this.Id = id;
        }

        #region Properties
        public string Id { get; set; }
        public string ExecuteBefore { get; set; }
        public string ExecuteAfter { get; set; }
        public virtual string TypeId { get { return "UtilityAction"; } }
        #endregion Properties

        #region Action execute methods        
        public void LoadXml(XmlNode node)
        {
            // Id is required here; Before and After are optional and stay null when absent.
            Id = node.Attributes["Id"].Value;
            if (node.Attributes["Before"] != null)
                ExecuteBefore = node.Attributes["Before"].Value;
            if (node.Attributes["After"] != null)
                ExecuteAfter = node.Attributes["After"].Value;

            LoadActionProperties(node);
        }
        public void SaveXml(XmlDocument saveFile, XmlNode node)
        {
            // The element name comes from the virtual TypeId, so BSUtilityWindowsUpdateCleanup
            // saves as CleanupWindowsUpdate; null Before and After are not written.
            XmlElement prop = saveFile.CreateElement(TypeId);
            prop.SetAttribute("Id", Id);
            if (ExecuteBefore != null)
                prop.SetAttribute("Before", ExecuteBefore);
            if (ExecuteAfter != null)
                prop.SetAttribute("After", ExecuteAfter);
            XmlNode newNode = node.AppendChild(prop);
            SaveActionProperties(saveFile, newNode);
        }
        public virtual void LoadActionProperties(XmlNode node)
        {

        }
        public virtual void SaveActionProperties(XmlDocument saveFile, XmlNode node)
        {

        }
        public virtual bool Install() { return true; }
        public virtual bool Uninstall() { return true; }
        public virtual bool Repair() { return true; }
        #endregion Action Execute Methods
    }
}
