/*
 * Maps a progress value to an eased value for the sine, polynomial, exponential, circular, back,
 * elastic and bounce curves, each in In, Out and InOut form. Every (time, duration) overload
 * divides time by duration and forwards to the single-argument form, so a zero duration passes
 * infinity or NaN straight through. GetFunction turns an EaseTypes value into a delegate, and
 * GetValue selects and invokes it in one call. Inputs are never clamped: most curves give 0 at t =
 * 0 and 1 at t = 1, while Back and Elastic leave the 0..1 range in between.
 */
using UnityEngine;

namespace Brivatia
{
    public static class Ease
    {
        /// <summary>
        /// Scaling t by PiOver2 makes the sine curves cover a quarter period as t runs from 0 to 1.
        /// </summary>
        private const float PiOver2 = Mathf.PI * 0.5f;
        private const float TwoPi = Mathf.PI * 2;
        /// <summary>
        /// BackC1 sets how far the Back curves overshoot, and BackC3 = BackC1 + 1 makes InBack(1) =
        /// BackC3 - BackC1 = 1. InOutBack uses BackC2 and BackC2PlusOne in the same two roles.
        /// </summary>
        private const float BackC1 = 1.70158f;
        private const float BackC2 = BackC1 * 1.525f;
        private const float BackC2PlusOne = BackC2 + 1.0f;
        private const float BackC3 = BackC1 + 1.0f;
        /// <summary>
        /// ElasticC4 sets the oscillation period for InElastic and OutElastic, and ElasticC5 does
        /// the same for InOutElastic.
        /// </summary>
        private const float ElasticC4 = TwoPi / 3;
        private const float ElasticC5 = TwoPi / 4.5f;
        /// <summary>
        /// BounceN1 is 2.75 squared (7.5625), so the first OutBounce parabola reaches exactly 1 at
        /// t = 1 / 2.75. The D constants are the segment boundaries and parabola centres, all
        /// expressed as fractions of 2.75.
        /// </summary>
        private const float BounceN1 = 7.5625f;
        private const float BounceD1 = 2.75f;
        private const float BounceD2 = 1f / BounceD1;
        private const float BounceD3 = 1.5f / BounceD1;
        private const float BounceD4 = 2f / BounceD1;
        private const float BounceD5 = 2.25f / BounceD1;
        private const float BounceD6 = 2.5f / BounceD1;
        private const float BounceD7 = 2.625f / BounceD1;

        /// <summary>
        /// Takes progress already divided by duration, so only the single-argument overloads
        /// convert to this delegate.
        /// </summary>
        public delegate float EaseFunction(float t);

        public static float Linear(float time)
        {
            return time;
        }

        public static float Linear(float time, float duration)
        {
            return time / duration;
        }

        public static float InSine(float time, float duration)
        {
            return InSine(time / duration);
        }

        public static float InSine(float t)
        {
            // Gives 1 - cos(t * pi/2): t = 0 yields 1 - 1 = 0, and t = 1 yields 1 - 0 = 1.
            return (-Mathf.Cos(t * PiOver2) + 1.0f);
        }

        public static float OutSine(float time, float duration)
        {
            return OutSine(time / duration);
        }

        public static float OutSine(float t)
        {
            return Mathf.Sin(t * PiOver2);
        }

        public static float InOutSine(float time, float duration)
        {
            return InOutSine(time / duration);
        }

        public static float InOutSine(float t)
        {
            // Runs half a cosine period, so t = 0.5 gives -0.5 * (0 - 1) = 0.5.
            return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1);
        }

        public static float InQuad(float time, float duration)
        {
            return InQuad(time / duration);
        }

        public static float InQuad(float t)
        {
            return t * t;
        }

        public static float OutQuad(float time, float duration)
        {
            return OutQuad(time / duration);
        }

        public static float OutQuad(float t)
        {
            // Expands to 1 - (1 - t)^2, the mirror image of InQuad.
            return -(t * (t - 2.0f));
        }

        public static float InOutQuad(float time, float duration)
        {
            return InOutQuad(time / duration);
        }

        /// <summary>
        /// The InOut polynomial curves share one pattern. The first half is 2^(n-1) * t^n, for
        /// example InOutQuad(0.25) = 2 * 0.0625 = 0.125. The second half sets u = 2 - 2t and
        /// returns 1 - u^n / 2, so both halves give 0.5 at t = 0.5 and the curve reaches 1 at t =
        /// 1.
        /// </summary>
        public static float InOutQuad(float t)
        {
            if (t < 0.5f)
            {
                return 2.0f * t * t;
            }

            float ax2p2 = -2.0f * t + 2.0f;
            return 1.0f - ax2p2 * ax2p2 * 0.5f;
        }

