/*
 * Names easing curve shapes as integer values; after Linear, each family takes three consecutive
 * values in In, Out, InOut order.
 */
using UnityEngine;

namespace Brivatia
{
    public enum EaseTypes : int
    {
        Linear = 0,
        /// <summary>
        /// InSine is 1, so the ten families run up to InOutBounce at 30.
        /// </summary>
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuartic, OutQuartic, InOutQuartic,
        InQuintic, OutQuintic, InOutQuintic,
        InExpo, OutExpo, InOutExpo,
        InCircular, OutCircular, InOutCircular,
        InBack, OutBack, InOutBack,
        InElastic, OutElastic, InOutElastic,
        InBounce, OutBounce, InOutBounce
    }
}
