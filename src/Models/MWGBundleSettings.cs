/*
 * Holds a set of named setup configurations and a map from hardware-id strings to configuration
 * ids; ParseXmlNode fills both from XML and GenerateXmlDocToSave writes them back. Selecting a
 * configuration resolves its InheritsFrom chain into a new configuration object, so the stored
 * configurations stay as loaded, while a configuration without a parent is used as is. The first
 * read of EffectiveConfiguration without a prior selection selects "default", and a missing
 * "default" is created empty on demand. Configurations are parsed before hardware sets, because
 * each set is checked against the loaded configuration ids.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Management.Instrumentation;
using System.Xml;
using System.Linq;
using Intel.SELVILIN.Bootstrapper.UX;

namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
    /// <summary>
    /// Extends XmlConfiguredObject by overriding ParseXmlNode and GenerateXmlDocToSave; the state
    /// starts empty, with "default" as the configuration id.
    /// </summary>
    public class MWGBundleSettings : XmlConfiguredObject
    {
        #region Private Members
        /// <summary>
        /// Maps a hardware id string to the Id of a configuration; keys are unique, and while
        /// parsing the first declaration of an id wins.
        /// </summary>
        private Dictionary<string, string> _HardwareIdToConfigIdMap;          
        /// <summary>
        /// Holds configurations keyed by Id, exactly as loaded or added; selecting one that
        /// inherits never modifies these instances.
        /// </summary>
        private Dictionary<string, MWGBundleConfiguration> _ConfigurationSet;

        /// <summary>
        /// Null until SelectConfiguration runs, either directly or through the first read of
        /// EffectiveConfiguration.
        /// </summary>
        private MWGBundleConfiguration _effectiveConfig;
        private string _ConfigurationId;
        #endregion Private Members

        #region Public Properties
        public string ConfigurationId { get { return _ConfigurationId; } }
        /// <summary>
        /// Set only from the EffectiveInstallDir element by ParseXmlNode, as plain text with no
        /// further check.
        /// </summary>
        public string EffectiveInstallDir { get; private set; }
        public MWGBundleConfiguration EffectiveConfiguration
        {
            // If this has never been called trigger detection logic
            get {
                // Only a read with no prior selection triggers DetectConfiguration, which selects
                // "default"; after SelectConfiguration has run, this returns whatever it chose.
                if (_effectiveConfig == null)
                {
                    DetectConfiguration();
                }
                return _effectiveConfig;
            }
        }
        /// <summary>
        /// Holds the text of the EffectiveConfig element; nothing here passes it to
        /// SelectConfiguration, so it does not change EffectiveConfiguration.
        /// </summary>
        public string EffectiveConfigurationId { get; private set; }
        public string DetectedHardwareId { get; private set; }
        #endregion Public Properties

        #region Constructors
        public MWGBundleSettings() : base()
        {
            // The id starts as "default" even though nothing is stored or selected yet.
            _ConfigurationId = "default";
            _HardwareIdToConfigIdMap = new Dictionary<string,string>();
            _ConfigurationSet = new Dictionary<string, MWGBundleConfiguration>();
        }
        #endregion Constructors

        #region Private Methods
        /// <summary>
        /// Recursively inherits configuration parameters by creating a stack of the
        /// memory references and sets the given base configurations parameters into 
        /// the derived config by order of inheritance.
        /// </summary>
        /// <param name="derivedConfig"></param>
        /// <param name="baseConfig"></param>
        private void InheritSettings(MWGBundleConfiguration derivedConfig, MWGBundleConfiguration baseConfig)
        {
            // Create a stack of the entire chain
            Stack<MWGBundleConfiguration> InheritanceChain = new Stack<MWGBundleConfiguration>();
            // The null pushed first sits at the bottom of the stack and ends the apply loop below
            // once every real configuration has been popped.
            InheritanceChain.Push(null);
            string parent = null;
            MWGBundleConfiguration ptrConfig = baseConfig;
            // Pushes baseConfig and then each ancestor named by InheritsFrom; a parent id missing
            // from the set throws ApplicationException. The chain must end in a configuration with
            // an empty InheritsFrom for this loop to finish.
            while (ptrConfig != null)
            {
                InheritanceChain.Push(ptrConfig);
                parent = ptrConfig.InheritsFrom;
                if (!String.IsNullOrEmpty(parent))
                {
                    if(_ConfigurationSet.ContainsKey(parent))
                    {
                        ptrConfig = _ConfigurationSet[parent];
                    }
                    else
                    {
                        // Find the issue and provide a relevant error message
                        throw new ApplicationException("Invalid Configuration inheritance specification: " + parent);
                    }
                }
                else
                {
                    // Break: The next level is 'null' and lets it fall through directly to our no-match case at the end.
                    ptrConfig = null;
                }
            }

            // The top of the stack is now whatever was the base of the inheritance model
            ptrConfig = InheritanceChain.Pop();
            // Pops the farthest ancestor first and baseConfig last, so each Inherit call applies a
            // more derived configuration than the one before. For example, if target C inherits B,
            // B inherits A and A has no parent, the stack holds null, C, B, A from the bottom.
            // Inherit then runs with A, B and C, and the null ends the loop.
            while (ptrConfig != null)
            {
                // Apply the settings from the base down to the most derived configuration
                derivedConfig.Inherit(ptrConfig);
                ptrConfig = InheritanceChain.Pop();
            }
        }
        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// Indicates whether or not a configuration with the given ID has been loaded
        /// </summary>
        /// <param name="sConfigId">Configuration ID to check for</param>
        /// <returns>true if the configuration exists</returns>
        public bool ContainsConfiguration(string sConfigId)
        {
            if (_ConfigurationSet.Keys.Contains(sConfigId))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Make the given configuration the active configuration by all names
        /// </summary>
        /// <param name="sConfigId"></param>
        public void SelectConfiguration(string sConfigId)
        {
            // _ConfigurationId is updated only in this branch, not when a missing "default" is
            // created below.
            if (_ConfigurationSet.Keys.Contains(sConfigId))
            {
                // Found the item locally -- it's either default or was preloaded
                _ConfigurationId = sConfigId;
                // Without a parent, the stored instance itself becomes the effective
                // configuration, so later changes made through EffectiveConfiguration also change
                // the stored one.
                if ((null == _ConfigurationSet[_ConfigurationId].InheritsFrom)
                    || (_ConfigurationSet[_ConfigurationId].InheritsFrom.Equals("")))
                {
                    _effectiveConfig = _ConfigurationSet[_ConfigurationId];
                }
                else
                {
                    // With a parent, a new configuration carrying only the target's Id is filled
                    // by InheritSettings, which applies the ancestors and then the target itself.
                    MWGBundleConfiguration target = _ConfigurationSet[_ConfigurationId];
                    _effectiveConfig = new MWGBundleConfiguration(target.Id);
                    InheritSettings(_effectiveConfig, target);
                }
            }
            else if (0 == String.Compare("default", sConfigId))
            {
                // Only the exact, case-sensitive id "default" gets an empty configuration on
                // demand. It is stored in the set, so the next GenerateXmlDocToSave includes it;
                // any other unknown id throws.
                MWGBundleConfiguration defaultConfig = new MWGBundleConfiguration();
                _ConfigurationSet["default"] = defaultConfig;
                _effectiveConfig = defaultConfig;
            }
            else
            {
                // The requested configuration is unknown
                throw new ApplicationException("Configuration Error: Unable to apply configuration: " + sConfigId);
            }
        }

        /// <summary>
        /// Evaluates the platform profiling strings from the bundle to attempt to find the configuration Id
        /// </summary>
        /// <returns>hardware configuration Id the logic was able to use for detection</returns>
        public String DetectHardwareConfiguration()
        {
            String hardwareConfigId = null;
            List<string> RecognizedHWIDList = null;

            if ((RecognizedHWIDList != null) && (RecognizedHWIDList.Count > 0)
                && (_HardwareIdToConfigIdMap != null) && (_HardwareIdToConfigIdMap.Count > 0))
            {
                bool Found = false;
                // Stepping Stone step to find the platform string in the output from WOS
                // because we do not know that all platforms report in the form 'N-stepping'
                // all platforms will report this way even if '1' is the only valid stepping
                foreach (String detected in RecognizedHWIDList)
                {
                    // Search each output string against the detection mapping
                    foreach (String ident in _HardwareIdToConfigIdMap.Keys)
                    {
                        // When we get a match we can yield it back as
                        if (detected.Contains(ident))
                        {
                            hardwareConfigId = _HardwareIdToConfigIdMap[ident];
                            DetectedHardwareId = ident;
                            Found = true;
                            break;
                        }
                    }
                    if (Found)
                    {
                        break;
                    }
                }
            }
            return hardwareConfigId;
        }

        /// <summary>
        /// Selects the default configuration as the effective configuration.
        /// </summary>
        public void DetectConfiguration()
        {
            // Resolves to "default" in every case: the loaded one with its inheritance applied
            // when present, otherwise a newly created empty one.
            SelectConfiguration("default");
        }

        protected override void ParseXmlNode(XmlNode MWGInstallerSettings)
        {
            // A null root only logs a warning, leaving the object with no configurations and no
            // hardware map.
            if (MWGInstallerSettings == null)
            {
                Log.Warning("Root XML node is null");
                return;
            }

            XmlValidator.SetValidChildNodes(MWGInstallerSettings, new string[] { "SetupConfigurations", "HardwareDetection", "EffectiveConfig", "EffectiveInstallDir" });
            XmlNode SetupConfigurationsNode = XmlValidator.GetChildNode(MWGInstallerSettings, "SetupConfigurations", true);
            if(SetupConfigurationsNode != null)
            {
                XmlValidator.SetValidChildNodes(SetupConfigurationsNode, new string[] { "Configuration" });
                HashSet<string> configIds = new HashSet<string>();
                foreach (XmlNode configNode in XmlValidator.GetChildNodes(SetupConfigurationsNode, "Configuration", true))
                {
                    MWGBundleConfiguration configuration = new MWGBundleConfiguration(configNode);
                    // A repeated configuration Id is logged and skipped, so the first declaration
                    // in document order is kept.
                    if (!configIds.Contains(configuration.Id))
                    {
                        configIds.Add(configuration.Id);
                        _ConfigurationSet.Add(configuration.Id, configuration);
                    }
                    else
                    {
                        Log.Error("Configuration '{0}' has already been declared, all configurations should have a unique id.", configuration.Id);
                    }
                }
            }

            XmlNode PlatformsNode = XmlValidator.GetChildNode(MWGInstallerSettings, "HardwareDetection", false);
            if (PlatformsNode != null)
            {
                XmlValidator.SetValidChildNodes(PlatformsNode, new string[] { "HardwareSet", "HWID" });
                List<XmlNode> hardwareDetectSets = XmlValidator.GetChildNodes(PlatformsNode, "HardwareSet", false);
                foreach (XmlNode hardwareDetectSet in hardwareDetectSets)
                {
                    XmlValidator.SetValidAttributes(hardwareDetectSet, new string[] { "TargetConfigurationId" });
                    // Hardware ids inside a HardwareSet all map to the set's
                    // TargetConfigurationId. A set with an empty target is ignored without a
                    // message, and one naming an unknown configuration is logged and skipped.
                    string targetConfigId = XmlValidator.GetAttribute(hardwareDetectSet, "TargetConfigurationId", true);
                    if (!String.IsNullOrEmpty(targetConfigId))
                    {
                        if (_ConfigurationSet.ContainsKey(targetConfigId))
                        {
                            XmlValidator.SetValidChildNodes(hardwareDetectSet, new string[] { "HWID" });
                            List<XmlNode> hardwareNodeList = XmlValidator.GetChildNodes(hardwareDetectSet, "HWID", false);
                            foreach (XmlNode hardwareNode in hardwareNodeList)
                            {
                                string HardwareID = XmlValidator.GetValue(hardwareNode, null, true);
                                // Empty hardware ids are skipped, and a repeated id is logged
                                // while its first mapping is kept.
                                if (!String.IsNullOrEmpty(HardwareID) && _HardwareIdToConfigIdMap.ContainsKey(HardwareID))
                                {
                                    Log.Error("Hardware Id '{0}' has already been declared, all hardware ids should be unique.", HardwareID);
                                }
                                else if (!String.IsNullOrEmpty(HardwareID))
                                {
                                    _HardwareIdToConfigIdMap.Add(HardwareID, targetConfigId);
                                }
                            }
                        }
                        else
                        {
                            Log.Error("TargetConfigurationId '{0}' does not match any Configuration ID", targetConfigId);
                        }
                    }
                }

                // HWID elements placed directly under HardwareDetection carry their own
                // TargetConfigurationId. Unlike a HardwareSet target, it is not checked against
                // the loaded configurations, and an entry missing either value is skipped without
                // a message.
                List<XmlNode> hardwareNodes = XmlValidator.GetChildNodes(PlatformsNode, "HWID", false);
                foreach (XmlNode hardware in hardwareNodes)
                {
                    XmlValidator.SetValidAttributes(hardware, new string[] { "TargetConfigurationId" });
                    string targetConfigId = XmlValidator.GetAttribute(hardware, "TargetConfigurationId", true);
                    string HardwareID = XmlValidator.GetValue(hardware, null, true);
                    if (!String.IsNullOrEmpty(HardwareID) && _HardwareIdToConfigIdMap.ContainsKey(HardwareID))
                    {
                        Log.Error("Hardware Id '{0}' has already been declared, all hardware ids should be unique.", HardwareID);
                    }
                    else if (!String.IsNullOrEmpty(targetConfigId) && !String.IsNullOrEmpty(HardwareID))
                    {
                        _HardwareIdToConfigIdMap.Add(HardwareID, targetConfigId);
                    }
                }
            }
            XmlNode EffectiveConfigNode = XmlValidator.GetChildNode(MWGInstallerSettings, "EffectiveConfig", false);
            if (EffectiveConfigNode != null)
            {
                EffectiveConfigurationId = XmlValidator.GetValue(EffectiveConfigNode, null, true, "");
            }
            XmlNode EffectiveInstallDirNode = XmlValidator.GetChildNode(MWGInstallerSettings, "EffectiveInstallDir", false);
            if (EffectiveInstallDirNode != null)
            {
                EffectiveInstallDir = XmlValidator.GetValue(EffectiveInstallDirNode, null, true, "");
            }
        }

        public override void GenerateXmlDocToSave(XmlDocument saveDoc, XmlNode MWGInstallerSettings)
        {
            // Nothing is written when the map is empty. Mappings are written as flat HWID
            // elements, each with its own TargetConfigurationId, which is the form the second loop
            // of ParseXmlNode reads; after a save and reload the same ids map to the same
            // configurations, but no longer as HardwareSet groups.
            if (_HardwareIdToConfigIdMap.Count > 0)
            {
                XmlElement HardwareDetection = saveDoc.CreateElement("HardwareDetection");
                XmlNode HWDetectNode = MWGInstallerSettings.AppendChild(HardwareDetection);
                foreach (string Hardware in _HardwareIdToConfigIdMap.Keys)
                {
                    XmlElement Detector = saveDoc.CreateElement("HWID");
                    XmlCDataSection HWID = saveDoc.CreateCDataSection(Hardware);
                    Detector.SetAttribute("TargetConfigurationId", _HardwareIdToConfigIdMap[Hardware]);
                    Detector.AppendChild(HWID);
                    HWDetectNode.AppendChild(Detector);
                }
            }
            // Each configuration serializes itself under SetupConfigurations, including a
            // "default" created by SelectConfiguration; EffectiveConfigurationId and
            // EffectiveInstallDir are not written here.
            if (_ConfigurationSet.Count > 0)
            {
                XmlElement ConfigurationSet = saveDoc.CreateElement("SetupConfigurations");
                XmlNode ConfigSetNode = MWGInstallerSettings.AppendChild(ConfigurationSet);
                foreach (MWGBundleConfiguration configuration in _ConfigurationSet.Values)
                {
                    configuration.GenerateXmlDocToSave(saveDoc, ConfigSetNode);
                }
            }
        }

        /// <summary>
        /// Add a new configuration object to the list of Configuration objects contained in this object
        /// </summary>
        /// <param name="upgradeConfig">Configuration to add.</param>
        /// <returns>true if the configuration was successfully added, otherwise false</returns>
        public bool AddConfiguration(MWGBundleConfiguration upgradeConfig)
        {
            // Returns false and leaves the existing entry untouched when the Id is already
            // present; adding a configuration does not change the current selection.
            if (!_ConfigurationSet.Keys.Contains(upgradeConfig.Id))
            {
                _ConfigurationSet.Add(upgradeConfig.Id, upgradeConfig);
                return true;
            }
            return false;
        }

        public MWGBundleConfiguration GetConfiguration(string configId)
        {
            // Returns the stored configuration as loaded, without inheritance applied;
            // EffectiveConfiguration gives the resolved one.
            if(_ConfigurationSet.ContainsKey(configId))
                return _ConfigurationSet[configId];
            return null;
        }

        public List<MWGBundleConfiguration> GetAllConfigurations()
        {
            // Returns a new list, so adding or removing items does not affect the set, but the
            // items are the stored instances themselves.
            List<MWGBundleConfiguration> allConfigurations = new List<MWGBundleConfiguration>();
            foreach (KeyValuePair<string, MWGBundleConfiguration> entry in _ConfigurationSet)
            {
                allConfigurations.Add(entry.Value);
            }
            return allConfigurations;

        }
        #endregion Public Methods
    }
}