        public static float InCubic(float time, float duration)
        {
            return InCubic(time / duration);
        }

        public static float InCubic(float t)
        {
            return t * t * t;
        }

        public static float OutCubic(float time, float duration)
        {
            return OutCubic(time / duration);
        }

        public static float OutCubic(float t)
        {
            // The Out polynomial curves reflect the In curve: 1 - (1 - t)^n.
            float cm1 = 1.0f - t;
            return 1.0f - cm1 * cm1 * cm1;
        }

        public static float InOutCubic(float time, float duration)
        {
            return InOutCubic(time / duration);
        }

        public static float InOutCubic(float t)
        {
            if (t < 0.5f)
            {
                return 4.0f * t * t * t;
            }

            float ax2p2 = -2.0f * t + 2.0f;
            return 1.0f - ax2p2 * ax2p2 * ax2p2 * 0.5f;
        }

        public static float InQuartic(float time, float duration)
        {
            return InQuartic(time / duration);
        }

        public static float InQuartic(float t)
        {
            return t * t * t * t;
        }

        public static float OutQuartic(float time, float duration)
        {
            return OutQuartic(time / duration);
        }

        public static float OutQuartic(float t)
        {
            float cm1 = 1.0f - t;
            return 1.0f - cm1 * cm1 * cm1 * cm1;
        }

        public static float InOutQuartic(float time, float duration)
        {
            return InOutQuartic(time / duration);
        }

        public static float InOutQuartic(float t)
        {
            if (t < 0.5f)
            {
                return 8.0f * t * t * t * t;
            }

            float ax2p2 = -2.0f * t + 2.0f;
            return 1.0f - ax2p2 * ax2p2 * ax2p2 * ax2p2 * 0.5f;
        }

        public static float InQuintic(float time, float duration)
        {
            return InQuintic(time / duration);
        }

        public static float InQuintic(float t)
        {
            return t * t * t * t * t;
        }

        public static float OutQuintic(float time, float duration)
        {
            return OutQuintic(time / duration);
        }

        public static float OutQuintic(float t)
        {
            float cm1 = (1.0f - t);
            return 1.0f - cm1 * cm1 * cm1 * cm1 * cm1;
        }

        public static float InOutQuintic(float time, float duration)
        {
            return InOutQuintic(time / duration);
        }

        public static float InOutQuintic(float t)
        {
            if (t < 0.5f)
            {
                return 16.0f * t * t * t * t * t;
            }

            float ax2p2 = -2.0f * t + 2.0f;
            return 1.0f - ax2p2 * ax2p2 * ax2p2 * ax2p2 * ax2p2 * 0.5f;
        }

        public static float InExpo(float time, float duration)
        {
            return InExpo(time / duration);
        }

        public static float InExpo(float t)
        {
            // The formula gives 2^-10 (about 0.000977) at t = 0, not 0, so that endpoint is pinned
            // to exactly 0.
            return t == 0.0f ? 0.0f : Mathf.Pow(2.0f, 10.0f * t - 10.0f);
        }

        public static float OutExpo(float time, float duration)
        {
            return OutExpo(time / duration);
        }

        public static float OutExpo(float t)
        {
            // The formula gives 1 - 2^-10 at t = 1, so that endpoint is pinned to exactly 1.
            return t == 1.0f ? 1.0f : 1.0f - Mathf.Pow(2.0f, -10.0f * t);
        }

        public static float InOutExpo(float time, float duration)
        {
            return InOutExpo(time / duration);
        }

        public static float InOutExpo(float t)
        {
            // Both endpoints are pinned for the same reason as in InExpo and OutExpo. Each half is
            // a scaled exponential that gives 0.5 at t = 0.5: 2^0 / 2 = 0.5 and (2 - 2^0) / 2 =
            // 0.5.
            if (t == 0.0f)
            {
                return 0.0f;
            }

            if (t == 1.0f)
            {
                return 1.0f;
            }

            if (t < 0.5f)
            {
                return Mathf.Pow(2, 20 * t - 10.0f) * 0.5f;
            }

            return (2.0f - Mathf.Pow(2.0f, -20.0f * t + 10.0f)) * 0.5f;
        }

        public static float InCircular(float time, float duration)
        {
            return InCircular(time / duration);
        }

