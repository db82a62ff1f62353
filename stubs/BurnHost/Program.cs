// Stand-in for WiX's Burn engine, used to run the bootstrapper application on a machine without Burn.
// Reads Burn's command line, loads the bootstrapper application into its own AppDomain as Burn's
// managed host does, has the engine start it there on this (main) thread and exits with the code the
// application passes to Quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var action = LaunchAction.Install;
            var display = Display.Full;
            var restart = Restart.Prompt;
            var variables = new List<KeyValuePair<string, string>>();
            var passOn = new List<string>();
            foreach (string arg in args)
            {
                string name = arg.Length > 1 && (arg[0] == '/' || arg[0] == '-') ? arg.Substring(1).ToLowerInvariant() : null;
                switch (name)
                {
                    case "install": action = LaunchAction.Install; break;
                    case "uninstall": action = LaunchAction.Uninstall; break;
                    case "repair": action = LaunchAction.Repair; break;
                    case "modify": action = LaunchAction.Modify; break;
                    case "quiet": case "silent": display = Display.None; break;
                    case "passive": display = Display.Passive; break;
                    case "norestart": restart = Restart.Never; break;
                    case "forcerestart": restart = Restart.Always; break;
                    case "promptrestart": restart = Restart.Prompt; break;
                    default:
                        int equals = arg.IndexOf('=');
                        if (name == null && equals > 0)
                        {
                            variables.Add(new KeyValuePair<string, string>(arg.Substring(0, equals), arg.Substring(equals + 1)));
                        }
                        else
                        {
                            passOn.Add(arg.Any(char.IsWhiteSpace) ? "\"" + arg + "\"" : arg);
                        }
                        break;
                }
            }

            string self = Assembly.GetEntryAssembly().Location;
            string folder = Path.GetDirectoryName(self);
            Engine.Write("Burn stand-in host starting, action: " + action + ", display: " + display + ", restart: " + restart);
            try
            {
                var setup = new AppDomainSetup
                {
                    ApplicationBase = folder,
                    ConfigurationFile = Path.Combine(folder, "BootstrapperCore.config"),
                };
                AppDomain domain = AppDomain.CreateDomain("BootstrapperApplication", null, setup);

                // The engine lives in the application's domain and starts the application there, so that
                // no application object crosses domains: Mono's remoting reflects over every method of a
                // type it marshals (failing on WPF types) and does not copy an [Out] StringBuilder back.
                var engine = (Engine)domain.CreateInstanceAndUnwrap(typeof(Engine).Assembly.FullName, typeof(Engine).FullName,
                    false, BindingFlags.Instance | BindingFlags.Public, null, new object[] { folder, self, action, variables }, null, null);
                Type factoryType = typeof(BootstrapperApplicationFactory);
                var factory = (IBootstrapperApplicationFactory)domain.CreateInstanceAndUnwrap(factoryType.Assembly.FullName, factoryType.FullName);
                int exitCode = engine.Run(factory, CreateCommand(action, display, restart, string.Join(" ", passOn)));
                Engine.Write("Exiting with code " + exitCode);
                Environment.Exit(exitCode);
                return exitCode;
            }
            catch (Exception ex)
            {
                Engine.Write("Failed to run the bootstrapper application: " + ex);
                Environment.Exit(1);
                return 1;
            }
        }

        /// <summary>Command has only private fields (Burn fills it natively), so set them by reflection.</summary>
        private static Command CreateCommand(LaunchAction action, Display display, Restart restart, string commandLine)
        {
            object command = new Command();
            var values = new Dictionary<string, object>
            {
                { "action", action }, { "display", display }, { "restart", restart }, { "wzCommandLine", commandLine },
                { "nCmdShow", 1 }, { "resume", ResumeType.None }, { "hwndSplashScreen", IntPtr.Zero },
                { "relation", RelationType.None }, { "passthrough", false }, { "wzLayoutDirectory", null },
            };
            foreach (var value in values)
            {
                typeof(Command).GetField(value.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(command, value.Value);
            }
            return (Command)command;
        }
    }
}
