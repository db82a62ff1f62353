using System.Windows;
using System.Windows.Input;

using Intel.SELVILIN.Bootstrapper.UX.Models;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel
{
    public class NotificationPopupViewModel : MVVM.Observable
    {
        RalraNexViewModel _parentView;
        SELVILINInstallBundle _model;

        public NotificationPopupViewModel(RalraNexViewModel parentView)
        {
            _parentView = parentView;
            _model = _parentView.Model;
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

        public ICommand CloseCommand
        {
            get { return _parentView.CloseCommand; }
        }

        public string CloseText
        {
            get { return _model.GetLocalizedString("IDS_BootStrapper_Close"); }
        }
    }
}
