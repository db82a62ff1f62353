using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
    /// <summary>
    /// Per-package parameters: display name, description, repair and uninstall flags and a property
    /// dictionary passed to the package as a Key=Value; string.
    /// </summary>
    public class PackageParams : XmlConfiguredObject
    {
        #region Private Members
        private string _packageid;
        private string _name;
        private string _desc;
        private bool _enableRepair;
        private bool _enableUninstall;
        #endregion Private Members

        #region Public Properties
        /// <summary>
        /// Collection of keys and values that consist of the parameters to be passed to each package action.
        /// </summary>
        public Dictionary<string, string> Properties { get; private set; }

        /// <summary>
        /// This is the full string representation of the Property Dictionary to be passed into MsiExec
        /// </summary>
        public string PropertyString
        {
            // Each entry ends with the separator, for example {A=1, B=2} gives "A=1;B=2;". Keys
            // and values are not escaped, so a value holding ';' or '=' does not survive
            // AddPropertyString.
            get
            {
                string propertyString = "";
                string seperator = ";";
                foreach (KeyValuePair<string, string> prop in Properties)
                {
                    propertyString += prop.Key + "=" + prop.Value + seperator;
                }
                return propertyString;
            }
        }

        /// <summary>
        /// UNIQUE ALPHA-NUMERIC Identifier for this Package record.
        /// </summary>
        public string PackageId
        {
            get { return _packageid; }
            set { _packageid = value; }
        }

        /// <summary>
        /// String name by which to identify the application in the UI.
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// String containing a brief description of the Package that may be used for display in the UI eventually
        /// </summary>
        public string Description { get { return _desc; } }

        /// <summary>
        /// Boolean indicating if the application should provide a 'Repair' option 
        /// </summary>
        public bool EnableRepair { get { return _enableRepair; } }

        /// <summary>
        /// Boolean indiciating if the application should provide an 'Uninstall' option
        /// </summary>
        public bool EnableUninstall { get { return _enableUninstall; } }
        #endregion Public Properties

        #region Constructor
        public PackageParams()
            : base()
        {
            _packageid = "";
            _enableRepair = true;
            _enableUninstall = true;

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

        /// <summary>
        /// Name and Description are not copied, so the copy has them null.
        /// </summary>
        public PackageParams(PackageParams src)
        {
            _packageid = src._packageid;
            _enableRepair = src._enableRepair;
            _enableUninstall = src._enableUninstall;

            Properties = new Dictionary<string, string>(src.Properties);
        }

        public PackageParams(XmlNode PackageNode)
        {
            _packageid = null;
            _name = null;
            _desc = null;
            _enableRepair = true;
            _enableUninstall = true;

            ParseXmlNode(PackageNode);
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Copies all the parameters from the source dictionary into this one.  For any keys found in the source
        /// that already exist in this dictionary, the value is replaced by the source value.
        /// </summary>
        /// <param name="srcParams">Source PackageParams object to copy parameters from</param>
        public void Inherit(PackageParams srcParams)
        {
            foreach (string key in srcParams.Properties.Keys)
            {
                if(!Properties.ContainsKey(key))
                {
                    Properties.Add(key, srcParams.Properties[key]);
                }
                else
                {
                    Properties[key] = srcParams.Properties[key];
                }
            }
        }

        /// <summary>
        /// Obtain the value of the specified paramter, or null if it doesn't exist.
        /// </summary>
        /// <param name="propName"></param>
        /// <returns></returns>
        public string GetProperty(string propName)
        {
            if (Properties.ContainsKey(propName))
            {
                return Properties[propName];
            }
            return null;
        }

        /// <summary>
        /// Convenience method to update/set a parameter
        /// </summary>
        /// <param name="propName">Parameter Name</param>
        /// <param name="propValue">Parameter Value</param>
        public void SetProperty(string propName, string propValue)
        {
            if (Properties.ContainsKey(propName))
            {
                Properties[propName] = propValue;
            }
            else
            {
                Properties.Add(propName, propValue);
            }
        }

        public void AddPropertyString(string properties)
        {
            if (String.IsNullOrEmpty(properties))
            {
                return;
            }
            // Only the whole string is trimmed; spaces around each pair stay part of the key or
            // value. For " A=1; B=2 " the keys are "A" and " B".
            properties = properties.Trim();
            foreach (string prop in properties.Split(';'))
            {
                string[] propParts = prop.Split('=');
                // A pair with no '=' or more than one, such as "A" or "A=b=c", and the empty piece
                // after a trailing ';' are dropped without an error; a later duplicate key
                // overwrites the earlier one.
                if (2 == propParts.Count())
                {
                    if (Properties.ContainsKey(propParts[0]))
                    {
                        Properties[propParts[0]] = propParts[1];
                    }
                    else
                    {
                        Properties.Add(propParts[0], propParts[1]);
                    }
                }
            }
        }
        #endregion Public Methods

        protected override void ParseXmlNode(XmlNode PackageNode)
        {
            XmlValidator.SetValidAttributes(PackageNode, new string[] { "Id", "Name", "Description", "EnableRepair", "EnableUninstall" });
            XmlValidator.SetValidChildNodes(PackageNode, new string[] { "Properties" });
            // A missing Id becomes an empty string, and several Properties elements are merged in
            // document order with later keys winning.
            _packageid = XmlValidator.GetAttribute(PackageNode, "Id", true, "");
            _name = XmlValidator.GetAttribute(PackageNode, "Name", false);
            _desc = XmlValidator.GetAttribute(PackageNode, "Description", false);
            _enableRepair = XmlValidator.GetBooleanAttribute(PackageNode, "EnableRepair", false, true);
            _enableUninstall = XmlValidator.GetBooleanAttribute(PackageNode, "EnableUninstall", false, true);

            // Empty Defaults
            Properties = new Dictionary<string, string>();
            
            // Load up the Properties
            List<XmlNode> propNodes = XmlValidator.GetChildNodes(PackageNode, "Properties", false);
            foreach (XmlNode PropertyNode in propNodes)
            {
                AddPropertyString(XmlValidator.GetValue(PropertyNode, null, false, ""));
            }
        }

        public override void GenerateXmlDocToSave(XmlDocument saveDoc, XmlNode packageParametersNode)
        {
            XmlElement PackageParams = saveDoc.CreateElement("Package");
            if (!String.IsNullOrEmpty(_packageid))
                PackageParams.SetAttribute("Id", _packageid);
            if (!String.IsNullOrEmpty(_name))
                PackageParams.SetAttribute("Name", _name);
            if (!String.IsNullOrEmpty(_desc))
                PackageParams.SetAttribute("Description", _desc);
            if (_enableRepair)
                PackageParams.SetAttribute("EnableRepair", "True");
            else
                PackageParams.SetAttribute("EnableRepair", "False");
            if (_enableUninstall)
                PackageParams.SetAttribute("EnableUninstall", "True");
            else
                PackageParams.SetAttribute("EnableUninstall", "False");
            // Everything is written as a single Properties element, so several source elements
            // collapse into one on save.
            string properties = PropertyString;

            XmlElement propertiesNode = saveDoc.CreateElement("Properties");
            propertiesNode.InnerText = properties;
            PackageParams.AppendChild(propertiesNode);

            packageParametersNode.AppendChild(PackageParams);        
        }
    }
}
