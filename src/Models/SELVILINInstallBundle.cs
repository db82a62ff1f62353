/*
 * Drives one bundle run from the engine's callbacks. The constructor loads the definition and
 * pushes its variables into the engine, and Detect starts detection. DetectComplete either blocks
 * with a message or picks the action and, without a full window, plans it at once. PlanComplete
 * starts Apply, and the cache and execute callbacks feed the ProgressModel and turn its Cancelling
 * state into a Cancel answer. ApplyComplete records the result and exit code, runs the utility
 * sequence after success, can hold the engine's thread on the restart prompt and, when no window
 * is shown, ends the dispatcher loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using Intel.SELVILIN.MVVM;
using Intel.SELVILIN.Util;
using Intel.SELVILIN.Bootstrapper.UX.Views;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
    /// <summary>
    /// The bundle as the screens see it: loads the bundle definition, answers the engine's detect,
    /// plan and apply callbacks and keeps the state the screens show. Engine callbacks arrive on
    /// the engine's thread, so every change the screens see is posted to RalraNex.Dispatcher in
    /// the order it happened.
    /// </summary>
    public class SELVILINInstallBundle : Observable
    {
        #region Private Members
        /// <summary>
        /// The hex literal exceeds int.MaxValue, so unchecked is needed to store it as the negative
        /// int that ApplyComplete compares with the engine's status.
        /// </summary>
        private const int ERROR_INSTALL_USEREXIT = unchecked((int)0x800704C7);
        /// <summary>
        /// Exit code that Block reports when a launch condition or an unsupported-upgrade rule
        /// stops setup.
        /// </summary>
        private const int ERROR_INSTALL_FAILURE = 1603;

        private RalraNex _bootstrapper;
        private SELVILINInstallBundlePaths _bundlePaths;
        private MWGBundleDefinition _definition;
        private BootstrapperApplicationData _applicationData;
        private ProgressModel _progress;
        /// <summary>
        /// Reset and waited on by ApplyComplete on the engine's thread; set only by the
        /// RebootAccepted setter, from the screens.
        /// </summary>
        private ManualResetEvent _rebootAnswered;

        /// <summary>
        /// After construction, _state through _rebootRequired change only inside Post's callback on
        /// the dispatcher's thread; _plannedAction and _rebootAccepted are written directly.
        /// </summary>
        private InstallBundleState _state;
        private LaunchAction _installAction;
        /// <summary>
        /// The action last handed to Engine.Plan; it is written at once, unlike InstallAction, so
        /// plan and apply callbacks on the engine's thread see it without waiting for the
        /// dispatcher.
        /// </summary>
        private LaunchAction _plannedAction;
        private InstallBundleApplyPhase _applyPhase;
        private InstallBundleResult _result;
        private string _notificationMessage;
        private bool _waitingOnCriticalDialog;
        private bool _rebootDialogRequired;
        private bool _rebootRequired;
        private bool _rebootAccepted;
        #endregion Private Members

        #region Constructors
        public SELVILINInstallBundle(RalraNex bootstrapper)
        {
            _bootstrapper = bootstrapper;
            _bundlePaths = new SELVILINInstallBundlePaths(this);
            _progress = new ProgressModel();
            // Starts unsignalled; ApplyComplete resets it again before each wait.
            _rebootAnswered = new ManualResetEvent(false);
            _state = InstallBundleState.Initializing;
            _applyPhase = InstallBundleApplyPhase.NotStarted;
            _result = InstallBundleResult.Unknown;
            // Engine reads through _bootstrapper, so this and every later engine call need the
            // assignment above.
            Log.SetBurnEngine(Engine);

            // SetDefinitionVariables evaluates conditions against the engine and writes its
            // variables, so it must run after the definition loads and before Detect.
            _definition = new MWGBundleDefinition();
            _definition.LoadXmlFile(_bundlePaths.DefinitionPath);
            SetDefinitionVariables();

            _applicationData = new BootstrapperApplicationData();
            // The application data file is optional; without it ApplicationData keeps its newly
            // constructed state.
            if (File.Exists(_bundlePaths.BootstrapperApplicationDataPath))
            {
                _applicationData.LoadXmlFile(_bundlePaths.BootstrapperApplicationDataPath);
            }

            // Handlers are attached in the constructor, before RalraNex.Run calls Detect, so no
            // detect callback is missed.
            Bootstrapper.DetectBegin += Bootstrapper_DetectBegin;
            Bootstrapper.DetectRelatedBundle += Bootstrapper_DetectRelatedBundle;
            Bootstrapper.DetectComplete += Bootstrapper_DetectComplete;
            Bootstrapper.PlanBegin += Bootstrapper_PlanBegin;
            Bootstrapper.PlanPackageBegin += Bootstrapper_PlanPackageBegin;
            Bootstrapper.PlanMsiFeature += Bootstrapper_PlanMsiFeature;
            Bootstrapper.PlanComplete += Bootstrapper_PlanComplete;
            Bootstrapper.ApplyBegin += Bootstrapper_ApplyBegin;
            Bootstrapper.CacheBegin += Bootstrapper_CacheBegin;
            Bootstrapper.CachePackageBegin += Bootstrapper_CachePackageBegin;
            Bootstrapper.CacheAcquireProgress += Bootstrapper_CacheAcquireProgress;
            Bootstrapper.ExecuteBegin += Bootstrapper_ExecuteBegin;
            Bootstrapper.ExecutePackageBegin += Bootstrapper_ExecutePackageBegin;
            Bootstrapper.ExecuteMsiMessage += Bootstrapper_ExecuteMsiMessage;
            Bootstrapper.ExecuteProgress += Bootstrapper_ExecuteProgress;
            Bootstrapper.Progress += Bootstrapper_Progress;
            Bootstrapper.ApplyComplete += Bootstrapper_ApplyComplete;
        }
        #endregion Constructors

        #region Public Properties
        public RalraNex Bootstrapper { get { return _bootstrapper; } }
        public Engine Engine { get { return _bootstrapper.Engine; } }
        /// <summary>
        /// Comes from the command line; it decides whether planning waits, whether the restart is
        /// asked and whether this class ends the dispatcher loop.
        /// </summary>
        public Display Display { get { return _bootstrapper.Command.Display; } }
        public SELVILINInstallBundlePaths BundlePaths { get { return _bundlePaths; } }
        public MWGBundleDefinition Definition { get { return _definition; } }
        internal BootstrapperApplicationData ApplicationData { get { return _applicationData; } }
        public ProgressModel Progress { get { return _progress; } }

        public bool IsInstalled { get; private set; }
        public RelatedOperation UpgradeAction { get; private set; }
        /// <summary>
        /// Set directly, not posted, because RalraNex.Run reads it after the dispatcher loop has
        /// ended.
        /// </summary>
        public int ExitCode { get; private set; }

        public string BundleId { get { return Engine.StringVariables["WixBundleProviderKey"]; } }
        public Version Version { get { return Engine.VersionVariables["WixBundleVersion"]; } }
        public string Title { get { return ProductName; } }

        public string ProductName
        {
            // A ProductName in the definition wins over the bundle's own name variable.
            get { return _definition.ProductName ?? Engine.StringVariables["WixBundleName"]; }
        }

        /// <summary>
        /// The bundle variable TelemetryOptIn, which a TelemetryOptIn=NO argument sets; null when
        /// it is not set.
        /// </summary>
        public string TelemetryOptIn
        {
            // Contains is checked first so an unset variable yields null rather than being read
            // through the indexer.
            get { return Engine.StringVariables.Contains("TelemetryOptIn") ? Engine.StringVariables["TelemetryOptIn"] : null; }
        }

        public InstallBundleState State
        {
            get { return _state; }
            // The getter returns the old value until the posted assignment runs, so reading back
            // right after setting, off the dispatcher, can give the previous value.
            set { Post(() => _state = value, "State"); }
        }

        public LaunchAction InstallAction
        {
            get { return _installAction; }
            set { Post(() => _installAction = value, "InstallAction"); }
        }

        public InstallBundleApplyPhase ApplyPhase
        {
            get { return _applyPhase; }
            set { Post(() => _applyPhase = value, "ApplyPhase"); }
        }

        public InstallBundleResult Result
        {
            get { return _result; }
            set { Post(() => _result = value, "Result"); }
        }

        public string NotificationMessage
        {
            get { return _notificationMessage; }
            set { Post(() => _notificationMessage = value, "NotificationMessage"); }
        }

        public bool WaitingOnCriticalDialog
        {
            get { return _waitingOnCriticalDialog; }
            set { Post(() => _waitingOnCriticalDialog = value, "WaitingOnCriticalDialog"); }
        }

        public bool RebootDialogRequired
        {
            get { return _rebootDialogRequired; }
            set { Post(() => _rebootDialogRequired = value, "RebootDialogRequired"); }
        }

        public bool RebootRequired
        {
            get { return _rebootRequired; }
            set { Post(() => _rebootRequired = value, "RebootRequired"); }
        }

        /// <summary>
        /// The user's answer to the restart prompt; setting it releases the engine's thread that
        /// waits for it.
        /// </summary>
        public bool RebootAccepted
        {
            get { return _rebootAccepted; }
            set
            {
                // The answer is stored before the event is set so the waiting thread reads the new
                // value once WaitOne returns.
                _rebootAccepted = value;
                _rebootAnswered.Set();
            }
        }
        #endregion Public Properties

        #region Public Methods
        public string ResolveBurnVariables(string text)
        {
            return Engine.FormatString(text);
        }

        public string GetLocalizedString(string id)
        {
            return WxlLocalization.GetString(id);
        }

        public void Detect()
        {
            Engine.Detect();
        }

        /// <summary>
        /// Hands the package params to the engine as &lt;PackageId&gt;_&lt;name&gt; variables and plans the
        /// action.
        /// </summary>
        public void PlanAction(LaunchAction action)
        {
            // Set before Engine.Plan because the plan callbacks it raises read it through
            // IsFeaturePlan.
            _plannedAction = action;
            InstallAction = action;
            // Example: params with PackageId MainMsi and a property INSTALLDIR become the string
            // variable MainMsi_INSTALLDIR; planning again just rewrites the same names.
            foreach (PackageParams packageParams in _definition.PackageParameterSet.Values)
            {
                foreach (KeyValuePair<string, string> property in packageParams.Properties)
                {
                    Engine.StringVariables[packageParams.PackageId + "_" + property.Key] = property.Value;
                }
            }
            Engine.Plan(action);
        }
        #endregion Public Methods

        #region Engine Events
        private void Bootstrapper_DetectBegin(object sender, DetectBeginEventArgs e)
        {
            // DetectComplete uses this to turn an Install request into Modify.
            IsInstalled = e.Installed;
        }

        private void Bootstrapper_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // Each related bundle reported overwrites this, so the last one wins.
            UpgradeAction = e.Operation;
        }

        private void Bootstrapper_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // A failed detect blocks with the engine's status as the exit code and skips the
            // launch conditions.
            if (HResult.Failed(e.Status))
            {
                Block(WxlLocalization.GetErrorString(e.Status), InstallBundleResult.Failed, e.Status);
                return;
            }

            // Launch conditions are checked first; the unsupported-upgrade rules only supply a
            // message when every launch condition passes.
            string blockingMessageId = CheckLaunchConditions();
            if (null == blockingMessageId && null != _definition.UpgradeCompatibility &&
                _definition.UpgradeCompatibility.IsUnsupportedUpgradeDetected())
            {
                // Only the first rule list's first entry is used, since the loop breaks after one
                // pass; a null Message becomes an empty id, which still blocks.
                foreach (List<UpgradeInfo> rules in _definition.UpgradeCompatibility.UnsupportedUpgradeInfo.Values)
                {
                    blockingMessageId = rules[0].Message ?? "";
                    break;
                }
            }
            if (null != blockingMessageId)
            {
                // The localized text is used when GetLocalizedString returns one, else the id
                // itself. Example: an id LowBattery with no localized string shows LowBattery,
                // after engine variables are expanded.
                string message = GetLocalizedString(blockingMessageId) ?? blockingMessageId;
                Block(ResolveBurnVariables(message), InstallBundleResult.Blocked, ERROR_INSTALL_FAILURE);
                return;
            }

            // The command line's action is used, except that Install on a machine where the bundle
            // is already present becomes Modify.
            LaunchAction action = _bootstrapper.Command.Action;
            if (LaunchAction.Install == action && IsInstalled)
            {
                action = LaunchAction.Modify;
            }
            InstallAction = action;
            State = InstallBundleState.Idle;

            // With a full window, planning waits for a later PlanAction call; every other display
            // mode plans the chosen action at once.
            if (Display.Full != Display)
            {
                PlanAction(action);
            }
        }

        private void Bootstrapper_PlanBegin(object sender, PlanBeginEventArgs e)
        {
            ApplyPhase = InstallBundleApplyPhase.Planning;
            // Posted with no name because ProgressModel raises its own change when its property is
            // set.
            Post(() => _progress.State = ProgressModelState.Planning, null);
        }

        /// <summary>
        /// An unselected package is not installed, and a package whose params disable repair or
        /// uninstall is left as it is.
        /// </summary>
        private void Bootstrapper_PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            // A null feature id finds the selectable feature for the whole package, one that lists
            // no MSI features.
            SelectableFeature feature = _definition.GetSelectableFeatureByPackageFeature(e.PackageId, null);
            // Only on Install or Modify. Example: on Modify, an unselected package-level feature
            // for an installed package asks for its removal.
            if (null != feature && !feature.Selected && IsFeaturePlan())
            {
                e.State = RequestState.Absent;
            }

            PackageParams packageParams;
            if (_definition.PackageParameterSet.TryGetValue(e.PackageId, out packageParams))
            {
                // This runs after the feature rule, so an Absent forced above becomes None when
                // the package disallows uninstall. Example: EnableUninstall false and Absent
                // requested gives None, leaving the package as it is.
                if ((RequestState.Repair == e.State && !packageParams.EnableRepair) ||
                    (RequestState.Absent == e.State && !packageParams.EnableUninstall))
                {
                    e.State = RequestState.None;
                }
            }
        }

        private void Bootstrapper_PlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            SelectableFeature feature = _definition.GetSelectableFeatureByPackageFeature(e.PackageId, e.FeatureId);
            // On Install or Modify, each MSI feature listed under a selectable feature follows its
            // Selected flag; unlisted features keep the engine's state.
            if (null != feature && IsFeaturePlan())
            {
                e.State = feature.Selected ? FeatureState.Local : FeatureState.Absent;
            }
        }

        private void Bootstrapper_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (HResult.Failed(e.Status))
            {
                Block(WxlLocalization.GetErrorString(e.Status), InstallBundleResult.Failed, e.Status);
                return;
            }

            // Holds the engine's thread in this wait, with a five-minute limit, before Apply
            // starts; the outcome of the wait is not checked.
            Prevent2InstallSimultaneously.WaitForInstallerServiceToBeFree(TimeSpan.FromMinutes(5));
            State = InstallBundleState.Applying;
            // IntPtr.Zero passes no parent window handle to the engine.
            Engine.Apply(IntPtr.Zero);
        }

        private void Bootstrapper_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            AvoidShutDown.Start();
        }

        private void Bootstrapper_CacheBegin(object sender, CacheBeginEventArgs e)
        {
            ApplyPhase = InstallBundleApplyPhase.Caching;
            Post(() => _progress.State = ProgressModelState.Caching, null);
        }

        private void Bootstrapper_CachePackageBegin(object sender, CachePackageBeginEventArgs e)
        {
            Post(() => _progress.ProgressMessage = e.PackageId, null);
        }

        private void Bootstrapper_CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            Post(() => _progress.Progress = e.OverallPercentage, null);
            // ProgressModel.Cancel takes effect only at the next of these answers, so a cancel
            // waits for a progress callback.
            e.Result = AnswerProgress();
        }

        private void Bootstrapper_ExecuteBegin(object sender, ExecuteBeginEventArgs e)
        {
            ApplyPhase = InstallBundleApplyPhase.Applying;
            Post(() => _progress.State = ProgressModelState.Executing, null);
        }

        private void Bootstrapper_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            Post(() => _progress.ProgressMessage = e.PackageId, null);
        }

        private void Bootstrapper_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            // Shows the raw MSI message text of the current package.
            Post(() => _progress.StepProgressMessage = e.Message, null);
        }

        private void Bootstrapper_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            // StepProgress is per package, while Progress, set by the overall callbacks, covers
            // the whole apply.
            Post(() => _progress.StepProgress = e.ProgressPercentage, null);
            e.Result = AnswerProgress();
        }

        private void Bootstrapper_Progress(object sender, ProgressEventArgs e)
        {
            Post(() => _progress.Progress = e.OverallPercentage, null);
            e.Result = AnswerProgress();
        }

        private void Bootstrapper_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // Runs on the engine's thread; everything it posts reaches the screens in the order
            // set here.
            ApplyPhase = InstallBundleApplyPhase.Finished;
            if (HResult.Succeeded(e.Status))
            {
                // Runs only after success, before Result is posted; the sequence name is the
                // planned action's enum name, such as Install or Uninstall.
                RunUtilitySequence(_plannedAction.ToString());
                Result = InstallBundleResult.Success;
                Post(() => _progress.State = ProgressModelState.Finished, null);
            }
            else
            {
                // A status equal to ERROR_INSTALL_USEREXIT counts as Cancelled and any other
                // failure as Failed, but the progress screen shows Cancelled for both.
                Result = (ERROR_INSTALL_USEREXIT == e.Status) ? InstallBundleResult.Cancelled : InstallBundleResult.Failed;
                Post(() => _progress.State = ProgressModelState.Cancelled, null);
            }
            // The status itself, success or failure, is what RalraNex.Run later passes to
            // Engine.Quit.
            ExitCode = e.Status;

            if (ApplyRestart.RestartRequired == e.Restart)
            {
                bool restart;
                RebootRequired = true;
                if (Display.Full == Display)
                {
                    // Reset comes before the dialog flags are posted, so an answer given earlier
                    // cannot release this wait.
                    _rebootAnswered.Reset();
                    WaitingOnCriticalDialog = true;
                    RebootDialogRequired = true;
                    // Waits without a timeout; nothing else in this class sets the event.
                    _rebootAnswered.WaitOne();
                    WaitingOnCriticalDialog = false;
                    restart = _rebootAccepted;
                }
                else
                {
                    // Without a full window the command line decides: Always or Automatic
                    // restarts, any other value does not.
                    restart = Restart.Always == _bootstrapper.Command.Restart || Restart.Automatic == _bootstrapper.Command.Restart;
                }

                if (restart)
                {
                    // Answering Restart asks the engine to restart the machine once apply ends.
                    e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Restart;
                }
            }

            // Finalize is posted after every other change above, so the screens see the result
            // first.
            State = InstallBundleState.Finalize;
            ShutDownWithoutWindow();
        }
        #endregion Engine Events

        #region Private Methods
        /// <summary>
        /// Assigns on the dispatcher's thread, then tells the screens, so they see every change in
        /// the order it was made.
        /// </summary>
        private void Post(Action assign, string propertyName)
        {
            // BeginInvoke queues and returns at once, so callers on the engine's thread never wait
            // for the screens.
            RalraNex.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                assign();
                // A null name is for assignments whose target raises its own change, such as
                // ProgressModel properties, and for actions like shutdown.
                if (null != propertyName)
                {
                    SignalPropertyChanged(propertyName);
                }
            }));
        }

        /// <summary>
        /// Without a window nothing else ends the dispatcher loop that RalraNex.Run waits in.
        /// </summary>
        private void ShutDownWithoutWindow()
        {
            // Full and Passive runs show a window in RalraNex.Run, so only other display modes end
            // the loop here.
            if (Display.Full != Display && Display.Passive != Display)
            {
                // Posted rather than called so the shutdown queues behind the state changes
                // already posted.
                Post(() => RalraNex.Dispatcher.InvokeShutdown(), null);
            }
        }

        private void Block(string message, InstallBundleResult result, int exitCode)
        {
            // Logged through the engine so the reason is recorded even when no window shows it.
            Engine.Log(LogLevel.Error, "Setup cannot continue: " + message);
            ExitCode = exitCode;
            Result = result;
            NotificationMessage = message;
            State = InstallBundleState.Notification;
            ShutDownWithoutWindow();
        }

        private bool IsFeaturePlan()
        {
            // Repair, Uninstall and other actions keep the engine's own package and feature
            // states.
            return LaunchAction.Install == _plannedAction || LaunchAction.Modify == _plannedAction;
        }

        private Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result AnswerProgress()
        {
            // Read on the engine's thread while the user's Cancel writes it on the dispatcher's.
            if (ProgressModelState.Cancelling == _progress.State)
            {
                return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel;
            }
            return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Ok;
        }

        /// <summary>
        /// Returns the message id of the first launch condition this machine fails, else null.
        /// </summary>
        private string CheckLaunchConditions()
        {
            LaunchConditions conditions = _definition.LaunchConditions;
            if (null == conditions)
            {
                return null;
            }

            // Checked only when a minimum is set and the machine has a battery; BatteryLifePercent
            // is a 0 to 1 fraction, so 0.42 becomes 42.
            if (conditions.MinBatteryLevel > 0)
            {
                PowerStatus power = SystemInformation.PowerStatus;
                if (0 == (power.BatteryChargeStatus & BatteryChargeStatus.NoSystemBattery) &&
                    !conditions.IsSufficientBattery((int)(power.BatteryLifePercent * 100)))
                {
                    return conditions.MinBatteryLevelErrorMessage ?? "";
                }
            }

            // Only major and minor are compared, so 10.0.19045 becomes 10.0 and passes a
            // MinOSVersion of 10.0; the limits parse as Version strings and need at least
            // major.minor.
            Version osVersion = new Version(Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
            if ((null != conditions.MinOSVersion && osVersion < new Version(conditions.MinOSVersion)) ||
                (null != conditions.MaxOSVersion && osVersion > new Version(conditions.MaxOSVersion)))
            {
                return conditions.UnsupportedOSErrorMessage ?? "";
            }

            // Administrator membership is tested on the current token, so an unelevated token of
            // an administrator fails.
            if (conditions.RequirePrivileged &&
                !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                return conditions.RequirePrivilegedErrorMessage ?? "";
            }

            return null;
        }

        private void SetDefinitionVariables()
        {
            // L10N variables go to the localization table, the others to the engine; each list
            // keeps its order, so a later variable with the same id overwrites an earlier one.
            foreach (ConditionalVariable variable in Applicable(_definition.L10NStringVariables))
            {
                WxlLocalization.Variables[variable.Id] = variable.Value;
            }
            foreach (ConditionalVariable variable in Applicable(_definition.StringVariables))
            {
                Engine.StringVariables[variable.Id] = variable.Value;
            }
            foreach (ConditionalVariable variable in Applicable(_definition.NumericVariables))
            {
                // long.Parse throws on a non-numeric value, which fails the constructor.
                Engine.NumericVariables[variable.Id] = long.Parse(variable.Value);
            }
            foreach (ConditionalVariable variable in Applicable(_definition.VersionVariables))
            {
                // Missing build or revision parts read as -1 and are raised to 0. Example: 2.5 is
                // stored as 2.5.0.0.
                Version version = new Version(variable.Value);
                Engine.VersionVariables[variable.Id] = new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
            }
        }

        private IEnumerable<ConditionalVariable> Applicable(List<ConditionalVariable> variables)
        {
            if (null == variables)
            {
                // A missing list yields nothing.
                yield break;
            }
            foreach (ConditionalVariable variable in variables)
            {
                // An empty condition always applies; the others are evaluated by the engine as the
                // caller enumerates, one variable at a time.
                if (String.IsNullOrEmpty(variable.Condition) || Engine.EvaluateCondition(variable.Condition))
                {
                    yield return variable;
                }
            }
        }

        /// <summary>
        /// Runs the bsutil.xml sequence named after the action, with the engine's variables filled
        /// in; a failing action is logged and does not fail the install.
        /// </summary>
        private void RunUtilitySequence(string sequenceName)
        {
            // Without the settings file nothing runs and nothing is logged.
            if (!File.Exists(_bundlePaths.BSUtilitySettingsPath))
            {
                return;
            }

            try
            {
                BootstrapperUtilityActionPlan utilityPlan = new BootstrapperUtilityActionPlan();
                // Engine variables are expanded in the raw file text before parsing, so the
                // sequences see resolved values.
                utilityPlan.LoadXml(ResolveBurnVariables(File.ReadAllText(_bundlePaths.BSUtilitySettingsPath)));
                Engine.Log(LogLevel.Standard, "Running utility sequence " + sequenceName);
                utilityPlan.Install(sequenceName);
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception is swallowed, and Result is still set
                // to Success afterwards.
                Engine.Log(LogLevel.Error, "Utility sequence " + sequenceName + " failed: " + ex.Message);
            }
        }
        #endregion Private Methods
    }
}
