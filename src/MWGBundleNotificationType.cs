/*
 * Four notification kinds, Information through Help, numbered zero to three.
 */
namespace Intel.SELVILIN.Bootstrapper.UX
{
   public  enum MWGBundleNotificationType
    {
        Information,
        Warning,
        Error,
        Help,
    }
}
