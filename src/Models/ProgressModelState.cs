/*
 * Names progress model states, from Initializing through Finished, plus two cancellation states.
 */
using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX.Models {
  public enum ProgressModelState {
    Initializing,
    Planning,
    RestorePoint,
    Caching,
    Verifying,
    Executing,
    Finished,
    Cancelling,
    Cancelled,
  }
}
