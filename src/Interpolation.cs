using System;
using Unity.Mathematics;
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;

namespace Brivatia
{
    /// <summary>
    ///     Interpolation functions
    ///     Note: this should be a struct, however, there is a C# complier bug that is preventing it.
    ///     See Issue:
    ///     https://github.com/dotnet/roslyn/issues/32563
    /// </summary>
    public static class Interpolation
    {
        /// <summary>
        ///     Interpolation types
        /// </summary>
        public enum Type
        {
            Cosine,
            Cubic,
            CubicSmoother,
            Bezier4,
            Bezier3,
            BSpline,
            CatmullRom,
            Hermite
        }

        /// <summary>
        ///     Smooths a variable from it's current position to it's target position given a smooth cd time in seconds
        /// </summary>
        /// <param name="current"> The current variable's value</param>
        /// <param name="target"> Where the variable will approach</param>
        /// <param name="velocity"> Opimization resources for smoothing</param>
        /// <param name="omega"> Omega resource for smoothing iteration</param>
        /// <param name="deltaTime"> The elapsed between iterations </param>
        /// <returns> Smoothed current value</returns>
        public static Vector3 SmoothCD(Vector3 current, Vector3 target
                                     , ref Vector3 velocity, float omega, float deltaTime)
        {
            // Effectively acceleration by force of spring
            var temp = velocity - (current - target) * (omega * omega * deltaTime);

            // Dampen motion
            var damping = 1 + (omega * deltaTime);
            // velocity is carried between calls and must be kept by the caller. Example: current
            // 0, target 1, velocity 0, omega 2, deltaTime 0.5: temp = 2, damping = 2, velocity =
            // 2/4 = 0.5, result 0.25. With deltaTime 0 the value and velocity stay unchanged.
            velocity = temp / (damping * damping);

            // Step velocity
            return current + velocity * deltaTime;
        }

        /// <summary>
        ///     Cosine interpolation between two values
        /// </summary>
        /// <param name="p1"> First point</param>
        /// <param name="p2"> Second point</param>
        /// <param name="t"> Interpolant</param>
        /// <returns> Interpolation</returns>
        public static Vector3 Cosine(Vector3 p1, Vector3 p2, float t)
        {
            const float one = 1.0f;
            const float two = 2.0f;
            // k runs from 0 at t=0 to 1 at t=1 with zero slope at both ends; t=0.5 gives k=0.5.
            // Past 1 the cosine swings back, so t=2 returns p1.
            var         t2  = (float)Math.Cos(t * Math.PI);
            var         k   = (one - t2) / two;
            return p1 * (one - k) + p2 * k;
        }

        /// <summary>
        ///     Cubic interpolation over four points
        /// </summary>
        /// <param name="p0"> First point</param>
        /// <param name="p1"> Second point</param>
        /// <param name="p2"> Third point</param>
        /// <param name="p3"> Last point</param>
        /// <param name="t"> Interpolant</param>
        /// <returns> Interpolation</returns>
        public static Vector3 Cubic(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            var t2 = t * t;
            var a  = p3 - p2 - p0 + p1;
            var b  = p0 - p1 - a;
            var c  = p2 - p0;
            var d  = p1;
            // The curve runs from p1 at t=0 to p2 at t=1, since a+b+c+d sums to p2; p0 and p3 only
            // shape it.
            return a * t * t2 + b * t2 + c * t + d;
        }

        /// <summary>
        ///     Cubic Smoother interpolation over four points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static Vector3 CubicSmoother(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
        {
            var t2       = t * t;
            float a      = -0.5f, b = 0.5f, c = 2.0f, k = 2.5f, l = 1.5f;
            // Same polynomial as CatmullRom, written with named coefficients; it goes from p2 at
            // t=0 to p3 at t=1.
            var   coeff0 = a * p1 + l * p2 - l * p3 + b * p4;
            var   coeff1 = p1 - k * p2 + c * p3 - b * p4;
            var   coeff2 = a * p1 + b * p3;
            var   coeff3 = p2;
            return coeff0 * t * t2 + coeff1 * t2 + coeff2 * t + coeff3;
        }