        public static float InCircular(float t)
        {
            // For |t| > 1 the square root gets a negative argument, and Mathf.Sqrt returns NaN.
            return 1.0f - Mathf.Sqrt(1.0f - t * t);
        }

        public static float OutCircular(float time, float duration)
        {
            return OutCircular(time / duration);
        }

        public static float OutCircular(float t)
        {
            float tm1 = (t - 1.0f);
            return Mathf.Sqrt(1.0f - tm1 * tm1);
        }

        public static float InOutCircular(float time, float duration)
        {
            return InOutCircular(time / duration);
        }

        public static float InOutCircular(float t)
        {
            // tx2 is used only by the first half. The second half uses -2t + 2, which falls from 1
            // to 0 as t goes from 0.5 to 1.
            float tx2 = t * 2.0f;

            if (t < 0.5f)
            {
                return (1.0f - Mathf.Sqrt(1.0f - tx2 * tx2)) * 0.5f;
            }

            float tm2p2 = -2.0f * t + 2.0f;
            return (Mathf.Sqrt(1.0f - tm2p2 * tm2p2) + 1.0f) * 0.5f;
        }

        public static float InBack(float time, float duration)
        {
            return InBack(time / duration);
        }

        public static float InBack(float t)
        {
            // The result is negative while t < BackC1 / BackC3 (about 0.63), which produces the
            // initial pull back before the curve rises to 1.
            return BackC3 * t * t * t - BackC1 * t * t;
        }

        public static float OutBack(float time, float duration)
        {
            return OutBack(time / duration);
        }

        public static float OutBack(float t)
        {
            float tm1 = t - 1.0f;
            // Equals 1 - InBack(1 - t), so the curve rises above 1 before settling at 1.
            return 1.0f + BackC3 * tm1 * tm1 * tm1 + BackC1 * tm1 * tm1;
        }

        public static float InOutBack(float time, float duration)
        {
            return InOutBack(time / duration);
        }

        public static float InOutBack(float t)
        {
            float tx2 = t * 2.0f;

            if (t < 0.5f)
            {
                // The first half evaluates the stronger back curve on 2t and halves it. The second
                // half uses tm2 = 2t - 2, which runs from -1 to 0, so t = 1 gives (0 + 2) * 0.5 =
                // 1.
                return (tx2 * tx2 * (BackC2PlusOne * tx2 - BackC2)) * 0.5f;
            }

            float tm2 = tx2 - 2.0f;
            return (tm2 * tm2 * (BackC2PlusOne * tm2 + BackC2) + 2.0f) * 0.5f;
        }

        public static float InElastic(float time, float duration)
        {
            return InElastic(time / duration);
        }

        public static float InElastic(float t)
        {
            // The endpoints are pinned because the 2^(10t - 10) factor is not 0 at t = 0, and
            // float rounding in the sine term would leave residue at t = 1.
            if (t == 0)
            {
                return 0.0f;
            }

            if (t == 1.0f)
            {
                return 1.0f;
            }

            return -Mathf.Pow(2.0f, 10.0f * t - 10.0f) * Mathf.Sin((10.0f * t - 10.75f) * ElasticC4);
        }

        public static float OutElastic(float time, float duration)
        {
            return OutElastic(time / duration);
        }

        public static float OutElastic(float t)
        {
            if (t == 0.0f)
            {
                return 0.0f;
            }

            if (t == 1.0f)
            {
                return 1.0f;
            }

            // A sine wave whose amplitude decays by 2^(-10t) oscillates around 1, so the output
            // passes above 1 before settling.
            return Mathf.Pow(2.0f, -10.0f * t) * Mathf.Sin((t * 10.0f - 0.75f) * ElasticC4) + 1.0f;
        }

        public static float InOutElastic(float time, float duration)
        {
            return InOutElastic(time / duration);
        }

        public static float InOutElastic(float t)
        {
            if (t == 0.0f)
            {
                return 0.0f;
            }

            if (t == 1.0f)
            {
                return 1.0f;
            }

            // tx20 feeds both halves. The exponential amplitude is largest near t = 0.5, where the
            // two halves meet.
            float tx20 = t * 20.0f;

            if (t < 0.5f)
            {
                return -(Mathf.Pow(2.0f, tx20 - 10.0f) * Mathf.Sin((tx20 - 11.125f) * ElasticC5)) * 0.5f;
            }

            return (Mathf.Pow(2.0f, -tx20 + 10.0f) * Mathf.Sin((tx20 - 11.125f) * ElasticC5)) * 0.5f + 1.0f;
        }

        public static float InBounce(float time, float duration)
        {
            return InBounce(time / duration);
        }

