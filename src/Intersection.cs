using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Signed distance of many points to one oriented box, one point per index. All arrays must
    /// have the same length.
    /// </summary>
    [BurstCompile]
    public struct CuboidSpatialTestPointsJob : IJobParallelFor
    {
        [ReadOnly] public NativeArray<float3> positions;

        /// <summary>
        /// Maps a unit cube centred at the origin to world space. The inverse must match it.
        /// </summary>
        [ReadOnly] public float4x4 cuboidTransform;
        [ReadOnly] public float4x4 invCuboidTransform;

        [WriteOnly] public NativeArray<float> distancesToSurface;
        [WriteOnly] public NativeArray<float3> closestPoints;

        public void Execute(int index)
        {
            float3 position = positions[index];

            // Test if the point is contained within the bounds of the OBB
            bool intersecting = Intersection.IsPointInsideCuboid(position, cuboidTransform, invCuboidTransform, out float3 closestPointClampedToSurface);

            closestPoints[index] = closestPointClampedToSurface;
            // The result is negative inside and positive outside. For example, a point 0.2 inside
            // a face gives -0.2.
            distancesToSurface[index] = math.distance(closestPointClampedToSurface, position) * math.select(1.0f, -1.0f, intersecting);
        }
    }

    /// <summary>
    /// A static class containing utility functions relating to geometric intersection tests
    /// </summary>
    public static class Intersection
    {
        #region Selection
        /// <summary>
        /// Returns the specified value that is closest to the given position between the specified values
        /// </summary>
        [BurstCompile]
        public static float3 SelectClosest(float3 t, float3 a, float3 b)
        {
            // Compared per component, so each axis independently picks the nearer of a or b.
            float3 aDistance = math.abs(a - t);
            float3 bDistance = math.abs(b - t);

            // Ties pick a, because the comparison is strict.
            return math.select(a, b, aDistance > bDistance);
        }

        /// <summary>
        /// Returns the specified value that is closest to the given position between the specified values
        /// </summary>
        [BurstCompile]
        public static float SelectClosest(float t, float a, float b)
        {
            float aDistance = math.abs(a - t);
            float bDistance = math.abs(b - t);

            return math.select(a, b, aDistance > bDistance);
        }
        #endregion

        /// <summary>
        /// Returns true when the point lies inside the box, faces included. The out value is the
        /// nearest point on the surface in world space, even for inside points.
        /// </summary>
        [BurstCompile]
        public static bool IsPointInsideCuboid(float3 position, float4x4 cuboidTransform, float4x4 cuboidInvTransform, out float3 closestPointClampedToSurface)
        {
            // Transform the position by the inverse of the OBB's transformation matrix
            float3 localPosition = math.transform(cuboidInvTransform, position);

            // Because the OBB is already an x1 rectangle centered at the origin, our testing can now just simplify to a simple bounds check
            float3 boundExtents = new float3(0.5f);

            // Check if the point is between the minimum and maximum values of the AABB with a single comparison
            if (math.all(math.abs(localPosition) <= boundExtents))
            {
                // Find the extent in the axis in which the point is closest
                float3 outsidePoint = SelectClosest(localPosition, -boundExtents, boundExtents);
                float3 outsideDiff = math.abs(outsidePoint - localPosition) * new float3(math.length(cuboidTransform.c0.xyz), math.length(cuboidTransform.c1.xyz), math.length(cuboidTransform.c2.xyz));

                // Pick the axis with the smallest distance to the surface, in world units: each local distance is scaled by the length of that axis of cuboidTransform
                int index = 2;
                // Ties keep z, or y when only x and y tie, because the comparisons are strict.
                if (outsideDiff.x < outsideDiff.y && outsideDiff.x < outsideDiff.z) { index = 0; }
                else if (outsideDiff.y < outsideDiff.x && outsideDiff.y < outsideDiff.z) { index = 1; }

                // Replace the point with the surface on the closest axis
                float3 closestPointLocalSpace = localPosition;
                // An inside point is projected onto one face only, so it lands on the surface
                // rather than staying in the interior.
                closestPointLocalSpace[index] = outsidePoint[index];

                closestPointClampedToSurface = math.transform(cuboidTransform, closestPointLocalSpace);
                return true;
            }

            // If outside, just clamp the position to the minimum and maximum values of the bounds as the point is on a corner
            closestPointClampedToSurface = math.transform(cuboidTransform, math.clamp(localPosition, -boundExtents, boundExtents));
            return false;
        }

        [BurstCompile]
        public static bool RayIntersectsPlane(float3 rayOrigin, float3 rayDirection, BurstPlane plane, out float intersectionDistance)
        {
            // -1 is left in the out value whenever the method returns false.
            intersectionDistance = -1.0f;

            float normalRayAlignment = math.dot(rayDirection, plane.normal);
            // The plane satisfies dot(n, p) + d = 0, so t = -(dot(o, n) + d) / dot(dir, n). The
            // result is in multiples of the direction's length.
            float originRayAlignment = -math.dot(rayOrigin, plane.normal) - plane.distance;

            // Directions almost parallel to the plane are rejected, avoiding a division by nearly
            // zero.
            if (math.abs(normalRayAlignment) > math.EPSILON)
            {
                float t = originRayAlignment / normalRayAlignment;
                // Hits at or behind the origin are not reported.
                if (t > 0.0f)
                {
                    intersectionDistance = t;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests a prism built from a 2D outline in local XZ, extruded from y = 0 up to
        /// polygonHeight. The out value is a nearby surface point in world space.
        /// </summary>
        [BurstCompile]
        public static bool IsPointInsidePolygon(float3 position, NativeArray<float2> polygonPoints, float polygonHeight, float4x4 polygonTransform, float4x4 invPolygonTransform, out float3 closestPointClampedToSurface)
        {
            //Transform the position into the local space of the polygon 
            float3 localPosition = math.transform(invPolygonTransform, position);

            // Check if the point is between the minimum and maximum Y extents of the height
            bool insideHeight = localPosition.y >= 0.0f && localPosition.y <= polygonHeight;

            // Test against the flat polygon
            bool insideFlatPolygon = GeometryUtil.IsPointInsidePolygon(localPosition.xz, polygonPoints, out float2 containingEdgePointA);
            float2 insideFlatPolygonOutsidePoint = GeometryUtil.ClosestPointOnPolygon(localPosition.xz, polygonPoints);
            // Inside the outline but above or below the prism, the xz position is kept so the
            // point drops straight onto the cap.
            insideFlatPolygonOutsidePoint = math.select(insideFlatPolygonOutsidePoint, localPosition.xz, insideFlatPolygon && !insideHeight);

            // Outside the height range, y snaps to the nearer cap. Inside it, y is kept.
            float height = math.select(SelectClosest(localPosition.y, 0.0f, polygonHeight), math.clamp(localPosition.y, 0.0f, polygonHeight), insideHeight);
            float3 closestPointLocalSpace = new float3(insideFlatPolygonOutsidePoint.x, height, insideFlatPolygonOutsidePoint.y);
            closestPointClampedToSurface = math.transform(polygonTransform, closestPointLocalSpace);

            return insideHeight && insideFlatPolygon;
        }

        /// <summary>
        /// Tests if a given plane intersect a discrete capsule shape
        /// </summary>
        [BurstCompile]
        public static bool PlaneIntersectsCapsule(BurstPlane plane, float3 capsuleLineStart, float3 capsuleLineEnd, float capsuleRadius)
        {
            // Simple but slightly flawed test, do a ray-plane intersection test between the normalized direction vector and plane
            // If the ray intersects the plane, compare the intersection distance with the length of the capsule + radius
            float3 capsuleNormal = math.normalize(capsuleLineEnd - capsuleLineStart);
            if (RayIntersectsPlane(capsuleLineStart, capsuleNormal, plane, out float intersectionDistance))
            {
                // Only hits ahead of the start point count, up to one radius past the end.
                return intersectionDistance < math.distance(capsuleLineStart, capsuleLineEnd) + capsuleRadius;
            }

            // If the ray doesn't intesect the plane, do a quick range test
            // Doesn't handle corner cases where the closest point on the plane is closer than the radius but the capsule line is further away!
            // The distance is taken unsigned, so a capsule far behind the plane does not count.
            return math.abs(math.dot(capsuleLineStart, plane.normal) + plane.distance) < capsuleRadius;
        }

        [BurstCompile]
        public static bool TriangleIntersectsCapsule(float3 trianglePointA, float3 trianglePointB, float3 trianglePointC, float3 capsuleLineStart, float3 capsuleLineEnd, float capsuleRadius)
        {
            /* This is a very fast test to see if a triangle and a capsule intersect.
             * The function answers this question:
             *   If you move the capsule every where perpendicular to its long axis such that the capsule touches the plane of the triangle, 
             *   are any points of the triangle inside the capsule?
             * This test doesn't check the cases where the triangle intersects one of the edge cylinders or squat capsules of the capsule, but only the big middle cylinder.
             * However, those edge cases are degenerate: it can be proven that whenever one of such cases occur, you can shorten the capsule line start/endpoints to eliminate the case, and rerun the test.
             * The insight is the following: Assume the edge-case occurs at point P = A + t * (B-A) for some A(start of capsule), B(end of capsule) and t. Now imagine a plane through P whose normal
             * is the direction of the capsule line. If we now clip the line segment AB against this plane, we end up with a new line segment A'B', which still is a capsule axis for the collision
             * capsule we are considering. This operation will (fairly trivially) prove that any such edge case, we end up with a middle-cylinder collision ("normal case") instead of edge-case collision.
             */
            float3 capsuleDir = math.normalize(capsuleLineEnd - capsuleLineStart);
            BurstPlane trianglePlane = new BurstPlane(trianglePointA, trianglePointB, trianglePointC);

            // Squared distances are compared so no square root is needed.
            float radiusSq = capsuleRadius * capsuleRadius;

            // See if the capsule line intersects the triangle plane
            if (RayIntersectsPlane(capsuleLineStart, capsuleDir, trianglePlane, out float distance))
            {
                // Compute capsule line segment point closest to the intersection point
                float3 intersectionPoint = capsuleLineStart + capsuleDir * distance;

                // Compute the closest point to the intersection point on the triangle
                float3 triLinePoint = GeometryUtil.ClosestPointOnTriangleCoplanar(trianglePointA, trianglePointB, trianglePointC, trianglePlane, intersectionPoint);

                // Intersect the line of the capsule against the plane of the triangle. Compute the offset to move the capsule along its center line to reach the triangle
                /** First, get the closest point from the capsule line to the triangle. */
                float3 capsuleLinePoint = GeometryUtil.ClosestPointOnLine(capsuleLineStart, capsuleLineEnd, triLinePoint);

                /** Second, get the point on the triangle closest to the capsule line point. */
                float3 trianglePoint = GeometryUtil.ClosestPointOnTriangleCoplanar(trianglePointA, trianglePointB, trianglePointC, trianglePlane, capsuleLinePoint);

                // Check if the intersecting points are close enough
                return math.distancesq(capsuleLinePoint, trianglePoint) < radiusSq;
            }
            else
            {
                // If the line doesn't intersect the plane, just check the distance to the closest point on the triangle
                float3 triPoint = GeometryUtil.ClosestPointOnTriangle(trianglePointA, trianglePointB, trianglePointC, capsuleLineStart);
                // The end point and the rest of the segment are not tested in this branch.
                return math.distancesq(capsuleLineStart, triPoint) < radiusSq;
            }
        }

        /// <summary>
        /// Finite cylinder centred on cylinderCentre, with surface points counted as inside.
        /// cylinderUpAxis is scaled by the height, so a non-unit axis changes the effective height.
        /// </summary>
        [BurstCompile]
        public static bool IsPointInsideCylinder(float3 point, float3 cylinderCentre, float3 cylinderUpAxis, float cylinderHeight, float cylinderRadius)
        {
            // Basic test, compute the line direction of the cylinder height
            float3 extents = cylinderUpAxis * cylinderHeight * 0.5f;
            float3 lineStart = cylinderCentre - extents;
            float3 lineEnd = cylinderCentre + extents;

            // If the point is behind or infront of the line, dismiss it
            float3 dirToEnd = lineEnd - lineStart;
            float3 dirToPoint = point - lineStart;

            float dotA = math.dot(dirToEnd, dirToPoint);
            // Beyond the bottom cap.
            if (dotA < 0.0f) { return false; }

            float dotB = math.lengthsq(dirToEnd);
            // Beyond the top cap, because dotA cannot exceed the squared axis length for points
            // between the caps.
            if (dotA > dotB) { return false; }

            // Compute the projection of the the point onto the line
            float3 projVec = dirToEnd * (dotA / dotB);
            float3 projLine = lineStart + projVec;

            float radSquared = cylinderRadius * cylinderRadius;
            float distSquared = math.distancesq(projLine, point);

            return distSquared <= radSquared;
        }

        /// <summary>
        /// Ray-triangle test solving for barycentric u, v and distance t. resultT is in multiples
        /// of rayVector's length and stays float.MaxValue on a miss.
        /// </summary>
        [BurstCompile]
        public static bool RayIntersectsTriangle(float3 v0, float3 v1, float3 v2, float3 rayOrigin, float3 rayVector, out float resultT)
        {
            resultT = float.MaxValue;
            float3 edge1 = v1 - v0;
            float3 edge2 = v2 - v0;
            float3 h = math.cross(rayVector, edge2);
            float a = math.dot(edge1, h);

            // The determinant is near zero, so the ray lies in or parallel to the triangle plane.
            if (a > -math.EPSILON && a < math.EPSILON)
            {
                return false; // Ray is parallel to the triangle
            }

            float f = 1.0f / a;
            float3 s = rayOrigin - v0;
            float u = f * math.dot(s, h);

            // u and v are barycentric coordinates. The point is inside only when u >= 0, v >= 0
            // and u + v <= 1, with edges counted as inside.
            if (u < 0.0f || u > 1.0f)
            {
                return false;
            }

            float3 q = math.cross(s, edge1);
            float v = f * math.dot(rayVector, q);

            if (v < 0.0f || u + v > 1.0f)
            {
                return false;
            }

            float t = f * math.dot(edge2, q);

            // Hits within EPSILON of the origin or behind it are rejected.
            if (t > math.EPSILON) // Ray intersection
            {
                // Store the resulting ray distance
                resultT = t;
                return true;
            }
            else // This means that there is a line intersection but not a ray intersection
            {
                return false;
            }
        }
    }
}
