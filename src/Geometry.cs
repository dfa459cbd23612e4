/*
 * Fits a plane to sample points and turns it into a rigid transform whose y axis is the plane
 * normal. BurstPlane holds a normal and a distance such that dot(normal, p) + distance = 0 for
 * points on the plane. Every constructor flips the pair so the normal never points downward.
 * GeometryCompute.FitPlaneAndAlign builds an exact plane from three points, or runs a
 * covariance-based fit in a Burst job for more points and completes it at once. It then uses
 * AlignOn to place and orient the caller's transform.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using static Unity.Mathematics.math;

namespace Brivatia
{
    [BurstCompile]
    public struct BurstPlane
    {
        /// <summary>
        /// Fixed world axes that AlignOn uses as reference directions when building the frame.
        /// </summary>
        private static readonly float3 _forward = new (0, 0, 1);
        private static readonly float3 _right = new (1, 0, 0);
        private static readonly float3 _up = new (0, 1, 0);

        /// <summary>
        /// Horizontal plane through the origin, with the normal pointing up.
        /// </summary>
        public static readonly BurstPlane up = new BurstPlane() {normal = new float3(0, 1, 0), distance = 0};

        public float3 normal;
        public float distance;

        /// <summary>
        /// Plane through three points, with the normal following the winding of a, b, c before
        /// UnifyNormal. Example: a = (0,0,0), b = (0,0,1), c = (1,0,0) gives cross((0,0,1),(1,0,0))
        /// = (0,1,0) and distance 0. Collinear or repeated points make the cross product zero, and
        /// normalize then yields non-finite values, which FitPlaneAndAlign checks for.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public BurstPlane(float3 a, float3 b, float3 c)
        {
            this.normal = normalize(cross(b - a, c - a));
            // Setting distance to the negated projection of a makes dot(normal, a) + distance
            // zero, so a lies on the plane.
            this.distance = -dot(this.normal, a);

            this.UnifyNormal();
        }

        /// <summary>
        /// The normal is stored as given, without normalizing, so distance and offsets computed
        /// from it are scaled by its length.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public BurstPlane(float3 inNormal, float3 inPoint)
        {
            this.normal = inNormal;
            this.distance = -dot(this.normal, inPoint);

            this.UnifyNormal();
        }
        
        /// <summary>
        /// Same as the float3 overload after narrowing both inputs to float precision.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public BurstPlane(double3 inNormal, double3 inPoint)
        {
            this.normal = new float3((float)inNormal.x, (float)inNormal.y, (float)inNormal.z);
            this.distance = -dot(this.normal, new float3((float)inPoint.x, (float)inPoint.y, (float)inPoint.z));

            this.UnifyNormal();
        }
        
        /// <summary>
        /// Takes the plane equation directly. UnifyNormal may still negate both parts, which
        /// describes the same plane.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public BurstPlane(float3 inNormal, float inDistance)
        {
            this.normal = inNormal;
            this.distance = inDistance;
            
            this.UnifyNormal();
        }

        /// <summary>
        /// Negates normal and distance together when the normal points downward, so the plane
        /// itself is unchanged but its normal has y of zero or more. A normal with y exactly 0 is
        /// kept as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UnifyNormal()
        {
            if (this.normal.y < 0)
            {
                this.normal = -this.normal;
                this.distance = -this.distance;
            }
        }

        /// <summary>
        /// Moves the position along the normal onto the plane but keeps only the height of that
        /// projection, taking x and z from the input. The rotation columns are a right axis, the
        /// normal as y, and a forward axis, so the transform's up direction is the plane normal.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RigidTransform AlignOn(float3 transformPosition)
        {
            float distanceToPlane = dot(normal, transformPosition) + distance;
            float3 pointOnPlane = transformPosition - normal * distanceToPlane;
            float3 relativePointOnPlane = new float3(transformPosition.x, pointOnPlane.y, transformPosition.z);

            float3x3 rotationMatrix;
            // When the normal is nearly parallel to forward, crossing with forward would be
            // unstable, so right is used as the reference axis instead. Either way the three
            // axes are at right angles and x cross y gives z, so the matrix is a rotation.
            if(abs(dot(normal, _forward)) > 0.98f)
            {
                float3 forward = normalize(cross(_right, normal));
                rotationMatrix = new float3x3(cross(normal, forward), normal, forward);
            }
            else
            {
                float3 right = normalize(cross(normal, _forward));
                rotationMatrix = new float3x3(right, normal, cross(right, normal));
            }
            
            return new RigidTransform(rotationMatrix, relativePointOnPlane);
        }

        /// <summary>
        /// Subtracts the offset dot(point, normal) + distance along the normal. With a unit normal
        /// that offset is the signed distance, so the result lies on the plane.
        /// </summary>
        public float3 ClosestPointOnPlane(float3 point)
        {
            float distanceToPlane = math.dot(point, normal) + distance;
            return point - normal * distanceToPlane;
        }
    }

    [BurstCompile]
    public static class GeometryCompute
    {
        /// <summary>
        /// Returns false with fewer than three points, and for three points that do not define a
        /// plane. For more points it runs PlaneFitJob and blocks until it finishes.
        /// transformPosition is replaced only when the fit finds a finite normal, yet the method
        /// returns true in either case.
        /// </summary>
        public static bool FitPlaneAndAlign(in NativeArray<float3> points, ref RigidTransform transformPosition)
        {
            int count = points.Length;

            if (count < 3)
            {
                return false;
            }

            if (count == 3)
            {
                BurstPlane plane = new BurstPlane(points[0], points[1], points[2]);
                // Collinear or coincident points give a non-finite normal and no plane, and
                // transformPosition is left unchanged.
                if (!all(isfinite(plane.normal)))
                {
                    return false;
                }
                transformPosition = plane.AlignOn(transformPosition.pos);
                return true;
            }
            
            // One-element result buffer, seeded with the current transform so that an early return
            // in the job leaves the caller's value in place. It is disposed right after being read
            // back.
            NativeArray<RigidTransform> transformResult = new NativeArray<RigidTransform>(1, Allocator.TempJob);
            transformResult[0] = transformPosition;

            PlaneFitJob job = new PlaneFitJob()
            {
                InputSamplePoints = points,
                InputPosition = transformPosition.pos,
                TransformResult = transformResult,
            };
            JobHandle handle = default;
            // Scheduled with no dependency and completed at once, so the result can be read on the
            // next line.
            handle = job.Schedule(handle);
            handle.Complete();

            transformPosition = transformResult[0];
            transformResult.Dispose();
            
            return true;
        }
        
        /// <summary>
        /// Fits a plane through the centroid of the samples using their covariance. It writes the
        /// aligned transform to TransformResult[0], or writes nothing when no finite normal
        /// results.
        /// </summary>
        [BurstCompile] 
        private struct PlaneFitJob : IJob
        {
            [ReadOnly] public NativeArray<float3> InputSamplePoints;
            public float3 InputPosition;
            [WriteOnly] public NativeArray<RigidTransform> TransformResult;
            
            public void Execute()
            {  
                // Using self defined plane fitting routine
                int count = InputSamplePoints.Length;
        
                // Compute mean
                float3 sum = float3.zero;
                for(int i = 0; i < count; i++)
                {
                    sum += InputSamplePoints[i];
                }

                // Reciprocal of the count, used to average both the sum and the covariance terms.
                // The count is above three when the job is scheduled from FitPlaneAndAlign.
                float f = 1.0f / count;
                float3 centroid = sum * f;
        
                // The six distinct entries of the symmetric covariance matrix of the samples about
                // the centroid.
                float xx = 0.0f;
                float xy = 0.0f;
                float xz = 0.0f; 
                float yy = 0.0f;
                float yz = 0.0f;
                float zz = 0.0f;
                for(int i = 0; i < count; i++)
                {
                    float3 diff = InputSamplePoints[i] - centroid;
                    xx += diff.x * diff.x;
                    xy += diff.x * diff.y;
                    xz += diff.x * diff.z;
                    yy += diff.y * diff.y;
                    yz += diff.y * diff.z;
                    zz += diff.z * diff.z;
                }

                xx *= f;
                xy *= f;
                xz *= f;
                yy *= f;
                yz *= f;
                zz *= f;
                

                // Each axisNDiv is one row of the adjugate of the covariance matrix. When the
                // samples lie near a plane the matrix is close to rank two, and every row points
                // along the plane normal up to sign and length. Rows are weighted by the square of
                // their diagonal cofactor and flipped to agree with the running sum, so a strong
                // row dominates and opposite-facing rows do not cancel. Because axis0 starts at
                // zero, the first flip test never triggers.
                float3 axis0 = float3.zero;
                float v0 = yy * zz - yz * yz;
                float3 axis0Div = new float3(v0, xz * yz - xy * zz, xy * yz - xz * yy);
                float det0 = v0 * v0;
                if (dot(axis0, axis0Div) < 0.0)
                {
                    det0 = -det0; // Ensure same sign between vector by inverting it
                }
                float3 adjX = axis0 + axis0Div * det0; // Invert if needed, and add the rest of the vectors
                
                
                
                float v1 = xx * zz - xz * xz;
                float3 axis1Div = new float3(xz * yz - xy * zz, v1, xy * xz - yz * xx);
                float det1 = v1 * v1;
                if (dot(adjX, axis1Div) < 0.0)
                {
                    det1 = -det1; // Ensure same sign between vector by inverting it
                }
                float3 adjY = adjX + axis1Div * det1; // Invert if needed, and add the rest of the vectors

                
                
                float v2 = xx * yy - xy * xy;
                float3 axis2Div = new float3(xy * yz - xz * yy, xy * xz - yz * xx, v2);
                float det2 = v2 * v2;
                if(dot(adjY, axis2Div) < 0.0)
                {
                    det2 = -det2; // Ensure same sign between vector by inverting it
                }
                // Example: samples spread on the plane y = 0 give xy = yy = yz = 0, so axis0Div
                // and axis2Div are zero and axis1Div = (0, v1, 0) with v1 = xx*zz - xz*xz.
                // finalVector becomes (0, v1 cubed, 0), giving the normal (0, 1, 0).
                float3 finalVector = adjY + axis2Div * det2; // Invert if needed, and add the rest of the vectors
                
                // Invalid plane. Probably points are all on the same line.
                float3 normal = math.normalize(finalVector);
                if(!math.all(math.isfinite(normal)))
                {
                    return;
                }
                
                // This constructor calls UnifyNormal, which turns the normal upward, so the sign
                // of finalVector does not matter here.
                BurstPlane plane = new BurstPlane(normal, centroid);

                TransformResult[0] = plane.AlignOn(InputPosition);
            }
        }
    }
}
