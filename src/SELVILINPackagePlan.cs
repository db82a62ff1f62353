using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// A common object to hold msi settings.
    /// </summary>
    public class SELVILINPackagePlan
    {
        #region Constructor(s)

        /// <summary>
        /// Parameter and feature dictionaries exist from construction, so callers can add to them
        /// without null checks.
        /// </summary>
        public SELVILINPackagePlan()
        {
            _params = new Dictionary<string, string>();
            _features = new Dictionary<string, SELVILINFeaturePlan>();

            // A new plan starts enabled with repair and uninstall allowed and no related-product
            // operation.
            this.Disabled = false;  // Initialize this to false in order for the current 'Action' to be valid.
            this.UpgradeAction = RelatedOperation.None;
            this.EnableRepair = true;
            this.EnableUninstall = true;
        }
        #endregion

        #region Public API
        /// <summary>Gets or sets if this package is disabled (e.g. don't plan for it).</summary>
        public bool Disabled { get; set; }
        /// <summary>Gets or sets if the package should be upgrade/migrate or related to/from another product</summary>
        public RelatedOperation UpgradeAction { get; set; }
        /// <summary>Gets or sets the product code to perform relations/upgrades with.</summary>
        public String UpgradeFromProductCode { get; set; }
        /// <summary>The SELVILIN's prefered ID to call this package.  e.g. "PilotInformation".</summary>
        public String PackageID { get; set; }
        /// <summary>The full file/path to the msi.</summary>
        public String PackagePath { get; set; }
        /// <summary>Gets or sets the Package's state.</summary>
        public PackageState State { get; set; }
        /// <summary>Gets or sets the Package's requested state (e.g. Present/Repair/Absent/etc.)</summary>
        public RequestState Action { get; set; }
        /// <summary>Holds the boolean settings from the app for saving/loading.</summary>
        public SelectableFeature SelectableFeatureState { get; set; }

        public bool EnableRepair { get; set; }

        public bool EnableUninstall { get; set; }
        #endregion
        #region Parameters
        private Dictionary<String, String> _params;
        /// <summary>
        /// The live dictionary is returned, so changes made by callers change this plan directly.
        /// </summary>
        public Dictionary<String, String> Parameters
        {
            get
            {
                return _params;
            }
        }
        #endregion

        #region _Features
        private Dictionary<String, SELVILINFeaturePlan> _features;
        /// <summary>
        /// Gets the dictionary of features with:
        /// key:    Feature ID
        /// value:  SELVILINFeaturePlan object
        /// </summary>
        public Dictionary<String,SELVILINFeaturePlan> Features
        {
            get
            {
                return _features;
            }
        }
        #endregion
    }
}
