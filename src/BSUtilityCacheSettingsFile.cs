/*
 * Copies an XML settings file into a destination folder, first appending two elements to its root.
 * The four string properties come from a constructor or from Parameter child nodes read by
 * LoadActionProperties. SaveActionProperties writes them back in the same Name/Value form, so a
 * save followed by a load restores them. Install loads the source, adds EffectiveConfig and
 * EffectiveInstallDir under a SELVILINInstallerSettings root, and saves under the destination
 * folder using the source's file name.
 */
using System;
using System.Xml;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    public class BSUtilityCacheSettingsFile : BootstrapperUtilityAction
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public BSUtilityCacheSettingsFile() : base() { }

        /// <summary>
        /// The path and configuration properties stay null here, so they must be set, for example
        /// by LoadActionProperties, before Install runs.
        /// </summary>
        public BSUtilityCacheSettingsFile(string id)
        {
            this.Id = id;
        }

        public BSUtilityCacheSettingsFile(string id, string settingsSourcePath, string settingsDestPath, string effectiveConfig, string effectiveInstallDir)
        {
            this.Id = id;
            this.SettingsSourcePath = settingsSourcePath;
            this.SettingsDestinationPath = settingsDestPath;
            this.EffectiveConfiguration = effectiveConfig;
            this.EffectiveInstallDir = effectiveInstallDir;
        }

        /// <summary>
        /// BootstrapperUtilityActionPlan maps this string to the class and matches it against
        /// action element names when loading, so renaming it stops existing files from loading this
        /// action.
        /// </summary>
        public override string TypeId { get { return "CacheSettings"; } }

        public string SettingsSourcePath { get; set; }
        public string SettingsDestinationPath { get; set; }

        public string EffectiveConfiguration { get; set; }
        public string EffectiveInstallDir { get; set; }

        /// <summary>
        /// Only Parameter children that have a Name attribute count, and names are compared
        /// case-sensitively; unknown names are ignored. A Value attribute wins over inner text, so
        /// Name="DestPath" Value="C:\A" with text C:\B sets C:\A. A repeated name lets the later
        /// node win, and properties with no matching node keep their value.
        /// </summary>
        public override void LoadActionProperties(XmlNode node)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (String.Compare(childNode.Name, "Parameter") == 0 && childNode.Attributes["Name"] != null)
                {
                    if (String.Compare(childNode.Attributes["Name"].Value, "SourcePath") == 0)
                    {
                        if (childNode.Attributes["Value"] != null)
                            this.SettingsSourcePath = childNode.Attributes["Value"].Value;

                        else
                            this.SettingsSourcePath = childNode.InnerText;
                    }

                    else if (String.Compare(childNode.Attributes["Name"].Value, "DestPath") == 0)
                    {
                        if (childNode.Attributes["Value"] != null)
                            this.SettingsDestinationPath = childNode.Attributes["Value"].Value;

                        else
                            this.SettingsDestinationPath = childNode.InnerText;
                    }

                    else if (String.Compare(childNode.Attributes["Name"].Value, "EffectiveConfig") == 0)
                    {
                        if (childNode.Attributes["Value"] != null)
                            this.EffectiveConfiguration = childNode.Attributes["Value"].Value;

                        else
                            this.EffectiveConfiguration = childNode.InnerText;
                    }

                    else if (String.Compare(childNode.Attributes["Name"].Value, "EffectiveInstallDir") == 0)
                    {
                        if (childNode.Attributes["Value"] != null)
                            this.EffectiveInstallDir = childNode.Attributes["Value"].Value;

                        else
                            this.EffectiveInstallDir = childNode.InnerText;
                    }
                }
            }
        }

        /// <summary>
        /// Writes all four parameters in a fixed order, always in Value-attribute form; the names
        /// must stay identical to those LoadActionProperties compares against.
        /// </summary>
        public override void SaveActionProperties(XmlDocument saveFile, XmlNode node)
        {
            XmlElement srcPath = saveFile.CreateElement("Parameter");
            srcPath.SetAttribute("Name", "SourcePath");
            srcPath.SetAttribute("Value", this.SettingsSourcePath);
            node.AppendChild(srcPath);

            XmlElement destPath = saveFile.CreateElement("Parameter");
            destPath.SetAttribute("Name", "DestPath");
            destPath.SetAttribute("Value", this.SettingsDestinationPath);
            node.AppendChild(destPath);

            XmlElement effectiveConfig = saveFile.CreateElement("Parameter");
            effectiveConfig.SetAttribute("Name", "EffectiveConfig");
            effectiveConfig.SetAttribute("Value", this.EffectiveConfiguration);
            node.AppendChild(effectiveConfig);

            XmlElement effectiveInstallDir = saveFile.CreateElement("Parameter");
            effectiveInstallDir.SetAttribute("Name", "EffectiveInstallDir");
            effectiveInstallDir.SetAttribute("Value", this.EffectiveInstallDir);
            node.AppendChild(effectiveInstallDir);
        }

        public override bool Install()
        {
            // Load the installer's Settings.xml file
            XmlDocument settingsFile = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched.
            settingsFile.XmlResolver = null;
            settingsFile.Load(this.SettingsSourcePath);
            // If the root element is not SELVILINInstallerSettings the file is still saved, only
            // without the two added elements.
            XmlNode node = settingsFile.SelectSingleNode("/SELVILINInstallerSettings");

            // Add the effective configuration name.
            if (node != null)
            {
                // Both elements go after any existing children of the root.
                XmlElement config = settingsFile.CreateElement("EffectiveConfig");
                config.InnerText = this.EffectiveConfiguration;
                node.AppendChild(config);

                // Add the effective installation directory.
                XmlElement installDir = settingsFile.CreateElement("EffectiveInstallDir");
                installDir.InnerText = this.EffectiveInstallDir;
                node.AppendChild(installDir);
            }
            
            // Only the source's file name is kept: source C:\pkg\Settings.xml with destination
            // D:\cache gives D:\cache\Settings.xml, and Save overwrites any file already there.
            string saveLocation = System.IO.Path.Combine(this.SettingsDestinationPath, System.IO.Path.GetFileName(this.SettingsSourcePath));
            settingsFile.Save(saveLocation);

            // Load or save failures surface as exceptions, never as a false result.
            return true;
        }
    } // End of class
} // End of namespace
