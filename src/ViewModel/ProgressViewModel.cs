using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Win32;

using Intel.SELVILIN.Bootstrapper.UX.Models;

using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel
{
    public class ProgressViewModel : Observable
    {
        RalraNexViewModel _parentView;
        SELVILINInstallBundle _model;

        ProgressModel _progressModel;

        int _progress;
        string _progressMessage;

        string _stepProgressMessage;

        ICommand _cancelCommand;

        public ProgressViewModel(RalraNexViewModel parentView)
        {
            _parentView = parentView;
            _model = _parentView.Model;
            _progressModel = _model.Progress;

            _progressModel.PropertyChanged += new PropertyChangedEventHandler(_progressModel_PropertyChanged);

            Progress = 0;
            ProgressMessage = "";
            StepProgressMessage = "";

            SystemEvents.UserPreferenceChanging += new UserPreferenceChangingEventHandler(HandleUserPreferenceChange);
        }

        ~ProgressViewModel()
        {
            SystemEvents.UserPreferenceChanging -= new UserPreferenceChangingEventHandler(HandleUserPreferenceChange);
        }

        public SELVILINInstallBundle Model
        {
            get { return _model; }
        }

        public bool DesignModeOnly
        {
            get
            {
                #if DEBUG
                return false;
                #else
                return false;
                #endif
            }
        }

        public ProgressModel ProgressModel
        {
            get { return _progressModel; }
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                SignalPropertyChanged("Progress");
            }
        }

        public string ProgressContextMessage
        {
            get
            {
                switch (_model.InstallAction)
                {
                    case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install:
                        if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MajorUpgrade == _model.UpgradeAction ||
                            Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MinorUpdate == _model.UpgradeAction)
                        {
                            return _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_Progress_Context_Upgrade"));
                        }
                        else
                        {
                            return _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_Progress_Context_Install"));
                        }
                    case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Modify:
                        return _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_Progress_Context_Update"));
                    case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Repair:
                        return _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_Progress_Context_Repair"));
                    case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall:
                        return _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_Progress_Context_Uninstall"));
                    default:
                        return "";
                }
            }
        }

        public string ProgressMessage
        {
            get { return _progressMessage; }
            set
            {
                _progressMessage = value;
                SignalPropertyChanged("ProgressMessage");
            }
        }

        public string StepProgressMessage
        {
            get { return _stepProgressMessage; }
            set
            {
                _stepProgressMessage = value;
                SignalPropertyChanged("StepProgressMessage");
            }
        }

        public string CancelText
        {
            get
            {
                return _model.GetLocalizedString("IDS_BootStrapper_Cancel");
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (null == _cancelCommand)
                {
                    _cancelCommand = new RelayCommand(() =>
                    {
                        Cancel();
                    }
                    ,() => { return _progressModel.State != ProgressModelState.Cancelling; }
                    );
                }

                return _cancelCommand;
            }
        }

        private void _progressModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Progress" ||
                e.PropertyName == "StepProgress" ||
                e.PropertyName == "ProgressMessage" ||
                e.PropertyName == "StepProgressMessage"
                )
            {
                HandleProgressModelPropertyChange();
            }
        }

        public void HandleUserPreferenceChange(object sender, UserPreferenceChangingEventArgs e)
        {
            if (UserPreferenceCategory.Locale == e.Category)
            {
                SignalPropertyChanged("CancelText");
            }
        }

        public void HandleProgressModelPropertyChange()
        {
            Progress = _progressModel.Progress;
            ProgressMessage = _progressModel.ProgressMessage;
            StepProgressMessage = _progressModel.StepProgressMessage;
        }

        private void Cancel()
        {
            MessageBoxResult result;

            lock(this)
            {
            result = ShowConfirmCancelDialog();
            if (MessageBoxResult.Yes == result)
            {
                _progressModel.Cancel();
            }
            }
        }

        public MessageBoxResult ShowConfirmCancelDialog()
        {
            return MessageBox.Show(
                _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_Progress_CancelConfirm")),
                _model.ProductName,
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No,
                WxlLocalization.MessageBoxFlow);
        }
    }
}
