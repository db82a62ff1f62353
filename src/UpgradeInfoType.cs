/*
 * Three upgrade kinds, with Supported as zero and so the default.
 */
namespace Intel.SELVILIN.Bootstrapper.UX
{
    public enum UpgradeInfoType
    {
        Supported,
        Unsupported,
        Migrate
    }
}
