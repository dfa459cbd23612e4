/*
 * Provides 2D and 3D geometry helpers: segment intersection, closest points on segments, triangles
 * and polygon outlines, triangle area, polar conversion, and an even-odd point-in-polygon test.
 * The polygon test casts a horizontal segment from left of the polygon to the point and counts
 * crossings found by IntersectLines. The triangle query reuses BurstPlane and ClosestPointOnLine.
 * Polygons are arrays of vertices in order, with an implied closing edge from the last vertex back
 * to the first.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;

namespace Brivatia
{
    public static class GeometryUtil
    {
        /// <summary>
        /// Solves lineAStart + t*delta12 = lineBStart + s*delta34 using 2D cross products, with t
        /// measured along A and s along B. Both must fall in [0, 1] for a hit.
        /// </summary>
        [BurstCompile]
        public static bool IntersectLines(float2 lineAStart, float2 lineAEnd, float2 lineBStart, float2 lineBEnd, out float2 intersection)
        {
            intersection = float2.zero;
            
            float2 delta12 = lineAEnd - lineAStart;
            float2 delta34 = lineBEnd - lineBStart;
            
            float denominator = (delta12.x * delta34.y) - (delta12.y * delta34.x);
            // The parallel threshold is absolute, not relative to length. Two segments of length
            // 0.05 at right angles give a denominator of 0.0025 and are reported as not
            // intersecting.
            if (denominator < 0.01f && denominator > -0.01f)
            {
                return false;
            }
            
            float2 p13 = lineBStart - lineAStart;
            
            float t = ((p13.x * delta34.y) - (p13.y * delta34.x)) / denominator;
            float s = ((p13.x * delta12.y) - (p13.y * delta12.x)) / denominator;
            
            // Endpoints count as hits; IsPointInsidePolygon counts a shared polygon vertex once by
            // testing only the edges that straddle its test line.
            if(t < 0 || t > 1 || s < 0 || s > 1)
            {
                return false;
            }

            // The hit point is taken from A's parameter t.
            intersection.x = lineAStart.x + t * (lineAEnd.x - lineAStart.x);
            intersection.y = lineAStart.y + t * (lineAEnd.y - lineAStart.y);

            return true;
        }

        /// <summary>
        /// Find the point on the line segment start & end closest to position
        /// </summary>
        [BurstCompile]
        public static float3 ClosestPointOnLine(float3 start, float3 end, float3 position)
        {
            float3 startToPos = position - start;
            float3 startToEnd = end - start;
            
            // Compares the unnormalized projection with the squared length, so the division
            // happens only for points strictly between the ends. A zero-length segment gives
            // projScalar 0 and returns start without dividing. Example: start (0,0,0), end (2,0,0)
            // and position (1,5,0) give projScalar 2 and lineMagSqr 4, so the result is (1,0,0).
            float projScalar = math.dot(startToEnd, startToPos);
            
            if(projScalar <= 0)
            {
                return start;
            }
            
            float lineMagSqr = math.lengthsq(startToEnd);

            if (projScalar >= lineMagSqr)
            {
                return end;
            }

            float3 projV = startToEnd * (projScalar / lineMagSqr);
            return start + projV;
        }

        /// <summary>
        /// Find the point on the line segment start & end closest to position
        /// </summary>
        [BurstCompile]
        public static float2 ClosestPointOnLine(float2 start, float2 end, float2 position)
        {
            float2 startToPos = position - start;
            float2 startToEnd = end - start;
            
            // Same clamped projection as the float3 overload, applied in the plane.
            float projScalar = math.dot(startToEnd, startToPos);
            
            if(projScalar <= 0)
            {
                return start;
            }
            
            float lineMagSqr = math.lengthsq(startToEnd);

            if (projScalar >= lineMagSqr)
            {
                return end;
            }

            float2 projV = startToEnd * (projScalar / lineMagSqr);
            return start + projV;
        }
        
        /// <summary>
        /// Heron's formula written with squared side lengths a, b, c, so only one square root is
        /// taken: 16 times the area squared equals 2ab + 2bc + 2ca - a*a - b*b - c*c. Example:
        /// sides 3, 4, 5 give 1538 - 962 = 576, divided by 16 is 36, and the area is 6.
        /// </summary>
        [BurstCompile]
        public static float TriangleArea(float3 p0, float3 p1, float3 p2)
        {
            float p12LengthSqr = math.distancesq(p0, p1);
            float p23LengthSqr = math.distancesq(p1, p2);
            float p31LengthSqr = math.distancesq(p2, p0);

            return math.sqrt((2 * p12LengthSqr * p23LengthSqr + 2 * p23LengthSqr * p31LengthSqr + 2 * p31LengthSqr * p12LengthSqr - p12LengthSqr * p12LengthSqr - p23LengthSqr * p23LengthSqr - p31LengthSqr * p31LengthSqr) / 16.0f);
        }

        [BurstCompile]
        public static float3 ClosestPointOnTriangle(float3 triangleP0, float3 triangleP1, float3 triangleP2, float3 point)
        {
            // The plane normal is flipped to have non-negative y; the inside test below uses the
            // winding's own normal instead, so either winding works.
            BurstPlane plane = new BurstPlane(triangleP0, triangleP1, triangleP2); // Get the plane triangle is on
            float3 closestPointOnPlane = plane.ClosestPointOnPlane(point); // Find the nearest point on the plane
            return ClosestPointOnTriangleCoplanar(triangleP0, triangleP1, triangleP2, plane, closestPointOnPlane); // Do the coplanar check
        }

        /// <summary>
        /// Expects pointOnPlane to lie in the triangle's plane. A point inside is returned
        /// unchanged. Otherwise the result is the closest of the three edge projections, and
        /// earlier edges win ties because the comparisons are strict.
        /// </summary>
        [BurstCompile]
        public static float3 ClosestPointOnTriangleCoplanar(float3 triangleP0, float3 triangleP1, float3 triangleP2, BurstPlane trianglePlane, float3 pointOnPlane)
        {
            // Now determine whether point is inside all triangle edges:
            float3 c0 = math.cross(pointOnPlane - triangleP0, triangleP1 - triangleP0);
            float3 c1 = math.cross(pointOnPlane - triangleP1, triangleP2 - triangleP1);
            float3 c2 = math.cross(pointOnPlane - triangleP2, triangleP0 - triangleP2);
            // A point is inside when it lies on the same side of all three edges relative to the
            // normal of the winding; points on an edge count as inside.
            float3 windingNormal = math.cross(triangleP1 - triangleP0, triangleP2 - triangleP0);
            bool3 inside = new bool3(math.dot(windingNormal, c0) <= 0, math.dot(windingNormal, c1) <= 0, math.dot(windingNormal, c2) <= 0);
            
            // For a degenerate triangle windingNormal is zero, every dot product is zero, and the
            // point is reported as inside.
            if (math.all(inside))
                return pointOnPlane; // The point is within the triangle
            
            float3 p0 = ClosestPointOnLine(triangleP0, triangleP1, pointOnPlane);
            float3 p1 = ClosestPointOnLine(triangleP1, triangleP2, pointOnPlane);
            float3 p2 = ClosestPointOnLine(triangleP2, triangleP0, pointOnPlane);

            float distSqr = math.distancesq(p0, pointOnPlane);
            float3 closestPoint = p0;
            float closestDistSqr = distSqr;

            // Find the closest point to the triangle
            distSqr = math.distancesq(p1, pointOnPlane);
            if (distSqr < closestDistSqr)
            {
                closestDistSqr = distSqr;
                closestPoint = p1;
            }

            distSqr = math.distancesq(p2, pointOnPlane);
            if (distSqr < closestDistSqr)
            {
                closestDistSqr = distSqr;
                closestPoint = p2;
            }

            return closestPoint;
        }

        /// <summary>
        /// Returns (radius, angle), with the angle from atan2 in radians between -pi and pi.
        /// </summary>
        [BurstCompile]
        public static float2 CartesianToPolar(float2 cartesian)
        {
            return new float2(math.length(cartesian), math.atan2(cartesian.y, cartesian.x));
        }

        /// <summary>
        /// Reads x as the radius and y as the angle in radians. The blue noise job uses it to place
        /// candidates around a spawn point.
        /// </summary>
        [BurstCompile]
        public static float2 PolarToCartesian(float2 polar)
        {
            return new float2(polar.x * math.cos(polar.y), polar.x * math.sin(polar.y));
        }

        /// <summary>
        /// The overloads without minPolygonX first scan the vertices for the smallest x. An empty
        /// polygon leaves it at float.MaxValue, finds no edges and returns false.
        /// </summary>
        [BurstCompile]
        public static bool IsPointInsidePolygon(float2 point, NativeArray<float2> polygonDefinition)
        {
            float minPolygonX = float.MaxValue;
            for (int i = 0; i < polygonDefinition.Length; i++)
            {
                minPolygonX = math.min(minPolygonX, polygonDefinition[i].x);
            }
            
            return IsPointInsidePolygon(point, polygonDefinition, minPolygonX);
        }
        
        [BurstCompile]
        public static bool IsPointInsidePolygon(float2 point, NativeArray<float2> polygonDefinition, out float2 closestIntersection)
        {
            float minPolygonX = float.MaxValue;
            for (int i = 0; i < polygonDefinition.Length; i++)
            {
                minPolygonX = math.min(minPolygonX, polygonDefinition[i].x);
            }
            
            return IsPointInsidePolygon(point, polygonDefinition, minPolygonX, out closestIntersection);
        }
        
        /// <summary>
        /// Even-odd test: the test segment runs from one unit left of the polygon to the point, and
        /// an odd number of edge crossings means inside. closestIntersection is the crossing
        /// nearest the point, or the point itself when there is none. Example: for the square
        /// (0,0),(2,0),(2,2),(0,2) and point (1,1), only the edges at x = 2 and x = 0 straddle y =
        /// 1. The first lies beyond the segment's end and the second is hit at (0,1), so one
        /// crossing gives inside and closestIntersection (0,1).
        /// </summary>
        [BurstCompile]
        public static bool IsPointInsidePolygon(float2 point, NativeArray<float2> polygonDefinition, float minPolygonX, out float2 closestIntersection)
        {
            float2 extentPoint = new float2(minPolygonX - 1, point.y);
            
            int numIntersections = 0;
            closestIntersection = point;
            
            float closestIntersectionDistSqr = float.MaxValue;
            
            for (int i = 0; i < polygonDefinition.Length; i++)
            {
                // Since the test segment is horizontal, the denominator in IntersectLines is its
                // length times the edge's rise. A straddling edge with a very small rise can
                // therefore fall under the parallel threshold and go uncounted.
                float2 segmentPoint0 = polygonDefinition[i];
                float2 segmentPoint1 = polygonDefinition[(i + 1) % polygonDefinition.Length];
                
                float2 intersection;
                // Only edges with one end above the point's y and the other not are counted, so a
                // vertex level with the point counts once when the outline passes through it and
                // not at all when it only touches. Edges parallel to the horizontal test segment
                // are never counted.
                if ((segmentPoint0.y > point.y) != (segmentPoint1.y > point.y) && IntersectLines(extentPoint, point, segmentPoint0, segmentPoint1, out intersection))
                {
                    float intersectionDistSqr = math.distancesq(intersection, point);
                        
                    // select and min update the nearest crossing without branching.
                    closestIntersection = math.select(closestIntersection, intersection, intersectionDistSqr < closestIntersectionDistSqr);
                    closestIntersectionDistSqr = math.min(closestIntersectionDistSqr, intersectionDistSqr);
                    
                    numIntersections++;
                }
            }
            
            return numIntersections % 2 != 0;
        }
        
        /// <summary>
        /// Discards the nearest crossing, for callers that only need the inside test.
        /// </summary>
        [BurstCompile]
        public static bool IsPointInsidePolygon(float2 point, NativeArray<float2> polygonDefinition, float minPolygonX)
        {
            return IsPointInsidePolygon(point, polygonDefinition, minPolygonX, out float2 closestIntersection);
        }
        
        /// <summary>
        /// Projects the point onto every edge, including the closing one, and keeps the nearest
        /// projection. This works the same for points inside or outside the polygon, and an empty
        /// polygon returns the point itself.
        /// </summary>
        [BurstCompile]
        public static float2 ClosestPointOnPolygon(float2 point, NativeArray<float2> polygonDefinition)
        {
            float2 closestPoint = point;
            float closestPointDistSqr = float.MaxValue;
            
            for (int i = 0; i < polygonDefinition.Length; i++)
            {
                float2 segmentPoint0 = polygonDefinition[i];
                float2 segmentPoint1 = polygonDefinition[(i + 1) % polygonDefinition.Length];

                float2 projectedPoint = ClosestPointOnLine(segmentPoint0, segmentPoint1, point);
                float pointDistSqr = math.distancesq(projectedPoint, point);
                
                closestPoint = math.select(closestPoint, projectedPoint, pointDistSqr < closestPointDistSqr);
                closestPointDistSqr = math.min(closestPointDistSqr, pointDistSqr);
            }

            return closestPoint;
        }
    }
}
