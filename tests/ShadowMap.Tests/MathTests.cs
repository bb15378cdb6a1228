/*
 * Checks the 2D geometry under the trapezoidal shadow map: TSM.MapTrapezoidToSquare must send a
 * trapezoid's corners to those of the square from -1 to 1, the two intersection helpers must meet
 * lines or report parallel ones, and ConvexHull2D must keep only outer points and measure their
 * area. Mapped points go through Project, and results are compared to four decimal places by
 * AssertNear.
 */
using System;
using Microsoft.Xna.Framework;
using ShadowMap.ZenroDor;
using Xunit;

namespace ShadowMap.Tests
{
    /// <summary>
    /// The 2D and trapezoid math that the trapezoidal shadow map rests on (TSM.cs, MathHelper2D.cs).
    /// </summary>
    public class MathTests
    {
        private static Vector2 Project(Vector2 point, Matrix matrix)
        {
            // The point is lifted to (x, y, 0, 1) and multiplied as a row vector. Dividing by W is
            // needed because a trapezoid-to-square map is projective, so W is not 1.
            Vector4 q = Vector4.Transform(new Vector4(point.X, point.Y, 0, 1), matrix);
            return new Vector2(q.X / q.W, q.Y / q.W);
        }

        private static void AssertNear(Vector2 expected, Vector2 actual)
        {
            Assert.Equal(expected.X, actual.X, 4);
            Assert.Equal(expected.Y, actual.Y, 4);
        }

        [Fact]
        public void MapTrapezoidToSquareSendsTheCornersToTheSquaresCorners()
        {
            // The wide edge runs from x -2 to 2 at y 0, and the narrow edge from -1 to 1 at y 1.
            // The expected images below flip both axes, so t0 lands on (1, 1) and t2 on (-1, -1).
            Vector2 t0 = new Vector2(-2, 0), t1 = new Vector2(2, 0), t2 = new Vector2(1, 1), t3 = new Vector2(-1, 1);
            Matrix map;

            TSM.MapTrapezoidToSquare(out map, t0, t1, t2, t3);

            AssertNear(new Vector2(1, 1), Project(t0, map));
            AssertNear(new Vector2(-1, 1), Project(t1, map));
            AssertNear(new Vector2(-1, -1), Project(t2, map));
            AssertNear(new Vector2(1, -1), Project(t3, map));
            // The middle of the narrow edge stays on the centre line of the square.
            Assert.Equal(0, Project(new Vector2(0, 1), map).X, 4);
        }

        [Fact]
        public void IntersectMeetsCrossingLinesAndFailsOnParallelOnes()
        {
            // Each line is given by two points on it: the square's diagonals meet at (1, 1), and y
            // = 1 meets x = 3 at (3, 1).
            AssertNear(new Vector2(1, 1), TSM.Intersect(new Vector2(0, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 0)));
            AssertNear(new Vector2(3, 1), TSM.Intersect(new Vector2(1, 1), new Vector2(2, 1), new Vector2(3, 0), new Vector2(3, 5)));

            // Both lines have slope 1, so there is no single meeting point. An infinite or NaN X
            // is accepted in place of an exception.
            Vector2 parallel = TSM.Intersect(new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(1, 2));
            Assert.True(float.IsInfinity(parallel.X) || float.IsNaN(parallel.X));
        }

        [Fact]
        public void RayIntersectMeetsLinesBehindTheirStartsAndRefusesParallelOnes()
        {
            Vector2 point;
            // Each Ray2D is a start and a direction: from (0, 0) along X and from (2, -1) along Y,
            // which meet at (2, 0).
            Assert.True(MathHelper2D.RayIntersect(out point, new Ray2D(new Vector2(0, 0), new Vector2(1, 0)),
                                                  new Ray2D(new Vector2(2, -1), new Vector2(0, 1))));
            AssertNear(new Vector2(2, 0), point);

            // Behind both starts: the lines are infinite.
            Assert.True(MathHelper2D.RayIntersect(out point, new Ray2D(new Vector2(5, 5), new Vector2(1, 1)),
                                                  new Ray2D(new Vector2(3, 7), new Vector2(1, -1))));
            AssertNear(new Vector2(5, 5), point);

            // Directions (2, 1) and (-4, -2) are parallel, so the answer is false and point is
            // left at zero.
            Assert.False(MathHelper2D.RayIntersect(out point, new Ray2D(new Vector2(0, 0), new Vector2(2, 1)),
                                                   new Ray2D(new Vector2(0, 3), new Vector2(-4, -2))));
            Assert.Equal(Vector2.Zero.X, point.X);
            Assert.Equal(Vector2.Zero.Y, point.Y);
        }

        [Fact]
        public void ConvexHullDropsInnerPointsAndFindAreaMeasuresIt()
        {
            Vector2[] points =
            {
                new Vector2(1, 1), new Vector2(4, 4), new Vector2(0, 4), new Vector2(2, 2),
                new Vector2(4, 0), new Vector2(0, 0), new Vector2(3, 1)
            };

            // (1, 1), (2, 2) and (3, 1) lie inside the 4 by 4 square, so they are dropped.
            ConvexHull2D hull = new ConvexHull2D(points);

            // Counterclockwise from the lowest point, ties going to the larger X.
            Assert.Equal(new[] { new Vector2(4, 0), new Vector2(4, 4), new Vector2(0, 4), new Vector2(0, 0) }, hull.vertices);
            Assert.Equal(16.0f, ConvexHull2D.FindArea(hull.vertices), 4);
            // The caller's points keep their order.
            Assert.Equal(new Vector2(1, 1), points[0]);
            Assert.Equal(0.0f, ConvexHull2D.FindArea(new[] { new Vector2(0, 0), new Vector2(1, 1) }));
        }
    }
}
