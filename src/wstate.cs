/*
 * Groups a nullable disabled flag, an untyped smode value and an optional service status.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;

namespace Intel.SELVILIN.Bootstrapper.UX {
	struct wstate {
		public Boolean? Disabled;
		public object smode;
		public ServiceControllerStatus? stat;

	}
}
