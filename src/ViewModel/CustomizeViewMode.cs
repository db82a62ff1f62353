/*
 * Names the three modes a customize view can run in.
 */
using Microsoft.Deployment.WindowsInstaller;
using Intel.SELVILIN.MVVM;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel {
	internal enum CustomizeViewMode
	{
		Install,
		Modify,
		Upgrade
	}
}
