using System.Windows;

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
    }
}
