/*
 * Parses the bundle definition XML into an in-memory model that the installer reads. The model
 * holds package parameter sets keyed by package Id, product settings copied from BundleParams, a
 * tree of selectable features, optional launch and upgrade rules, and four lists of typed
 * variables. LoadXml, or LoadXmlFile, which reads a file and passes its text on, must run first,
 * because the constructor only creates empty dictionaries and the lookups return null until then.
 * Features arrive as a flat list whose items name their parent, so LoadXml links them into trees
 * and holds back any child whose parent has not been read yet. The two lookup methods and
 * InitializeSelectableFeatureMigration then walk those trees starting from the stored roots.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Microsoft.Win32;
using System.Linq;
using System.Runtime.InteropServices;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// One Id/Value pair read from a Variables entry, with an optional Condition string; all three
    /// are set only by the constructor, and each is null when its attribute was missing.
    /// </summary>
    public class ConditionalVariable
    {
        #region Public Properties
        public string Id { get; private set; }
        public string Value { get; private set; }
        public string Condition { get; private set; }
        #endregion Public Properties

        /// <summary>
        /// Condition defaults to null, which is also what LoadXml passes when the entry had no
        /// Condition attribute.
        /// </summary>
        public ConditionalVariable(string id, string value, string condition = null)
        {
            Id = id;
            Value = value;
            Condition = condition;
        }
    }

    /// <summary>
    /// Owns everything read from one bundle definition document; the two dictionaries exist from
    /// construction, while the variable lists, launch conditions and upgrade rules stay null until
    /// LoadXml finds matching content.
    /// </summary>
    public class MWGBundleDefinition
    {
        #region Private Members
        /// <summary>
        /// Holds only root features, whose ParentName was null or empty; every other feature is
        /// reachable only as a descendant of one of these, which is why both lookups fall back to
        /// searching inside each root.
        /// </summary>
        private Dictionary<string, SelectableFeature> _SelectableFeatures;
        /// <summary>
        /// Keyed by each Package element's PackageId, so two Package elements with the same Id make
        /// LoadXml throw from Dictionary.Add.
        /// </summary>
        private Dictionary<string, PackageParams> _PackageParametersSet;
        /// <summary>
        /// Each of these four lists is created on the first valid entry of its kind, so a list is
        /// null rather than empty when the XML had no such entry.
        /// </summary>
        private List<ConditionalVariable> _Variables_L10NStrings;
        private List<ConditionalVariable> _Variables_EngineStrings;
        private List<ConditionalVariable> _Variables_EngineNumbers;
        private List<ConditionalVariable> _Variables_EngineVersions;

        /// <summary>
        /// Stays null when the document has no LaunchConditions element; UpgradeCompatibility below
        /// behaves the same way.
        /// </summary>
        private LaunchConditions _LaunchConditions;
        private UpgradeCompatibility _UpgradeCompatibility;
        /// <summary>
        /// These three values are copied from the BundleParams node during LoadXml and keep their
        /// type defaults before that.
        /// </summary>
        private bool _ShowSaveSettings;
        private string _ProductName;
        private Version _PreBundleVersionCutoff;
        #endregion Private Members

        #region Public Properties
        /// <summary>
        /// List of SelectableFeatures that can be selected during install.  If no
        /// SelectableFeatures are specified the user will only be prompted for install
        /// directory and install or cancel.
        /// </summary>
        public Dictionary<string, SelectableFeature> SelectableFeatures { get { return _SelectableFeatures; } }
        /// <summary>
        /// Set of parameters to be passed into the each uninstall action.  For a single
        /// PackageId typically there is a corresponding set of WiX Properties that
        /// are passed in with elements named like &lt;PackageId&gt;_&lt;propName&gt; filled with
        /// the propValue.  Use this to enable PackageId 'multiplexing'.
        /// </summary>
        public Dictionary<string, PackageParams> PackageParameterSet { get { return _PackageParametersSet; } }
        public LaunchConditions LaunchConditions { get { return _LaunchConditions; } }
        public UpgradeCompatibility UpgradeCompatibility { get { return _UpgradeCompatibility; } }
        public bool ShowSaveSettings { get { return _ShowSaveSettings; } }
        public string ProductName { get { return _ProductName; } }
        public Version PreBundleVersionCutoff { get { return _PreBundleVersionCutoff; } }

        /// <summary>
        /// Null when no L10NString entry was loaded, so callers must check before iterating; the
        /// same holds for the three lists below.
        /// </summary>
        public List<ConditionalVariable> L10NStringVariables { get { return _Variables_L10NStrings; }}
        public List<ConditionalVariable> StringVariables { get { return _Variables_EngineStrings; } }
        /// <summary>
        /// Only entries whose Value parsed as a long are kept, and the original string is stored
        /// rather than the parsed number.
        /// </summary>
        public List<ConditionalVariable> NumericVariables { get { return _Variables_EngineNumbers; } }
        /// <summary>
        /// Only entries whose Value parsed as a System.Version are kept, stored as the original
        /// string.
        /// </summary>
        public List<ConditionalVariable> VersionVariables { get { return _Variables_EngineVersions; } }
        #endregion Public Properties

        #region Constructors
        public MWGBundleDefinition()
        {
            // Initialize everything that should not be NULL
            _SelectableFeatures = new Dictionary<string, SelectableFeature>();
            _PackageParametersSet = new Dictionary<string, PackageParams>();
            _Variables_L10NStrings = null;
            _Variables_EngineStrings = null;
            _Variables_EngineNumbers = null;
            _Variables_EngineVersions = null;
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Returns the feature with the given Id anywhere in the tree, or null. Only roots are
        /// dictionary keys, so a direct hit means a root; otherwise each root's own
        /// GetSelectableFeatureById is asked in dictionary order, and the first non-null answer
        /// wins.
        /// </summary>
        public SelectableFeature GetSelectableFeatureById(string id)
        {
            // Try shortcut first
            if (_SelectableFeatures.ContainsKey(id))
            {
                return _SelectableFeatures[id];
            }

            // Pretty much guaranteed to be >= 2 levels deep
            foreach (SelectableFeature SF in _SelectableFeatures.Values)
            {
                SelectableFeature c = SF.GetSelectableFeatureById(id);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Locates the SelectableFeature that includes the given packageId. If
        /// a packageFeatureId is defined the first SelectableFeature is located
        /// that has the same packageId AND includes the given PackageFeatureId.
        /// If no featureId is defined, then the first SelectableFeature that 
        /// contains the packageId is returned.
        /// </summary>
        /// <param name="packageId">Id of package to search for</param>
        /// <param name="featureId">Wix Feature Id from WixPackageDefinition, or null if not defined</param>
        /// <returns></returns>
        public SelectableFeature GetSelectableFeatureByPackageFeature(string packageId, string featureId)
        {
            // Take packageId "A" and a root with PackageId "A" and PackageFeatures {"F1"}. With
            // featureId null that root is skipped, because only a feature listing no
            // PackageFeatures matches; with featureId "F1" it matches. A root that does not match
            // has its descendants searched before the loop moves to the next root.
            SelectableFeature SF = null;
            foreach (SelectableFeature selectableFeat in _SelectableFeatures.Values)
            {
                if (selectableFeat.PackageId == packageId)
                {
                    if ((featureId == null) && (selectableFeat.PackageFeatures.Count == 0))
                    {
                        SF = selectableFeat;
                    }
                    else if ((featureId != null) && (selectableFeat.PackageFeatures.Contains(featureId)))
                    {
                        SF = selectableFeat;
                    }
                }
                // SF can only be non-null here when this root matched, because any earlier match
                // was returned at once; the descendant search therefore runs exactly when the root
                // itself failed.
                if (SF == null)
                {
                    SF = selectableFeat.GetSelectableFeatureByPackageFeature(packageId, featureId);
                }
                if (SF != null)
                {
                    return SF;
                }
            }
            // Null when no root or descendant matched, including when no features were loaded.
            return null;
        }

        /// <summary>
        /// Replaces the configuration settings in the entire installer definition with those loaded from 
        /// the XML configuration string.
        /// </summary>
        /// <param name="xmlStr">XML Configuration string</param>
        public void LoadXml(string xmlStr)
        {
            // XmlDocument.LoadXml throws XmlException on malformed text, before any state of this
            // object or of WxlLocalization has been touched.
            XmlDocument XmlWxlPackages = new XmlDocument();
            XmlWxlPackages.LoadXml(xmlStr);

            // Load Localization settings
            XmlNode WxlLocNode = XmlWxlPackages.SelectSingleNode("/MWGBundleDefinition/WxlLocalization");
            // The localization settings are applied through a static call, so loading a definition
            // also changes state outside this object; SelectSingleNode yields null when the
            // element is absent, and that null is passed straight through.
            WxlLocalization.LoadConfiguration(WxlLocNode);

            // Load Package parameters
            XmlNode PackageParamsNode = XmlWxlPackages.SelectSingleNode("/MWGBundleDefinition/PackageParams");
            // The PackageParams section must exist, because SelectSingleNode returns null when it
            // is absent and ChildNodes would then throw. Only child elements named exactly
            // "Package" are read, case-sensitively; text, comments and other elements are skipped.
            foreach (XmlNode ChildNode in PackageParamsNode.ChildNodes)
            {
                if ("Package" == ChildNode.Name)
                {
                    PackageParams PackageParamSet = new PackageParams(ChildNode);
                    // A repeated PackageId makes Dictionary.Add throw ArgumentException, ending
                    // the load with the earlier packages already added.
                    _PackageParametersSet.Add(PackageParamSet.PackageId, PackageParamSet);
                }
            }

            // Load the Setup parameters
            XmlNode SetupParamsNode = XmlWxlPackages.SelectSingleNode("/MWGBundleDefinition/BundleParams");
            // The BundleParams object is used only to pull out these three values and is not kept.
            BundleParams RootParams = new BundleParams(SetupParamsNode);
            _ProductName = RootParams.ProductName;
            _ShowSaveSettings = RootParams.ShowSaveSettings;
            _PreBundleVersionCutoff = RootParams.PreBundleVersionCutoff;

            // Holds every feature Id seen so far and is used only to reject duplicates, which stop
            // the load with an ApplicationException.
            List<string> Ids= new List<string>();
            // Holds features waiting for a parent that has not been read yet, keyed by the missing
            // parent's Id; each list holds every waiting child of that parent, and each child may
            // already carry children it adopted.
            Dictionary<string, List<SelectableFeature>> UnlinkedChildFeatures = new Dictionary<string, List<SelectableFeature>>();

            // Load the SelectableFeatures:
            XmlNode SelectableFeaturesNode = XmlWxlPackages.SelectSingleNode("/MWGBundleDefinition/SelectableFeatureDefinitions");

            // Like PackageParams, the SelectableFeatureDefinitions element must exist or
            // ChildNodes throws, but features may appear in any order. Take C (parent B), then B
            // (parent A), then A (no parent). C is parked under "B". B finds no parent, adopts C
            // from the "B" entry and is parked under "A". A is a root, adopts B together with C
            // from the "A" entry and joins the roots, leaving nothing parked.
            foreach (XmlNode ChildNode in SelectableFeaturesNode.ChildNodes)
            {
                if ("SelectableFeatureDef" == ChildNode.Name)
                {
                    SelectableFeature SelFeat = new SelectableFeature(ChildNode);
                    if (Ids.Contains(SelFeat.Id))
                    {
                        throw new ApplicationException("Invalid Package Definition: Non-Unique SelectableFeature ID: "
                            + SelFeat.Id);
                    }
                    Ids.Add(SelFeat.Id);
                    // A null or empty ParentName makes the feature a root.
                    if ((null == SelFeat.ParentName) || (SelFeat.ParentName.Equals("")))
                    {
                        // Children read earlier that named this root as their parent are attached
                        // now, and their waiting entry is dropped so it is not counted as an
                        // orphan at the end.
                        if (UnlinkedChildFeatures.ContainsKey(SelFeat.Id))
                        {
                            foreach (SelectableFeature UnlinkedChildFeat in UnlinkedChildFeatures[SelFeat.Id])
                            {
                                SelFeat.AddChildFeature(UnlinkedChildFeat);
                            }
                            UnlinkedChildFeatures[SelFeat.Id].Clear();
                            UnlinkedChildFeatures.Remove(SelFeat.Id);
                        }
                        // Roots are keyed by Id; the Ids check above already rules out a collision
                        // on this Add.
                        _SelectableFeatures.Add(SelFeat.Id, SelFeat);
                    }
                    else
                    {
                        // The feature has a parent reference, but parents don't know about their children.
                        // Add a child to a parent if one exists
                        // Otherwise we declare the current item an orphan
                        //     and try to find its parent then add it to an orphan list

                        SelectableFeature ParentFeat = GetSelectableFeatureById(SelFeat.ParentName)
                            ?? UnlinkedChildFeatures.Values.SelectMany(l => l).Select(f => f.GetSelectableFeatureById(SelFeat.ParentName)).FirstOrDefault(f => f != null);
                        // Unlinked child case, whether or not the parent exists yet
                        if (UnlinkedChildFeatures.ContainsKey(SelFeat.Id))
                        {
                            // Children waiting for this feature are adopted before the feature
                            // itself is attached or parked, so the subtree moves as one piece.
                            foreach (SelectableFeature UnlinkedChildFeat in UnlinkedChildFeatures[SelFeat.Id])
                            {
                                SelFeat.AddChildFeature(UnlinkedChildFeat);
                            }
                            UnlinkedChildFeatures[SelFeat.Id].Clear();
                            UnlinkedChildFeatures.Remove(SelFeat.Id);
                        }
                        // ParentFeat comes from the linked trees first and otherwise from inside
                        // the parked subtrees, through each parked feature's own
                        // GetSelectableFeatureById. With a parent the child is attached directly;
                        // without one it is parked under its ParentName and appended to the list
                        // if other children already wait for that parent.
                        if (ParentFeat != null)
                        {
                            ParentFeat.AddChildFeature(SelFeat);
                        }
                        else
                        {
                            // The parent doesn't exist yet, create the list to hold everything and add the child to it.
                            if (UnlinkedChildFeatures.ContainsKey(SelFeat.ParentName))
                            {
                                UnlinkedChildFeatures[SelFeat.ParentName].Add(SelFeat);
                            }
                            else
                            {
                                List<SelectableFeature> ChildList = new List<SelectableFeature>();
                                ChildList.Add(SelFeat);
                                UnlinkedChildFeatures.Add(SelFeat.ParentName, ChildList);
                            }
                        }
                    }
                }
            }
            // Any key left means a ParentName never resolved to a feature, and the whole load
            // fails; roots and package parameters added so far stay in place.
            if (UnlinkedChildFeatures.Keys.Count > 0)
            {
                throw new ApplicationException("Invalid Package Definition: Orphaned SelectableFeatures");
            }

            XmlNode LaunchConditionsNode = XmlWxlPackages.SelectSingleNode("/MWGBundleDefinition/LaunchConditions");
            // LaunchConditions and UpgradeCompatibility are optional, and their fields are left
            // unchanged when the element is missing.
            if (LaunchConditionsNode != null)
            {
                _LaunchConditions = new LaunchConditions(LaunchConditionsNode);
            }

            XmlNode UpgradeCompatibilityNode = XmlWxlPackages.SelectSingleNode("/MWGBundleDefinition/UpgradeCompatibility");
            if (UpgradeCompatibilityNode != null)
            {
                _UpgradeCompatibility = new UpgradeCompatibility(UpgradeCompatibilityNode);
            }

            // The Variables section is optional. Element names and the Id, Value and Condition
            // attribute names are compared ignoring case, unknown elements and attributes are
            // skipped, and a missing attribute leaves its value null.
            XmlNode DefinedVariablesNode = XmlWxlPackages.SelectSingleNode("/MWGBundleDefinition/Variables");
            if (DefinedVariablesNode != null)
            {
                foreach (XmlNode VariableNode in DefinedVariablesNode.ChildNodes)
                {
                    if (0 == String.Compare("L10NString", VariableNode.Name, true))
                    {
                        string id = null;
                        string value = null;
                        string conditional = null;
                        foreach (XmlAttribute VariableAttribute in VariableNode.Attributes)
                        {
                            if (0 == String.Compare("Id", VariableAttribute.Name, true))
                            {
                                id = VariableAttribute.Value;
                            }
                            if (0 == String.Compare("Value", VariableAttribute.Name, true))
                            {
                                value = VariableAttribute.Value;
                            }
                            if (0 == String.Compare("Condition", VariableAttribute.Name, true))
                            {
                                conditional = VariableAttribute.Value;
                            }
                        }
                        if (null == _Variables_L10NStrings)
                        {
                            _Variables_L10NStrings = new List<ConditionalVariable>();
                        }
                        // L10NString and EngineString values are stored without any check, so an
                        // entry with no Value is still kept with a null value.
                        _Variables_L10NStrings.Add(new ConditionalVariable(id, value, conditional));
                    }
                    else if (0 == String.Compare("EngineString", VariableNode.Name, true))
                    {
                        string id = null;
                        string value = null;
                        string conditional = null;
                        foreach (XmlAttribute VariableAttribute in VariableNode.Attributes)
                        {
                            if (0 == String.Compare("Id", VariableAttribute.Name, true))
                            {
                                id = VariableAttribute.Value;
                            }
                            if (0 == String.Compare("Value", VariableAttribute.Name, true))
                            {
                                value = VariableAttribute.Value;
                            }
                            if (0 == String.Compare("Condition", VariableAttribute.Name, true))
                            {
                                conditional = VariableAttribute.Value;
                            }
                        }

                        if (_Variables_EngineStrings == null)
                        {
                            _Variables_EngineStrings = new List<ConditionalVariable>();
                        }
                        _Variables_EngineStrings.Add(new ConditionalVariable(id, value, conditional));
                    }
                    else if (0 == String.Compare("EngineNumeric", VariableNode.Name, true))
                    {
                        string id = null;
                        string value = null;
                        string conditional = null;
                        bool IsValueANumber = true;
                        foreach (XmlAttribute VariableAttribute in VariableNode.Attributes)
                        {
                            if (0 == String.Compare("Id", VariableAttribute.Name, true))
                            {
                                id = VariableAttribute.Value;
                            }
                            if (0 == String.Compare("Value", VariableAttribute.Name, true))
                            {
                                value = VariableAttribute.Value;
                            }
                            if (0 == String.Compare("Condition", VariableAttribute.Name, true))
                            {
                                conditional = VariableAttribute.Value;
                            }
                        }

                        // Validate that the value is in fact numeric
                        try { long.Parse(value); }
                        catch (Exception ) { IsValueANumber = false; }

                        // Values that long.Parse rejects are dropped without a message. "42" and
                        // "-7" are kept, while "4.2", a missing Value (null) and
                        // "99999999999999999999" (overflow) are skipped.
                        if (IsValueANumber)
                        {
                            if (_Variables_EngineNumbers == null)
                            {
                                _Variables_EngineNumbers = new List<ConditionalVariable>();
                            }
                            _Variables_EngineNumbers.Add(new ConditionalVariable(id, value, conditional));
                        }
                    }
                    else if (0 == String.Compare("EngineVersion", VariableNode.Name, true))
                    {
                        string id = null;
                        string value = null;
                        string conditional = null;
                        bool IsValueAVersion = true;
                        foreach (XmlAttribute VariableAttribute in VariableNode.Attributes)
                        {
                            if (0 == String.Compare("Id", VariableAttribute.Name, true))
                            {
                                id = VariableAttribute.Value;
                            }
                            if (0 == String.Compare("Value", VariableAttribute.Name, true))
                            {
                                value = VariableAttribute.Value;
                            }
                            if (0 == String.Compare("Condition", VariableAttribute.Name, true))
                            {
                                conditional = VariableAttribute.Value;
                            }
                        }

                        // Validate that the value is in fact a version
                        try { new Version(value); }
                        catch (Exception) { IsValueAVersion = false; }

                        if (IsValueAVersion)
                        {
                            if (_Variables_EngineVersions == null)
                            {
                                _Variables_EngineVersions = new List<ConditionalVariable>();
                            }
                            _Variables_EngineVersions.Add(new ConditionalVariable(id, value, conditional));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads a new configuration from the file specified by path.
        /// </summary>
        /// <param name="Path">Path to XML file</param>
        public void LoadXmlFile(string Path)
        {
            // StreamReader detects the encoding from a byte order mark and otherwise reads UTF-8;
            // the whole file is read into memory and goes through LoadXml with the same rules and
            // exceptions.
            StreamReader SR = new StreamReader(Path);
            string Configuration = SR.ReadToEnd();
            SR.Close();
            LoadXml(Configuration);
        }

        /// <summary>
        /// Loop to ensure none of the features that have just been loaded
        /// and display=true is selected. By default if any features are currently
        /// defined within MWGInstaller.xml the installer will look for prior
        /// installations to determine which is previously installed, which
        /// would render our logic to use whatever the user chooses by default
        /// invalid
        /// </summary>
        public void InitializeSelectableFeatureMigration()
        {
            // Walks every feature depth-first with an explicit stack seeded with the roots; each
            // popped feature pushes its children before its own flag is changed, so features
            // nested at any depth are reached.
            Stack<SelectableFeature> Features = new Stack<SelectableFeature>(_SelectableFeatures.Values);
            while (Features.Count > 0)
            {
                SelectableFeature SelFeat = Features.Pop();
                SelFeat.Children.ForEach(Features.Push);
                // Only displayed features are cleared; features with Display false keep whatever
                // Selected value they had.
                if (SelFeat.Display)
                {
                    SelFeat.Selected = false;
                }
            }
        }
        #endregion Public Methods

    }
}
