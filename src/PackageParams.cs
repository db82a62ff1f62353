/*
 * Carries per-package settings: an id, name, description, repair and uninstall switches, and a
 * dictionary of name/value properties. Properties come in as a "key=value;" string, from a Package
 * XML element, or through SetProperty and Inherit. They go out as the same string through
 * PropertyString, which SaveXml writes as a Properties child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// Keeps track of custom properties needed by each `MsiPackage'.
    /// </summary>
    public class PackageParams
    {
        private string _packageid;
        private string _name;
        private string _desc;
        private bool _enableRepair;
        private bool _enableUninstall;

        public PackageParams()
        {
            _packageid = "";
            // Repair and uninstall start enabled here and in the XML constructor, so they stay
            // enabled unless an attribute turns them off.
            _enableRepair = true;
            _enableUninstall = true;
            // Name and Description stay null here.
            Properties = new Dictionary<string, string>();
        }

        public PackageParams(string sId, string sProperties, bool bRepairable, bool bUninstallable)
        {
            _packageid = sId;
            _enableRepair = bRepairable;
            _enableUninstall = bUninstallable;
            Properties = new Dictionary<string, string>();
            AddPropertyString(sProperties);
        }

        public PackageParams(PackageParams src)
        {
            // The new dictionary means later SetProperty calls on the copy leave the source
            // untouched.
            _packageid = src._packageid;
            _name = src._name;
            _desc = src._desc;
            _enableRepair = src._enableRepair;
            _enableUninstall = src._enableUninstall;
            Properties = new Dictionary<string, string>(src.Properties);    // cloning the dictionary
        }

        public PackageParams(XmlNode PackageNode)
        {
            _packageid = null;
            _name = null;
            _desc = null;
            _enableRepair = true;
            _enableUninstall = true;
            LoadXml(PackageNode);
        }

        public Dictionary<string, string> Properties { get; private set; }

        /// <summary>
        /// Concatenates each pair as key=value followed by ';' in dictionary order, so {A:1, B:2}
        /// gives "A=1;B=2;" and an empty dictionary gives "". AddPropertyString parses this form
        /// back.
        /// </summary>
        public string PropertyString
        {
            get
            {
                string propertyString = "";
                string pairSeparator = ";";

                foreach (KeyValuePair<string, string> pair in Properties)
                {
                    propertyString += pair.Key + "=" + pair.Value + pairSeparator;
                }

                return propertyString;
            }
        }

        public string PackageId
        {
            get { return _packageid; }
            set { _packageid = value; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _desc; }
        }

        public bool EnableRepair
        {
            get { return _enableRepair; }
        }

        public bool EnableUninstall
        {
            get { return _enableUninstall; }
        }

        /// <summary>
        /// The source wins on shared keys, and keys found only in this instance are kept. For
        /// example, {A:1, B:2} inheriting {B:9, C:3} becomes {A:1, B:9, C:3}.
        /// </summary>
        public void      Inherit(PackageParams srcParams)
        {
            foreach (string key in srcParams.Properties.Keys)
            {
                if (!this.Properties.ContainsKey(key))
                    this.Properties.Add(key, srcParams.Properties[key]); 
                else
                    this.Properties[key] = srcParams.Properties[key]; 
            }
        }

        /// <summary>
        /// Returns null for an absent key, which callers can tell apart from a stored empty value.
        /// </summary>
        public string    GetProperty(string propName)
        {
            if (Properties.ContainsKey(propName))
                return (Properties[propName]);
            return (null);
        }

        public void      SetProperty(string propName, string propValue)
        {
            if (Properties.ContainsKey(propName))
                Properties[propName] = propValue;
            else
                Properties.Add(propName, propValue);
        }

        /// <summary>
        /// Splits on ';' and then '=', keeping only pieces with exactly two parts. "A=1;B=2;" adds
        /// A and B and skips the empty piece after the last ';', while "C" or "D=1=2" are dropped.
        /// A later pair overwrites an earlier one with the same key. Only the whole string is
        /// trimmed, not keys or values.
        /// </summary>
        public void AddPropertyString(string properties)
        {
            string[] propertyPairStrs = properties.Trim().Split(';');

            foreach (string propertyPairStr in propertyPairStrs)
            {
                string[] propertyPair = propertyPairStr.Split('='); 

                if (propertyPair.Count() == 2) 
                {
                    if (Properties.ContainsKey(propertyPair[0]))
                        Properties[propertyPair[0]] = propertyPair[1];
                    else
                        Properties.Add(propertyPair[0], propertyPair[1]);
                }
            }
        }

        /// <summary>
        /// Boolean.Parse accepts "true" or "false" in any case and throws FormatException on other
        /// text such as "yes". Attributes that are absent keep their current values.
        /// </summary>
        public void LoadXml(XmlNode PackageNode)
        {
            foreach (XmlAttribute attrNode in PackageNode.Attributes)
            {
                if (attrNode.Name == "Id")
                {
                    _packageid = attrNode.Value;
                }
                if (attrNode.Name == "Name")
                {
                    _name = attrNode.Value;
                }
                if (attrNode.Name == "Description")
                {
                    _desc = attrNode.Value;
                }
                if (attrNode.Name == "EnableRepair")
                {
                    _enableRepair = Boolean.Parse(attrNode.Value);
                }
                if (attrNode.Name == "EnableUninstall")
                {
                    _enableUninstall = Boolean.Parse(attrNode.Value);
                }
            }

            // Replacing the dictionary here discards any properties held before this call. Several
            // Properties children are merged in order.
            Properties = new Dictionary<string,string>();
            foreach (XmlNode childnode in PackageNode.ChildNodes)
            {
                if ("Properties" == childnode.Name)
                {
                    AddPropertyString(childnode.InnerText);
                }
            }
        }


        /// <summary>
        /// Attributes are written only when non-null and non-empty. The Properties child is always
        /// written, even when its text is empty.
        /// </summary>
        public void SaveXml(XmlDocument saveFile, XmlElement packageParametersElt)
        {
            XmlElement packageElt = saveFile.CreateElement("Package");

            if (null != _packageid && _packageid.Length > 0)
            {
                packageElt.SetAttribute("Id", _packageid);
            }
            if (null != _name && _name.Length > 0)
            {
                packageElt.SetAttribute("Name", _name);
            }
            if (null != _desc && _desc.Length > 0)
            {
                packageElt.SetAttribute("Description", _desc);
            }

            // save properties
            string propertiesString = PropertyString;
            XmlElement propertiesElt = saveFile.CreateElement("Properties");
            propertiesElt.InnerText = propertiesString;
            packageElt.AppendChild(propertiesElt);

            packageParametersElt.AppendChild(packageElt);
        }
    }

    
}
