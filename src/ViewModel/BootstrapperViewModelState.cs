/*
 * Names bootstrapper view model states; None is the default zero value.
 */
using System;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel {
  public enum BootstrapperViewModelState {
    None,
    Initializing,
    Modify,
    Uninstall,
    Install,
    Customize,
    Progress,
    Finalize,
    Notification,
  }
}
