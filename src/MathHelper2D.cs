#region File Description
//-----------------------------------------------------------------------------
// MathHelper2D.cs
//
// Some special helper methods for 2D problems.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using Microsoft.Xna.Framework;
using System;
#endregion

namespace ShadowMap.ZenroDor
{
    /// <summary>
    /// Provide 2D helper methods.
    /// </summary>
    static class MathHelper2D
    {
        /// <summary>
        /// Treats both rays as infinite lines and solves p1 + s·d1 = p2 + u·d2 for u along l2, so
        /// negative parameters are accepted. Parallel directions give false, with i set to
        /// Vector2.Zero.
        /// </summary>
        public static bool RayIntersect(out Vector2 i, Ray2D l1, Ray2D l2)
        {
            // This is the cross product d1 × d2. float.Epsilon is the smallest positive float, so
            // only an exactly zero or subnormal cross product counts as parallel.
            float denominator = 
                l1.Direction.X * l2.Direction.Y - 
                l1.Direction.Y * l2.Direction.X;

            // lines are parallel
            if (Math.Abs(denominator) < float.Epsilon)
            {
                i = Vector2.Zero;
                return false;
            }

            float numerator =
                l1.Direction.Y * (l2.Position.X - l1.Position.X) -
                l1.Direction.X * (l2.Position.Y - l1.Position.Y);

            // u = ((p2 − p1) × d1) / (d1 × d2). Example: l1 at (0,0) with direction (1,0) and l2
            // at (2,−1) with direction (0,1) give numerator 1 and denominator 1, so the point is
            // (2,0).
            float rayParam = numerator / denominator;
            i = l2.Position + rayParam * l2.Direction;
            return true;
        }

        /// <summary>
        /// Computes (q − p) × (r − p), twice the signed area of triangle pqr. It is positive for a
        /// counterclockwise turn in a y-up frame, negative for clockwise and zero when the points
        /// are collinear. Example: (0,0), (1,0), (0,1) gives 1.
        /// </summary>
        public static float CounterClockwise(Vector2 p, Vector2 q, Vector2 r)
        {
            return ((q.X - p.X) * (r.Y - p.Y)) - ((r.X - p.X) * (q.Y - p.Y));
        }

        /// <summary>
        /// Calculates triangle area using the counter clockwise area.
        /// A = 1/2 * ( (bx - ax)(cy - ay) - (cx - ax)(by - ay) )
        /// </summary>
        public static float CalcTriangleArea(Vector2 p, Vector2 q, Vector2 r)
        {
            return 0.5f * CounterClockwise( p, q, r );
        }

        public static float Determinant(float a, float b, float c, float d)
        {
            return a * d - b * c;
        }
    }

    /// <summary>
    /// Graham scan. vertices holds the hull counterclockwise from the lowest point, and points
    /// lying on an edge are kept.
    /// </summary>
    class ConvexHull2D
    {

        public Vector2[] vertices;

        public ConvexHull2D(Vector2[] points)
        {
            Construct( points );
        }

