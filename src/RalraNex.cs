using System.Windows.Threading;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.Bootstrapper.UX.View;
using Intel.SELVILIN.Bootstrapper.UX.ViewModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(Intel.SELVILIN.Bootstrapper.UX.RalraNex))]

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// The bootstrapper application the engine creates and runs.
    /// </summary>
    public class RalraNex : BootstrapperApplication
    {
        /// <summary>
        /// Held as object so that a run without a window never loads the WPF assemblies.
        /// </summary>
        private object _view;

        /// <summary>
        /// The dispatcher of the thread that runs the screens and the model's changes.
        /// </summary>
        public static Dispatcher Dispatcher { get; private set; }

        public RalraNexView View
        {
            get { return (RalraNexView)_view; }
        }

        protected override void Run()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
            SELVILINInstallBundle model = new SELVILINInstallBundle(this);
            RalraNexViewModel viewModel = new RalraNexViewModel(model);

            if (Display.Full == Command.Display || Display.Passive == Command.Display)
            {
                ShowView(viewModel);
            }

            model.Detect();
            Dispatcher.Run();
            Engine.Quit(model.ExitCode);
        }

        private void ShowView(RalraNexViewModel viewModel)
        {
            RalraNexView view = new RalraNexView(viewModel);
            _view = view;
            view.Show();
        }
    }
}
