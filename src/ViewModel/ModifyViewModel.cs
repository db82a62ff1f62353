using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel
{
    public class ModifyViewModel : Observable
    {
        private RalraNexViewModel _parentView;
        private SELVILINInstallBundle _model;

        public ModifyViewModel(RalraNexViewModel parentView)
        {
            _parentView = parentView;
            _model = _parentView.Model;
        }

        public SELVILINInstallBundle Model
        {
            get { return _model; }
        }
    }
}