        /// <summary>
        ///     Bezier interpolation over four points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static Vector3 Bezier4(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
        {
            const float three = 3.0f;
            var         a     = three * (p2 - p1);
            var         b     = three * (p3 - p2) - a;
            // Passes through p1 at t=0 and p4 at t=1 only; p2 and p3 pull the curve. Example:
            // points 0,1,1,0 give 0.75 at t=0.5.
            return (p4 - p1 - a - b) * t * t * t + b * t * t + a * t + p1;
        }

        /// <summary>
        ///     Bezier interpolation over 3 points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static Vector3 Bezier3(Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            const float two = 2.0f, one = 1.0f;
            var         t2 = t * t;
            var         newT = one - t;
            var         newT2 = newT * newT;
            // Quadratic curve that reaches p1 and p3 only; t=0.5 weights the points 0.25, 0.5,
            // 0.25.
            return p1 * newT2 + two * p2 * newT * t + p3 * t2;
        }

        /// <summary>
        ///     B-Spline interpolations over 4 points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static Vector3 BSpline(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
        {
            const float neg1 = -1.0f, neg3 = -3.0f, three = 3.0f, four = 4.0f, six = 6.0f, tsixth = 0.166666666666666667f;
            var         t2 = t * t;
            var         t3 = t * t * t;
            // The curve does not pass through its points: t=0 gives (p1 + 4p2 + p3)/6 and t=1
            // gives (p2 + 4p3 + p4)/6, which is where the next segment, shifted by one point,
            // starts.
            return t3 * (neg1 * p1 + three * p2 - three * p3 + p4) * tsixth +
                   t2 * (three * p1 - six * p2 + three * p3) * tsixth +
                   t * (neg3 * p1 + three * p3) * tsixth +
                   (p1 + four * p2 + p3) * tsixth;
        }

        /// <summary>
        ///     Catmull Rom interpolation over 4 points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static Vector3 CatmullRom(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
        {
            const float neg1 = -1.0f, two = 2.0f, three = 3.0f, four = 4.0f, five = 5.0f, half = 0.5f;
            var         t2 = t * t;
            var         t3 = t * t * t;
            // Runs from p2 at t=0 to p3 at t=1; p1 and p4 only set the end tangents.
            return t3 * (neg1 * p1 + three * p2 - three * p3 + p4) * half +
                   t2 * (two * p1 - five * p2 + four * p3 - p4) * half +
                   t * (neg1 * p1 + p3) * half +
                   p2;
        }


        /// <summary>
        ///      Hermite smoothing along a line.
        ///      http://cubic.org/docs/hermite.htm
        /// </summary>
        /// <param name="p1">A point</param>
        /// <param name="p2">The initial point of interpolation</param>
        /// <param name="p3">The terminal point of interpolation</param>
        /// <param name="p4">A point</param>
        /// <param name="t">Interpolant</param>
        /// <param name="tension">Remains zero</param>
        /// <param name="bias">Adds the path to swing to one side of the line segment or another.</param>
        /// <returns>One dimensional hermite interpolation</returns>
        public static Vector3 Hermite(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t
                                    , float tension, float bias)
        {
            var t2 = t * t;
            var t3 = t * t * t;

            Vector3 m0, m1;

            const float one   = 1.0f;
            const float two   = 2.0f;
            const float three = 3.0f;
            const float half  = 0.5f;
            const float neg2  = -2.0f;

            // Using
            // P(t) = (2t^3 - 3t^2 + 1)p2 +
            //        (t^3 - 2t^2 + t)(p3-p1) +
            //        (3t^2 - 2t^3)p3 +
            //        (t^3 - t)(p4-p2)

            // We calculate our m0 & m1
            m0  = (p2 - p1) * (one + bias) * (one - tension) * half;
            // With bias 0 and tension 0 the tangents are (p3 - p1)/2 and (p4 - p2)/2, the
            // CatmullRom tangents; tension 1 zeroes both, and bias shifts weight between the
            // incoming and outgoing segment.
            m0  += (p3 - p2) * (one - bias) * (one - tension) * half;
            m1  =  (p3 - p2) * (one + bias) * (one - tension) * half;
            m1  += (p4 - p3) * (one - bias) * (one - tension) * half;
            var a0 = two * t3 - three * t2 + one;
            var a1 = t3 - two * t2 + t;
            var a2 = t3 - t2;
            var a3 = neg2 * t3 + three * t2;

            // a0 and a3 blend p2 into p3 (1 and 0 at t=0, 0 and 1 at t=1); a1 and a2 scale the
            // tangents and are 0 at both ends, so the curve always passes through p2 and p3.
            return a0 * p2 + a1 * m0 + a2 * m1 + a3 * p3;
        }

