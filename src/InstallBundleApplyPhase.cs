/*
 * Six apply phases with explicit values running from zero through five.
 */
namespace Intel.SELVILIN.Bootstrapper.UX
{
    public enum InstallBundleApplyPhase
    {
        NotStarted = 0,
        Cancelling = 1,
        Planning = 2,
        Caching = 3,
        Applying = 4,
        Finished = 5
    }
}
