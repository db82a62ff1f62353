/*
 * Three feature states, with NotFound as zero and so the default.
 */
using System.Xml.Serialization;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    public enum LegacyFeatureState
    {
        NotFound,
        Selected,
        Unselected
    }
}