        /// <summary>
        ///     Smooths a variable from it's current position to it's target position given a smooth cd time in seconds
        /// </summary>
        /// <param name="current"> The current variable's value</param>
        /// <param name="target"> Where the variable will approach</param>
        /// <param name="velocity"> Opimization resources for smoothing</param>
        /// <param name="omega"> Omega resource for smoothing iteration</param>
        /// <param name="deltaTime"> The elapsed between iterations </param>
        /// <returns> Smoothed current value</returns>
        public static float SmoothCD(float current, float target
                                   , ref float velocity, float omega, float deltaTime)
        {
            // Effectively acceleration by force of spring
            var temp = velocity - (current - target) * (omega * omega * deltaTime);

            // Dampen motion
            var damping = 1 + (omega * deltaTime);
            // Same step as the Vector3 overload; velocity must be kept by the caller between
            // calls.
            velocity = temp / (damping * damping);

            // Step velocity
            return current + velocity * deltaTime;
        }

        /// <summary>
        ///     Cosine interpolation between two values
        /// </summary>
        /// <param name="p1"> First point</param>
        /// <param name="p2"> Second point</param>
        /// <param name="t"> Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float Cosine(float p1, float p2, float t)
        {
            const float one = 1.0f;
            const float two = 2.0f;
            // k is 0 at t=0, 1 at t=1 and 0.5 at t=0.5, with zero slope at the ends.
            var         t2  = (float)Math.Cos(t * Math.PI);
            var         k   = (one - t2) / two;
            return p1 * (one - k) + p2 * k;
        }

        /// <summary>
        ///     Cubic interpolation over four points
        /// </summary>
        /// <param name="p0"> First point</param>
        /// <param name="p1"> Second point</param>
        /// <param name="p2"> Third point</param>
        /// <param name="p3"> Last point</param>
        /// <param name="t"> Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float Cubic(float p0, float p1, float p2, float p3, float t)
        {
            var t2 = t * t;
            var a  = p3 - p2 - p0 + p1;
            var b  = p0 - p1 - a;
            var c  = p2 - p0;
            var d  = p1;
            // Goes from p1 at t=0 to p2 at t=1. Example: points 0,1,2,3 give a=2, b=-3, c=2, d=1,
            // so 1.5 at t=0.5.
            return a * t * t2 + b * t2 + c * t + d;
        }

        /// <summary>
        ///     Cubic Smoother interpolation over four points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float CubicSmoother(float p1, float p2, float p3, float p4, float t)
        {
            var t2       = t * t;
            float a      = -0.5f, b = 0.5f, c = 2.0f, k = 2.5f, l = 1.5f;
            // Same polynomial as CatmullRom; from p2 at t=0 to p3 at t=1.
            var   coeff0 = a * p1 + l * p2 - l * p3 + b * p4;
            var   coeff1 = p1 - k * p2 + c * p3 - b * p4;
            var   coeff2 = a * p1 + b * p3;
            var   coeff3 = p2;
            return coeff0 * t * t2 + coeff1 * t2 + coeff2 * t + coeff3;
        }

