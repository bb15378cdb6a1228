/*
 * Drives a running Game1 through GameRun, holding keys frame by frame, and checks what a player
 * would see. Up and Down walk along the facing at ground height and stop at the bound, with the
 * third-person camera following; Left and Right turn one degree a frame; and the action keys play
 * one unlooping clip, during which walking is ignored, before an idle clip returns. Sixty frames
 * count as one second throughout, and private fields are read or replaced by name through GameRun.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ShadowMap.ZenroDor;
using Xunit;

namespace ShadowMap.Tests
{
    /// <summary>Walk, turn and actions, through Game1 with keys held as a player holds them.</summary>
    public class PlayerJobTests
    {
        private static void AssertSameDirection(Vector3 expected, Vector3 actual)
        {
            // The arguments are copies, so normalizing them leaves the caller's vectors alone. A
            // dot product above 0.9999 allows about 0.8 degrees between the two directions.
            expected.Normalize();
            actual.Normalize();
            Assert.True(Vector3.Dot(expected, actual) > 0.9999f, expected + " vs " + actual);
        }

        private static Vector3 Flat(Vector3 v)
        {
            // Drops the height so that only movement over the ground is compared, since walking
            // also follows the terrain up and down.
            return new Vector3(v.X, 0, v.Z);
        }

        [Fact]
        public void UpAndDownWalkAlongTheFacingOnTheGroundWithinTheBoundsAndTheCameraFollows()
        {
            using (GameRun run = new GameRun())
            {
                run.Frames(60);
                Vector3 start = run.Player.Position;
                Vector3 look = run.Player.LookVector;

                Keyboard.Press(Keys.Up);
                run.Frames(60);

                Assert.Equal("walk", run.Clip);
                // Forward is along minus look, at the 12.5 units a second the speed limit allows.
                Vector3 walked = run.Player.Position - start;
                AssertSameDirection(-look, walked);
                // Sixty frames are about one second, so 12.5 is the most the speed limit allows;
                // the lower bound of 11 gives some slack below it.
                Assert.InRange(Flat(walked).Length(), 11.0f, 12.5f);
                Assert.Equal(run.GroundUnder(run.Player.Position), run.Player.Position.Y, 3);

                VCamera camera = run.Player.Camera;
                Vector3 target = run.Player.Position + run.Player.CameraOffset;
                // The camera's distance from its target, position plus offset, just after walking
                // stops. After two seconds at rest it must have closed to under half of that.
                float gap = (target - camera.Position).Length();
                AssertSameDirection(run.Player.Position - camera.Position, -camera.LookVector);

                Keyboard.Release(Keys.Up);
                run.Frames(1);
                Assert.Contains(run.Clip, new[] { "idle0", "idle1" });

                run.Frames(120);
                Assert.True((run.Player.Position + run.Player.CameraOffset - camera.Position).Length() < gap / 2);
                AssertSameDirection(run.Player.Position - camera.Position, -camera.LookVector);

                // Down walks back, the other way, until the bound at 10 stops it.
                start = run.Player.Position;
                Keyboard.Press(Keys.Down);
                float lowest = float.MaxValue;
                for (int i = 0; i < 900; i++)
                {
                    run.Frames(1);
                    lowest = Math.Min(lowest, Math.Min(run.Player.Position.X, run.Player.Position.Z));
                    // The camera may never sink below the ground height under it less
                    // VolumeInfo.Min.Y, with 0.001 of slack.
                    float floor = run.GroundUnder(camera.Position) - camera.VolumeInfo.Min.Y;
                    Assert.True(camera.Position.Y >= floor - 0.001f, camera.Position.Y + " " + floor);
                }
                Assert.Equal("walk", run.Clip);
                AssertSameDirection(look, run.Player.Position - start);
                // The loop ran 900 frames, about 15 s, and tracked the smallest X or Z reached,
                // which must stay above 10.
                Assert.True(lowest > 10.0f, "lowest " + lowest);
                // Stopped at the bound, the key still held.
                Vector3 stopped = run.Player.Position;
                run.Frames(30);
                Assert.Equal(stopped, run.Player.Position);
            }
        }

        [Fact]
        public void LeftAndRightTurnTheFacingADegreeAFrameAndUpWalksTheNewWay()
        {
            using (GameRun run = new GameRun())
            {
                run.Frames(60);
                Vector3 look = run.Player.LookVector;
                float yaw = run.Player.Yaw;

                run.Hold(Keys.Left, 30);

                // Thirty frames of Left add 30 degrees to Yaw, to two decimals.
                Assert.Equal(yaw + 30.0f, run.Player.Yaw, 2);
                Vector3 turned = Vector3.TransformNormal(look, Matrix.CreateRotationY(MathHelper.ToRadians(30)));
                AssertSameDirection(turned, run.Player.LookVector);

                Vector3 start = run.Player.Position;
                run.Hold(Keys.Up, 30);
                AssertSameDirection(-turned, Flat(run.Player.Position - start));

                run.Hold(Keys.Right, 45);
                // Forty-five frames of Right from +30 leave the yaw at 30 - 45 = -15 degrees from
                // the start.
                Assert.Equal(yaw - 15.0f, run.Player.Yaw, 2);
                AssertSameDirection(Vector3.TransformNormal(look, Matrix.CreateRotationY(MathHelper.ToRadians(-15))), run.Player.LookVector);
            }
        }

        /// <summary>Always answers the same number, to pick a known idle clip.</summary>
        private class FixedRandom : Random
        {
            private readonly int value;
            public FixedRandom(int value) { this.value = value; }
            public override int Next() { return value; }
        }

        [Fact]
        public void ActionsPlayOnceWithoutWalkingThenAnIdleClipPlaysAndIsPickedAnewAfterFiveSeconds()
        {
            using (GameRun run = new GameRun())
            {
                run.Frames(60);
                // Component count before any clip change, kept to show at the end that switching
                // clips adds no controllers.
                int components = run.Game.Components.Count;
                Keys[] keys = { Keys.W, Keys.A, Keys.S, Keys.D };
                string[] clips = { "jump", "attack1", "attack2", "attack3" };
                for (int a = 0; a < keys.Length; a++)
                {
                    // W, A, S and D start jump, attack1, attack2 and attack3 in turn, and one
                    // frame is enough to start each one.
                    run.Hold(keys[a], 1);
                    Assert.Equal(clips[a], run.Clip);
                    Assert.True(run.Dwarf.IsAnimating);
                    Assert.False(run.Dwarf.Controller.IsLooping);

                    Vector3 start = run.Player.Position;
                    run.Hold(Keys.Up, 20);
                    Assert.Equal(clips[a], run.Clip);
                    Assert.Equal(0.0f, Flat(run.Player.Position - start).Length());

                    long duration = run.Dwarf.Controller.Duration;
                    // Frames left in the clip: its length in frames less the 21 already run, one
                    // for the action key and twenty for Up. A clip 90 frames long gives 69, after
                    // which it is still playing; the two frames that follow end it.
                    int frames = (int)(duration / run.Game.TargetElapsedTime.Ticks) - 21;
                    run.Frames(frames);
                    Assert.Equal(clips[a], run.Clip);
                    run.Frames(2);
                    Assert.False(run.Dwarf.IsAnimating);
                    Assert.Contains(run.Clip, new[] { "idle0", "idle1" });
                }

                Assert.Equal("idle0", run.Clip);
                // Every Next() now answers 1, and the idle pick made at the next five-second
                // timeout must then be idle1.
                GameRun.Set(run.Game, "rand", new FixedRandom(1));
                run.Frames(5 * 60 - 1);
                Assert.Equal("idle1", run.Clip);
                Assert.True(run.Field<float>("idleTimeOut") < 5.0f);
                // Each clip change replaces the controller among the game's components.
                Assert.Equal(components, run.Game.Components.Count);
            }
        }
    }
}
