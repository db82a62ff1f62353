using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel
{
    public class CustomizeViewModel : Observable
    {
        private const string InstallFolderVariable = "InstallFolder";
        private const long BytesPerMegabyte = 1024 * 1024;

        private RalraNexViewModel _parentView;
        private SELVILINInstallBundle _model;

        private string _installFolder;
        private List<SelectableFeature> _features;
        private List<SelectableFeature> _allFeatures;

        private ICommand _installCommand;
        private ICommand _backCommand;

        /// <summary>
        /// Reads the install folder from the bundle variable and collects the feature tree. Every
        /// feature's Selected change recomputes the required disk space.
        /// </summary>
        public CustomizeViewModel(RalraNexViewModel parentView)
        {
            _parentView = parentView;
            _model = _parentView.Model;

            _installFolder = _model.Engine.StringVariables.Contains(InstallFolderVariable)
                ? _model.ResolveBurnVariables(_model.Engine.StringVariables[InstallFolderVariable])
                : "";

            _features = new List<SelectableFeature>();
            _allFeatures = new List<SelectableFeature>();
            foreach (SelectableFeature root in _model.Definition.SelectableFeatures.Values)
            {
                CollectFeature(root, false);
            }
            foreach (SelectableFeature feature in _allFeatures)
            {
                feature.PropertyChanged += Feature_PropertyChanged;
            }
            UpdateExclusions();
        }

        public SELVILINInstallBundle Model
        {
            get { return _model; }
        }

        /// <summary>
        /// The folder typed by the user. It is written to the InstallFolder bundle variable only
        /// when the install command runs, so Back leaves the variable as it was.
        /// </summary>
        public string InstallFolder
        {
            get { return _installFolder; }
            set
            {
                _installFolder = value;
                SignalPropertyChanged("InstallFolder");
            }
        }

        /// <summary>
        /// The top-most displayed features: displayed roots, and displayed features whose
        /// ancestors are all hidden. The tree shows each one's Children below it.
        /// </summary>
        public List<SelectableFeature> Features
        {
            get { return _features; }
        }

        /// <summary>
        /// Bytes needed by the bundle with the unselected features left out.
        /// </summary>
        public long RequiredDriveSpace
        {
            get { return _model.ApplicationData.RequiredDriveSpace; }
        }

        public string RequiredDriveSpaceText
        {
            get
            {
                long megabytes = (RequiredDriveSpace + BytesPerMegabyte - 1) / BytesPerMegabyte;
                return string.Format(CultureInfo.CurrentCulture,
                    _model.GetLocalizedString("IDS_Customize_RequiredSpace"), megabytes);
            }
        }

        /// <summary>
        /// Stores the folder in the bundle variable and plans Modify when the bundle is already
        /// installed, Install otherwise; refused while the folder is not a valid install path.
        /// </summary>
        public ICommand InstallCommand
        {
            get
            {
                if (null == _installCommand)
                {
                    _installCommand = new RelayCommand(() =>
                    {
                        _model.Engine.StringVariables[InstallFolderVariable] = InstallFolder;
                        _model.PlanAction(LaunchAction.Modify == _model.InstallAction ? LaunchAction.Modify : LaunchAction.Install);
                    }, () => { return Tools.IsValidInstallPath(InstallFolder); }
                    );
                }

                return _installCommand;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (null == _backCommand)
                {
                    _backCommand = new RelayCommand(() =>
                    {
                        _parentView.StateCancel();
                    }, () => { return _parentView.HasCancelState(); }
                    );
                }

                return _backCommand;
            }
        }

        public string InstallFolderText
        {
            get { return _model.GetLocalizedString("IDS_Customize_InstallFolder"); }
        }

        public string FeaturesText
        {
            get { return _model.GetLocalizedString("IDS_Customize_Features"); }
        }

        public string InstallText
        {
            get
            {
                return _model.GetLocalizedString(LaunchAction.Modify == _model.InstallAction
                    ? "IDS_Customize_Modify" : "IDS_BootStrapper_Install");
            }
        }

        public string BackText
        {
            get { return _model.GetLocalizedString("IDS_BootStrapper_Back"); }
        }

        private void CollectFeature(SelectableFeature feature, bool hasDisplayedAncestor)
        {
            _allFeatures.Add(feature);
            if (feature.Display && !hasDisplayedAncestor)
            {
                _features.Add(feature);
            }
            foreach (SelectableFeature child in feature.Children)
            {
                CollectFeature(child, hasDisplayedAncestor || feature.Display);
            }
        }

        private void Feature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("Selected" == e.PropertyName)
            {
                UpdateExclusions();
            }
        }

        /// <summary>
        /// Excludes what planning leaves out: the package features of each unselected feature,
        /// or its whole package when it names no package features (see PlanPackageBegin).
        /// </summary>
        private void UpdateExclusions()
        {
            BootstrapperApplicationData data = _model.ApplicationData;
            data.ClearAllExclusions();
            foreach (SelectableFeature feature in _allFeatures)
            {
                if (feature.Selected)
                {
                    continue;
                }
                if (0 == feature.PackageFeatures.Count)
                {
                    if (!string.IsNullOrEmpty(feature.PackageId))
                    {
                        data.AddPackageExclusion(feature.PackageId);
                    }
                }
                else
                {
                    foreach (string packageFeature in feature.PackageFeatures)
                    {
                        data.AddFeatureExclusion(packageFeature);
                    }
                }
            }
            SignalPropertyChanged("RequiredDriveSpace");
            SignalPropertyChanged("RequiredDriveSpaceText");
        }
    }
}
