/*
 * Four detection outcomes with fixed values, Initializing being zero.
 */
namespace Intel.SELVILIN.Bootstrapper.UX
{
     enum DetectionState
     {
        Initializing = 0,
        DetectedAbsent = 1,
        DetectedUpgrade = 2,
        DetectedDowngrade = 3
     }
}
