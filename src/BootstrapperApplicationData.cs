/*
 * Parses WiX bootstrapper application data XML into package, payload and feature records, and
 * estimates the disk space an install needs. LoadXml turns each matching element into a record
 * whose constructor copies the known attributes, then links features into a tree by their Parent
 * names. RequiredDriveSpace is computed lazily: loading and every exclusion change set a dirty
 * flag, and the next read recomputes the sum. That sum adds per-package cache sizes plus either
 * feature sizes or the package's installed size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Diagnostics;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// One package's size record, read from a WixPackageProperties element.
    /// </summary>
    class WixPackageProperty
    {
        public string Package { get; set; }
        public long DownloadSize { get; set; }
        public long PackageSize { get; set; }
        public long InstalledSize { get; set; }
        public bool Compressed { get; set; }

        /// <summary>
        /// Sizes that are missing or fail to parse stay 0, Compressed is false only for a
        /// case-insensitive "no" or when the attribute is absent, and unknown attributes are
        /// ignored.
        /// </summary>
        public WixPackageProperty(XmlNode PropertyNode)
        {
            foreach (XmlAttribute attrib in PropertyNode.Attributes)
            {
                switch (attrib.Name)
                {
                    case "Package":
                        Package = attrib.Value;
                        break;
                    case "DownloadSize":
                        try
                        {
                            DownloadSize = Convert.ToInt64(attrib.Value);
                        }
                        catch { DownloadSize = 0; }
                        break;
                    case "PackageSize":
                        try
                        {
                            PackageSize = Convert.ToInt64(attrib.Value);
                        }
                        catch { PackageSize = 0; }
                        break;
                    case "InstalledSize":
                        try
                        {
                            InstalledSize = Convert.ToInt64(attrib.Value);
                        }
                        catch { InstalledSize = 0; }
                        break;
                    case "Compressed":
                        if(attrib.Value.ToLower().Equals("no"))
                            Compressed = false;
                        else
                            Compressed = true;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// One feature node; Children holds its direct subfeatures keyed by feature name and is filled
    /// by BootstrapperApplicationData.LoadXml, not by this constructor.
    /// </summary>
    class WixPackageFeatureInfo
    {
        public string Package { get; set; }
        public string Feature { get; set; }        
        /// <summary>
        /// Stays null when the element has no Parent attribute; an empty value marks a root
        /// feature.
        /// </summary>
        public string Parent { get; set; }
        public long Size { get; set; }
        private Dictionary<string, WixPackageFeatureInfo> _children;
        public Dictionary<string, WixPackageFeatureInfo> Children
        {
            get { return _children; }
        }
        public WixPackageFeatureInfo(XmlNode FeatureNode)
        {
            _children = new Dictionary<string, WixPackageFeatureInfo>();
            foreach (XmlAttribute attrib in FeatureNode.Attributes)
            {
                switch (attrib.Name)
                {
                    case "Package":
                        Package = attrib.Value;
                        break;
                    case "Feature":
                        Feature = attrib.Value;
                        break;
                    case "Parent":
                        Parent = attrib.Value;
                        break;
                    case "Size":
                        try
                        {
                            Size = Convert.ToInt64(attrib.Value);
                        }
                        catch { Size = 0; }
                        break;
                }
            }
        }        
    }

    /// <summary>
    /// One payload record; LayoutOnly follows the same rule as Compressed: false only for "no" or
    /// when the attribute is absent.
    /// </summary>
    class WixPayloadProperty
    {
        public string Payload { get; set; }
        public string Package { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public bool LayoutOnly { get; set; }

        public WixPayloadProperty(XmlNode PayloadNode)
        {
            foreach (XmlAttribute attrib in PayloadNode.Attributes)
            {
                switch (attrib.Name)
                {
                    case "Payload":
                        Payload = attrib.Value;
                        break;
                    case "Package":
                        Package = attrib.Value;
                        break;
                    case "Name":
                        Name = attrib.Value;
                        break;
                    case "Size":
                        try
                        {
                            Size = Convert.ToInt64(attrib.Value);
                        }
                        catch { Size = 0; }
                        break;
                    case "LayoutOnly":
                        if(attrib.Value.ToLower().Equals("no"))
                            LayoutOnly = false;
                        else
                            LayoutOnly = true;
                        break;
                }
            }
        }
    }

  class BootstrapperApplicationData
  {  
    private List<WixPackageProperty> _packages;
    public List<WixPayloadProperty> Payloads
    {
      get { return _payloads; }
    }
    public List<WixPackageProperty> Packages
    {
      get { return _packages; }
    }    
    private List<WixPayloadProperty> _payloads;
    private Dictionary<string, WixPackageFeatureInfo> _featureTree;
    public Dictionary<string, WixPackageFeatureInfo> FeatureTree
    {
      get { return _featureTree;  }
    }
    private List<string> _featureExclusions;
    private List<string> _packageExclusions;
    private long _requiredDriveSpace;
    /// <summary>
    /// Dirty flag for _requiredDriveSpace: it starts true and is set again by LoadXml and each
    /// exclusion change, so the sum is recomputed only on the next read of RequiredDriveSpace.
    /// </summary>
    private bool _recalculateRequiredDriveSpace;
    public long RequiredDriveSpace
    {
      get
      {
        if (_recalculateRequiredDriveSpace)
        {
          _requiredDriveSpace = GetRequiredDiskSpace();
          _recalculateRequiredDriveSpace = false;
        }
        return _requiredDriveSpace;
      }
    }

    public BootstrapperApplicationData()
    {
      _packages = new List<WixPackageProperty>();
      _payloads = new List<WixPayloadProperty>();
      _featureTree = new Dictionary<string, WixPackageFeatureInfo>();      
      _packageExclusions = new List<string>();
      _featureExclusions = new List<string>();
      _requiredDriveSpace = 0;
      _recalculateRequiredDriveSpace = true;
    }

    /// <summary>
    /// Records are appended to Payloads and Packages, so a second call adds to the earlier ones,
    /// while FeatureTree is replaced by the newly built tree.
    /// </summary>
    public void LoadXml(string xmlStr)
    {
      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.LoadXml(xmlStr);

      // XPath cannot match elements in a default namespace without a prefix, so the root's xmlns
      // value is bound to the prefix x used in the queries below.
      string ns = xmlDoc.DocumentElement.GetAttribute("xmlns");
      XmlNamespaceManager xPathNsMan = new XmlNamespaceManager(xmlDoc.NameTable);
      xPathNsMan.AddNamespace("x", ns);

      XmlNodeList payloadPropNodeList = xmlDoc.SelectNodes("//x:WixPayloadProperties", xPathNsMan);
      XmlNodeList featureNodeList = xmlDoc.SelectNodes("//x:WixPackageFeatureInfo", xPathNsMan);
      XmlNodeList packagePropNodeList = xmlDoc.SelectNodes("//x:WixPackageProperties", xPathNsMan);

      foreach (XmlNode node in payloadPropNodeList)
      {
        _payloads.Add(new WixPayloadProperty(node));
      }

      foreach (XmlNode node in packagePropNodeList)
      {
        _packages.Add(new WixPackageProperty(node));
      }

      Dictionary<string, WixPackageFeatureInfo> featureList = new Dictionary<string,WixPackageFeatureInfo>();
      List<WixPackageFeatureInfo> waitList = new List<WixPackageFeatureInfo>();
      
      //Create all the features, with the one with an empty parent as the root, and all the others 
      //in a waitlist till we save it in featurelist
      foreach(XmlNode node in featureNodeList)
      {
          WixPackageFeatureInfo featureInfo = new WixPackageFeatureInfo(node);
          // Features with an empty Parent go straight in as roots; all others wait until their
          // parent is placed, since a child may appear before its parent in the document.
          if(featureInfo.Parent.Length == 0)
          {
              featureList.Add(featureInfo.Feature, featureInfo);
          }
          else
          {
              waitList.Add(featureInfo);
          }
      }
      
      //Now add the children to the features
      bool placedAny = false;
      List<WixPackageFeatureInfo> placedFeatures;
      // Each pass tries every waiting feature and removes the placed ones afterwards, because the
      // list cannot change while it is enumerated. Example: root A, then C with parent B, then B
      // with parent A; pass one places B but not C, and pass two places C. The loop ends when all
      // are placed or a pass places none.
      do
      {
          placedFeatures = new List<WixPackageFeatureInfo>();
          placedAny = false;
          foreach(WixPackageFeatureInfo f  in waitList)
          {
              if (addFeatureToFeatureTree(f, featureList))
              {
                  placedFeatures.Add(f);
                  placedAny = true;
              }
          }

          foreach (WixPackageFeatureInfo f in placedFeatures)
              waitList.Remove(f);
      } while (waitList.Count > 0 && placedAny);

      // Features whose parent never appears are left out of the tree; only a debug message records
      // them.
      if (waitList.Count > 0)
          System.Diagnostics.Debug.WriteLine("Some features are orphaned. Can't continue");

      _featureTree = featureList;
      _recalculateRequiredDriveSpace = true;
    }

    public virtual void LoadXmlFile(String Path)
    {
      StreamReader sr = new StreamReader(Path);
      string xml = sr.ReadToEnd();
      sr.Close();
      LoadXml(xml);
    }

    /// <summary>
    /// Depth-first search for the feature's parent: it checks this level's keys, then recurses into
    /// each node with children and stops at the first success. It returns false when the parent is
    /// not in this subtree. Dictionary.Add throws if a sibling with the same feature name already
    /// exists.
    /// </summary>
    private bool addFeatureToFeatureTree(WixPackageFeatureInfo feature, Dictionary<string, WixPackageFeatureInfo> root)
    {
        bool retVal = false;        
        if (feature.Parent.Length == 0)
        {
            root.Add(feature.Feature, feature);
            retVal = true;
        }
        else if (root.Keys.Contains(feature.Parent))
        {
            root[feature.Parent].Children.Add(feature.Feature, feature);   
            retVal = true;
        }
        else
        {
            foreach (string key in root.Keys)
            {
                if (root[key].Children.Count > 0 && addFeatureToFeatureTree(feature, root[key].Children))
                {
                    retVal = true;
                    break;
                }
            }
        }
        return retVal;
    }

  /// <summary>
  /// Example: package P with PackageSize 10 and DownloadSize 5, features F1 (3) and F2 (4), F2
  /// excluded, gives 10 + 5 + 3 = 18. Excluded packages add nothing, and a package with no included
  /// feature falls back to its InstalledSize.
  /// </summary>
  private long GetRequiredDiskSpace()
  {      
    long instSize = 0;
    long dlSize = 0;
    foreach (var p in _packages)
    {
      if (_packageExclusions.Contains(p.Package))
        continue;

      dlSize += p.PackageSize + p.DownloadSize;

      if (CheckFeatureExistsForPackage(FeatureTree, p.Package))
      {
          instSize += getRequiredDiskSpaceForFeaturesInPackage(FeatureTree, p.Package);                
      }
      else
      {
          instSize += p.InstalledSize;
      }
    }
    return dlSize + instSize;
  }

    /// <summary>
    /// Searches the whole tree, including below other packages' features, for any feature of this
    /// package whose name is not excluded.
    /// </summary>
    private bool CheckFeatureExistsForPackage(Dictionary<string, WixPackageFeatureInfo> fTree, string package)
    {
        bool retVal = false;

        foreach (string key in fTree.Keys)
        {
            if (fTree[key].Package == package && !_featureExclusions.Contains(fTree[key].Feature))
            {
                retVal = true;
                break;
            }
            if (fTree[key].Children.Count > 0 && CheckFeatureExistsForPackage(fTree[key].Children, package))
            {
                retVal = true;
                break;
            }
        }
        return retVal;
    }

    /// <summary>
    /// Counts only features of the package reached through included features of the same package:
    /// an excluded feature drops its whole subtree, and features under another package's feature
    /// are not visited.
    /// </summary>
    private long getRequiredDiskSpaceForFeaturesInPackage(Dictionary<string, WixPackageFeatureInfo> fTree, string package)
    {
        long instSize = 0;
        foreach (string key in fTree.Keys)
        {
            if (fTree[key].Package == package)
            {
                if (!_featureExclusions.Contains(key))
                {
                    instSize += fTree[key].Size;
                    if (fTree[key].Children.Count > 0)
                    {
                        instSize += getRequiredDiskSpaceForFeaturesInPackage(fTree[key].Children, package);
                    }
                }
            }
        }
        return instSize;
    }

    private long getDiskSpaceForExcludedFeaturesInPackage(Dictionary<string, WixPackageFeatureInfo> fTree, string package)
    {
        long instSize = 0;
        foreach (string key in fTree.Keys)
        {
            if (fTree[key].Package == package)
            {
                if (_featureExclusions.Contains(key))
                {
                    instSize += fTree[key].Size;
                    if (fTree[key].Children.Count > 0)
                    {
                        instSize += getRequiredDiskSpaceForFeaturesInPackage(fTree[key].Children, package);
                    }
                }
            }
        }
        return instSize;
    }

    /// <summary>
    /// Returns the Name of the package's own payload, the one whose Payload id equals the package
    /// id, or null when there is none.
    /// </summary>
    public string GetPayloadFilename(string package)
    {
        string filename = null;
        foreach (WixPayloadProperty payload in Payloads)
        {
            if (payload.Package == package &&
                payload.Package == payload.Payload)
            {
                filename = payload.Name;
                break;
            }
        }

        return filename;
    }

    public void AddPackageExclusion(string package)
    {
        _packageExclusions.Add(package);
        _recalculateRequiredDriveSpace = true;
    }

    /// <summary>
    /// Exclusions are matched against feature names, which are also the FeatureTree keys.
    /// </summary>
    public void AddFeatureExclusion(string feature)
    {
        _featureExclusions.Add(feature);
        _recalculateRequiredDriveSpace = true;
    }

    /// <summary>
    /// Only the exclusions are cleared; loaded records stay.
    /// </summary>
    public void ClearAllExclusions()
    {
        _packageExclusions.Clear();
        _featureExclusions.Clear();
        _recalculateRequiredDriveSpace = true;
    }
  }
}
