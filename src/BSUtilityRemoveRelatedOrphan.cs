using System;
using System.Linq;
using System.Xml;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// Removes an orphaned upgrade product.
    /// 
    /// Orphaned products are those where an upgrade/downgrade table in
    /// the product indicates a legacy product should be related but
    /// Windows Installer maintenance upgrade process didn't populate its
    /// UpgradeTable with the product.
    /// </summary>
    public class BSUtilityRemoveRelatedOrphan : BootstrapperUtilityAction
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public BSUtilityRemoveRelatedOrphan() : base() { }

        /// <summary>
        /// Constructor with a specified ID.
        /// </summary>
        /// <param name="id">Action ID</param>
        public BSUtilityRemoveRelatedOrphan(string id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Constructor with specified id and OrphanProductCode.
        /// </summary>
        /// <param name="id">Action ID</param>
        /// <param name="orphanProductCode">Value for the OrphanProductCode parameter.</param>
        public BSUtilityRemoveRelatedOrphan(string id, string orphanProductCode)
        {
            this.Id = id;
            this.OrphanProductCode = orphanProductCode;
        }

        /// <summary>
        /// TypeId should return "RemoveRelatedOrphan" for all instances of this class.
        /// </summary>
        public override string TypeId
        {
            get { return "RemoveRelatedOrphan"; }
        }

        /// <summary>
        /// Gets or sets the orphan product's code.
        /// </summary>
        public string OrphanProductCode { get; set; }

        /// <summary>
        /// Populates OrphanProductCode  from the provided XML node (e.g. from saved file).
        /// </summary>
        /// <param name="node">A "RemoveRelatedOrphan" XML node whose child nodes contain an 'OrphanProductCode' parameter node.</param>
        public override void LoadActionProperties(XmlNode node)
        {
            // Every matching Parameter child is read, so when the code appears more than once the
            // last one wins; with no match the property stays null.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (String.Compare(childNode.Name, "Parameter") == 0 &&
                    childNode.Attributes["Name"] != null &&
                    String.Compare(childNode.Attributes["Name"].Value, "OrphanProductCode") == 0)
                {
                    // A Value attribute takes precedence over the element's inner text, so both
                    // attribute and text forms load.
                    if (childNode.Attributes["Value"] != null)
                        this.OrphanProductCode = childNode.Attributes["Value"].Value;

                    else
                        this.OrphanProductCode = childNode.InnerText;
                }
            }
        }

        /// <summary>
        /// Creates XML node tag for saving this action to file via Save().
        /// 
        /// <Action Type="RemoveRelatedOrphan" When="After|Before" IdTarget="<Other Action ID>">
        ///   <Parameter Name="OrphanProductCode" Value="<Orphan Product Code>" />
        /// </Action>
        /// </summary>
        /// <param name="saveFile">The xmlDocument object that will hold the node (untempered).</param>
        /// <param name="node">An existing XMLElement that the new node will be appended to (outside of action's scope).</param>
        public override void SaveActionProperties(XmlDocument saveFile, XmlNode node)
        {
            XmlElement orphanProductCodeParam = saveFile.CreateElement("Parameter");
            orphanProductCodeParam.SetAttribute("Name", "OrphanProductCode");
            // A null OrphanProductCode is written as an empty Value attribute, which loads back as
            // an empty string rather than null.
            orphanProductCodeParam.SetAttribute("Value", this.OrphanProductCode);
            node.AppendChild(orphanProductCodeParam);
        }

        /// <summary>
        /// This method assumes successful processing at every step because there isn't any error checking.
        /// It is only done for completeness.
        /// </summary>
        /// <returns>Always true.</returns>
        public override bool Install()
        {
            // Silent internal UI keeps Windows Installer from showing its own dialogs while the
            // bundle owns the screen.
            Installer.SetInternalUI(InstallUIOptions.Silent);
            // Uninstall product but prevent automatic install/reboot
            Installer.ConfigureProduct(OrphanProductCode, 0, InstallState.Absent, " ICHAIN=TRUE REBOOT=ReallySuppress ");
            // The reboot flag is read but not passed on; the result is true whatever the uninstall
            // did.
            bool reboot = Installer.RebootRequired;

            return true;
        }
    } // End of class
} // End of namespace
