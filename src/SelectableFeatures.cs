/*
 * Models the state of selectable features. SelectableFeatureStateSetting holds a feature id with
 * display and selected flags and reads or writes them as a SelectableFeature XML element.
 * SelectableFeatureStateSettingNode wraps a setting with a name and description and links it into
 * a tree through a parent reference and name-keyed children. The flags travel through strDisplay
 * and strSelected, which turn XML text into booleans and back.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// This class aggregates to ensure sequence of settings.
    /// </summary>
    public class SelectableFeatureStateSettingNode
    {
        /// <summary>
        /// Starts null, and nothing in this class links a child to its parent, so callers set
        /// Parent and fill Children themselves.
        /// </summary>
        private SelectableFeatureStateSettingNode _parent;
        /// <summary>
        /// Keyed by child name, so a second Add with the same name throws ArgumentException.
        /// </summary>
        private Dictionary<string, SelectableFeatureStateSettingNode> _children;

        public SelectableFeatureStateSettingNode(string name, string desc, SelectableFeatureStateSetting setting)
        {
            Setting = setting;
            Name = name;
            Description = desc;
            _parent = null;
            _children = new Dictionary<string, SelectableFeatureStateSettingNode>() ;
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public SelectableFeatureStateSetting Setting
        {
            get;
            set;
        }

        public SelectableFeatureStateSettingNode Parent
        {
            get
            { return _parent; }
            set
            { _parent = value; }
        }

        public Dictionary<string, SelectableFeatureStateSettingNode> Children
        {
            get
            {
                return _children;
            }
        }
    }


    public class SelectableFeatureStateSetting
    {
        private string _Id;
        private bool _bDisplay;
        private bool _bSelected;

        public SelectableFeatureStateSetting()
        {
            // Defaults are no id, hidden and unselected. The XML constructor starts from the same
            // values, so absent attributes leave them as they are.
            Id = null;
            Selected = false;
            Display = false;
        }

        public SelectableFeatureStateSetting(string sId, bool bDisplay, bool bSelected)
        {
            Id = sId;
            Display = bDisplay;
            Selected = bSelected;
        }

        public SelectableFeatureStateSetting(XmlNode SelFeatureStateNode)
        {
            Id = null;
            Selected = false;
            Display = false;
            LoadXml(SelFeatureStateNode);
        }


        /// <summary> 'Id' attribute is the selectable feature id.
        /// </summary>
        public string Id
        {
            get { return _Id; }
            set { _Id = value; }
        }
        /// <summary>  'Display' attribute is stand-alone 'true' or 'false'
        /// </summary>
        public bool Display
        {
            get { return _bDisplay; }
            set { _bDisplay = value; }
        }
        /// <summary> 'Selected' attribute is stand-alone 'true' or 'false'
        /// </summary>
        public bool Selected
        {
            get { return _bSelected; }
            set { _bSelected = value; }
        }

        /// <summary>
        /// The getter always yields "yes" or "no". The setter treats "yes" and "true" in any case,
        /// and exactly "1", as true. Every other text, such as "no", "0" or "on", becomes false
        /// rather than raising an error.
        /// </summary>
        public string strDisplay
        {
            get
            {
                if (_bDisplay)
                    return "yes";
                else
                    return "no";
            }
            set
            {
                if ("yes" == value.ToLower() || "true" == value.ToLower() || "1" == value) 
                    _bDisplay = true;
                else 
                    _bDisplay = false;
            }
        }

        /// <summary>
        /// Uses the same mapping as strDisplay, applied to the selected flag.
        /// </summary>
        public string strSelected
        {
            get
            {
                if (_bSelected)
                    return "yes";
                else
                    return "no";
            }
            set
            {
                if ("yes" == value.ToLower() || "true" == value.ToLower() || "1" == value)
                    _bSelected = true;
                else
                    _bSelected = false;
            }
        }

        public void LoadXml(XmlNode SelFeatureStateNode)
        {
            // Attributes other than Id, Display and Selected are ignored, and missing ones keep
            // the instance's current values.
            foreach (XmlAttribute attrNode in SelFeatureStateNode.Attributes)
            {
                if ("Id" == attrNode.Name)
                {
                    this.Id = attrNode.Value;
                }
                else if ("Display" == attrNode.Name)
                {
                    this.strDisplay = attrNode.Value;
                }
                else if ("Selected" == attrNode.Name)
                {
                    this.strSelected = attrNode.Value;
                }
            }
        }

        /// <summary>
        /// Id is written only when non-empty. Display and Selected are always written as "yes" or
        /// "no" because their getters never return null or empty. LoadXml reads those back to the
        /// same booleans.
        /// </summary>
        public void SaveXml(XmlDocument saveFile, XmlElement selectableFeaturesElt)
        {
            XmlElement selectableFeatureElt = saveFile.CreateElement("SelectableFeature");

            if (null != Id && Id.Length > 0)
            {
                selectableFeatureElt.SetAttribute("Id", Id);
            }

            if (null != strDisplay && strDisplay.Length > 0)
            {
                selectableFeatureElt.SetAttribute("Display", strDisplay);
            }
            

            if (null != strSelected && strSelected.Length > 0)
            {
                selectableFeatureElt.SetAttribute("Selected", strSelected);
            }

            selectableFeaturesElt.AppendChild(selectableFeatureElt);
        }
    }
}
