/*
 * Builds a trapezoidal shadow-map matrix. ComputeTsmMatrix projects the eye frustum, and a focus
 * frustum cut at tsmDistance, into the light's clip plane. It wraps both in convex hulls and
 * bounds them with two lines perpendicular to the line of sight. SetTrapezoidResolution places the
 * trapezoid apex on that line from a focus percentage and passes the four corners to
 * MapTrapezoidToSquare, which composes a projective matrix sending the trapezoid onto [−1, 1]².
 * The percentage is lowered one shadow-map row at a time until the warped focus hull stops
 * growing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.ZenroDor
{
    static class TSM
    {
        /// <summary>
        /// Compute the Cramer's solution
        /// </summary>
        public static Vector2 Intersect(Vector2 g0,Vector2 g1,Vector2 h0, Vector2 h1)
        {
	        Vector2 b = Vector2.Zero;

            // The intersection of lines g0g1 and h0h1 has each coordinate equal to a determinant
            // of cross terms over the determinant of the edge vectors; parallel lines make this
            // reciprocal infinite. Example: (0,0)–(2,2) and (0,2)–(2,0) give denominator −8, bterm
            // 0 and dterm −4, so the result is (1,1).
            b.X = b.Y = 1.0f / MathHelper2D.Determinant( g0.X - g1.X, g0.Y - g1.Y, 
                                                        h0.X - h1.X, h0.Y - h1.Y );

	        float bterm = MathHelper2D.Determinant( g0.X, g0.Y, g1.X, g1.Y );
	        float dterm = MathHelper2D.Determinant( h0.X, h0.Y, h1.X, h1.Y );

	        b.X *= MathHelper2D.Determinant( bterm, g0.X - g1.X, dterm, h0.X - h1.X );
	        b.Y *= MathHelper2D.Determinant( bterm, g0.Y - g1.Y, dterm, h0.Y - h1.Y );

	        return b;
        }

        /// <summary>
        /// The matrix is built in column-vector form and transposed at the end. Rows 1, 2 and 4
        /// give x, y and w, with translation in column 4. t0–t1 and t3–t2 are the parallel edges,
        /// and the side lines t0–t3 and t1–t2 meet at q1.
        /// </summary>
        public static void MapTrapezoidToSquare(out Matrix TR,
            Vector2 t0, Vector2 t1, Vector2 t2, Vector2 t3)
        {
            float a = 0.5f * (t2.X - t3.X);
            float b = 0.5f * (t2.Y - t3.Y);
	        Vector2 q1;
            TR = Matrix.Identity;
            TR.M11 = a;         TR.M12 = b;     TR.M14 = a*a + b*b;
            TR.M21 = b;         TR.M22 = -a;    TR.M24 = a*b - b*a;


        	// Translating by −R·q1 moves the apex to the origin. Rows 1 and 2 then rotate along
        	// and across the top edge, scaled by its half-length.
        	q1 = Intersect(t0,t3,t1,t2);
	        TR.M14 = -Vector2.Dot( new Vector2( TR.M11, TR.M12 ), q1 );
            TR.M24 = -Vector2.Dot( new Vector2( TR.M21, TR.M22 ), q1 );

            // Near clipping: 
            a = Vector2.Dot( new Vector2( TR.M11, TR.M12 ), t2 ) + TR.M14;
            b = Vector2.Dot( new Vector2( TR.M21, TR.M22 ), t2 ) + TR.M24;
            float c = Vector2.Dot( new Vector2( TR.M11, TR.M12 ), t3 ) + TR.M14;
            float d = Vector2.Dot( new Vector2( TR.M21, TR.M22 ), t3 ) + TR.M24;
	        // Shears x by s·y with s = −(x2 + x3)/(y2 + y3), which puts the top edge's midpoint on
	        // x = 0 and makes the trapezoid symmetric about the y axis.
	        a = -(a+c) / (b+d);
            TR.M11 = TR.M11 + TR.M21 * a;
            TR.M12 = TR.M12 + TR.M22 * a;
            TR.M14 = TR.M14 + TR.M24 * a;

            // Scales so that t2 lands at (1, 1). By symmetry t3 lands at (−1, 1), and the side
            // lines become x = ±y.
            a = 1.0f / (Vector2.Dot( new Vector2( TR.M11, TR.M12 ), t2 ) + TR.M14);
            b = 1.0f / (Vector2.Dot( new Vector2( TR.M21, TR.M22 ), t2 ) + TR.M24);

            TR.M11 = TR.M11 * a;
            TR.M12 = TR.M12 * a;
            TR.M14 = TR.M14 * a;
            TR.M21 = TR.M21 * b;
            TR.M22 = TR.M22 * b;
            TR.M24 = TR.M24 * b;

            // Apply perspective
            TR.M41 = TR.M21;
            TR.M42 = TR.M22;
            TR.M44 = TR.M24;
            // w takes the old y and y becomes y + 1. After the divide, the side lines x = ±y
            // become x = ±1, and lines parallel to the top edge keep a constant y/w.
            TR.M24 = TR.M24 + 1;

            // Scaling:  preserve the x-range of the trapezoid
            a = Vector2.Dot( new Vector2( TR.M21, TR.M22 ), t0 ) + TR.M24;
            b = Vector2.Dot( new Vector2( TR.M41, TR.M42 ), t0 ) + TR.M44;
            c = Vector2.Dot( new Vector2( TR.M21, TR.M22 ), t2 ) + TR.M24;
            d = Vector2.Dot( new Vector2( TR.M41, TR.M42 ), t2 ) + TR.M44;
	        // Shifts y by −½(y0/w0 + y2/w2)·w, which centres t0 and t2 about y/w = 0.
	        a = (-0.5f) * (a/b + c/d);

            TR.M21 = TR.M21 + TR.M41 * a;
            TR.M22 = TR.M22 + TR.M42 * a;
            TR.M24 = TR.M24 + TR.M44 * a;

            a = Vector2.Dot( new Vector2( TR.M21, TR.M22 ), t0 ) + TR.M24;
            b = Vector2.Dot( new Vector2( TR.M41, TR.M42 ), t0 ) + TR.M44;
            // Scales y by −w0/y0 so that t0 ends at y/w = −1, and by the centring t2 ends at +1.
            c = -b/a;

            TR.M21 = TR.M21 * c;
            TR.M22 = TR.M22 * c;
            TR.M24 = TR.M24 * c;

        	// Viewport Transformation
            TR = Matrix.Transpose( TR ) * Matrix.CreateRotationZ( MathHelper.ToRadians( 180 ) );
        }

        /// <summary>
        /// bottom and top must be parallel. d1 comes from ComputeTsmMatrix as the distance from top
        /// to the farthest focus-hull vertex. eyeTrans needs at least eight points.
        /// </summary>
        public static void SetTrapezoidResolution(out Matrix N, float percentage, float d1,
            Ray2D bottom, Ray2D top, Ray2D lineofsight, Vector2[] eyeTrans)
        {
            // assuming bottom is 0, and top is D, thus there exists only abs of distance

            // Find D
            Vector2 p = bottom.Position;
            float D = Math.Abs(top.SignedDistanceFromPoint(p));
            // Example values: percentage 100 gives t = −1, 50 gives 0 and 80 gives −0.6.
            float t = -(2 * percentage / 100 - 1);
            // d is the apex distance beyond top. Example: D = 10, d1 = 2 and percentage 80 give d
            // = (20 − 12)/(10 − 4 + 6) = 8/12 ≈ 0.67.
            float d = (D * d1 + D * d1 * t) / (D - 2 * d1 - D * t);
            Vector2 l1;
            MathHelper2D.RayIntersect(out l1, top, lineofsight);
            Vector2 l2;
            MathHelper2D.RayIntersect(out l2, bottom, lineofsight);
            Vector2 dir = l2 - l1;
            float k = -d / dir.Length();
            // k is negative, so newLoc sits d units past l1, on the side away from bottom.
            Vector2 newLoc = l1 + dir * k;

            float[] lengths = new float[] { float.MaxValue, float.MaxValue };
            int[] indices = new int[2];

            dir = newLoc - l1;
            dir.Normalize();

            // Angles are measured from dir, which points from l1 to newLoc. On each side of the
            // line of sight, the smallest angle picks the point spreading widest from that line,
            // and those two points fix the side edges. A side with no point keeps index 0.
            for (int i = 4; i < 8; i++)
            {
                Vector2 l3 = eyeTrans[i];
                Vector2 m = l3 - newLoc;
                m.Normalize();
                float length = (float)Math.Acos( Vector2.Dot( m, dir ) );
                if (MathHelper2D.CounterClockwise( l1, l2, l3 ) < 0)
                {
                    if (length < lengths[0])
                    {
                        lengths[0] = length;
                        indices[0] = i;
                    }
                }
                else
                {
                    if (length < lengths[1])
                    {
                        lengths[1] = length;
                        indices[1] = i;
                    }
                }
            }

            Vector2 l5 = eyeTrans[indices[0]];
            Vector2 l4 = eyeTrans[indices[1]];

            Ray2D ray2 = new Ray2D( newLoc, l4 - newLoc );
            Ray2D ray1 = new Ray2D( newLoc, l5 - newLoc );

            Vector2 p0;
            MathHelper2D.RayIntersect( out p0, bottom, ray2 );
            Vector2 p1;
            MathHelper2D.RayIntersect( out p1, bottom, ray1 );
            Vector2 p2;
            MathHelper2D.RayIntersect( out p2, top, ray1 );
            Vector2 p3;
            MathHelper2D.RayIntersect( out p3, top, ray2 );

            // p1 and p0 on bottom, and p3 and p2 on top, are ordered so that the side lines t0–t3
            // and t1–t2 meet at newLoc.
            MapTrapezoidToSquare( out N, p1, p0, p3, p2 );
        }

        static public Matrix ComputeTsmMatrix(VCamera camera, VLight light, float tsmDistance,
            float percentage, int shadowMapHeight)
        {
            Vector3[] eyeFrustum = camera.GetFrustumWorld(camera.NearClip, camera.FarClip);
            Vector3[] eyeOnLightFrustum = camera.GetFrustumWorld(camera.NearClip, tsmDistance);

            Matrix l_VP = light.View * light.Projection;

            Vector2[] p = new Vector2[8];
            Vector2[] p1 = new Vector2[8];
            Vector4 projected;
            // Only x and y after the perspective divide are kept, which flattens both frusta into
            // the light's clip plane.
            for (int i = 0; i < 8; i++)
            {
                projected = Vector4.Transform( new Vector4( eyeFrustum[i], 1 ), l_VP );
                p[i].X = projected.X / projected.W;
                p[i].Y = projected.Y / projected.W;

                projected = Vector4.Transform( new Vector4( eyeOnLightFrustum[i], 1 ), l_VP );
                p1[i].X = projected.X / projected.W;
                p1[i].Y = projected.Y / projected.W;
            }

            // The midpoints of corners 0–2 and 4–6 set the line of sight l_ray.
            Vector3 p1_ = eyeFrustum[0] + (eyeFrustum[2] - eyeFrustum[0]) * .5f;
            Vector3 p2_ = eyeFrustum[4] + (eyeFrustum[6] - eyeFrustum[4]) * .5f;

            projected = Vector4.Transform( new Vector4( p1_, 1 ), l_VP );
            Vector2 l_p1 = new Vector2( projected.X / projected.W, projected.Y / projected.W );

            projected = Vector4.Transform( new Vector4( p2_, 1 ), l_VP );
            Vector2 l_p2 = new Vector2( projected.X / projected.W, projected.Y / projected.W );
            
            Ray2D l_ray = new Ray2D( l_p1, l_p2 - l_p1 );

            ConvexHull2D convexHull = new ConvexHull2D( p );
            ConvexHull2D convexHull1 = new ConvexHull2D( p1 );

            Ray2D orthoRay = l_ray.Ortho();

            // ray1 runs perpendicular to l_ray through the hull vertex farthest from the
            // perpendicular at l_p1. ray2 is parallel to it, through the vertex farthest from
            // ray1.
            Vector2 point = orthoRay.MaxPointToLine( convexHull.vertices );

            Ray2D ray1 = orthoRay.Parallel( point );

            Vector2 point1 = ray1.MaxPointToLine( convexHull.vertices );

            Ray2D ray2 = ray1.Parallel( point1 );

            point1 = ray2.MaxPointToLine( convexHull1.vertices );

            // The distance from ray2 to the farthest focus-hull vertex.
            float d1 = Math.Abs( ray2.SignedDistanceFromPoint( point1 ) );

            Matrix N_ = Matrix.Identity;

            // Search TSM adaptive parameter
            float oldArea = 0.0f;

            // The percentage step for one shadow-map row: a height of 1024 gives about 0.098.
            float delta = 100f/shadowMapHeight;
            // Lowers the percentage while the warped focus hull grows and stops at the first drop,
            // returning the step before it. oldArea starts at 0, so the first step never stops. A
            // negative percentage skips the loop and returns identity.
            for (float l_d = percentage; l_d >= 0; l_d -= delta)
            {
                SetTrapezoidResolution(out N_, l_d, d1, ray1, ray2, l_ray, p);

                Vector2[] nq = new Vector2[convexHull1.vertices.Length];
                for (int i = 0; i < nq.Length; i++)
                {
                    // The warped hull vertices are divided by w before FindArea measures them in
                    // hull order.
                    Vector4 q = Vector4.Transform(new Vector4( convexHull1.vertices[i].X, 
                        convexHull1.vertices[i].Y, 0, 1 ), N_);
                    nq[i] = new Vector2( q.X / q.W, q.Y / q.W );
                }

                float area = ConvexHull2D.FindArea( nq );

                if (area < oldArea)
                {
                    // Rebuilds N_ for the last percentage whose area still grew.
                    l_d += delta;
                    SetTrapezoidResolution(out N_, l_d, d1, ray1, ray2, l_ray, p);
                    break;
                }

                oldArea = area;
            }

            return N_;
        }


        /// <summary>
        /// Same construction as SetTrapezoidResolution, but it also returns the corners through
        /// o0–o3. N is fully overwritten even though it is passed by reference.
        /// </summary>
        static public void SetTrapezoidResolutionDebug(ref Matrix N, float percentage, float d1,
            Ray2D bottom, Ray2D top, Ray2D lineofsight, Vector2[] eyeTrans, out Vector2 o0,
            out Vector2 o1, out Vector2 o2, out Vector2 o3)
        {
            // assuming bottom is 0, and top is D, thus there exists only abs of distance

            // Find D
            Vector2 p = bottom.Position;
            float D = Math.Abs(top.SignedDistanceFromPoint(p));
            float t = -(2 * percentage / 100 - 1);
            float d = (D * d1 + D * d1 * t) / (D - 2 * d1 - D * t);
            Vector2 l1;
            MathHelper2D.RayIntersect(out l1, top, lineofsight);
            Vector2 l2;
            MathHelper2D.RayIntersect(out l2, bottom, lineofsight);
            Vector2 dir = l2 - l1;
            float k = -d / dir.Length();
            Vector2 newLoc = l1 + dir * k;

            float[] lengths = new float[] { float.MaxValue, float.MaxValue };
            int[] indices = new int[2];

            dir = newLoc - l1;
            dir.Normalize();

            for (int i = 4; i < 8; i++)
            {
                Vector2 l3 = eyeTrans[i];
                Vector2 m = l3 - newLoc;
                m.Normalize();
                float length = (float)Math.Acos( Vector2.Dot( m, dir ) );
                if (MathHelper2D.CounterClockwise( l1, l2, l3 ) < 0)
                {
                    if (length < lengths[0])
                    {
                        lengths[0] = length;
                        indices[0] = i;
                    }
                }
                else
                {
                    if (length < lengths[1])
                    {
                        lengths[1] = length;
                        indices[1] = i;
                    }
                }
            }

            Vector2 l5 = eyeTrans[indices[0]];
            Vector2 l4 = eyeTrans[indices[1]];

            Ray2D ray2 = new Ray2D( newLoc, l4 - newLoc );
            Ray2D ray1 = new Ray2D( newLoc, l5 - newLoc );

            Vector2 p0;
            MathHelper2D.RayIntersect( out p0, bottom, ray2 );
            Vector2 p1;
            MathHelper2D.RayIntersect( out p1, bottom, ray1 );
            Vector2 p2;
            MathHelper2D.RayIntersect( out p2, top, ray1 );
            Vector2 p3;
            MathHelper2D.RayIntersect( out p3, top, ray2 );

            o0 = p0;
            o1 = p1;
            o2 = p2;
            o3 = p3;

            MapTrapezoidToSquare( out N, p1, p0, p3, p2 );
        }

    }

  }
