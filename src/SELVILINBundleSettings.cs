using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Deployment.WindowsInstaller;
using System.Linq;

namespace Intel.SELVILIN.Bootstrapper.UX
{
	/// <summary>
	/// The setup configuration file contains multiple configurations 
	/// including differening order of Prereqs and Setups.  At least one 
	/// configuration is required, and it must be named default.
	/// </summary>
	public class SELVILINBundleSettings
	{
		string _ConfigurationId;
		string _HardwareSetId;
		#region Prereqs
		Dictionary<string, HardwareSet> _HardwareDetectionMap;
		Dictionary<string, SELVILINBundleConfiguration> _ConfigurationSets;
		#endregion // Prereqs
		SELVILINBundleConfiguration _effectiveConfig;

		#region Constructor/Destructor
		public SELVILINBundleSettings()
		{
			_HardwareSetId = null;
			_ConfigurationId = "default";
			_HardwareDetectionMap = new Dictionary<string, HardwareSet>();
			_ConfigurationSets = new Dictionary<string, SELVILINBundleConfiguration>();
		}
		#endregion // Constructor

		/// <summary>
		/// Configuration Id is a String that matches one of the 
		/// configuration Id elements in the Settings XML
		/// </summary>
		public string ConfigurationId
		{
			get { return _ConfigurationId; }
		}

		/// <summary>
		/// Hardware Set Id is a String that matches one of the 
		/// hardware set Id elements in the Settings XML
		/// </summary>
		public string HardwareSetId
		{
			get { return _HardwareSetId; }
			set { _HardwareSetId = value; }
		}

		/// <summary>
		/// Merge configurations if the Configuration has the InheritsFrom 
		/// attribute is populated
		/// </summary>
		private void InheritSettings(SELVILINBundleConfiguration derivedConfig,
			SELVILINBundleConfiguration baseConfig)
		{
			// The null pushed first is the sentinel that ends the pop loop below, so the chain is
			// applied from the root base down to baseConfig. A chain that loops back on itself
			// never reaches a missing InheritsFrom and never ends.
			Stack<SELVILINBundleConfiguration> stkConfig = new Stack<SELVILINBundleConfiguration>();
			stkConfig.Push(null);
			string strBaseConfigId;

			SELVILINBundleConfiguration currentConfig = baseConfig;
			while (currentConfig != null)
			{
				stkConfig.Push(currentConfig);
				strBaseConfigId = currentConfig.InheritsFrom;

				// Valid Base Config cid specified
				if ((strBaseConfigId != null) && (strBaseConfigId.Length > 0))
				{
					if (_ConfigurationSets.Keys.Contains(strBaseConfigId))
					{
						currentConfig = _ConfigurationSets[strBaseConfigId];
					}
					else
					{
						// A base id that names no loaded configuration stops selection rather than
						// silently skipping that level.
						throw new ApplicationException("Invalid Configuration inheritance " +
							"specification: " + strBaseConfigId);
					}
				}
				else
					currentConfig = null;
			}

			// Pops in reverse of discovery: for C inherits B inherits A, derivedConfig inherits A,
			// then B, then C, so nearer bases are applied last.
			currentConfig = stkConfig.Pop();
			while (currentConfig != null)
			{
				derivedConfig.Inherit(currentConfig);
				currentConfig = stkConfig.Pop();
			}
		}

		/// <summary>
		/// Returns true if the setup configuration XML file contains the 
		/// specified configuration.
		/// </summary>
		public bool ContainsConfiguration(string sConfigId)
		{
			if (_ConfigurationSets.Keys.Contains(sConfigId))
				return true;
			return false;
		}

		/// <summary>
		/// Apply the setup configuration specified after inheriting
		/// settings from base configuration if required
		/// </summary>
		public void SelectConfiguration(string sConfigId)
		{
			if (_ConfigurationSets.Keys.Contains(sConfigId))
			{
				_ConfigurationId = sConfigId;
				if ((_ConfigurationSets[_ConfigurationId].InheritsFrom == null) ||
					(_ConfigurationSets[_ConfigurationId].InheritsFrom.Equals("")))
				{
					// Without inheritance the stored instance itself is the effective
					// configuration, so changes to one show in the other.
					_effectiveConfig = _ConfigurationSets[_ConfigurationId];
				}
				else
				{
					// A fresh object receives the merged result, so the stored configuration and
					// its bases are left unmerged and can be selected again.
					SELVILINBundleConfiguration temp = _ConfigurationSets[_ConfigurationId];
					_effectiveConfig = new SELVILINBundleConfiguration(temp.Id, temp.HardwareSetId);
					InheritSettings(_effectiveConfig, temp);
				}
			}
			else
			{
				// "default" is the only id accepted when absent; an empty configuration is added
				// under it, so a later call finds it in the dictionary. Any other unknown id
				// throws.
				if (0 == String.Compare("default", sConfigId))
				{
					SELVILINBundleConfiguration defaultConfig = new SELVILINBundleConfiguration();
					_ConfigurationSets.Add("default", defaultConfig);
					this._effectiveConfig = defaultConfig;
				}
				else
					throw new ApplicationException("Configuration Error: Unable to apply " +
						"configuration: " + sConfigId);
			}
		}
		/// <summary>
		/// Attempt to identify the Configuration Id based on the values of the Detect elements.
		/// </summary>
		public string DetectHardwareConfiguration()
		{
			return null;
		}
		/// <summary>
		/// Select the configuration from the Settings XML based on the hardware 
		/// configuration detected on the system.  If there is no match select 
		/// the default.
		/// </summary>
		public void DetectConfiguration()
		{
			// DetectHardwareConfiguration always returns null here, so this always falls back to
			// "default" and leaves the current selection replaced.
			_HardwareSetId = DetectHardwareConfiguration();
			if (_HardwareSetId == null)
				SelectConfiguration("default");
		}