        public static float InBounce(float t)
        {
            // Reflects OutBounce in time and value, so the bounces happen at the start instead of
            // the end.
            return 1.0f - OutBounce(1.0f - t);
        }

        public static float OutBounce(float time, float duration)
        {
            return OutBounce(time / duration);
        }

        public static float OutBounce(float t)
        {
            // There are four parabolic arcs with boundaries at 1/2.75, 2/2.75 and 2.5/2.75. Each
            // arc is lifted to 0.75, 0.9375 and 0.984375 at its centre, so the bounces get
            // smaller. For example, t = 1 lands in the last arc and gives 7.5625 * (0.375/2.75)^2
            // + 0.984375 = 1.
            if (t < BounceD2)
            {
                return BounceN1 * t * t;
            }
            else if (t < BounceD4)
            {
                return BounceN1 * (t - BounceD3) * (t - BounceD3) + 0.75f;
            }
            else if (t < BounceD6)
            {
                return BounceN1 * (t - BounceD5) * (t - BounceD5) + 0.9375f;
            }
            else
            {
                return BounceN1 * (t - BounceD7) * (t - BounceD7) + 0.984375f;
            }
        }

        public static float InOutBounce(float time, float duration)
        {
            return InOutBounce(time / duration);
        }

        public static float InOutBounce(float t)
        {
            if (t < 0.5f)
            {
                // The first half is InBounce squeezed into 0..0.5, and the second is OutBounce
                // squeezed into 0.5..1. Both give (1 ± 0) * 0.5 = 0.5 at t = 0.5.
                return (1.0f - OutBounce(1.0f - 2.0f * t)) * 0.5f;
            }

            return (1.0f + OutBounce((2.0f * t) - 1.0f)) * 0.5f;
        }

        public static EaseFunction GetFunction(EaseTypes easeType)
        {
            switch (easeType)
            {
                // default shares the Linear case, so an EaseTypes value with no case of its own
                // falls back to Linear instead of throwing.
                default:
                case EaseTypes.Linear:
                    // Each method-group conversion picks the single-argument overload, because
                    // that is the only one matching EaseFunction.
                    return Linear;
                case EaseTypes.InSine:
                    return InSine;
                case EaseTypes.OutSine:
                    return OutSine;
                case EaseTypes.InOutSine:
                    return InOutSine;
                case EaseTypes.InQuad:
                    return InQuad;
                case EaseTypes.OutQuad:
                    return OutQuad;
                case EaseTypes.InOutQuad:
                    return InOutQuad;
                case EaseTypes.InCubic:
                    return InCubic;
                case EaseTypes.OutCubic:
                    return OutCubic;
                case EaseTypes.InOutCubic:
                    return InOutCubic;
                case EaseTypes.InQuartic:
                    return InQuartic;
                case EaseTypes.OutQuartic:
                    return OutQuartic;
                case EaseTypes.InOutQuartic:
                    return InOutQuartic;
                case EaseTypes.InQuintic:
                    return InQuintic;
                case EaseTypes.OutQuintic:
                    return OutQuintic;
                case EaseTypes.InOutQuintic:
                    return InOutQuintic;
                case EaseTypes.InExpo:
                    return InExpo;
                case EaseTypes.OutExpo:
                    return OutExpo;
                case EaseTypes.InOutExpo:
                    return InOutExpo;
                case EaseTypes.InCircular:
                    return InCircular;
                case EaseTypes.OutCircular:
                    return OutCircular;
                case EaseTypes.InOutCircular:
                    return InOutCircular;
                case EaseTypes.InBack:
                    return InBack;
                case EaseTypes.OutBack:
                    return OutBack;
                case EaseTypes.InOutBack:
                    return InOutBack;
                case EaseTypes.InElastic:
                    return InElastic;
                case EaseTypes.OutElastic:
                    return OutElastic;
                case EaseTypes.InOutElastic:
                    return InOutElastic;
                case EaseTypes.InBounce:
                    return InBounce;
                case EaseTypes.OutBounce:
                    return OutBounce;
                case EaseTypes.InOutBounce:
                    return InOutBounce;
            }
        }

        public static float GetValue(EaseTypes easeType, float time, float duration)
        {
            // Divides by duration before selecting, so the same zero-duration behaviour as the
            // per-curve overloads applies.
            return GetValue(easeType, time / duration);
        }

        public static float GetValue(EaseTypes easeType, float t)
        {
            return GetFunction(easeType).Invoke(t);
        }
    }
}
