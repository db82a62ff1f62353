using System;
using System.Collections.Generic;
using System.Xml;
using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// One SelectableFeatureDef of the bundle definition: a choice shown to the user that maps to a
    /// package and, optionally, some of its MSI features. Features form a tree through ParentName.
    /// </summary>
    public class SelectableFeature : Observable
    {
        #region Private Members
        private bool _selected;
        private List<SelectableFeature> _children;
        #endregion Private Members

        #region Constructors
        public SelectableFeature(XmlNode SelectableFeatureNode)
        {
            _children = new List<SelectableFeature>();
            PackageFeatures = new List<string>();

            foreach (XmlAttribute attrNode in SelectableFeatureNode.Attributes)
            {
                if ("Id" == attrNode.Name)
                {
                    Id = attrNode.Value;
                }
                else if ("ParentName" == attrNode.Name)
                {
                    ParentName = attrNode.Value;
                }
                else if ("PackageId" == attrNode.Name)
                {
                    PackageId = attrNode.Value;
                }
                else if ("Name" == attrNode.Name)
                {
                    Name = attrNode.Value;
                }
                else if ("Display" == attrNode.Name)
                {
                    Display = IsTrue(attrNode.Value);
                }
                else if ("Selected" == attrNode.Name)
                {
                    _selected = IsTrue(attrNode.Value);
                }
            }

            foreach (XmlNode childNode in SelectableFeatureNode.ChildNodes)
            {
                if ("PackageFeature" == childNode.Name)
                {
                    PackageFeatures.Add(childNode.InnerText.Trim());
                }
            }
        }
        #endregion Constructors

        #region Public Properties
        public string Id { get; private set; }
        public string ParentName { get; private set; }
        public string PackageId { get; private set; }
        public string Name { get; private set; }
        public bool Display { get; private set; }

        /// <summary>
        /// MSI feature ids of the package that follow this feature's selection.
        /// </summary>
        public List<string> PackageFeatures { get; private set; }

        public List<SelectableFeature> Children { get { return _children; } }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                SignalPropertyChanged("Selected");
            }
        }
        #endregion Public Properties

        #region Public Methods
        public void AddChildFeature(SelectableFeature child)
        {
            _children.Add(child);
        }

        /// <summary>
        /// Searches this feature and its subtree; null when no feature has the id.
        /// </summary>
        public SelectableFeature GetSelectableFeatureById(string id)
        {
            if (Id == id)
            {
                return this;
            }

            foreach (SelectableFeature child in _children)
            {
                SelectableFeature found = child.GetSelectableFeatureById(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the children with the rules of MWGBundleDefinition: a null featureId matches a
        /// feature of the package that names no package features, and a matching child is returned
        /// ahead of its own children.
        /// </summary>
        public SelectableFeature GetSelectableFeatureByPackageFeature(string packageId, string featureId)
        {
            foreach (SelectableFeature child in _children)
            {
                if (child.PackageId == packageId)
                {
                    if ((featureId == null) && (child.PackageFeatures.Count == 0))
                    {
                        return child;
                    }
                    if ((featureId != null) && child.PackageFeatures.Contains(featureId))
                    {
                        return child;
                    }
                }

                SelectableFeature found = child.GetSelectableFeatureByPackageFeature(packageId, featureId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        #endregion Public Methods

        private static bool IsTrue(string value)
        {
            return String.Compare("yes", value, true) == 0 || String.Compare("true", value, true) == 0 || "1" == value;
        }
    }
}