        /// <summary>
        ///     Bezier interpolation over four points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float Bezier4(float p1, float p2, float p3, float p4, float t)
        {
            const float three = 3.0f;
            var         a     = three * (p2 - p1);
            var         b     = three * (p3 - p2) - a;
            // Ends at p1 and p4 only; points 0,1,1,0 give 0.75 at t=0.5.
            return (p4 - p1 - a - b) * t * t * t + b * t * t + a * t + p1;
        }

        /// <summary>
        ///     Bezier interpolation over 3 points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float Bezier3(float p1, float p2, float p3, float t)
        {
            const float two = 2.0f, one = 1.0f;
            var         t2    = t * t;
            var         newT  = one - t;
            var         newT2 = newT * newT;
            // t=0.5 gives 0.25p1 + 0.5p2 + 0.25p3, so points 0,2,0 give 1.
            return p1 * newT2 + two * p2 * newT * t + p3 * t2;
        }

        /// <summary>
        ///     B-Spline interpolations over 4 points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float BSpline(float p1, float p2, float p3, float p4, float t)
        {
            const float neg1 = -1.0f, neg3 = -3.0f, three = 3.0f, four = 4.0f, six = 6.0f, tsixth = 0.166666666666666667f;
            var         t2 = t * t;
            var         t3 = t * t * t;
            // Points 0,0,6,0 give 1 at t=0 and 4 at t=1, not 0 and 6: the spline approximates its
            // points.
            return t3 * (neg1 * p1 + three * p2 - three * p3 + p4) * tsixth +
                   t2 * (three * p1 - six * p2 + three * p3) * tsixth +
                   t * (neg3 * p1 + three * p3) * tsixth +
                   (p1 + four * p2 + p3) * tsixth;
        }

        /// <summary>
        ///     Catmull Rom interpolation over 4 points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float CatmullRom(float p1, float p2, float p3, float p4, float t)
        {
            const float neg1 = -1.0f, two = 2.0f, three = 3.0f, four = 4.0f, five = 5.0f, half = 0.5f;
            var         t2 = t * t;
            var         t3 = t * t * t;
            // Passes through p2 at t=0 and p3 at t=1; points 0,0,1,1 give 0.5 at t=0.5.
            return t3 * (neg1 * p1 + three * p2 - three * p3 + p4) * half +
                   t2 * (two * p1 - five * p2 + four * p3 - p4) * half +
                   t * (neg1 * p1 + p3) * half +
                   p2;
        }

        /// <summary>
        ///      Hermite smoothing along a line.
        ///      http://cubic.org/docs/hermite.htm
        /// </summary>
        /// <param name="p1">A point</param>
        /// <param name="p2">The initial point of interpolation</param>
        /// <param name="p3">The terminal point of interpolation</param>
        /// <param name="p4">A point</param>
        /// <param name="t">Interpolant</param>
        /// <param name="tension">Remains zero</param>
        /// <param name="bias">Adds the path to swing to one side of the line segment or another.</param>
        /// <returns>One dimensional hermite interpolation</returns>
        public static float Hermite(float p1, float p2, float p3, float p4, float t
                                  , float tension, float bias)
        {
            var t2 = t * t;
            var t3 = t * t * t;

            float m0, m1;

            const float one   = 1.0f;
            const float two   = 2.0f;
            const float three = 3.0f;
            const float half  = 0.5f;
            const float neg2  = -2.0f;

            // Using
            // P(t) = (2t^3 - 3t^2 + 1)p2 +
            //        (t^3 - 2t^2 + t)(p3-p1) +
            //        (3t^2 - 2t^3)p3 +
            //        (t^3 - t)(p4-p2)

            // We calculate our m0 & m1
            m0  = (p2 - p1) * (one + bias) * (one - tension) * half;
            // Tangents: bias 0 and tension 0 give (p3 - p1)/2 and (p4 - p2)/2; tension 1 makes
            // both zero.
            m0  += (p3 - p2) * (one - bias) * (one - tension) * half;
            m1  =  (p3 - p2) * (one + bias) * (one - tension) * half;
            m1  += (p4 - p3) * (one - bias) * (one - tension) * half;
            var a0 = two * t3 - three * t2 + one;
            var a1 = t3 - two * t2 + t;
            var a2 = t3 - t2;
            var a3 = neg2 * t3 + three * t2;

            // Always p2 at t=0 and p3 at t=1, because a1 and a2 vanish at both ends.
            return a0 * p2 + a1 * m0 + a2 * m1 + a3 * p3;
        }

