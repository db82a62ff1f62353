/*
 * Names the two choices for settings on uninstall: save or discard.
 */
namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel {
	internal enum UninstallSettingsDisposition {
		Save,
		Discard,
	}
}
