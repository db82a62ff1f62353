/*
 * Runs the BurnHost.exe host under mono with real command lines and checks its standard-output log
 * and the setup.xml it leaves behind. Every test instance gets a new temporary folder, passed as
 * CommonAppDataFolder, so installed state never carries over between tests. Runs inside one test
 * share that folder, which is how the later runs of the modify, repair and uninstall test see the
 * first install. CopyHost clones the host folder into the state folder with an edited
 * BundleDefinition.xml for tests that need a changed definition.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Intel.SELVILIN.Bootstrapper.UX.Tests
{
    /// <summary>
    /// Starts the bootstrapper application through the stand-in Burn host, as the README does,
    /// each run with its own CommonAppDataFolder.
    /// </summary>
    public class BurnHostRunTests : IDisposable
    {
        private readonly string _stateFolder;

        public BurnHostRunTests()
        {
            _stateFolder = Path.Combine(Path.GetTempPath(), "burnhost-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_stateFolder);
        }

        public void Dispose()
        {
            // The recursive delete also removes any host copy made under the state folder.
            Directory.Delete(_stateFolder, true);
        }

        private static string HostFolder
        {
            get
            {
                // Four parents up from the test output folder is the repository root, and the
                // configuration folder name is reused: a test folder .../tests/bin/Debug/net48
                // gives .../stubs/BurnHost/bin/Debug/net48.
                DirectoryInfo testFolder = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(BurnHostRunTests).Assembly.CodeBase).LocalPath));
                string root = testFolder.Parent.Parent.Parent.Parent.FullName;
                return Path.Combine(root, "stubs", "BurnHost", "bin", testFolder.Parent.Name, "net48");
            }
        }

        private int Run(string hostFolder, string arguments, out string log)
        {
            // Both paths are quoted so spaces survive, and the state folder argument always
            // follows the test's own arguments.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono",
                "\"" + Path.Combine(hostFolder, "BurnHost.exe") + "\" " + arguments + " \"CommonAppDataFolder=" + _stateFolder + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            using (Process host = Process.Start(startInfo))
            {
                // Standard error is drained asynchronously while standard output is read, so a
                // child filling one pipe cannot leave the other read blocked.
                string errors = host.StandardError.ReadToEndAsync().Result;
                log = host.StandardOutput.ReadToEnd();
                // Waits up to two minutes; the captured log becomes the failure message.
                Assert.True(host.WaitForExit(120000), log);
                // A non-zero exit code is only accepted when nothing was written to standard
                // error; the code goes back to the caller to check.
                Assert.True(host.ExitCode == 0 || errors == "", errors);
                return host.ExitCode;
            }
        }

        [Fact]
        public void QuietRunInstallsBothPackagesWithTheSelectedFeatures()
        {
            string log;
            Assert.Equal(0, Run(HostFolder, "/quiet", out log));

            // With a fresh state folder nothing is installed yet; Samples is planned Absent while
            // the other three features are Local.
            Assert.Contains("[LoggerBootstrapper_DetectBegin] Installed = False", log);
            Assert.Contains("FeatureId = F_Driver, PackageId = MainDriver, State = Local", log);
            Assert.Contains("FeatureId = F_Docs, PackageId = MainDriver, State = Local", log);
            Assert.Contains("FeatureId = F_Tools, PackageId = Utilities, State = Local", log);
            Assert.Contains("FeatureId = F_Samples, PackageId = Utilities, State = Absent", log);
            Assert.Contains("Execute = Install, PackageId = MainDriver", log);
            Assert.Contains("Execute = Install, PackageId = Utilities", log);
            Assert.Contains("[LoggerBootstrapper_ApplyComplete] Restart = None, Status0", log);
            Assert.Contains("Running utility sequence Install", log);
            // The applied configuration is recorded in setup.xml inside the state folder.
            Assert.Contains("<EffectiveConfig>Install</EffectiveConfig>", File.ReadAllText(Path.Combine(_stateFolder, "setup.xml")));
        }

        [Fact]
        public void InstalledBundleIsModifiedRepairedAndRemoved()
        {
            string log;
            Assert.Equal(0, Run(HostFolder, "/quiet", out log));

            // The state folder is the same as the first run's, so the bundle is detected as
            // installed and a plain quiet run becomes a modify.
            Assert.Equal(0, Run(HostFolder, "/quiet", out log));
            Assert.Contains("[LoggerBootstrapper_DetectBegin] Installed = True", log);
            Assert.Contains("Running utility sequence Modify", log);

            Assert.Equal(0, Run(HostFolder, "/repair /quiet", out log));
            Assert.Contains("Execute = Repair, PackageId = MainDriver", log);
            // Repair touches MainDriver only; Utilities has no requested action.
            Assert.Contains("Execute = None, PackageId = Utilities, Requested = None", log);
            Assert.Contains("Running utility sequence Repair", log);

            Assert.Equal(0, Run(HostFolder, "/uninstall /quiet", out log));
            Assert.Contains("Execute = Uninstall, PackageId = MainDriver", log);
            Assert.Contains("Execute = Uninstall, PackageId = Utilities", log);
            Assert.Contains("Running utility sequence Uninstall", log);

            // After the uninstall, the next run detects nothing installed again.
            Assert.Equal(0, Run(HostFolder, "/quiet", out log));
            Assert.Contains("[LoggerBootstrapper_DetectBegin] Installed = False", log);
        }

        /// <summary>Copies the host folder with one text of its BundleDefinition.xml replaced.</summary>
        private string CopyHost(string oldText, string newText)
        {
            // The copy is made inside the state folder so Dispose removes it; only top-level files
            // are copied.
            string hostCopy = Path.Combine(_stateFolder, "host");
            Directory.CreateDirectory(hostCopy);
            foreach (string file in Directory.GetFiles(HostFolder))
            {
                File.Copy(file, Path.Combine(hostCopy, Path.GetFileName(file)));
            }
            string definition = Path.Combine(hostCopy, "BundleDefinition.xml");
            // Replace changes every occurrence, and when oldText is absent the definition is
            // written back unchanged.
            File.WriteAllText(definition, File.ReadAllText(definition).Replace(oldText, newText));
            return hostCopy;
        }

        [Fact]
        public void FailedLaunchConditionEndsTheRunWithoutApplying()
        {
            // A minimum OS version of 99.0 makes the launch condition fail, so the run must exit
            // with an error, log the message and never reach ApplyBegin.
            string hostCopy = CopyHost("minVersion=\"5.1\"", "minVersion=\"99.0\"");

            string log;
            Assert.NotEqual(0, Run(hostCopy, "/quiet", out log));
            Assert.Contains("This operating system version is not supported.", log);
            Assert.DoesNotContain("ApplyBegin", log);
        }

        [Fact]
        public void PackageParamsBecomeEngineVariables()
        {
            string log;
            Assert.Equal(0, Run(HostFolder, "/quiet", out log));

            // Each Properties pair of a package becomes a string variable named from the package
            // id and the property name.
            Assert.Contains("Setting string variable 'MainDriver_REBOOT' to value 'ReallySuppress'", log);
            Assert.Contains("Setting string variable 'MainDriver_INSTALLLEVEL' to value '100'", log);
            Assert.Contains("Setting string variable 'Utilities_REBOOT' to value 'ReallySuppress'", log);
        }

        [Fact]
        public void DefinitionVariablesReachTheEngineWhenTheirConditionHolds()
        {
            // Inserts a Variables section just before the closing root tag of the copied
            // definition.
            string hostCopy = CopyHost("</MWGBundleDefinition>", @"  <Variables>
    <EngineString Id=""Channel"" Value=""beta"" Condition=""Mode = &quot;test&quot;"" />
    <EngineString Id=""Track"" Value=""stable"" Condition=""Mode = &quot;release&quot;"" />
    <EngineNumeric Id=""Retries"" Value=""3"" />
    <EngineNumeric Id=""Timeout"" Value=""ten"" />
    <EngineVersion Id=""MinDriver"" Value=""2.1.0"" />
  </Variables>
</MWGBundleDefinition>");

            string log;
            // Mode=test on the command line sets the variable that both conditions compare
            // against.
            Assert.Equal(0, Run(hostCopy, "/quiet Mode=test", out log));

            Assert.Contains("Setting string variable 'Channel' to value 'beta'", log);
            // Track's condition is false, so Track is never set; Timeout does not parse as a
            // number and is dropped.
            Assert.DoesNotContain("'Track'", log);
            Assert.Contains("Setting numeric variable 'Retries' to value 3", log);
            Assert.DoesNotContain("'Timeout'", log);
            // The three-part version is logged in four-part form.
            Assert.Contains("Setting version variable 'MinDriver' to value '2.1.0.0'", log);
        }
    }
}
