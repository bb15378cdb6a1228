/*
 * Checks the geometry and timing that shadow rendering rests on: the TSM matrix, the three-phase
 * text fade, the light's view and projection, and the camera's world-space frustum corners. Two
 * helpers carry points through a matrix with a perspective divide. They go first into the light's
 * clip space and then, with depth dropped, through the TSM matrix. The TSM test takes its camera
 * and light from a running game. The other tests build their objects directly and read private
 * fields through GameRun.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using ShadowMap.ZenroDor;
using Xunit;

namespace ShadowMap.Tests
{
    /// <summary>The rules the shadow modes rest on: the TSM matrix, the fading text, the light, the frustum.</summary>
    public class ShadowRuleTests
    {
        private static Vector3 Project(Vector3 point, Matrix matrix)
        {
            // Points get W = 1 so the matrix's translation applies, and dividing by W afterwards
            // gives normalized device coordinates.
            Vector4 q = Vector4.Transform(new Vector4(point, 1), matrix);
            return new Vector3(q.X / q.W, q.Y / q.W, q.Z / q.W);
        }

        /// <summary>Into the light's view, then through the TSM matrix as the shaders use it.</summary>
        private static Vector3[] ToTrapezoidSpace(Vector3[] corners, VLight light, Matrix tsm)
        {
            Matrix viewProjection = light.View * light.Projection;
            // Z is zeroed before the TSM step because that matrix only reshapes the light's X-Y
            // plane into the shadow-map square, so the light's depth is not carried through.
            return corners.Select(c => Project(c, viewProjection)).Select(p => Project(new Vector3(p.X, p.Y, 0), tsm)).ToArray();
        }

        [Fact]
        public void TsmMatrixFitsTheViewFrustumInTheSquareAndGivesTheFocusRegionEightyPercent()
        {
            using (GameRun run = new GameRun())
            {
                run.Frames(30);
                VCamera camera = run.Player.Camera;
                VLight light = run.Field<VLight>("light0");
                // lastNearSpread starts at MaxValue so the first cut always passes the shrinking
                // check.
                float nearSpread = 0, lastNearSpread = float.MaxValue;

                foreach (float cut in new float[] { 20, 200 })
                {
                    // 80 is the focus percentage: the far end of the focus region should land 80%
                    // of the way up the square, at -1 + 0.8 × 2 = 0.6, as asserted below.
                    Matrix tsm = TSM.ComputeTsmMatrix(camera, light, cut, 80, Game1.SHADOW_MAP_SIZE);
                    // GetFrustumWorld returns the near-plane corners first and the far-plane
                    // corners after, so Take(4) and Skip(4) split near from far.
                    Vector3[] view = ToTrapezoidSpace(camera.GetFrustumWorld(camera.NearClip, camera.FarClip), light, tsm);
                    Vector3[] focus = ToTrapezoidSpace(camera.GetFrustumWorld(camera.NearClip, cut), light, tsm);

                    foreach (Vector3 corner in view)
                    {
                        Assert.InRange(corner.X, -1.001f, 1.001f);
                        Assert.InRange(corner.Y, -1.001f, 1.001f);
                    }
                    // The near plane lies on one edge of the square, the far plane reaches the other.
                    Assert.Equal(-1.0f, view.Take(4).Min(c => c.Y), 2);
                    Assert.Equal(1.0f, view.Skip(4).Max(c => c.Y), 2);
                    // The end of the focus region lands on the 80% line.
                    Assert.Equal(0.6f, focus.Skip(4).Max(c => c.Y), 2);

                    // A farther cut leaves the near plane less of the shadow map.
                    nearSpread = view.Take(4).Max(c => c.Y) - view.Take(4).Min(c => c.Y);
                    Assert.True(nearSpread < lastNearSpread);
                    lastNearSpread = nearSpread;
                }
            }
        }

        private static GameTime Step(float seconds)
        {
            // Only the elapsed part of GameTime is set, so each Update advances the text by
            // exactly that many seconds.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void TextRunsItsThreePhasesWithTheirAlphaThenStops()
        {
            VTextSystem text = new VTextSystem(null, TextAnimationLife.TextAnimationOnce);
            text.SetAnimation(TextAnimationState.TextAnimationEnter, TextAnimation.TextFadeIn, 2);
            text.SetAnimation(TextAnimationState.TextAnimationIdle, TextAnimation.TextNull, 7);
            text.SetAnimation(TextAnimationState.TextAnimationLeave, TextAnimation.TextFadeOut, 2);
            Func<float> alpha = () => GameRun.Get<Vector4>(text, "textColor").W;

            Assert.False(text.IsActive());
            // Before activation Update does nothing and reports false.
            Assert.False(text.Update(Step(0.5f)));

            text.ActivateAnimation();
            Assert.True(text.Update(Step(0.5f)));
            // Fade-in alpha is elapsed over duration: 0.5 / 2 = 0.25.
            Assert.Equal(0.25f, alpha());
            // Starting again goes back to the beginning of the fade-in.
            text.ActivateAnimation();
            Assert.True(text.Update(Step(1.5f)));
            Assert.Equal(0.75f, alpha());

            // Leaving a phase keeps the alpha it had; the idle phase leaves it alone.
            Assert.True(text.Update(Step(1.0f)));
            Assert.Equal(1, GameRun.Get<int>(text, "currentAnim"));
            // Seven seconds in a seven-second idle still leaves it idle, and only the next step
            // moves it to the fade-out, index 2.
            Assert.True(text.Update(Step(7.0f)));
            Assert.Equal(1, GameRun.Get<int>(text, "currentAnim"));
            Assert.True(text.Update(Step(0.5f)));
            Assert.Equal(2, GameRun.Get<int>(text, "currentAnim"));
            Assert.Equal(0.75f, alpha());

            Assert.True(text.Update(Step(0.5f)));
            // Fade-out alpha is one minus elapsed over duration: 1 − 0.5 / 2 = 0.75, then 1 − 1.5
            // / 2 = 0.25.
            Assert.Equal(0.75f, alpha());
            Assert.True(text.Update(Step(1.0f)));
            Assert.Equal(0.25f, alpha());
            // After the fade-out the alpha is opaque again for the next run.
            Assert.True(text.Update(Step(1.0f)));
            Assert.Equal(1.0f, alpha());
            Assert.False(text.IsActive());
            Assert.False(text.Update(Step(0.5f)));
        }

        [Fact]
        public void LightLooksDownFromItsPositionThroughItsFieldOfViewAndDepthRange()
        {
            // A 90° turn about X maps the Y axis to world +Z and the Z axis to world −Y, so the
            // light's third axis points straight down.
            Matrix turn = Matrix.CreateRotationX(MathHelper.ToRadians(90));
            VLight light = new VLight();
            light.ModifyLightView(new Vector4(256, 512, 256, 1), Vector3.Transform(Vector3.UnitX, turn),
                                  Vector3.Transform(Vector3.UnitY, turn), Vector3.Transform(Vector3.UnitZ, turn));
            // The light sits at height 512 with a depth range of 10 to 700, so depth 0 falls at
            // height 502 and depth 1 at height −188, as checked below.
            light.ModifyLightProjection(60, 1, 10, 700);
            Matrix viewProjection = light.View * light.Projection;
            // Half of the 60° field is 30°, so at 100 units from the light the frustum's edge lies
            // 100 × tan 30° off the axis.
            float edge = (float)Math.Tan(MathHelper.ToRadians(30));

            // A point 500 units straight below the light lies on its axis at view depth −500.
            Vector3 below = Vector3.Transform(new Vector3(256, 12, 256), light.View);
            Assert.Equal(0.0f, below.X, 3);
            Assert.Equal(0.0f, below.Y, 3);
            Assert.Equal(-500.0f, below.Z, 3);

            Assert.Equal(0.0f, Project(new Vector3(256, 502, 256), viewProjection).Z, 4);
            Assert.Equal(1.0f, Project(new Vector3(256, -188, 256), viewProjection).Z, 4);
            // Its up is world +Z, so world +X is to its left.
            Vector3 side = Project(new Vector3(256 + 100 * edge, 412, 256 + 100 * edge), viewProjection);
            Assert.Equal(-1.0f, side.X, 4);
            Assert.Equal(1.0f, side.Y, 4);

            // Moving the light rebuilds its view.
            light.LightPos = new Vector4(100, 512, 100, 1);
            // Setting LightPos alone must update View, with no further ModifyLightView call.
            Assert.Equal(0.0f, Vector3.Transform(new Vector3(100, 12, 100), light.View).X, 3);
            light.ModifyLightView(new Vector4(0, 0, 0, 1), Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ);
            // With identity axes a point 5 units along the third axis lands at view Z −5, in front
            // of the light, so that axis is the direction the light looks along.
            Assert.Equal(-5.0f, Vector3.Transform(new Vector3(0, 0, 5), light.View).Z, 3);
        }

        [Fact]
        public void FrustumCornersAreThoseTheCamerasViewAndProjectionSendToTheClipBoxCorners()
        {
            VPlayer player = new VPlayer();
            player.SetCameraMode(VCamera.CameraMode.ModeThirdPerson);
            player.Position = new Vector3(100, 0, 100);
            player.CameraOffset = new Vector3(30, 20, -10);
            VCamera camera = player.Camera;
            camera.SetViewport(0, 0, 800, 600, 1.01f, 500, null);
            ((VCam3rdPerson)camera).SetLookAt(player.Position);

            Vector3[] corners = camera.GetFrustumWorld(camera.NearClip, camera.FarClip);
            Matrix viewProjection = camera.GetViewMatrix() * camera.GetProjMatrix();
            // Each plane's corners run counter-clockwise from bottom-left. i % 4 picks the
            // expected X and Y, and i < 4 picks depth 0 for the near plane and 1 for the far
            // plane.
            float[,] expected = { { -1, -1 }, { 1, -1 }, { 1, 1 }, { -1, 1 } };
            for (int i = 0; i < 8; i++)
            {
                Vector3 clip = Project(corners[i], viewProjection);
                Assert.Equal(expected[i % 4, 0], clip.X, 3);
                Assert.Equal(expected[i % 4, 1], clip.Y, 3);
                Assert.Equal(i < 4 ? 0.0f : 1.0f, clip.Z, 3);
            }
        }
    }
}