        /// <summary>
        /// Needs at least two points, since points[1] is read unconditionally. The sort runs on a
        /// copy, so the caller's array keeps its order.
        /// </summary>
        public void Construct(Vector2[] pts)
        {
            Vector2[] points = (Vector2[]) pts.Clone();

            // Find the lowest point
            int lowestIdx = 0;
            // The pivot is the point with the smallest Y, taking the larger X on ties, so no other
            // point lies below it.
            for(int k = 1; k < points.Length; k++)
                if (points[k].Y < points[lowestIdx].Y ||
                    Math.Abs(points[k].Y - points[lowestIdx].Y) < float.Epsilon &&
                    points[k].X > points[lowestIdx].X)
                {
                    lowestIdx = k;
                }

            Vector2 tmp = Vector2.Zero;
            Vector2 p0 = points[lowestIdx];

            // Sort points according to the angle to the X axis (1, 0):
            // v1 * v2 = ||v1||*||v2|| cos(theta)
            tmp = points[0];
            points[0] = points[lowestIdx];
            points[lowestIdx] = tmp;
            // Selection sort of the remaining points by descending cosine to +X as seen from the
            // pivot, which is ascending angle over 0 to π. Example: from (0,0), (1,1) has cosine
            // 0.707 and (−1,1) has −0.707, so (1,1) comes first.
            for(int k = 1; k < points.Length - 1; k++)
            {
                int sIdx = k;

                Vector2 pp = points[k] - p0;
                float cosMax = Vector2.Dot( Vector2.UnitX, pp ) / pp.Length();

                for (int kk = k+1; kk < points.Length; kk++)
                {
                    pp = points[kk] - p0;
                    float cos = Vector2.Dot( Vector2.UnitX, pp ) / pp.Length();

                    if (cos > cosMax)
                    {
                        cosMax = cos;
                        sIdx = kk;
                    }
                }

                if (sIdx != k)
                {
                    tmp = points[k]; points[k] = points[sIdx]; points[sIdx] = tmp;
                }
            }

            vertices = new Vector2[points.Length];
            vertices[0] = points[0];
            vertices[1] = points[1];
            
            int t = 2;

            int k2 = 2;
            while (k2 < points.Length)
            {
                if (t < 2)
                {
                    vertices[t++] = points[k2++];
                }
                else
                {
                    Vector2 p1 = vertices[t - 1];
                    Vector2 p2 = vertices[t - 2];
                    // t is the stack size. A left turn or a collinear point is pushed. A right
                    // turn pops the top and retests the same point, since k2 only advances on a
                    // push.
                    float det = MathHelper2D.CounterClockwise(p2, p1, points[k2]);
                    if (Math.Abs(det) < float.Epsilon || det >= 0f)
                    {
                        vertices[t++] = points[k2++];
                    }
                    else
                    {
                        t--;
                    }
                }
            }

            Array.Resize( ref vertices, t );
        }

        /// <summary>
        /// Fans out from points[0], summing the absolute areas of triangles (0, i, i+1), which is
        /// valid for an ordered convex polygon. Example: the unit square gives 0.5 + 0.5 = 1. Fewer
        /// than three points give 0.
        /// </summary>
        public static float FindArea(Vector2[] points)
        {
            float area = 0f;
            for (int i = 1; i < points.Length - 1; i++)
            {
                area += Math.Abs( 
                    MathHelper2D.CalcTriangleArea( points[0], points[i], points[i + 1] ) );
            }
            return area;
        }
    }

    struct Ray2D
    {
        private Vector2 position;
        public Vector2 Position { get { return position; } set { position = value; } }
        private Vector2 direction;
        public Vector2 Direction { get { return direction; } set { direction = value; } }

        public Ray2D(Vector2 _position, Vector2 _direction)
        {
            position = _position;
            direction = _direction;
        }

        /// <summary>
        /// Computes (p − position) × direction divided by |direction|: the perpendicular distance,
        /// negative left of the direction and positive right of it. Example: position (0,0),
        /// direction (1,0) and p (0,2) give −2.
        /// </summary>
        public float SignedDistanceFromPoint(Vector2 p)
        {
            float v = direction.X * (position.Y - p.Y) - (position.X - p.X) * direction.Y;
            return v / direction.Length();
        }

        /// <summary>
        /// Finds the farthest point by absolute distance. Ties keep the earlier point, and
        /// points[0] is returned when every point lies on the line.
        /// </summary>
        public Vector2 MaxPointToLine(Vector2[] points)
        {
            float max = 0;
            int index = 0;

            for (int i = 0; i < points.Length; i++)
            {
                float distance = Math.Abs( SignedDistanceFromPoint( points[i] ) );
                if (distance > max)
                {
                    max = distance;
                    index = i;
                }
            }

            return points[index];
        }

        public Ray2D Ortho()
        {
            return new Ray2D(this.position, new Vector2(-direction.Y, direction.X));
        }

        public Ray2D Parallel(Vector2 q)
        {
            return new Ray2D(q, this.direction);
        }
    }
}
