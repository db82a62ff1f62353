/*
 * Backs the screen that confirms removal of the bundle. Its Uninstall command plans
 * LaunchAction.Uninstall on the model and passes no can-execute delegate. Back goes through the
 * window's StateCancel and is enabled only while HasCancelState returns true. Both commands are
 * created on first read and cached in their fields. The texts are looked up in the model's
 * localized strings on every get.
 */
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel
{
    public class UninstallViewModel : Observable
    {
        private RalraNexViewModel _parentView;
        private SELVILINInstallBundle _model;

        private ICommand _uninstallCommand;
        private ICommand _backCommand;

        public UninstallViewModel(RalraNexViewModel parentView)
        {
            _parentView = parentView;
            _model = _parentView.Model;
        }

        public SELVILINInstallBundle Model
        {
            get { return _model; }
        }

        public ICommand UninstallCommand
        {
            get
            {
                if (null == _uninstallCommand)
                {
                    _uninstallCommand = new RelayCommand(() =>
                    {
                        // This command only asks the model to plan the uninstall; nothing else
                        // happens on this screen.
                        _model.PlanAction(LaunchAction.Uninstall);
                    });
                }

                return _uninstallCommand;
            }
        }

        /// <summary>
        /// Returns to the screen this one was entered from; disabled when there is none, for
        /// example when setup was started with /uninstall.
        /// </summary>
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

        public string DescriptionText
        {
            // Only the description is passed through ResolveBurnVariables; the two button labels
            // are used exactly as localized.
            get { return _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_Uninstall_Description")); }
        }

        public string UninstallText
        {
            get { return _model.GetLocalizedString("IDS_BootStrapper_Uninstall"); }
        }

        public string BackText
        {
            // Uses the same string id as the Customize screen's Back button.
            get { return _model.GetLocalizedString("IDS_BootStrapper_Back"); }
        }
    }
}
