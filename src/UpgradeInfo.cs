/*
 * Reads upgrade rules from XML and checks them against products found through Windows Installer,
 * to decide whether an upgrade is supported, blocked, or should carry over a feature's selection.
 * Each rule element becomes an UpgradeInfo holding an upgrade code, a version range with inclusive
 * or exclusive bounds, and optional message, package and feature ids. UpgradeCompatibility files
 * Unsupported rules by upgrade code and Supported rules by package id for later queries. Migrate
 * rules are resolved during construction by querying installed related products and storing a
 * Selected or Unselected state per feature id. ContainsVersion is the range test that every query
 * uses.
 */
namespace Intel.SELVILIN.Bootstrapper.UX
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Deployment.WindowsInstaller;
    using System.Xml;

    public class UpgradeInfo
    {
        /// <summary>
        /// The defaults make the range half-open, [MinVersion, MaxVersion). Attribute names are
        /// matched case-sensitively, empty values are skipped, and unknown attributes are ignored.
        /// </summary>
        public UpgradeInfo(UpgradeInfoType RecordType, XmlNode UpgradeInfoNode)
        {
            IncludeMinVersion = true;
            IncludeMaxVersion = false;
            UpgradeType = RecordType;

            foreach (XmlAttribute attribute in UpgradeInfoNode.Attributes)
            {
                if (0 == String.Compare(attribute.Name, "upgradeCode"))
                {
                    if (attribute.Value.Length > 0)
                    {
                        UpgradeCode = attribute.Value;
                    }
                }
                else if (0 == String.Compare(attribute.Name, "minVersion"))
                {
                    if (attribute.Value.Length > 0)
                    {
                        // new Version throws for text it cannot parse, including a single number
                        // such as "3", because it needs at least major.minor.
                        MinVersion = new Version(attribute.Value);
                    }
                }
                else if (0 == String.Compare(attribute.Name, "maxVersion"))
                {
                    if (attribute.Value.Length > 0)
                    {
                        MaxVersion = new Version(attribute.Value);
                    }
                }
                else if (0 == String.Compare(attribute.Name, "IncludeMinVersion"))
                {
                    if (attribute.Value.Length > 0)
                    {
                        // Boolean attributes accept true, yes or 1 and false, no or 0 in any
                        // letter case; any other non-empty value throws with the node's XML.
                        if (0 == String.Compare(attribute.Value, "true", true) ||
                            0 == String.Compare(attribute.Value, "yes", true) ||
                            0 == String.Compare(attribute.Value, "1", true))
                        {
                            IncludeMinVersion = true;
                        }
                        else if (0 == String.Compare(attribute.Value, "false", true) ||
                                 0 == String.Compare(attribute.Value, "no", true) ||
                                 0 == String.Compare(attribute.Value, "0", true))
                        {
                            IncludeMinVersion = false;
                        }
                        else
                        {
                            throw new ApplicationException("Error parsing UpgradeInfo:" + UpgradeInfoNode.OuterXml);
                        }
                    }
                }
                else if (0 == String.Compare(attribute.Name, "IncludeMaxVersion"))
                {
                    if (attribute.Value.Length > 0)
                    {
                        if (0 == String.Compare(attribute.Value, "true", true) ||
                            0 == String.Compare(attribute.Value, "yes", true) ||
                            0 == String.Compare(attribute.Value, "1", true))
                        {
                            IncludeMaxVersion = true;
                        }
                        else if (0 == String.Compare(attribute.Value, "false", true) ||
                                 0 == String.Compare(attribute.Value, "no", true) ||
                                 0 == String.Compare(attribute.Value, "0", true))
                        {
                            IncludeMaxVersion = false;
                        }
                        else
                        {
                            throw new ApplicationException("Error parsing UpgradeInfo:" + UpgradeInfoNode.OuterXml);
                        }
                    }
                }
                else if (0 == String.Compare(attribute.Name, "Message"))
                {
                    if (attribute.Value.Length > 0)
                    {
                        Message = attribute.Value;
                    }
                }
                else if (0 == String.Compare(attribute.Name, "PackageId"))
                {
                    if (attribute.Value.Length > 0)
                    {
                        PackageId = attribute.Value;
                    }
                }
                else if (0 == String.Compare(attribute.Name, "SelectableFeatureId"))
                {
                    if (attribute.Value.Length > 0)
                    {
                        SelectableFeatureId = attribute.Value;
                    }
                }
                else if (0 == String.Compare(attribute.Name, "LegacyFeatureName"))
                {
                    if (attribute.Value.Length > 0)
                    {
                        LegacyFeatureName = attribute.Value;
                    }
                }
            }
        }

        public UpgradeInfoType UpgradeType { get; set; }

        public string UpgradeCode { get; set; }

        public Version MinVersion { get; set; }

        public bool IncludeMinVersion { get; set; }

        public Version MaxVersion { get; set; }

        public bool IncludeMaxVersion { get; set; }

        public string Message { get; set; }

        public string PackageId { get; set; }

        public string SelectableFeatureId { get; set; }

        public string LegacyFeatureName { get; set; }

        /// <summary>
        /// A null bound means no limit on that side. Example with MinVersion 1.0 included and
        /// MaxVersion 2.0 excluded: 1.0 and 1.9.5 pass, while 0.9 and 2.0 fail. With
        /// IncludeMaxVersion true, 2.0 passes as well.
        /// </summary>
        public bool ContainsVersion(Version v)
        {
            if (null != MinVersion)
            {
                if ((!IncludeMinVersion && v <= MinVersion) || (IncludeMinVersion && v < MinVersion))
                {
                    return false;
                }
            }
            if (null != MaxVersion)
            {
                if ((!IncludeMaxVersion && v >= MaxVersion) || (IncludeMaxVersion && v > MaxVersion))
                {
                    return false;
                }
            }

            return true;
        }
    }

    public class UpgradeCompatibility
    {
        /// <summary>
        /// Supported rules, keyed by PackageId.
        /// </summary>
        private Dictionary<string, List<UpgradeInfo>> _supportedUpgradeTable;
        /// <summary>
        /// Unsupported rules, keyed by UpgradeCode.
        /// </summary>
        private Dictionary<string, List<UpgradeInfo>> _unsupportedUpgradeTable;
        /// <summary>
        /// Related products per upgrade code, filled by the first Migrate rule that needs them so
        /// that later rules with the same code do not query again.
        /// </summary>
        private Dictionary<string, List<ProductInstallation>> _detectedProductCache;
        /// <summary>
        /// Feature selection state per SelectableFeatureId, produced from Migrate rules.
        /// </summary>
        private Dictionary<string, LegacyFeatureState> _migrateLegacyFeatures;

        /// <summary>
        /// expose this so we can discern if something is blocked for a reason
        /// </summary>
        internal Dictionary<string, List<UpgradeInfo>> UnsupportedUpgradeInfo
        { get { return this._unsupportedUpgradeTable; } }

        /// <summary>
        /// Set by IsSupportedUpgrade to the Message of the last rule that failed to match; a later
        /// successful call does not clear it.
        /// </summary>
        public string LastErrorMessageId { get; private set; }

        public Dictionary<string, LegacyFeatureState> MigrateLegacyFeatures { get { return _migrateLegacyFeatures; } }

        private void _InitMembers()
        {
            _supportedUpgradeTable = new Dictionary<string, List<UpgradeInfo>>();
            _unsupportedUpgradeTable = new Dictionary<string, List<UpgradeInfo>>();
            _detectedProductCache = new Dictionary<string, List<ProductInstallation>>();
            _migrateLegacyFeatures = new Dictionary<string, LegacyFeatureState>();
        }

        public UpgradeCompatibility()
        {
            _InitMembers();
        }

        /// <summary>
        /// Child nodes other than comments are matched by exact element name, and text nodes or
        /// unknown elements give no rule. Migrate rules query Windows Installer here, so
        /// construction itself reads installed product data.
        /// </summary>
        public UpgradeCompatibility(XmlNode UpgradeCompatibilityNode)
        {
            _InitMembers();
            foreach (XmlNode ruleNode in UpgradeCompatibilityNode.ChildNodes)
            {
                if (ruleNode.NodeType != XmlNodeType.Comment)
                {

                    UpgradeInfo UpgradeData = null;
                    if (0 == String.Compare("SupportedUpgrade", ruleNode.Name))
                    {
                        UpgradeData = new UpgradeInfo(UpgradeInfoType.Supported, ruleNode);
                    }
                    else if (0 == String.Compare("MigrateFeature", ruleNode.Name))
                    {
                        UpgradeData = new UpgradeInfo(UpgradeInfoType.Migrate, ruleNode);
                    }
                    else if (0 == String.Compare("UnsupportedUpgrade", ruleNode.Name))
                    {
                        UpgradeData = new UpgradeInfo(UpgradeInfoType.Unsupported, ruleNode);
                    }
                    if (null != UpgradeData)
                    {
                        if (UpgradeInfoType.Unsupported == UpgradeData.UpgradeType)
                        {
                            // Unsupported rules need an upgradeCode and Supported rules a
                            // PackageId, because those values are the dictionary keys and a null
                            // key throws. Several rules for one key are kept in document order.
                            if (!_unsupportedUpgradeTable.ContainsKey(UpgradeData.UpgradeCode))
                            {
                                _unsupportedUpgradeTable.Add(UpgradeData.UpgradeCode, new List<UpgradeInfo>());
                            }

                            _unsupportedUpgradeTable[UpgradeData.UpgradeCode].Add(UpgradeData);
                        }
                        else if (UpgradeInfoType.Supported == UpgradeData.UpgradeType)
                        {
                            if (!_supportedUpgradeTable.ContainsKey(UpgradeData.PackageId))
                            {
                                _supportedUpgradeTable.Add(UpgradeData.PackageId, new List<UpgradeInfo>());
                            }

                            _supportedUpgradeTable[UpgradeData.PackageId].Add(UpgradeData);
                        }
                        else if (UpgradeInfoType.Migrate == UpgradeData.UpgradeType)
                        {
                            FindRelatedLegacyFeatureState(UpgradeData);
                        }
                    }
                }
            }
        }
        private void FindRelatedLegacyFeatureState(UpgradeInfo infoRecord)
        {
            // The first Migrate rule that resolves a feature id wins; later rules for the same id
            // are skipped.
            if (_migrateLegacyFeatures.ContainsKey(infoRecord.SelectableFeatureId))
            {
                return;
            }

            List<ProductInstallation> photonInstances;
            if (!_detectedProductCache.ContainsKey(infoRecord.UpgradeCode))
            {
                // GetRelatedProducts is copied into a list at once so the cached results can be
                // walked again by later rules.
                photonInstances = new List<ProductInstallation>(ProductInstallation.GetRelatedProducts(infoRecord.UpgradeCode));
                _detectedProductCache.Add(infoRecord.UpgradeCode, photonInstances);
            }

            photonInstances = _detectedProductCache[infoRecord.UpgradeCode];

            foreach (ProductInstallation wigigInst in photonInstances)
            {
                // Only installed products whose version lies in the rule's range are searched, and
                // the first feature whose name matches exactly decides. A Local state maps to
                // Selected and any other state to Unselected; if nothing matches, no entry is
                // stored.
                if (infoRecord.ContainsVersion(wigigInst.ProductVersion) && wigigInst.IsInstalled)
                {
                    foreach (FeatureInstallation feature in wigigInst.Features)
                    {
                        if (0 == String.Compare(infoRecord.LegacyFeatureName, feature.FeatureName))
                        {
                            if (InstallState.Local == feature.State)
                            {
                                _migrateLegacyFeatures.Add(infoRecord.SelectableFeatureId, LegacyFeatureState.Selected);
                                return;
                            }
                            _migrateLegacyFeatures.Add(infoRecord.SelectableFeatureId, LegacyFeatureState.Unselected);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queries Windows Installer afresh on each call without using the cache. Returns true at
        /// the first installed related product whose version falls in any Unsupported rule's range.
        /// </summary>
        public bool IsUnsupportedUpgradeDetected()
        {
            foreach (KeyValuePair<string, List<UpgradeInfo>> pair in _unsupportedUpgradeTable)
            {
                foreach (UpgradeInfo ui in pair.Value)
                {

                    foreach (ProductInstallation wigigInst in ProductInstallation.GetRelatedProducts(ui.UpgradeCode))
                    {
                        if (wigigInst.IsInstalled && ui.ContainsVersion(wigigInst.ProductVersion))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// When packageId has rules, the upgrade is supported if any rule's range contains
        /// detectedVersion; otherwise it returns false, with LastErrorMessageId taken from the last
        /// rule. Without rules, only a jump of more than two major versions is refused.
        /// </summary>
        public bool IsSupportedUpgrade(string packageId,
                                       Version detectedVersion,
                                       Version installVersion)
        {
            if (_supportedUpgradeTable.ContainsKey(packageId))
            {
                foreach (UpgradeInfo ui in _supportedUpgradeTable[packageId])
                {
                    if (ui.ContainsVersion(detectedVersion))
                    {
                        return true;
                    }

                    this.LastErrorMessageId = ui.Message;
                }
                return false;

            }

            // Example: a detected 3.x allows installing 5.x, since 5 > 5 is false, but refuses
            // 6.x, since 6 > 5.
            if (installVersion.Major > detectedVersion.Major + 2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the state the constructor's Migrate handling stored, or NotFound when none was
        /// stored.
        /// </summary>
        public LegacyFeatureState GetLegacyFeatureState(string FeatureId)
        {
            if (_migrateLegacyFeatures.ContainsKey(FeatureId))
            {
                return _migrateLegacyFeatures[FeatureId];
            }

            return LegacyFeatureState.NotFound;
        }
    }
}
