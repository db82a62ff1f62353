/*
 * Names four kinds of log message, from Error down to Message.
 */
namespace Intel.SELVILIN.Bootstrapper.UX.Models {
	internal enum LogMessageType
	{
		Error,
		Warning,
		Notice,
		Message,
	}
}
