using System.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// A setting class that holds bundle-specific layout settings read from XML data.
    /// 
    /// Note: This only handles one BundleParams thread at the moment.
    /// </summary>
    internal class BundleParams
    {
        #region Members

        /// <summary>Name of the product.</summary>
        private string _productName;
        /// <summary>Specifies whether to allow an installer to save/exclude and load packages during a bundle to enhance those settings being updated.</summary>
        private bool _showSaveSettings;
        /// <summary>The cutoff version for auto-uninstall of some old installers might get packed into the bundle.</summary>
        private System.Version _preBundleVersionCutoff;
        #endregion

        #region Constructors

        /// <summary>
        /// Base constructor. Sets default values.
        /// </summary>
        public BundleParams()
        {
            _InitMembers();
        }

        /// <summary>
        /// Constructor that accepts an XmlNode representing "BundleParams" (can have any name).
        /// 
        /// Description of the "BundleParams" node's schema:
        ///	    &lt;BundleParams&gt;
        ///		    &lt;BundleParam key="Param1" value="ParamValue1"/&gt;
        ///		    &lt;BundleParam key="Param2" value="ParamValue2"/&gt;
        ///	    &lt;/BundleParams&gt;
        ///General:
        /// 1) After parsing a BundleParam node, the collection is checked for "key" or "id" to determine that the current node should be parsed. If not present, the node is ignored.
        /// 2) 'Key'/'Id' and 'Value' are arbitrary names let the caller define the value retrieved.
        /// 3) The "value" of the "key" parameter is not checked for a valid value until when used (e.g. bundle.StartPageName).
        /// 
        /// Special
        /// 3) For each Param node (e.g. "BundleParam" node), there is a check for [key] or [id] attribute. The keys supported are:
        ///		1)ProductName	(string)
        /// </summary>
        /// <param name="BundleParamsNode">The root XmlNode with a node named "BundleParams" inside (but the name of the root node can be anything).</param>
        public BundleParams(XmlNode BundleParamsNode)
        {
            _InitMembers();
            LoadXmlNode(BundleParamsNode);
        }
        #endregion

        #region Public API

        /// <summary>
        /// General:
        /// 1) After parsing a BundleParam node, the collection is checked for "key" or "id" to determine that the current node should be parsed. If not present, the node is ignored.
        /// 2) 'Key'/'Id' and 'Value' are arbitrary names let the caller define the value retrieved.
        /// 3) The "value" of the "key" parameter is not checked for a valid value until when used (e.g. bundle.StartPageName).
        /// 
        /// Special
        /// 3) For each Param node (e.g. "BundleParam" node), there is a check for [key] or [id] attribute. The keys supported are:
        ///		1)ProductName	(string)
        /// </summary>
        /// <param name="BundleParamsNode"></param>
        public void LoadXmlNode(System.Xml.XmlNode BundleParamsNode)
        {
            // A null node leaves the defaults set by _InitMembers.
            if (BundleParamsNode == null) return;

            Dictionary<string, string> keyValuePairNodes = new Dictionary<string, string>();
            foreach (System.Xml.XmlNode node in BundleParamsNode.ChildNodes)
            {
                string key = null;
                string strValue = null;
                // A BundleParam element supplies its key from an "id" or "key" attribute and its
                // value from "value", all compared case-insensitively; any other element uses its
                // own name as the key and its inner text as the value.
                if (string.Compare("BundleParam", node.Name, true) == 0)
                {
                    foreach (System.Xml.XmlAttribute attr in node.Attributes)
                    {
                        // When both id and key are present, whichever attribute comes later in the
                        // element wins.
                        if (attr.Name.ToLower().Equals("id") || attr.Name.ToLower().Equals("key"))
                            key = attr.Value;

                        if (attr.Name.ToLower().Equals("value"))
                            strValue = attr.Value;
                    }
                }
                else
                {
                    key = node.Name;
                    strValue = node.InnerText;
                }

                // Entries without both a key and a value are dropped; a repeated key keeps the
                // last value, matched case-sensitively here.
                if (key != null && strValue != null)
                {
                    if (keyValuePairNodes.Keys.Contains<string>(key))
                        keyValuePairNodes[key] = strValue;

                    else
                        keyValuePairNodes.Add(key, strValue);
                }
            } // END OF: foreach (System.Xml.XmlNode node in BundleParamsNode.ChildNodes)

            // Keys differing only in case survive as separate entries, and all of them are applied
            // in dictionary order.
            _AssignKeyValuePairsToMembers(keyValuePairNodes);
        } // End of method: LoadXmlNode

        /// <summary>
        /// Assigns the values of the recognised keys (case-insensitive) to the members.
        /// </summary>
        /// <param name="keyValuePairs"></param>
        private void _AssignKeyValuePairsToMembers(Dictionary<string, string> keyValuePairs)
        {
            foreach (string key in keyValuePairs.Keys)
            {
                string value = keyValuePairs[key];

                switch (key.ToLower())
                {
                    #region S
                    case "productname": _productName = value; break;
                    // bool.Parse and Version throw FormatException on a bad value, so one
                    // malformed parameter aborts the load and leaves earlier keys already
                    // assigned.
                    case "showsavesettings": _showSaveSettings = bool.Parse(value); break;
                    case "prebundleversioncutoff": _preBundleVersionCutoff = new System.Version(value); break;
                    #endregion
                } // End of switch
            } // End of outer 'foreach' loop
        } // End of method: _AssignKeyValuePairsToMembers

        #endregion

        #region Properties, Getters, and Setters

        #region Privates
        /// <summary>
        /// A private (hidden) reset method to reset all the class members to a default value.
        /// </summary>
        private void _InitMembers()
        {
            _productName = null;
            _showSaveSettings = true;
            _preBundleVersionCutoff = new System.Version("0.0.0.0");
        }
        #endregion
        #region Publics
        /// <summary>Specifies whether to allow an installer to save/exclude and load packages during a bundle to enhance those settings being updated.</summary>
        public bool ShowSaveSettings { get { return _showSaveSettings; } }

        /// <summary>Returns the display name of this installer</summary>
        public string ProductName
        {
            get
            {
                return _productName;
            }
        } // End of 'ProductName' property
        /// <summary>Returns the cutoff version for auto-uninstall of some old installers might get packed into the bundle.</summary>
        public System.Version PreBundleVersionCutoff
        {
            get
            {
                return _preBundleVersionCutoff;
            }
        } // End of 'PreBundleVersionCutoff' property
        #endregion
        #endregion
    } // End of class: BundleParams
} // End of namespace
