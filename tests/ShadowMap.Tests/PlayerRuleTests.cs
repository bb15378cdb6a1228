/*
 * Exercises VTerrain, VVertex, VPlayer and VCamera directly, without a running game. It covers
 * heights and normals from a hand-built height map, vertex equality, and how Move and Update
 * shift, limit and slow the player. It also covers the order in which player and camera callbacks
 * run, and how the third-person camera chases its target. Each VPlayer starts in third-person
 * camera mode, and the height map is put into VTerrain's private heightMap field through
 * GameRun.Set.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ShadowMap.ZenroDor;
using Xunit;

namespace ShadowMap.Tests
{
    /// <summary>The rules that walking and turning rest on: terrain heights, normals and vertices, moves, speed, callbacks, camera.</summary>
    public class PlayerRuleTests
    {
        private static VPlayer NewPlayer()
        {
            VPlayer player = new VPlayer();
            player.SetCameraMode(VCamera.CameraMode.ModeThirdPerson);
            return player;
        }

        [Fact]
        public void HeightFollowsTheTileDiagonalNormalsTheRowsAndHeightIsZeroOffTheTiles()
        {
            // Corners of the one tile: (0,0) = 0, (1,0) = 4, (0,1) = 8, (1,1) = 0.
            VTerrain terrain = new VTerrain();
            VHeightMap map = new VHeightMap();
            map.Width = 2;
            map.Height = 2;
            // Stored row by row, at index z * Width + x, so the single tile spans 0 to 1 on both
            // axes.
            map.Data = new byte[] { 0, 4, 8, 0 };
            GameRun.Set(terrain, "heightMap", map);

            // The split from (1,0) to (0,1).
            Assert.Equal(3.0f, terrain.GetHeight(0.25f, 0.25f, false), 4);
            Assert.Equal(3.0f, terrain.GetHeight(0.75f, 0.75f, false), 4);
            // The split from (0,0) to (1,1).
            Assert.Equal(2.0f, terrain.GetHeight(0.75f, 0.25f, true), 4);
            Assert.Equal(4.0f, terrain.GetHeight(0.25f, 0.75f, true), 4);

            Assert.Equal(0.0f, terrain.GetHeight(-0.5f, 0.5f, false));
            Assert.Equal(0.0f, terrain.GetHeight(0.5f, 2.5f, true));
            // Past the last sample there is no tile, in either direction.
            Assert.Equal(0.0f, terrain.GetHeight(1.5f, 0.5f, false));
            Assert.Equal(0.0f, terrain.GetHeight(0.5f, 1.5f, true));

            // Rises of 4 along x and 8 along z, the next row.
            Vector3 normal = terrain.GetHeightMapNormal(0, 0);
            Assert.Equal(-4.0f / 9, normal.X, 4);
            Assert.Equal(1.0f / 9, normal.Y, 4);
            Assert.Equal(-8.0f / 9, normal.Z, 4);
        }

        [Fact]
        public void TerrainVerticesAreEqualOnlyWhenEveryPartIs()
        {
            VVertex vertex = new VVertex(new Vector3(2, 10, 4), Vector3.Up, new Vector2(0.5f, 0), Vector2.Zero);
            // Same values with the two Vector3 arguments exchanged, so only their places differ.
            VVertex swapped = new VVertex(Vector3.Up, new Vector3(2, 10, 4), new Vector2(0.5f, 0), Vector2.Zero);

            Assert.True(vertex == new VVertex(new Vector3(2, 10, 4), Vector3.Up, new Vector2(0.5f, 0), Vector2.Zero));
            Assert.False(vertex == swapped);
            Assert.True(vertex != swapped);
            Assert.False(vertex.Equals(swapped));
        }

        [Fact]
        public void MoveRefusesAShiftThatLeavesTheSquareAndCombinesItsDirections()
        {
            VPlayer player = NewPlayer();
            player.Position = new Vector3(100, 0, 15);

            // Forward is along minus look, which starts at +Z.
            player.Move(VPlayer.Direction.DirForward, 4, false);
            Assert.Equal(new Vector3(100, 0, 11), player.Position);

            // A second step would reach z 7 and leave the square, so the whole step is refused
            // rather than cut short at the edge.
            player.Move(VPlayer.Direction.DirForward, 4, false);
            Assert.Equal(new Vector3(100, 0, 11), player.Position);

            player.Position = new Vector3(395, 0, 100);
            player.Move(VPlayer.Direction.DirRight, 10, false);
            Assert.Equal(new Vector3(395, 0, 100), player.Position);
            // The flags add up: Left takes 3 off X and Backward adds 3 to Z.
            player.Move(VPlayer.Direction.DirLeft | VPlayer.Direction.DirBackward, 3, false);
            Assert.Equal(new Vector3(392, 0, 103), player.Position);

            // With velocity the shift waits for the next Update.
            player.Move(VPlayer.Direction.DirBackward, 2, true);
            Assert.Equal(new Vector3(392, 0, 103), player.Position);
            Assert.Equal(new Vector3(0, 0, 2), player.Velocity);
        }

        [Fact]
        public void UpdateLimitsBothSpeedsThenFrictionSlowsWithoutReversing()
        {
            VPlayer player = NewPlayer();
            player.Position = new Vector3(100, 50, 100);

            // (300, 0, 400) is 500 across, cut to 125 and kept in direction.
            player.Velocity = new Vector3(300, -500, 400);
            // The vertical part is limited on its own, from -500 to -125. The limited velocity
            // (75, -125, 100) times the step 0.01 gives the moves asserted next.
            player.Update(0.01f);

            Vector3 moved = player.Position - new Vector3(100, 50, 100);
            Assert.Equal(0.75f, moved.X, 4);
            Assert.Equal(-1.25f, moved.Y, 4);
            Assert.Equal(1.0f, moved.Z, 4);
            // Friction 250 takes 2.5 off the speed along its direction.
            float speed = new Vector3(75, -125, 100).Length();
            Vector3 slowed = new Vector3(75, -125, 100) * ((speed - 2.5f) / speed);
            Assert.Equal(slowed.X, player.Velocity.X, 3);
            Assert.Equal(slowed.Y, player.Velocity.Y, 3);
            Assert.Equal(slowed.Z, player.Velocity.Z, 3);

            player.Velocity = new Vector3(1, 0, 0);
            // Friction of 250 * 0.1 = 25 exceeds the speed of 1, so the velocity stops at zero
            // instead of turning round.
            player.Update(0.1f);
            Assert.Equal(0.0f, player.Velocity.Length());
        }

        [Fact]
        public void CallbacksRunInTheOrderAddedAndRemovalKeepsTheRestInOrder()
        {
            VPlayer player = NewPlayer();
            List<string> calls = new List<string>();
            // The same delegate is added under two contexts, so a callback is known by its pair of
            // delegate and context.
            UpdatePlayer onPlayer = (context, p, timeScale) => calls.Add("player " + context);
            UpdatePlayer onPlayerToo = (context, p, timeScale) => calls.Add("other " + context);
            UpdateCamera onCamera = (context, c, timeScale) => calls.Add("camera " + context);

            player.AddPlayerCallback(onPlayer, "a");
            player.AddPlayerCallback(onPlayerToo, "a");
            player.AddPlayerCallback(onPlayer, "b");
            player.AddCameraCallback(onCamera, "a");
            player.AddCameraCallback(onCamera, "b");
            // One Update runs every player callback in the order added, then every camera
            // callback.
            player.Update(0.01f);
            Assert.Equal(new[] { "player a", "other a", "player b", "camera a", "camera b" }, calls);

            calls.Clear();
            player.RemovePlayerCallback(onPlayer, "a");
            // No (onPlayer, "c") pair was ever added, so this removes nothing and the call goes on
            // without failing.
            player.RemovePlayerCallback(onPlayer, "c");
            player.RemoveCameraCallback(onCamera, "a");
            player.Update(0.01f);
            Assert.Equal(new[] { "other a", "player b", "camera b" }, calls);

            calls.Clear();
            player.RemovePlayerCallback(onPlayer, "b");
            player.RemoveCameraCallback(onCamera, "b");
            player.Update(0.01f);
            Assert.Equal(new[] { "other a" }, calls);
        }

        [Fact]
        public void ThirdPersonCameraClosesAFractionOfTheGapAndSnapsWhenClose()
        {
            VPlayer player = NewPlayer();
            player.Position = new Vector3(100, 0, 100);
            player.CameraOffset = new Vector3(0, 5, 20);
            Vector3 target = new Vector3(100, 5, 120);
            VCamera camera = player.Camera;
            Assert.Equal(target, camera.Position);

            camera.SetPosition(target + new Vector3(10, 0, 0));
            // A time scale of 0.1 closes a tenth of the 10 units off, leaving 9, so X is 109; the
            // camera then looks straight at the player.
            camera.Update(0.1f, 0);
            Assert.Equal(109.0f, camera.Position.X, 4);
            Vector3 toPlayer = player.Position - camera.Position;
            toPlayer.Normalize();
            Assert.Equal(1.0f, Vector3.Dot(toPlayer, -camera.LookVector), 4);

            // A time scale over 1 stops at the target rather than passing it.
            camera.Update(3.0f, 0);
            // From 109, a scale of 3 would move 27 across a gap of 9; the camera stops on the
            // target instead.
            Assert.Equal(target, camera.Position);

            camera.SetPosition(target + new Vector3(0.005f, 0, 0));
            camera.Update(0.1f, 0);
            // A tenth off 0.005 would leave 0.0045, which is close enough for the camera to snap
            // onto the target.
            Assert.Equal(target, camera.Position);
        }
    }
}