        /// <summary>
        ///     Smooths a variable from it's current position to it's target position given a smooth cd time in seconds
        /// </summary>
        /// <param name="current"> The current variable's value</param>
        /// <param name="target"> Where the variable will approach</param>
        /// <param name="velocity"> Opimization resources for smoothing</param>
        /// <param name="omega"> Omega resource for smoothing iteration</param>
        /// <param name="deltaTime"> The elapsed between iterations </param>
        /// <returns> Smoothed current value</returns>
        public static float3 SmoothCD(float3 current, float3 target
                                    , ref float3 velocity, float omega, float deltaTime)
        {
            // Effectively acceleration by force of spring
            var temp = velocity - (current - target) * (omega * omega * deltaTime);

            // Dampen motion
            var damping = 1 + (omega * deltaTime);
            // Same step as the other overloads; omega 0 removes the spring, so velocity only
            // carries over.
            velocity = temp / (damping * damping);

            // Step velocity
            return current + velocity * deltaTime;
        }

        /// <summary>
        ///     Cosine interpolation between two values
        /// </summary>
        /// <param name="p1"> First point</param>
        /// <param name="p2"> Second point</param>
        /// <param name="t"> Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float3 Cosine(float3 p1, float3 p2, float t)
        {
            const float one = 1.0f;
            const float two = 2.0f;
            // One scalar k blends all three components alike.
            var         t2  = (float)Math.Cos(t * Math.PI);
            var         k   = (one - t2) / two;
            return p1 * (one - k) + p2 * k;
        }

        /// <summary>
        ///     Cubic interpolation over four points
        /// </summary>
        /// <param name="p0"> First point</param>
        /// <param name="p1"> Second point</param>
        /// <param name="p2"> Third point</param>
        /// <param name="p3"> Last point</param>
        /// <param name="t"> Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float3 Cubic(float3 p0, float3 p1, float3 p2, float3 p3, float t)
        {
            var t2 = t * t;
            var a  = p3 - p2 - p0 + p1;
            var b  = p0 - p1 - a;
            var c  = p2 - p0;
            var d  = p1;
            // From p1 at t=0 to p2 at t=1, with p0 and p3 shaping the ends.
            return a * t * t2 + b * t2 + c * t + d;
        }

        /// <summary>
        ///     Cubic Smoother interpolation over four points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float3 CubicSmoother(float3 p1, float3 p2, float3 p3, float3 p4, float t)
        {
            var t2       = t * t;
            float a      = -0.5f, b = 0.5f, c = 2.0f, k = 2.5f, l = 1.5f;
            // Same polynomial as CatmullRom.
            var   coeff0 = a * p1 + l * p2 - l * p3 + b * p4;
            var   coeff1 = p1 - k * p2 + c * p3 - b * p4;
            var   coeff2 = a * p1 + b * p3;
            var   coeff3 = p2;
            return coeff0 * t * t2 + coeff1 * t2 + coeff2 * t + coeff3;
        }

        /// <summary>
        ///     Bezier interpolation over four points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float3 Bezier4(float3 p1, float3 p2, float3 p3, float3 p4, float t)
        {
            const float three = 3.0f;
            var         a     = three * (p2 - p1);
            var         b     = three * (p3 - p2) - a;
            // Ends at p1 and p4; p2 and p3 only pull the curve.
            return (p4 - p1 - a - b) * t * t * t + b * t * t + a * t + p1;
        }

