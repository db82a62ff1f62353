using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
    /// <summary>
    /// Progress of the running apply as the progress screen shows it, and the user's request to
    /// cancel it.
    /// </summary>
    public class ProgressModel : Observable
    {
        private ProgressModelState _state;
        private int _progress;
        private int _stepProgress;
        private string _progressMessage;
        private string _stepProgressMessage;

        public ProgressModel()
        {
            _state = ProgressModelState.Initializing;
            _progressMessage = "";
            _stepProgressMessage = "";
        }

        public ProgressModelState State
        {
            get { return _state; }
            set
            {
                _state = value;
                SignalPropertyChanged("State");
            }
        }

        /// <summary>
        /// Overall progress in percent.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                SignalPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Progress of the current package in percent.
        /// </summary>
        public int StepProgress
        {
            get { return _stepProgress; }
            set
            {
                _stepProgress = value;
                SignalPropertyChanged("StepProgress");
            }
        }

        public string ProgressMessage
        {
            get { return _progressMessage; }
            set
            {
                _progressMessage = value;
                SignalPropertyChanged("ProgressMessage");
            }
        }

        public string StepProgressMessage
        {
            get { return _stepProgressMessage; }
            set
            {
                _stepProgressMessage = value;
                SignalPropertyChanged("StepProgressMessage");
            }
        }

        /// <summary>
        /// Asks for the apply to stop; the engine is answered Cancel at its next progress callback.
        /// </summary>
        public void Cancel()
        {
            State = ProgressModelState.Cancelling;
        }
    }
}
