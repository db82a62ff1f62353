/*
 * Two IPC transports, and WG_IPC_TYPE_COUNT, at value two, equals their number.
 */
namespace Intel.SELVILIN.Bootstrapper.UX
{
   public enum WG_IPC_TYPE
    {
        WG_IPC_TYPE_NAMED_PIPES,
        WG_IPC_TYPE_SOCKECTS,
        WG_IPC_TYPE_COUNT
    }
}
