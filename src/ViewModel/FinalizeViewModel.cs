/*
 * Backs the last screen of the installer. It turns the model's Result into a localized message and
 * passes on the window's own close command and label. It keeps no state beyond the parent view
 * model and the bundle model, both read once in the constructor.
 */
using System.Windows.Input;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel
{
    public class FinalizeViewModel : Observable
    {
        private RalraNexViewModel _parentView;
        private SELVILINInstallBundle _model;

        public FinalizeViewModel(RalraNexViewModel parentView)
        {
            _parentView = parentView;
            _model = _parentView.Model;
        }

        public SELVILINInstallBundle Model
        {
            get { return _model; }
        }

        /// <summary>
        /// The outcome of the run; any result other than Success or Cancelled is reported as a
        /// failure.
        /// </summary>
        public string ResultMessage
        {
            get
            {
                string id;
                // Result is read on each get, and this class raises no change notification for
                // ResultMessage, so the text matches whatever the model holds when the binding
                // reads it.
                switch (_model.Result)
                {
                    case InstallBundleResult.Success:
                        id = "IDS_Finalize_Success";
                        break;
                    case InstallBundleResult.Cancelled:
                        id = "IDS_Finalize_Cancelled";
                        break;
                    default:
                        id = "IDS_Finalize_Failed";
                        break;
                }
                // The id is localized first, and that text is then passed through the model's
                // ResolveBurnVariables.
                return _model.ResolveBurnVariables(_model.GetLocalizedString(id));
            }
        }

        public ICommand CloseCommand
        {
            // Returns the parent's command instead of building one, so this button behaves exactly
            // like the window's own close command.
            get { return _parentView.CloseCommand; }
        }

        public string CloseText
        {
            get { return _model.GetLocalizedString("IDS_BootStrapper_Close"); }
        }
    }
}
