/*
 * Backs the maintenance screen for a bundle that is already installed. Repair plans at once
 * through the model. Change hands over to the window's Customize screen. Uninstall only moves the
 * window to its Uninstall state. Each command is built on first read and cached in its field, so
 * every binding gets the same instance. None of them passes a can-execute delegate, unlike the
 * Back commands of the Customize and Uninstall screens.
 */
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel
{
    public class ModifyViewModel : Observable
    {
        private RalraNexViewModel _parentView;
        private SELVILINInstallBundle _model;

        private ICommand _repairCommand;
        private ICommand _changeCommand;
        private ICommand _uninstallCommand;

        public ModifyViewModel(RalraNexViewModel parentView)
        {
            _parentView = parentView;
            _model = _parentView.Model;
        }

        public SELVILINInstallBundle Model
        {
            get { return _model; }
        }

        public ICommand RepairCommand
        {
            get
            {
                if (null == _repairCommand)
                {
                    _repairCommand = new RelayCommand(() =>
                    {
                        // Repair goes straight to PlanAction, with no confirmation screen in
                        // between, unlike Uninstall.
                        _model.PlanAction(LaunchAction.Repair);
                    });
                }

                return _repairCommand;
            }
        }

        /// <summary>
        /// Opens the Customize screen, whose install command plans a Modify.
        /// </summary>
        public ICommand ChangeCommand
        {
            get
            {
                if (null == _changeCommand)
                {
                    _changeCommand = new RelayCommand(() =>
                    {
                        _parentView.Customize();
                    });
                }

                return _changeCommand;
            }
        }

        /// <summary>
        /// Goes to the Uninstall screen; nothing is removed until it is confirmed there.
        /// </summary>
        public ICommand UninstallCommand
        {
            get
            {
                if (null == _uninstallCommand)
                {
                    _uninstallCommand = new RelayCommand(() =>
                    {
                        // Only the window state changes here; this screen does not plan anything
                        // for uninstall.
                        _parentView.State = BootstrapperViewModelState.Uninstall;
                    });
                }

                return _uninstallCommand;
            }
        }

        public string DescriptionText
        {
            // Only the description goes through ResolveBurnVariables; the three button labels
            // below are returned just as localized.
            get { return _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_Modify_Description")); }
        }

        public string RepairText
        {
            get { return _model.GetLocalizedString("IDS_Modify_Repair"); }
        }

        public string ChangeText
        {
            get { return _model.GetLocalizedString("IDS_Modify_Change"); }
        }

        public string UninstallText
        {
            // Shares its string id with the Uninstall screen's confirm button, so both buttons
            // show the same label.
            get { return _model.GetLocalizedString("IDS_BootStrapper_Uninstall"); }
        }
    }
}
