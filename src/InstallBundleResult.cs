/*
 * Six result values with implicit numbering, so Success is zero.
 */
namespace Intel.SELVILIN.Bootstrapper.UX
{
    public enum InstallBundleResult
    {
        Success,
        Failed,
        Help,
        Blocked,
        Cancelled,
        Unknown
    }
}
