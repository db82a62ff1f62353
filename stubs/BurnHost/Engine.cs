// Stand-in for WiX's Burn engine, used to run the bootstrapper application on a machine without Burn.
// Implements IBootstrapperEngine: variables, formatting, conditions, logging and the detect, plan and
// apply sequence over the packages of BootstrapperApplicationData.xml and the state kept on disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnHost
{
    public sealed class Engine : MarshalByRefObject, IBootstrapperEngine
    {
        private const int S_OK = 0;
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_CANCELLED = unchecked((int)0x800704C7);
        private const int DISP_E_TYPEMISMATCH = unchecked((int)0x80020005);
        private const int CacheSteps = 2;
        private const int ExecuteSteps = 4;
        private static readonly object ConsoleLock = new object();

        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly object _operationLock = new object();
        private readonly ManualResetEvent _quit = new ManualResetEvent(false);
        private readonly List<Package> _packages;
        private readonly string _sourceFolder;
        private readonly string _statePath;
        private IBootstrapperApplication _ba;
        private List<PlannedPackage> _plan;
        private int _exitCode;

        public Engine(string sourceFolder, string sourcePath, LaunchAction action, IList<KeyValuePair<string, string>> commandLineVariables)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Write("Unhandled exception: " + e.ExceptionObject);
                // Burn's process ends with the thread that runs the application; other threads do not end it.
                if (Thread.CurrentThread.Name == "UIThread")
                {
                    _exitCode = 1;
                    _quit.Set();
                }
            };
            _sourceFolder = sourceFolder;
            _packages = Bundle.LoadPackages(Path.Combine(sourceFolder, "BootstrapperApplicationData.xml"));
            string separator = Path.DirectorySeparatorChar.ToString();
            var os = Environment.OSVersion.Version;
            // The name, version and provider key are fixed values here; real Burn takes them from
            // the bundle it is running.
            _variables["WixBundleName"] = "Installer Bundle";
            _variables["WixBundleVersion"] = new Version(1, 2, 3, 0);
            _variables["WixBundleProviderKey"] = "{5D8B1E3A-7C42-4F0D-9A6B-2E1C8F3D4B70}";
            _variables["WixBundleOriginalSource"] = sourcePath;
            _variables["WixBundleOriginalSourceFolder"] = sourceFolder.TrimEnd(Path.DirectorySeparatorChar) + separator;
            _variables["WixBundleLastUsedSource"] = _variables["WixBundleOriginalSourceFolder"];
            _variables["TempFolder"] = Path.GetTempPath();
            // CommonAppDataFolder points below the source folder, and ProgramFilesFolder below
            // that unless it is given on the command line. Real Burn sets both to the machine's
            // own folders.
            _variables["CommonAppDataFolder"] = Path.Combine(sourceFolder, "ProgramData") + separator;
            _variables["VersionNT"] = new Version(os.Major, os.Minor, Math.Max(os.Build, 0), Math.Max(os.Revision, 0));
            _variables["WixBundleAction"] = (long)action;
            foreach (var variable in commandLineVariables)
            {
                SetVariable(variable.Key, variable.Value, "string", "'" + variable.Value + "'");
            }
            if (!commandLineVariables.Any(v => v.Key == "ProgramFilesFolder"))
            {
                _variables["ProgramFilesFolder"] = Path.Combine(GetText("CommonAppDataFolder"), "Program Files") + separator;
            }
            if (!commandLineVariables.Any(v => v.Key == "InstallFolder"))
            {
                _variables["InstallFolder"] = Format("[ProgramFilesFolder]Installer Bundle" + separator);
            }
            _statePath = Path.Combine(GetText("CommonAppDataFolder"), "Package Cache", GetText("WixBundleProviderKey"), "state.xml");
            _variables["WixBundleInstalled"] = Bundle.LoadState(_statePath).Count > 0 ? 1L : 0L;
        }

        public override object InitializeLifetimeService() => null;

        /// <summary>Writes one line of the log to standard output.</summary>
        public static void Write(string message)
        {
            lock (ConsoleLock)
            {
                Console.Out.WriteLine("[BurnHost] " + message);
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// Creates the application through the factory (in this domain, on the caller's thread), starts it,
        /// waits as Burn's message loop does until it calls Quit, then shuts it down.
        /// </summary>
        public int Run(IBootstrapperApplicationFactory factory, Command command)
        {
            _ba = factory.Create(this, ref command);

            // WiX v3's BootstrapperApplication.OnStartup calls Run itself: on a new STA thread named
            // "UIThread" when AsyncExecution is true (the default), otherwise right here.
            _ba.OnStartup();
            _quit.WaitOne();
            _ba.OnShutdown();
            return _exitCode;
        }

        public static long PackVersion(Version v) => ((long)(ushort)v.Major << 48) | ((long)(ushort)v.Minor << 32)
            | ((long)(ushort)Math.Max(v.Build, 0) << 16) | (ushort)Math.Max(v.Revision, 0);

        public static Version UnpackVersion(long q) => new Version((int)(q >> 48 & 0xFFFF), (int)(q >> 32 & 0xFFFF), (int)(q >> 16 & 0xFFFF), (int)(q & 0xFFFF));

        // Variables, formatting, conditions and logging.

        public void GetPackageCount(out int pcPackages) => pcPackages = _packages.Count;

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            object value = GetValue(wzVariable);
            bool ok = value is long number || long.TryParse(value as string, out number);
            pllValue = value is Version version ? PackVersion(version) : number;
            return value == null ? E_NOTFOUND : ok || value is Version ? S_OK : DISP_E_TYPEMISMATCH;
        }

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            object value = GetValue(wzVariable);
            if (value == null)
            {
                return E_NOTFOUND;
            }
            string text = ToText(value);
            if (wzValue == IntPtr.Zero || pcchValue <= text.Length)
            {
                pcchValue = text.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy((text + "\0").ToCharArray(), 0, wzValue, text.Length + 1);
            pcchValue = text.Length;
            return S_OK;
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            object value = GetValue(wzVariable);
            Version version = value as Version ?? (value is string text ? ConditionEvaluator.ParseVersion(text.TrimStart('v', 'V')) : null);
            pqwValue = version != null ? PackVersion(version) : value is long number ? number : 0;
            return value == null ? E_NOTFOUND : version != null || value is long ? S_OK : DISP_E_TYPEMISMATCH;
        }

        public int FormatString(string wzIn, [Out] StringBuilder wzOut, ref int pcchOut) => CopyOut(Format(wzIn), wzOut, ref pcchOut);

        public int EscapeString(string wzIn, [Out] StringBuilder wzOut, ref int pcchOut)
        {
            return CopyOut(Regex.Replace(wzIn ?? string.Empty, @"[\[\]{}]", m => "[\\" + m.Value + "]"), wzOut, ref pcchOut);
        }

        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            try
            {
                pf = new ConditionEvaluator(GetValue).Evaluate(wzCondition);
            }
            catch (FormatException ex)
            {
                Write("Failed to parse condition '" + wzCondition + "': " + ex.Message);
                pf = false;
            }
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
            => SetVariable(wzVariable, llValue, "numeric", llValue.ToString(CultureInfo.InvariantCulture));

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            string text = wzValue == IntPtr.Zero ? null : Marshal.PtrToStringUni(wzValue);
            SetVariable(wzVariable, text, "string", "'" + text + "'");
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
            => SetVariable(wzVariable, UnpackVersion(qwValue), "version", "'" + UnpackVersion(qwValue) + "'");

        public void Log(LogLevel level, string wzMessage) => Write(wzMessage);

        // The rest of the interface in its plainest form.

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => pnResult = (int)Result.None;

        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => pnResult = (int)Result.None;

        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash)
            => Write("Ignoring update '" + (wzLocalSource ?? wzDownloadSource) + "': this host does not update bundles.");

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath)
            => Write("Ignoring local source '" + wzPath + "' for '" + wzPackageOrContainerId + "': payloads come with the host.");

        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword)
            => Write("Ignoring download source '" + wzUrl + "' for '" + wzPackageOrContainerId + "': payloads come with the host.");

        /// <summary>
        /// Does nothing; real Burn closes the bundle's splash screen window here.
        /// </summary>
        public void CloseSplashScreen()
        {
        }

        /// <summary>
        /// Returns success without elevating. Real Burn starts an elevated companion process, which
        /// can prompt for consent and fail when consent is refused.
        /// </summary>
        public int Elevate(IntPtr hwndParent) => S_OK;

        public void Quit(int dwExitCode)
        {
            Write("Quit requested, exit code: " + dwExitCode);
            _exitCode = dwExitCode;
            _quit.Set();
        }

        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout)
        {
            // No executable is started. Only the begin callback runs, and completion reports
            // E_NOTFOUND even when begin succeeded. Real Burn launches the approved executable.
            Start("LaunchApprovedExe", () => Check(_ba.OnLaunchApprovedExeBegin()), hr => _ba.OnLaunchApprovedExeComplete(hr == S_OK ? E_NOTFOUND : hr, 0));
        }

        // Detect, plan and apply: each on a new background thread, one at a time.

        public void Detect(IntPtr hwndParent) => Start("Detect", DetectPackages, hr => _ba.OnDetectComplete(hr));

        public void Plan(LaunchAction action) => Start("Plan", () => PlanPackages(action), hr => _ba.OnPlanComplete(hr));

        public void Apply(IntPtr hwndParent)
        {
            Start("Apply", ApplyPlan, hr =>
            {
                if (_ba.OnApplyComplete(hr, ApplyRestart.None) == Result.Restart)
                {
                    Write("The bootstrapper application asked for a restart; this host does not restart.");
                }
            });
        }

        private void DetectPackages()
        {
            // Package and feature states come from state.xml alone. The related-bundle and
            // related-MSI detect callbacks that real Burn can raise are never called.
            var state = Bundle.LoadState(_statePath);
            lock (_variables)
            {
                _variables["WixBundleInstalled"] = state.Count > 0 ? 1L : 0L;
            }
            Write("Detect begin, installed: " + (state.Count > 0) + ", packages: " + _packages.Count);
            Check(_ba.OnDetectBegin(state.Count > 0, _packages.Count));
            foreach (var package in _packages)
            {
                Check(_ba.OnDetectPackageBegin(package.Id));
                state.TryGetValue(package.Id, out HashSet<string> local);
                foreach (string feature in package.Features)
                {
                    bool isLocal = local != null && local.Contains(feature);
                    Check(_ba.OnDetectMsiFeature(package.Id, feature, isLocal ? FeatureState.Local : FeatureState.Absent));
                }
                Write("Detected package: " + package.Id + ", state: " + (local != null ? "Present" : "Absent"));
                _ba.OnDetectPackageComplete(package.Id, S_OK, local != null ? PackageState.Present : PackageState.Absent);
            }
        }

        private void PlanPackages(LaunchAction action)
        {
            _plan = null;
            lock (_variables)
            {
                _variables["WixBundleAction"] = (long)action;
            }
            var state = Bundle.LoadState(_statePath);
            var plan = new List<PlannedPackage>();
            Write("Plan begin, packages: " + _packages.Count + ", action: " + action);
            Check(_ba.OnPlanBegin(_packages.Count));
            foreach (var package in _packages)
            {
                state.TryGetValue(package.Id, out HashSet<string> local);
                bool present = local != null;
                RequestState requested = action == LaunchAction.Install || action == LaunchAction.Modify ? RequestState.Present
                    : action == LaunchAction.Repair ? (present ? RequestState.Repair : RequestState.Present)
                    : action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.None;
                Check(_ba.OnPlanPackageBegin(package.Id, ref requested));
                var features = new Dictionary<string, FeatureState>();
                foreach (string feature in requested == RequestState.Present || requested == RequestState.Repair ? package.Features : new List<string>())
                {
                    // An installed package keeps its features on modify and repair; otherwise all go local.
                    bool keep = present && (action == LaunchAction.Modify || action == LaunchAction.Repair);
                    var featureState = action == LaunchAction.Uninstall || (keep && !local.Contains(feature)) ? FeatureState.Absent : FeatureState.Local;
                    Check(_ba.OnPlanMsiFeature(package.Id, feature, ref featureState));
                    features[feature] = featureState;
                }
                var planned = new PlannedPackage(package, requested, features, local);
                plan.Add(planned);
                Write("Planned package: " + package.Id + ", state: " + (present ? "Present" : "Absent") + ", requested: " + requested
                    + ", execute: " + planned.Execute + ", rollback: " + planned.Rollback);
                _ba.OnPlanPackageComplete(package.Id, S_OK, present ? PackageState.Present : PackageState.Absent, requested, planned.Execute, planned.Rollback);
            }
            _plan = plan;
        }

        private void ApplyPlan()
        {
            // Nothing is copied or installed. Caching and execution are simulated in fixed steps,
            // 2 per cached package and 4 per executed package; for example, two installs give 2*2
            // + 2*4 = 12 steps. Only state.xml is rewritten. Real Burn copies payloads into its
            // cache and runs Windows Installer.
            var plan = _plan ?? throw new InvalidOperationException("Apply needs a successful Plan first.");
            Write("Apply begin");
            Check(_ba.OnApplyBegin());
            _ba.OnApplyPhaseCount(2);
            Check(_ba.OnElevate());
            Check(_ba.OnRegisterBegin());
            _ba.OnRegisterComplete(S_OK);
            var executed = plan.Where(p => p.Execute != ActionState.None).ToList();
            var cached = executed.Where(p => p.Execute != ActionState.Uninstall).Select(p => p.Package).ToList();
            int steps = Math.Max(1, cached.Count * CacheSteps + executed.Count * ExecuteSteps);
            int done = 0;
            Check(_ba.OnCacheBegin());
            foreach (var package in cached)
            {
                Check(_ba.OnCachePackageBegin(package.Id, 1, package.PayloadSize));
                Check(_ba.OnCacheAcquireBegin(package.Id, package.PayloadId, CacheOperation.Copy, Path.Combine(_sourceFolder, package.PayloadName)));
                for (int step = 1; step <= CacheSteps; step++)
                {
                    done++;
                    Check(_ba.OnCacheAcquireProgress(package.Id, package.PayloadId, package.PayloadSize * step / CacheSteps, package.PayloadSize, done * 100 / steps));
                }
                Check(_ba.OnCacheAcquireComplete(package.Id, package.PayloadId, S_OK, (int)Result.None));
                Check(_ba.OnCacheVerifyBegin(package.Id, package.PayloadId));
                Check(_ba.OnCacheVerifyComplete(package.Id, package.PayloadId, S_OK, (int)Result.None));
                Check(_ba.OnCachePackageComplete(package.Id, S_OK, (int)Result.None));
            }
            _ba.OnCacheComplete(S_OK);
            Check(_ba.OnExecuteBegin(executed.Count));
            foreach (var planned in executed)
            {
                var package = planned.Package;
                Write("Executing package: " + package.Id + ", action: " + planned.Execute);
                Check(_ba.OnExecutePackageBegin(package.Id, true));
                string message = "Product: " + package.DisplayName + " -- " + planned.Execute + " operation started.";
                Check(_ba.OnExecuteMsiMessage(package.Id, InstallMessage.Info, 0, message, 0, new string[0], (int)Result.None));
                for (int step = 1; step <= ExecuteSteps; step++)
                {
                    done++;
                    Check(_ba.OnExecuteProgress(package.Id, step * 100 / ExecuteSteps, done * 100 / steps));
                    Check(_ba.OnProgress(step * 100 / ExecuteSteps, done * 100 / steps));
                }
                Check(_ba.OnExecutePackageComplete(package.Id, S_OK, ApplyRestart.None, (int)Result.None));
            }
            _ba.OnExecuteComplete(S_OK);

            // A Cancel or Abort from any earlier callback throws before this point, so state.xml
            // stays as it was. No rollback callbacks are raised, unlike real Burn, which rolls
            // back the packages it has already executed.
            var state = Bundle.LoadState(_statePath);
            foreach (var planned in executed)
            {
                state.Remove(planned.Package.Id);
                if (planned.Execute != ActionState.Uninstall)
                {
                    state[planned.Package.Id] = new HashSet<string>(planned.Features.Where(f => f.Value == FeatureState.Local).Select(f => f.Key));
                }
            }
            if (state.Count == 0)
            {
                _ba.OnUnregisterBegin();
            }
            Bundle.SaveState(_statePath, state);
            if (state.Count == 0)
            {
                _ba.OnUnregisterComplete(S_OK);
            }
            Write("Installed packages: " + (state.Count == 0 ? "none" : string.Join(", ", state.Select(p => p.Key + " (" + string.Join(" ", p.Value) + ")"))));
            _plan = null;
        }

        // Helpers.

        /// <summary>Runs body on a new background thread after any earlier operation, then reports its result.</summary>
        private void Start(string name, Action body, Action<int> complete)
        {
            var thread = new Thread(() =>
            {
                lock (_operationLock)
                {
                    int hr = S_OK;
                    try
                    {
                        body();
                    }
                    catch (Exception ex)
                    {
                        hr = ex is CancelledException ? E_CANCELLED : ex.HResult;
                        Write(name + (ex is CancelledException ? " cancelled by the bootstrapper application." : " failed: " + ex));
                    }
                    Write(name + " complete, result: 0x" + hr.ToString("x"));
                    try
                    {
                        complete(hr);
                    }
                    catch (Exception ex)
                    {
                        Write("The bootstrapper application failed in a callback: " + ex);
                    }
                }
            });
            thread.Name = name;
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Check(Result result)
        {
            if (result == Result.Cancel || result == Result.Abort)
            {
                throw new CancelledException();
            }
        }

        private static int CopyOut(string text, StringBuilder buffer, ref int pcch)
        {
            if (buffer == null || pcch <= text.Length)
            {
                pcch = text.Length + 1;
                return E_MOREDATA;
            }
            buffer.Clear().Append(text);
            pcch = text.Length;
            return S_OK;
        }

        private object GetValue(string name)
        {
            lock (_variables)
            {
                return name != null && _variables.TryGetValue(name, out object value) ? value : null;
            }
        }

        private string GetText(string name) => GetValue(name) is object value ? ToText(value) : string.Empty;

        private static string ToText(object value) => value is long number ? number.ToString(CultureInfo.InvariantCulture) : value.ToString();

        private void SetVariable(string name, object value, string kind, string shown)
        {
            Write(value == null ? "Unsetting variable '" + name + "'" : "Setting " + kind + " variable '" + name + "' to value " + shown);
            lock (_variables)
            {
                if (value == null)
                {
                    _variables.Remove(name);
                }
                else
                {
                    _variables[name] = value;
                }
            }
        }

        /// <summary>Replaces [Name] with the variable's value (empty when unknown) and [\c] with c.</summary>
        private string Format(string text)
        {
            return Regex.Replace(text ?? string.Empty, @"\[(\\.|[^\[\]\\]+)\]",
                m => m.Groups[1].Value[0] == '\\' ? m.Groups[1].Value.Substring(1) : GetText(m.Groups[1].Value));
        }

        private sealed class CancelledException : Exception
        {
        }

        private sealed class PlannedPackage
        {
            public PlannedPackage(Package package, RequestState requested, Dictionary<string, FeatureState> features, HashSet<string> local)
            {
                Package = package;
                Features = features;
                bool present = local != null;
                bool changed = !present || features.Any(f => (f.Value == FeatureState.Local) != local.Contains(f.Key));
                Execute = requested == RequestState.Present ? (!present ? ActionState.Install : changed ? ActionState.Modify : ActionState.None)
                    : requested == RequestState.Repair ? (present ? ActionState.Repair : ActionState.Install)
                    : requested == RequestState.Absent || requested == RequestState.ForceAbsent ? (present ? ActionState.Uninstall : ActionState.None)
                    : ActionState.None;
                Rollback = Execute == ActionState.Install ? ActionState.Uninstall : Execute == ActionState.Uninstall ? ActionState.Install
                    : Execute == ActionState.Modify ? ActionState.Modify : ActionState.None;
            }

            public Package Package { get; }
            public Dictionary<string, FeatureState> Features { get; }
            public ActionState Execute { get; }
            public ActionState Rollback { get; }
        }
    }
}
