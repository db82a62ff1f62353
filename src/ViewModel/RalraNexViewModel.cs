/*
 * Drives the installer window's page flow by mapping the install bundle model's state and launch
 * action onto screen states, each backed by its own child view model. Model property changes reach
 * HandleModelStateChange, which picks a target state and calls TransitionState. TransitionState
 * checks that the previous state is an allowed source, drops the old child view model, builds the
 * new one and may push a return state that StateCancel later pops. Requests made before
 * EnableUIPanels is called are held and replayed then. Two dispatcher timers run the reboot prompt
 * and close the window once a reboot is accepted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.Bootstrapper.UX.Views;
using Intel.SELVILIN.MVVM;
using System.IO;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel
{
    public class RalraNexViewModel : Observable
    {
        private LoggerViewModel m_Logger;

        /// <summary>
        /// Target state recorded while UI panels are disabled. Each early request overwrites the
        /// previous one, so only the latest is replayed, and None means nothing is pending.
        /// </summary>
        private BootstrapperViewModelState _requestedState;
        private BootstrapperViewModelState _state;

        /// <summary>
        /// Return states for StateCancel. Entering Customize or Progress from a page, Uninstall
        /// from Modify, or Notification from any state pushes the state being left. Other
        /// transitions never pop, so entries can outlive the screen they were pushed for.
        /// </summary>
        private Stack<BootstrapperViewModelState> _cancelStateStack;

        private bool _isIdle;
        /// <summary>
        /// Set only by EnableUIPanels. Until then TransitionState just stores the request, and
        /// _state keeps its current value.
        /// </summary>
        private bool _uiPanelsEnabled;

        private SELVILINInstallBundle _model;
        private bool _isEulaAccepted;

        private ICommand _closeCommand;
        private ICommand _minimizeCommand;
        private ICommand _licenseCommand;
        private ICommand _userGuideCommand;
        private ICommand _releaseNotesCommand;

        /// <summary>
        /// Started only after the user accepts a reboot. It ticks every second until the model
        /// reaches Finalize, then closes the window.
        /// </summary>
        private DispatcherTimer _rebootAcceptedPollTimer;
        /// <summary>
        /// Started when the model raises RebootDialogRequired and stopped on its first tick. As a
        /// result the reboot prompt runs once, from a dispatcher tick and not from inside the
        /// property-changed callback.
        /// </summary>
        private DispatcherTimer _rebootDialogPollTimer;

        private ModifyViewModel _modifyViewModel;
        private UninstallViewModel _uninstallViewModel;
        private InstallViewModel _installViewModel;
        private CustomizeViewModel _customizeViewModel;
        private ProgressViewModel _progressViewModel;
        private FinalizeViewModel _finalizeViewModel;
        private NotificationPopupViewModel _notificationViewModel;

        public RalraNexViewModel(SELVILINInstallBundle bundleData)
        {
            _uiPanelsEnabled = false;
            _model = bundleData;
            m_Logger = new LoggerViewModel(bundleData);

            _state = BootstrapperViewModelState.Initializing;
            _requestedState = BootstrapperViewModelState.None;
            _isIdle = false;
            _isEulaAccepted = false;
            _cancelStateStack = new Stack<BootstrapperViewModelState>();

            // Model changes drive every state transition. The SystemEvents handler lets localized
            // text refresh when the user changes locale.
            _model.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_model_PropertyChanged);
            SystemEvents.UserPreferenceChanging += new UserPreferenceChangingEventHandler(HandleUserPreferenceChange);

            // If the model has already left Initializing, the mapping runs now. Because panels are
            // still disabled, this only stores the target in _requestedState.
            if (InstallBundleState.Initializing != _model.State)
            {
                HandleModelStateChange();
            }

            // Both timers start out stopped. Only the reboot flow in _model_PropertyChanged and
            // the dialog tick ever starts them.
            _rebootAcceptedPollTimer = new DispatcherTimer();
            _rebootAcceptedPollTimer.Tick += new EventHandler(_rebootAcceptedPollTimer_Tick);
            _rebootAcceptedPollTimer.Interval = new TimeSpan(0, 0, 1);    // Check Every Second

            _rebootDialogPollTimer = new DispatcherTimer();
            _rebootDialogPollTimer.Tick += new EventHandler(_rebootDialogPollTimer_Tick);
            _rebootDialogPollTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);   // Check Almost Every Update
        }

        /// <summary>
        /// Removes the handler that the constructor attached to the static SystemEvents event.
        /// </summary>
        ~RalraNexViewModel()
        {
            SystemEvents.UserPreferenceChanging -= new UserPreferenceChangingEventHandler(HandleUserPreferenceChange);
        }

        /// <summary>
        /// Plain flag that raises no change notification, so a binding to it won't see later
        /// updates.
        /// </summary>
        public bool IsIdle
        {
            get { return _isIdle; }
            set { _isIdle = value; }
        }

        public bool IsEulaAccepted
        {
            get { return _isEulaAccepted; }
            set
            {
                _isEulaAccepted = value;
                SignalPropertyChanged("IsEulaAccepted");
            }
        }

        private bool _needInstallCU = true;

        /// <summary>
        /// False when the registry product name says Windows 10. True otherwise, including when the
        /// registry lookup fails.
        /// </summary>
        public bool NeedInstallCU
        {
            get
            {
                if(IsWindows10())
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Reads ProductName under HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion and tests its
        /// prefix. For example, "Windows 10 Pro" gives true and "Windows 8.1 Pro" gives false. A
        /// missing key or value causes a null dereference inside the try, which is logged and
        /// reported as false.
        /// </summary>
        private bool IsWindows10()
        {
            try
            {
                RegistryKey localMachineRegistryKey = Microsoft.Win32.Registry.LocalMachine;
                using (RegistryKey registryKey = localMachineRegistryKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    string productName = (string)registryKey.GetValue("ProductName");

                    return productName.StartsWith("Windows 10");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception occurred while trying to write/read to registry! Additional details: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The setter goes through TransitionState, so setting State runs the same checks and view
        /// model swaps as a model-driven change. It may also only be queued if panels are still
        /// disabled.
        /// </summary>
        public BootstrapperViewModelState State
        {
            get { return _state; }
            set
            {
                if (value != _state)
                {
                    TransitionState(_state, value);
                }
            }
        }

        public string ProductName
        {
            get { return _model.ProductName; }
        }

        public string Version
        {
            get { return "v" + _model.Version.ToString(4); }
        }

        public string WindowTitle
        {
            get { return Model.Title; }
        }

        /// <summary>
        /// Looks up the bundle description for the current locale and then expands any Burn
        /// variables it contains.
        /// </summary>
        public string ProductDescription
        {
            get { return Model.ResolveBurnVariables(WxlLocalization.GetString("IDS_BUNDLE_DESC")); }
        }

        public SELVILINInstallBundle Model
        {
            get { return _model; }
        }

        /// <summary>
        /// Each child view model setter raises a change notification only when the instance
        /// actually changes. TransitionState sets the outgoing instance to null and assigns a
        /// freshly built one, so the views can swap pages by watching these properties.
        /// </summary>
        public ModifyViewModel ModifyViewModel
        {
            get { return _modifyViewModel; }
            private set
            {
                if (value != _modifyViewModel)
                {
                    _modifyViewModel = value;
                    SignalPropertyChanged("ModifyViewModel");
                }
            }
        }

        public UninstallViewModel UninstallViewModel
        {
            get { return _uninstallViewModel; }
            private set
            {
                if (value != _uninstallViewModel)
                {
                    _uninstallViewModel = value;
                    SignalPropertyChanged("UninstallViewModel");
                }
            }
        }

        public InstallViewModel InstallViewModel
        {
            get { return _installViewModel; }
            private set
            {
                if (value != _installViewModel)
                {
                    _installViewModel = value;
                    SignalPropertyChanged("InstallViewModel");
                }
            }
        }

        public CustomizeViewModel CustomizeViewModel
        {
            get { return _customizeViewModel; }
            private set
            {
                if (value != _customizeViewModel)
                {
                    _customizeViewModel = value;
                    SignalPropertyChanged("CustomizeViewModel");
                }
            }
        }

        /// <summary>
        /// Before replacing the instance, this detaches the outgoing ProgressViewModel's locale
        /// handler from the static SystemEvents event, which that view model attached in its own
        /// constructor. Without this, the static event would keep the old instance alive and keep
        /// calling it.
        /// </summary>
        public ProgressViewModel ProgressViewModel
        {
            get { return _progressViewModel; }
            private set
            {
                if (value != _progressViewModel)
                {
                    if (_progressViewModel != null)
                    {
                        SystemEvents.UserPreferenceChanging -= _progressViewModel.HandleUserPreferenceChange;
                    }
                    _progressViewModel = value;
                    SignalPropertyChanged("ProgressViewModel");
                }
            }
        }

        public FinalizeViewModel FinalizeViewModel
        {
            get { return _finalizeViewModel; }
            private set
            {
                if (value != _finalizeViewModel)
                {
                    _finalizeViewModel = value;
                    SignalPropertyChanged("FinalizeViewModel");
                }
            }
        }

        public NotificationPopupViewModel NotificationPopupViewModel
        {
            get { return _notificationViewModel; }
            private set
            {
                if (value != _notificationViewModel)
                {
                    _notificationViewModel = value;
                    SignalPropertyChanged("NotificationPopupViewModel");
                }
            }
        }

        /// <summary>
        /// Inverse of the model flag. _model_PropertyChanged re-raises it whenever
        /// WaitingOnCriticalDialog changes, so bindings stay current.
        /// </summary>
        public bool NotWaitingOnCriticalDialog
        {
            get { return !Model.WaitingOnCriticalDialog; }
        }

        /// <summary>
        /// Each command is created on first access and cached, so every binding gets the same
        /// RelayCommand instance.
        /// </summary>
        public ICommand MinimizeCommand
        {
            get
            {
                if (null == _minimizeCommand)
                {
                    _minimizeCommand = new RelayCommand(() =>
                    {
                        _model.Bootstrapper.View.WindowState = WindowState.Minimized;
                    });
                }

                return _minimizeCommand;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (null == _closeCommand)
                {
                    _closeCommand = new RelayCommand(() =>
                    {
                        Close();
                    });
                }

                return _closeCommand;
            }
        }

        /// <summary>
        /// If the model is not applying, the window closes right away. While applying, closing asks
        /// the user to confirm a cancel instead, and does nothing if a cancel is already in
        /// progress.
        /// </summary>
        private void Close()
        {
            if (Model.State != InstallBundleState.Applying)
            {
                try
                {
                    // Any exception from closing the view is swallowed, so the close command never
                    // throws into the caller.
                    Model.Bootstrapper.View.Close();
                }
                catch (Exception) { }
            }
            else if (this.ProgressViewModel.ProgressModel.State != ProgressModelState.Cancelling)
            {
                // Uses the same confirmation dialog as the progress page's own Cancel button. Only
                // a Yes answer cancels the progress model.
                MessageBoxResult result = _progressViewModel.ShowConfirmCancelDialog();

                if (MessageBoxResult.Yes == result && _progressViewModel != null)
                {
                    _progressViewModel.ProgressModel.Cancel();
                }
            }
        }

        public ICommand LicenseCommand
        {
            get
            {
                if (null == _licenseCommand)
                {
                    _licenseCommand = new RelayCommand(() =>
                    {
                        ShowEula();
                    });
                }

                return _licenseCommand;
            }
        }

        public ICommand UserGuideCommand
        {
            get
            {
                if (null == _userGuideCommand)
                {
                    _userGuideCommand = new RelayCommand(() =>
                    {
                        // Can execute only when both document paths exist. The release notes
                        // command below uses the same rule.
                        ShowUserGuide();
                    }, () => { return DocLinksEnabled(); }
                    );
                }

                return _userGuideCommand;
            }
        }

        public ICommand ReleaseNotesCommand
        {
            get
            {
                if (null == _releaseNotesCommand)
                {
                    _releaseNotesCommand = new RelayCommand(() =>
                    {
                        ShowReleaseNotes();
                    }, () => { return DocLinksEnabled(); }
                    );
                }

                return _releaseNotesCommand;
            }
        }



        /// <summary>
        /// Three model properties trigger a remap to a screen state. The two flags below instead
        /// raise the derived binding or start the reboot prompt.
        /// </summary>
        private void _model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State" ||
                e.PropertyName == "InstallAction" ||
                e.PropertyName == "ApplyPhase")
            {
                HandleModelStateChange();
            }
            if (e.PropertyName == "WaitingOnCriticalDialog")
            {
                SignalPropertyChanged("NotWaitingOnCriticalDialog");
            }
            if (e.PropertyName == "RebootDialogRequired" )
            {
                _rebootDialogPollTimer.Start();
            }
        }

        /// <summary>
        /// Waits for two conditions together, because RebootAccepted can be set before the model
        /// reaches Finalize. Close in Finalize state takes the direct close path, since the model
        /// is no longer applying.
        /// </summary>
        private void _rebootAcceptedPollTimer_Tick(object sender, EventArgs e)
        {
            if (Model.RebootAccepted && InstallBundleState.Finalize == Model.State)
            {
                _rebootAcceptedPollTimer.Stop();
                Close();
            }
        }

        private void _rebootDialogPollTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick one-shot, even though the modal box below keeps the
            // dispatcher processing messages.
            _rebootDialogPollTimer.Stop();
            if ( Model.RebootRequired )
            {
                MessageBoxResult result = MessageBoxResult.No;
                lock(this)
                {
                // Modal to the installer window, with Yes as the default button. The lock
                // serializes this with the other lock(this) blocks in this class.
                result = MessageBox.Show(
                    (Window)Model.Bootstrapper.View,
                    Model.ResolveBurnVariables(Model.GetLocalizedString("IDS_ConfirmReboot")),
                    ProductName,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.Yes,
                    WxlLocalization.MessageBoxFlow);
                }

                if (MessageBoxResult.Yes == result)
                {
                    // Records the choice on the model. Polling then starts so the window closes
                    // once the model reaches Finalize.
                    Model.RebootAccepted = true;
                    _rebootAcceptedPollTimer.Start();
                }
                else
                {
                    Model.RebootAccepted = false;
                }
            }
        }

        /// <summary>
        /// Only locale changes matter here. Raising ProductName makes bindings read the name again.
        /// </summary>
        public void HandleUserPreferenceChange(object sender, UserPreferenceChangingEventArgs e)
        {
            if (UserPreferenceCategory.Locale == e.Category)
            {
                SignalPropertyChanged("ProductName");
            }
        }

        /// <summary>
        /// Opens the gate that TransitionState checks, then replays any transition requested while
        /// the gate was closed. For example, if the model went Idle with Install during startup,
        /// _requestedState is Install, and that transition is attempted now from the current State.
        /// </summary>
        public void EnableUIPanels()
        {
            _uiPanelsEnabled = true;
            BootstrapperViewModelState currentState = State;

            if (BootstrapperViewModelState.None != _requestedState)
            {
                if (currentState != _requestedState)
                {
                    TransitionState(currentState, _requestedState);
                }
            }
        }

        //Translates the state from the internal bootstrapper model into the viewmodel
        public void HandleModelStateChange()
        {
            // Both variables start at the current State. An Idle action not listed below, such as
            // Repair, or any unlisted model state therefore leaves newState unchanged, and no
            // transition happens.
            BootstrapperViewModelState currentState = State;
            BootstrapperViewModelState newState = State;

            switch (_model.State)
            {
                case InstallBundleState.Initializing:
                    newState = BootstrapperViewModelState.Initializing;
                    break;
                case InstallBundleState.Idle:
                    switch (_model.InstallAction)
                    {
                        case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install:
                            newState = BootstrapperViewModelState.Install;
                            break;
                        case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Modify:
                            newState = BootstrapperViewModelState.Modify;
                            break;
                        case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall:
                            newState = BootstrapperViewModelState.Uninstall;
                            break;
                    }
                    break;
                case InstallBundleState.Applying:
                    newState = BootstrapperViewModelState.Progress;
                    break;
                case InstallBundleState.Notification:
                    newState = BootstrapperViewModelState.Notification;
                    break;
                case InstallBundleState.Finalize:
                    newState = BootstrapperViewModelState.Finalize;
                    break;
            }

            if (currentState != newState)
            {
                TransitionState(currentState, newState);
            }
        }

        /// <summary>
        /// Each target state allows only certain source states and throws InvalidOperationException
        /// for any other. The method clears the source's child view model where listed, pushes a
        /// return state for cancellable moves, builds the target's view model and only then updates
        /// _state.
        /// </summary>
        public void TransitionState(BootstrapperViewModelState currentState, BootstrapperViewModelState newState)
        {
            // This is a safeguard to make sure we aren't trying to display UI
            // until wix initialization has completed.
            if (!_uiPanelsEnabled)
            {
                _requestedState = newState;
                return;
            }

            // Moving to the current state does nothing, so no duplicate view model is built and
            // nothing is pushed twice.
            if (currentState == newState)   { return; }

            switch (newState)
            {
                // Initializing is only a starting state, so any move back into it is rejected.
                case BootstrapperViewModelState.Initializing:
                    throw new InvalidOperationException("Invalid State Transition: " + currentState.ToString() + " to " + newState.ToString());

                // Install is reached by returning from Progress, Customize or Notification, and
                // nothing is pushed here. For example, a cancel from Customize pops Install and
                // arrives at this case.
                case BootstrapperViewModelState.Install:
                    switch (currentState)
                    {
                        case BootstrapperViewModelState.Progress:
                            this.ProgressViewModel = null;
                            break;
                        case BootstrapperViewModelState.Customize:
                            this.CustomizeViewModel = null;
                            break;
                        case BootstrapperViewModelState.Notification:
                            this.NotificationPopupViewModel = null;
                            break;
                        default:
                            throw new InvalidOperationException("Invalid State Transition: " + currentState.ToString() + " to " + newState.ToString());
                    }
                    this.InstallViewModel = new InstallViewModel(this);
                    break;

                case BootstrapperViewModelState.Modify:
                    switch (currentState)
                    {
                        case BootstrapperViewModelState.Uninstall:
                            this.UninstallViewModel = null;
                            break;
                        case BootstrapperViewModelState.Progress:
                            this.ProgressViewModel = null;
                            break;
                        case BootstrapperViewModelState.Customize:
                            this.CustomizeViewModel = null;
                            break;
                        case BootstrapperViewModelState.Notification:
                            this.NotificationPopupViewModel = null;
                            break;
                        default:
                            throw new InvalidOperationException("Invalid State Transition: " + currentState.ToString() + " to " + newState.ToString());
                    }
                    this.ModifyViewModel = new ModifyViewModel(this);
                    break;

                // Only a move from Modify pushes a return state, so StateCancel from Uninstall can
                // go back to Modify.
                case BootstrapperViewModelState.Uninstall:
                    switch (currentState)
                    {
                        case BootstrapperViewModelState.Modify:
                            _cancelStateStack.Push(BootstrapperViewModelState.Modify);
                            this.ModifyViewModel = null;
                            break;
                        case BootstrapperViewModelState.Progress:
                            this.ProgressViewModel = null;
                            break;
                        case BootstrapperViewModelState.Notification:
                            this.NotificationPopupViewModel = null;
                            break;
                        default:
                            throw new InvalidOperationException("Invalid State Transition: " + currentState.ToString() + " to " + newState.ToString());
                    }
                    this.UninstallViewModel = new UninstallViewModel(this);
                    break;

                // Moves from a page into Progress push that page, so a cancelled apply can return
                // to it. The move from Notification does not push.
                case BootstrapperViewModelState.Progress:
                    switch (currentState)
                    {
                        case BootstrapperViewModelState.Install:
                            _cancelStateStack.Push(BootstrapperViewModelState.Install);
                            this.InstallViewModel = null;
                            break;
                        case BootstrapperViewModelState.Modify:
                            _cancelStateStack.Push(BootstrapperViewModelState.Modify);
                            this.ModifyViewModel = null;
                            break;
                        case BootstrapperViewModelState.Uninstall:
                            _cancelStateStack.Push(BootstrapperViewModelState.Uninstall);
                            this.UninstallViewModel = null;
                            break;
                        case BootstrapperViewModelState.Customize:
                            _cancelStateStack.Push(BootstrapperViewModelState.Customize);
                            this.CustomizeViewModel = null;
                            break;
                        case BootstrapperViewModelState.Notification:
                            this.NotificationPopupViewModel = null;
                            break;
                        default:
                            throw new InvalidOperationException("Invalid State Transition: " + currentState.ToString() + " to " + newState.ToString());
                    }
                    this.ProgressViewModel = new ProgressViewModel(this);
                    break;

                case BootstrapperViewModelState.Customize:
                    switch (currentState)
                    {
                        case BootstrapperViewModelState.Install:
                            _cancelStateStack.Push(BootstrapperViewModelState.Install);
                            this.InstallViewModel = null;
                            break;
                        case BootstrapperViewModelState.Modify:
                            _cancelStateStack.Push(BootstrapperViewModelState.Modify);
                            this.ModifyViewModel = null;
                            break;
                        case BootstrapperViewModelState.Progress:
                            this.ProgressViewModel = null;
                            break;
                        case BootstrapperViewModelState.Notification:
                            this.NotificationPopupViewModel = null;
                            break;
                        default:
                            throw new InvalidOperationException("Invalid State Transition: " + currentState.ToString() + " to " + newState.ToString());
                    }
                    this.CustomizeViewModel = new CustomizeViewModel(this);
                    break;

                // Any source state is pushed. The source's child view model is not cleared, so it
                // stays alive under the popup, and the later move out of Notification clears only
                // NotificationPopupViewModel.
                case BootstrapperViewModelState.Notification:
                    switch (currentState)
                    {
                        case BootstrapperViewModelState.Initializing:
                            _cancelStateStack.Push(BootstrapperViewModelState.Initializing);
                            break;
                        case BootstrapperViewModelState.Install:
                            _cancelStateStack.Push(BootstrapperViewModelState.Install);
                            break;
                        case BootstrapperViewModelState.Modify:
                            _cancelStateStack.Push(BootstrapperViewModelState.Modify);
                            break;
                        case BootstrapperViewModelState.Uninstall:
                            _cancelStateStack.Push(BootstrapperViewModelState.Uninstall);
                            break;
                        case BootstrapperViewModelState.Progress:
                            _cancelStateStack.Push(BootstrapperViewModelState.Progress);
                            break;
                        case BootstrapperViewModelState.Customize:
                            _cancelStateStack.Push(BootstrapperViewModelState.Customize);
                            break;
                        case BootstrapperViewModelState.Finalize:
                            _cancelStateStack.Push(BootstrapperViewModelState.Finalize);
                            break;
                        default:
                            throw new InvalidOperationException("Invalid State Transition: " + currentState.ToString() + " to " + newState.ToString());
                    }

                    this.NotificationPopupViewModel = new NotificationPopupViewModel(this);
                    break;

                // Finalize accepts only Progress, Initializing or Notification as its source.
                case BootstrapperViewModelState.Finalize:
                    switch (currentState)
                    {
                        case BootstrapperViewModelState.Progress:
                            this.ProgressViewModel = null;
                            break;
                        case BootstrapperViewModelState.Initializing:
                            break;
                        case BootstrapperViewModelState.Notification:
                            this.NotificationPopupViewModel = null;
                            break;
                        default:
                            throw new InvalidOperationException("Invalid State Transition: " + currentState.ToString() + " to " + newState.ToString());
                    }
                    // With a passive display, no finalize page is built. The close command runs
                    // synchronously through RalraNex.Dispatcher at Send priority, ahead of other
                    // queued dispatcher work.
                    if (Display.Passive == Model.Display)
                    {
                        RalraNex.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() => {
                            CloseCommand.Execute(this);
                        }));
                    }
                    else
                    {
                        this.FinalizeViewModel = new FinalizeViewModel(this);
                    }
                    break;
            }
            // _state changes last, so code running in the child view model constructors above
            // still sees the previous State.
            _state = newState;
            SignalPropertyChanged("State");
        }

        /// <summary>
        /// Loads the file as RTF into a Windows Forms RichTextBox and shows only its plain text in
        /// a message box. Any failure, such as a missing file or invalid RTF, is logged and
        /// reported with the localized link-failed warning.
        /// </summary>
        public void PopUpStart(String doc)
        {
            try
            {
                using (System.Windows.Forms.RichTextBox rtBox = new System.Windows.Forms.RichTextBox())
                {
                    rtBox.Rtf = File.ReadAllText(doc);

                    System.Windows.Forms.MessageBox.Show(rtBox.Text);
                }
            }
            catch (Exception ex)
            {
                lock (this)
                {
                    _model.Engine.Log(LogLevel.Error, "Exception in ShellExStart: " + ex.Message);
                    MessageBox.Show(
                        _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_LinkFailed")),
                        ProductName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.No,
                        WxlLocalization.MessageBoxFlow);
                }
            }
        }

        /// <summary>
        /// Opens the document through the shell's "open" verb, so it launches in whatever
        /// application the system associates with it. A failure is logged and shown as the
        /// localized link-failed warning.
        /// </summary>
        public void ShellExStart(String doc)
        {
            try
            {
                Process.Start(new ProcessStartInfo()
                {
                    FileName = doc,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
            catch (Exception ex)
            {
                lock (this)
                {
                    _model.Engine.Log(LogLevel.Error, "Exception in ShellExStart: " + ex.Message);
                    MessageBox.Show(
                        _model.ResolveBurnVariables(_model.GetLocalizedString("IDS_LinkFailed")),
                        ProductName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.No,
                        WxlLocalization.MessageBoxFlow);
                }
            }
        }

        /// <summary>
        /// Requires both paths, so the user guide and release notes commands are enabled or
        /// disabled together.
        /// </summary>
        public bool DocLinksEnabled()
        {
            return (_model.BundlePaths.ReleaseNotesPath != null && _model.BundlePaths.UserGuidePath != null);
        }

        /// <summary>
        /// Logs the current locale and the license path, then shows the license view as a modal
        /// dialog, blocking until the user closes it.
        /// </summary>
        public void ShowEula()
        {
            var eulaPath = _model.BundlePaths.EulaPath;

            Model.Engine.Log(LogLevel.Standard, "ShowEula [" + WxlLocalization.Locale + "]: " + eulaPath);
            LicenseView licenseView = new LicenseView(eulaPath);
            licenseView.ShowDialog();
        }

        /// <summary>
        /// Does nothing when no release notes path is set. The user guide method below follows the
        /// same pattern.
        /// </summary>
        public void ShowReleaseNotes()
        {
            var releaseNotesPath = _model.BundlePaths.ReleaseNotesPath;

            if (null != releaseNotesPath)
            {
                ShellExStart(releaseNotesPath);
            }
        }

        public void ShowUserGuide()
        {
            var userGuidePath = _model.BundlePaths.UserGuidePath;

            if (null != userGuidePath)
            {
                ShellExStart(userGuidePath);
            }
        }

        /// <summary>
        /// Goes through the normal transition checks. From Install or Modify, this pushes that page
        /// so a cancel can return to it.
        /// </summary>
        public void Customize()
        {
            TransitionState(State, BootstrapperViewModelState.Customize);
        }

        /// <summary>
        /// Pops the most recent return state and transitions to it. For example, Install then
        /// Customize pushes Install, and StateCancel pops it and rebuilds InstallViewModel. An
        /// empty stack or a disallowed transition both raise InvalidOperationException, which is
        /// rethrown with a message naming the current state.
        /// </summary>
        public void StateCancel()
        {
            try
            {
                BootstrapperViewModelState resultState = _cancelStateStack.Pop();
                TransitionState(State, resultState);
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException("Invalid State Transition: Cancel from " + State.ToString());
            }
        }

        /// <summary>
        /// Lets callers check first, because StateCancel throws on an empty stack.
        /// </summary>
        public bool HasCancelState()
        {
            return _cancelStateStack.Count > 0;
        }
    }
}
