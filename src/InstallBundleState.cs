/*
 * Five states numbered implicitly, Initializing being zero and Finalize four.
 */
namespace Intel.SELVILIN.Bootstrapper.UX
{
    public enum InstallBundleState
    {
        Initializing,
        Idle,
        Applying,
        Notification,
        Finalize
    }
}