		/// <summary>
		/// Retrieve the Configuration Id of the Configuration 
		/// to be used to configure the Installation
		/// </summary>
		public string GetEffectiveConfigurationId()
		{
			// A hardware set id counts only when it names a loaded hardware set; otherwise the
			// selected configuration id, and finally "default", is returned.
			if ((_HardwareSetId != null) && (_HardwareDetectionMap.ContainsKey(_HardwareSetId)))
				return _HardwareSetId;
			if (_ConfigurationId != null)
				return _ConfigurationId;
			return "default";
		}
		/// <summary>
		/// The configuration to be used to configure the Installation
		/// </summary>
		public SELVILINBundleConfiguration EffectiveConfiguration
		{
			get
			{
				// Selection is lazy: reading this before any SelectConfiguration call runs
				// detection, which selects "default".
				if (_effectiveConfig == null)
					DetectConfiguration();
				return _effectiveConfig;
			}
		}
		/// <summary>
		/// Set only from the EffectiveConfig element by LoadXml; SelectConfiguration does not
		/// change it.
		/// </summary>
		public string EffectiveConfigurationId { get; private set; }
		/// <summary>
		/// Initialize Configuration from XML String
		/// </summary>
		public void LoadXml(String xmlStr)
		{
			xmlStr = xmlStr.Trim();
			XmlDocument xmlDoc = new XmlDocument();
			// No resolver, so external entities and DTDs referenced by the XML are not fetched.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xmlStr);

			//Detect and Add Hardware
			System.Xml.XmlNode HDParentNode = xmlDoc.SelectSingleNode("/SELVILINInstallerSettings/HardwareDetection");
			if (HDParentNode != null)
				foreach (XmlNode node in HDParentNode.ChildNodes)
				{
					if ("HardwareSet" == node.Name)
					{
						HardwareSet hSet = new HardwareSet(node);
						// A duplicate hardware set id throws from Dictionary.Add, leaving the sets
						// before it loaded.
						_HardwareDetectionMap.Add(hSet.Id, hSet);
					}
				}

			//Configurations
			XmlNode CfgParentNode = xmlDoc.SelectSingleNode("/SELVILINInstallerSettings/SetupConfigurations");
			// SetupConfigurations is required; without it SelectSingleNode returns null and this
			// line throws.
			foreach (XmlNode node in CfgParentNode.ChildNodes)
			{
				if ("Configuration" == node.Name)
				{
					SELVILINBundleConfiguration config = new SELVILINBundleConfiguration(node);
					// A duplicate configuration id throws, and so does an id already added, such
					// as "default" created by an earlier SelectConfiguration.
					_ConfigurationSets.Add(config.Id, config);
				}
			}
			//  Read Effective Config
			XmlNode efCfgNode = xmlDoc.SelectSingleNode("/SELVILINInstallerSettings/EffectiveConfig");
			if (efCfgNode != null)
				this.EffectiveConfigurationId = efCfgNode.InnerText;
		}

		/// <summary>
		/// Initialize Configuration from XML file
		/// </summary>
		public void LoadXmlFile(String Path)
		{
			StreamReader inputStream = new StreamReader(Path);
			String xmlStr = inputStream.ReadToEnd();
			inputStream.Close();
			LoadXml(xmlStr);
		}

		/// <summary>
		/// Save Configuration to XML 
		/// </summary>
		public void SaveXml(XmlDocument saveFile, XmlNode node)
		{
			//Detect and Add Hardware
			if (_HardwareDetectionMap.Count > 0)
			{
				XmlElement HDParentNode = saveFile.CreateElement("HardwareDetection");
				XmlNode HDNode = node.AppendChild(HDParentNode);
				foreach (HardwareSet hSet in _HardwareDetectionMap.Values)
				{
					hSet.SaveXml(saveFile, HDNode);
				}
			}

			//Configuration Sets
			if (_ConfigurationSets.Count > 0)
			{
				XmlElement tmpParentNode = saveFile.CreateElement("SetupConfigurations");
				XmlNode tmpNode = node.AppendChild(tmpParentNode);

				foreach (SELVILINBundleConfiguration config in _ConfigurationSets.Values)
				{
					config.SaveXml(saveFile, tmpNode);
				}
			}
		}

		/// <summary>
		/// Save Configuration to XML file
		/// </summary>
		public void SaveXmlFile(string path, string filename)
		{
			// Missing or empty path parts make this a silent no-op rather than an error.
			if ((path == null) || (filename == null) || (path.Length <= 0) || (filename.Length <= 0))
				return;

			XmlDocument xmldoc = new XmlDocument();
			XmlDeclaration createNode = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
			xmldoc.AppendChild(createNode);

			System.Xml.XmlElement RootNode = xmldoc.CreateElement("SELVILINInstallerSettings");
			xmldoc.AppendChild(RootNode);
			// EffectiveConfigurationId is not written, so a save and reload loses it.
			SaveXml(xmldoc, RootNode);

			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			xmldoc.Save(Path.Combine(path, filename));
		}

		public bool AddConfiguration(SELVILINBundleConfiguration upgradeConfig)
		{
			// An existing id is kept and the new configuration is dropped; the return value
			// reports which happened.
			if (!_ConfigurationSets.Keys.Contains(upgradeConfig.Id))
			{
				this._ConfigurationSets.Add(upgradeConfig.Id, upgradeConfig);
				return true;
			}
			return false;
		}

		public SELVILINBundleConfiguration GetConfiguration(string configId)
		{
			if (_ConfigurationSets.ContainsKey(configId))
				return _ConfigurationSets[configId];
			// Unknown ids give null here, unlike SelectConfiguration, which throws.
			return null;
		}
	}
}