        /// <summary>
        ///     Bezier interpolation over 3 points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float3 Bezier3(float3 p1, float3 p2, float3 p3, float t)
        {
            const float two = 2.0f, one = 1.0f;
            var         t2    = t * t;
            var         newT  = one - t;
            var         newT2 = newT * newT;
            // Reaches p1 and p3 while p2 only pulls; t=0.5 gives 0.25p1 + 0.5p2 + 0.25p3.
            return p1 * newT2 + two * p2 * newT * t + p3 * t2;
        }

        /// <summary>
        ///     B-Spline interpolations over 4 points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float3 BSpline(float3 p1, float3 p2, float3 p3, float3 p4, float t)
        {
            const float neg1 = -1.0f, neg3 = -3.0f, three = 3.0f, four = 4.0f, six = 6.0f, tsixth = 0.166666666666666667f;
            var         t2 = t * t;
            var         t3 = t * t * t;
            // t=0 gives (p1 + 4p2 + p3)/6, so segments joined by shifting one point meet without a
            // gap.
            return t3 * (neg1 * p1 + three * p2 - three * p3 + p4) * tsixth +
                   t2 * (three * p1 - six * p2 + three * p3) * tsixth +
                   t * (neg3 * p1 + three * p3) * tsixth +
                   (p1 + four * p2 + p3) * tsixth;
        }

        /// <summary>
        ///     Catmull Rom interpolation over 4 points
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <param name="p4">Last point</param>
        /// <param name="t">Interpolant</param>
        /// <returns> Interpolation</returns>
        public static float3 CatmullRom(float3 p1, float3 p2, float3 p3, float3 p4, float t)
        {
            const float neg1 = -1.0f, two = 2.0f, three = 3.0f, four = 4.0f, five = 5.0f, half = 0.5f;
            var         t2 = t * t;
            var         t3 = t * t * t;
            // Runs from p2 at t=0 to p3 at t=1.
            return t3 * (neg1 * p1 + three * p2 - three * p3 + p4) * half +
                   t2 * (two * p1 - five * p2 + four * p3 - p4) * half +
                   t * (neg1 * p1 + p3) * half +
                   p2;
        }

        /// <summary>
        ///      Hermite smoothing along a line.
        ///      http://cubic.org/docs/hermite.htm
        /// </summary>
        /// <param name="p1">A point</param>
        /// <param name="p2">The initial point of interpolation</param>
        /// <param name="p3">The terminal point of interpolation</param>
        /// <param name="p4">A point</param>
        /// <param name="t">Interpolant</param>
        /// <param name="tension">Remains zero</param>
        /// <param name="bias">Adds the path to swing to one side of the line segment or another.</param>
        /// <returns>One dimensional hermite interpolation</returns>
        public static float3 Hermite(float3 p1, float3 p2, float3 p3, float3 p4, float t
                                   , float tension, float bias)
        {
            var t2 = t * t;
            var t3 = t * t * t;

            float3 m0, m1;

            const float one   = 1.0f;
            const float two   = 2.0f;
            const float three = 3.0f;
            const float half  = 0.5f;
            const float neg2  = -2.0f;

            // Using
            // P(t) = (2t^3 - 3t^2 + 1)p2 +
            //        (t^3 - 2t^2 + t)(p3-p1) +
            //        (3t^2 - 2t^3)p3 +
            //        (t^3 - t)(p4-p2)

            // We calculate our m0 & m1
            m0  = (p2 - p1) * (one + bias) * (one - tension) * half;
            // bias 0 and tension 0 reproduce the CatmullRom tangents; tension above 1 flips their
            // sign.
            m0  += (p3 - p2) * (one - bias) * (one - tension) * half;
            m1  =  (p3 - p2) * (one + bias) * (one - tension) * half;
            m1  += (p4 - p3) * (one - bias) * (one - tension) * half;
            var a0 = two * t3 - three * t2 + one;
            var a1 = t3 - two * t2 + t;
            var a2 = t3 - t2;
            var a3 = neg2 * t3 + three * t2;

            // Passes through p2 and p3 for any tension and bias.
            return a0 * p2 + a1 * m0 + a2 * m1 + a3 * p3;
        }
    }
}
