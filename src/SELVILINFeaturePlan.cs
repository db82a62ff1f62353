using System;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// Per-feature planning record, keyed by feature ID in SELVILINPackagePlan.Features.
    /// </summary>
    public class SELVILINFeaturePlan
    {
        public SELVILINFeaturePlan()
        {
        }

        /// <summary>Gets or sets the name of the feature as noted in the bundle XML.</summary>
        public String Name { get; set; }

        /// <summary>Gets or sets the feature's recommended action to perform</summary>
        public FeatureAction Action { get; set; }
        /// <summary>Gets or sets the feature's current installation state.</summary>
        public FeatureState State { get; set; }

        /// <summary>Holds the boolean settings from the app for saving/loading.</summary>
        public SelectableFeature SelectableFeatureState { get; set; }
    }
}
