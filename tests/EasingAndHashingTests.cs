/*
 * Checks the easing curves, the Interpolation helpers, the packing of two floats into a byte and
 * HashBuilder against values worked out by hand. Ease.GetFunction maps an EaseTypes value to a
 * delegate, and GetValue evaluates the same curve directly. The overloads that take a time and a
 * duration first divide one by the other. The Hash helper feeds a mix of values into one
 * HashBuilder in argument order, so the hashing test can change one value, or the order, at a
 * time.
 */
using System;
using System.Collections.Generic;
using Brivatia;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Brivatia.Tests
{
    public class EasingAndHashingTests
    {
        [Fact]
        public void EveryEaseCurveMapsZeroToZeroAndOneToOne()
        {
            // Every defined EaseTypes value is checked, so any curve added to the enum must also
            // start at 0 and end at 1 to within four decimal places.
            foreach (EaseTypes easeType in Enum.GetValues(typeof(EaseTypes)))
            {
                Ease.EaseFunction curve = Ease.GetFunction(easeType);
                Assert.Equal(0f, curve(0f), 4);
                Assert.Equal(1f, curve(1f), 4);
                Assert.Equal(curve(0.3f), Ease.GetValue(easeType, 0.3f));
                // Time 1 over duration 4 gives the same value as the curve at 0.25.
                Assert.Equal(curve(0.25f), Ease.GetValue(easeType, 1f, 4f));
            }
        }

        [Fact]
        public void EaseGetFunctionPicksTheNamedCurveAndTheDurationOverloadsDivideFirst()
        {
            Assert.Equal(0.25f, Ease.GetFunction(EaseTypes.InQuad)(0.5f));
            // 0.875 matches 1 - 2(1 - t)^2 at t = 0.75, that is 1 - 2 x 0.0625.
            Assert.Equal(0.875f, Ease.GetValue(EaseTypes.InOutQuad, 0.75f));
            Assert.Equal(Ease.OutBounce(0.5f), Ease.GetValue(EaseTypes.OutBounce, 0.5f));
            Assert.Equal(0.25f, Ease.InQuad(1f, 2f));
            Assert.Equal(0.5f, Ease.Linear(3f, 6f));
            // InBack dips below 0 early on, so eased values are not confined to 0..1.
            Assert.True(Ease.InBack(0.2f) < 0f);
            // A value outside the enum falls back to Linear instead of throwing.
            Assert.Equal(Ease.Linear(0.4f), Ease.GetValue((EaseTypes)999, 0.4f));
        }

        [Fact]
        public void SmoothCDStepsTowardTheTargetAndCarriesVelocity()
        {
            float velocity = 0f;
            // Starting at rest at 0 and heading for 1, one step with these arguments lands on 0.25
            // and leaves a velocity of 0.5; the Vector3 overload gives the same result per
            // component.
            Assert.Equal(0.25f, Interpolation.SmoothCD(0f, 1f, ref velocity, 2f, 0.5f));
            Assert.Equal(0.5f, velocity);

            var vectorVelocity = Vector3.zero;
            Vector3 vector = Interpolation.SmoothCD(Vector3.zero, new Vector3(1, 0, 0), ref vectorVelocity, 2f, 0.5f);
            Assert.Equal(0.25f, vector.x);
            Assert.Equal(0.5f, vectorVelocity.x);

            var floatVelocity = new float3(0, 0, 1);
            // Even though start and target are equal, a stored z velocity of 1 carries the value
            // to 1, and with a third argument of 0 that velocity is kept.
            float3 stepped = Interpolation.SmoothCD(float3.zero, float3.zero, ref floatVelocity, 0f, 1f);
            Assert.Equal(1f, stepped.z);
            Assert.Equal(1f, floatVelocity.z);
        }

        [Fact]
        public void CurvesPassThroughTheirInnerOrEndPointsAndBSplineApproximates()
        {
            Assert.Equal(2f, Interpolation.Cosine(2f, 4f, 0f));
            Assert.Equal(3f, Interpolation.Cosine(2f, 4f, 0.5f), 5);
            // Cubic runs through its two inner points, 4 at t 0 and 9 at t 1, not through the
            // outer ones.
            Assert.Equal(4f, Interpolation.Cubic(1f, 4f, 9f, 2f, 0f));
            Assert.Equal(9f, Interpolation.Cubic(1f, 4f, 9f, 2f, 1f));
            Assert.Equal(4f, Interpolation.CubicSmoother(1f, 4f, 9f, 2f, 0f));
            Assert.Equal(9f, Interpolation.CubicSmoother(1f, 4f, 9f, 2f, 1f), 5);
            Assert.Equal(0.5f, Interpolation.CatmullRom(0f, 0f, 1f, 1f, 0.5f));
            Assert.Equal(9f, Interpolation.Hermite(1f, 4f, 9f, 2f, 1f, 0.3f, 0.6f), 5);
            // The cubic Bezier at 0.5 weights the points 1/8, 3/8, 3/8 and 1/8, so 3/8 + 3/8 gives
            // 0.75.
            Assert.Equal(0.75f, Interpolation.Bezier4(0f, 1f, 1f, 0f, 0.5f));
            // The quadratic Bezier at 0.5 weights the points 1/4, 1/2 and 1/4, so the middle
            // point, 2, gives 1.
            Assert.Equal(1f, Interpolation.Bezier3(0f, 2f, 0f, 0.5f));
            // BSpline only approaches its points: at t 0 it is (0 + 4 x 0 + 6) / 6 = 1, and at t 1
            // it is (0 + 4 x 6 + 0) / 6 = 4, never reaching the peak of 6.
            Assert.Equal(1f, Interpolation.BSpline(0f, 0f, 6f, 0f, 0f));
            Assert.Equal(4f, Interpolation.BSpline(0f, 0f, 6f, 0f, 1f));

            var p1 = new Vector3(0, 0, 0);
            var p2 = new Vector3(1, 2, 0);
            var p3 = new Vector3(3, 1, 1);
            var p4 = new Vector3(4, 0, 2);
            Assert.Equal(p2.y, Interpolation.CatmullRom(p1, p2, p3, p4, 0f).y);
            Assert.Equal(p3.z, Interpolation.Hermite(p1, p2, p3, p4, 1f, 0f, 0f).z, 5);
            Assert.Equal(p4.x, Interpolation.Bezier4(p1, p2, p3, p4, 1f).x, 5);
            Assert.Equal(p3.x, Interpolation.Bezier3(p1, p2, p3, 1f).x);
            Assert.Equal(p2.y, Interpolation.Cubic(p1, p2, p3, p4, 0f).y);
            Assert.Equal(p3.y, Interpolation.CubicSmoother(p1, p2, p3, p4, 1f).y, 5);
            Assert.Equal(1.5f, Interpolation.Cosine(p2, p3, 0.5f).y, 5);
            Assert.Equal((p1.y + 4 * p2.y + p3.y) / 6, Interpolation.BSpline(p1, p2, p3, p4, 0f).y, 5);

            float3 f1 = p1, f2 = p2, f3 = p3, f4 = p4;
            Assert.Equal(f3.x, Interpolation.CatmullRom(f1, f2, f3, f4, 1f).x, 5);
            Assert.Equal(f2.y, Interpolation.Hermite(f1, f2, f3, f4, 0f, 0.5f, -0.5f).y);
            Assert.Equal(f1.z, Interpolation.Bezier4(f1, f2, f3, f4, 0f).z);
            Assert.Equal(f3.y, Interpolation.Bezier3(f1, f2, f3, 1f).y);
            Assert.Equal(f3.x, Interpolation.Cubic(f1, f2, f3, f4, 1f).x, 5);
            Assert.Equal(f2.x, Interpolation.CubicSmoother(f1, f2, f3, f4, 0f).x);
            Assert.Equal(f3.z, Interpolation.Cosine(f2, f3, 1f).z, 5);
            Assert.Equal((f2.x + 4 * f3.x + f4.x) / 6, Interpolation.BSpline(f1, f2, f3, f4, 1f).x, 5);
        }

        [Fact]
        public void PackFloat2ToBytePutsXInTheLowNibbleAndYInTheHigh()
        {
            // The asserts fit each component being clamped to 0..1, scaled by 15 and rounded: x 1
            // gives 15 in the low nibble and y 0.5 gives 8 in the high one, 0x8F.
            Assert.Equal(0x8F, Packing.PackFloat2ToByte(new float2(1f, 0.5f)));
            // The out-of-range values 2 and -1 clamp to 15 and 0.
            Assert.Equal(0x0F, Packing.PackFloat2ToByte(new float2(2f, -1f)));
            // 0.03 x 15 = 0.45 rounds to 0, and 0.04 x 15 = 0.6 rounds to 1, giving 0x10.
            Assert.Equal(0x10, Packing.PackFloat2ToByte(new float2(0.03f, 0.04f)));
        }

        private static uint Hash(params object[] values)
        {
            var builder = new HashBuilder();
            foreach (object value in values)
            {
                // Each boxed value goes to the Add overload for its type, and the returned builder
                // replaces the old one so the next value builds on it; any other type throws with
                // its type name.
                builder = value switch
                {
                    float f => builder.Add(f),
                    double d => builder.Add(d),
                    int i => builder.Add(i),
                    ulong u => builder.Add(u),
                    bool b => builder.Add(b),
                    Vector3 v => builder.Add(v),
                    List<Vector3> list => builder.Add(list),
                    _ => throw new ArgumentException(value.GetType().Name),
                };
            }
            return builder.CurrentHash;
        }

        [Fact]
        public void HashBuilderGivesTheSameHashForTheSameValuesInTheSameOrderOnly()
        {
            var vectors = new List<Vector3> { new Vector3(1, 2, 3), new Vector3(4, 5, 6) };
            uint hash = Hash(1.5f, 2.5, 3, 4ul, true, new Vector3(1, 2, 3), vectors);
            // A different list object holding the same vectors hashes the same, so lists are
            // hashed by content.
            Assert.Equal(hash, Hash(1.5f, 2.5, 3, 4ul, true, new Vector3(1, 2, 3), new List<Vector3>(vectors)));

            Assert.NotEqual(hash, Hash(1.5f, 2.5, 3, 4ul, false, new Vector3(1, 2, 3), vectors));
            Assert.NotEqual(Hash(1, 2), Hash(2, 1));
            // Appending a 0 changes the hash, so trailing zeros are not ignored.
            Assert.NotEqual(Hash(1), Hash(1, 0));
            // Doubles are hashed at full precision: a change in the tenth decimal place changes
            // the hash.
            Assert.NotEqual(Hash(2.5), Hash(2.5000000001));
            // Bits 40 and 41 of a ulong both count, so the high half is not dropped.
            Assert.NotEqual(Hash(1ul << 40), Hash(1ul << 41));
            Assert.NotEqual(Hash(new Vector3(1, 2, 3)), Hash(new Vector3(1, 2, 4)));
            Assert.NotEqual(Hash(vectors), Hash(new List<Vector3> { vectors[1], vectors[0] }));
            // 0f and -0f compare equal as floats yet hash differently, so the hash tells their bit
            // patterns apart.
            Assert.NotEqual(Hash(0f), Hash(-0f));
        }
    }
}
