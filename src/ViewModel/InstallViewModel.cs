using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel
{
    public class InstallViewModel : Observable
    {
        private RalraNexViewModel _parentView;
        private SELVILINInstallBundle _model;

        private ICommand _installCommand;
        private ICommand _customizeCommand;

        public InstallViewModel(RalraNexViewModel parentView)
        {
            _parentView = parentView;
            _model = _parentView.Model;
        }

        public SELVILINInstallBundle Model
        {
            get { return _model; }
        }

        /// <summary>
        /// The window's view model; the EULA check box binds to its IsEulaAccepted, which keeps
        /// the acceptance when this screen is rebuilt after coming back from Customize.
        /// </summary>
        public RalraNexViewModel ParentView
        {
            get { return _parentView; }
        }

        public ICommand LicenseCommand
        {
            get { return _parentView.LicenseCommand; }
        }

        /// <summary>
        /// Plans an install; it can run only once the license terms are accepted.
        /// </summary>
        public ICommand InstallCommand
        {
            get
            {
                if (null == _installCommand)
                {
                    _installCommand = new RelayCommand(() =>
                    {
                        _model.PlanAction(LaunchAction.Install);
                    }, () => { return _parentView.IsEulaAccepted; }
                    );
                }

                return _installCommand;
            }
        }

        /// <summary>
        /// Opens the Customize screen, which can start the install too, so it also waits for
        /// the license terms to be accepted.
        /// </summary>
        public ICommand CustomizeCommand
        {
            get
            {
                if (null == _customizeCommand)
                {
                    _customizeCommand = new RelayCommand(() =>
                    {
                        _parentView.Customize();
                    }, () => { return _parentView.IsEulaAccepted; }
                    );
                }

                return _customizeCommand;
            }
        }

        public string TitleText
        {
            get { return _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_Install_Title")); }
        }

        public string DescriptionText
        {
            get { return _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_Install_Description")); }
        }

        public string InstallText
        {
            get { return _model.GetLocalizedString("IDS_BootStrapper_Install"); }
        }

        public string CustomizeText
        {
            get { return _model.GetLocalizedString("IDS_BootStrapper_Customize"); }
        }
    }
}
