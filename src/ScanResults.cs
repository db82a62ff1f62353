/*
 * Three scan outcomes, and Yes is zero, the default for an unset value.
 */
namespace Intel.SELVILIN.Bootstrapper.UX
{
    public enum ScanResults
    {
        Yes,
        No,
        Canceled
    }
}
