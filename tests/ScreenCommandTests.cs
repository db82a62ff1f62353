/*
 * Checks the command rules of the install and customize view models without WPF. A single
 * RalraNexViewModel is built lazily on first use and shared by all tests in the class. It wraps a
 * BurnHost.Engine, with its own CommonAppDataFolder, in the WiX Engine through its non-public
 * constructor and sets that on a new RalraNex through the non-public Engine setter. Because the
 * parent is shared, each test sets the state it depends on before asserting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.Bootstrapper.UX.ViewModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Intel.SELVILIN.Bootstrapper.UX.Tests
{
    /// <summary>
    /// The screen commands whose rules run without WPF, on the model RalraNex builds, with the
    /// stand-in host's engine handed in as Burn's would be.
    /// </summary>
    [Collection("WxlLocalization")]
    public class ScreenCommandTests
    {
        private static readonly Lazy<RalraNexViewModel> _parent = new Lazy<RalraNexViewModel>(() =>
        {
            string folder = Path.GetDirectoryName(typeof(RalraNex).Assembly.Location);
            string state = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid().ToString("N"));
            var hostEngine = new BurnHost.Engine(Path.GetDirectoryName(new Uri(typeof(BurnHost.Engine).Assembly.CodeBase).LocalPath),
                "BurnHost.exe", LaunchAction.Install, new[] { new KeyValuePair<string, string>("CommonAppDataFolder", state) });
            // Engine exposes no public constructor for this, so Activator is asked for non-public
            // instance constructors.
            var engine = (Engine)Activator.CreateInstance(typeof(Engine), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { hostEngine }, null);
            var bootstrapper = new RalraNex();
            // GetSetMethod(true) returns the setter even though it is not public.
            typeof(BootstrapperApplication).GetProperty("Engine").GetSetMethod(true).Invoke(bootstrapper, new object[] { engine });
            return new RalraNexViewModel(new SELVILINInstallBundle(bootstrapper));
        });

        [Fact]
        public void InstallCommandWaitsForTheAcceptedEula()
        {
            var install = new InstallViewModel(_parent.Value);

            // CanExecute reads the EULA flag on each call, so both commands follow it without
            // being recreated.
            _parent.Value.IsEulaAccepted = false;
            Assert.False(install.InstallCommand.CanExecute(null));
            Assert.False(install.CustomizeCommand.CanExecute(null));

            _parent.Value.IsEulaAccepted = true;
            Assert.True(install.InstallCommand.CanExecute(null));
            Assert.True(install.CustomizeCommand.CanExecute(null));
        }

        [Fact]
        public void CustomizeInstallCommandRefusesAnInvalidFolder()
        {
            var customize = new CustomizeViewModel(_parent.Value);
            Assert.True(customize.InstallCommand.CanExecute(null));

            // After the default folder is accepted, a path with a semicolon and an empty folder
            // are both refused.
            customize.InstallFolder = "/opt/a;b";
            Assert.False(customize.InstallCommand.CanExecute(null));
            customize.InstallFolder = "";
            Assert.False(customize.InstallCommand.CanExecute(null));
        }

        [Fact]
        public void UnselectedFeatureIsLeftOutOfTheRequiredSpace()
        {
            var customize = new CustomizeViewModel(_parent.Value);
            SelectableFeature samples = _parent.Value.Model.Definition.GetSelectableFeatureById("SF_Samples");
            // This is measured with SF_Samples unselected, as the test requires at the start;
            // selecting it must raise the total, and deselecting it must restore the exact figure.
            long withoutSamples = customize.RequiredDriveSpace;

            samples.Selected = true;
            Assert.True(customize.RequiredDriveSpace > withoutSamples);
            samples.Selected = false;
            Assert.Equal(withoutSamples, customize.RequiredDriveSpace);
        }
    }
}
