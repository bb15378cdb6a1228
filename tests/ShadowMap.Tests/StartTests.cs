using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ShadowMap.ZenroDor;
using Xunit;

namespace ShadowMap.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheFirstFramesBuildTheWorldAndThePlayerComesToRestOnTheTerrain()
        {
            using (GameRun run = new GameRun())
            {
                Assert.Equal(30.0f, run.Player.Position.Y, 0);

                run.Frames(120);

                Assert.Equal("Shadow Map", run.Game.Window.Title);
                // A 257x257 height map gives 16x16 blocks of 16x16 quads.
                Assert.Equal(256, GameRun.Get<VMesh[]>(run.Terrain, "mesh").Length);
                Assert.Equal(5, run.Field<Matrix[]>("forestTree").Length);
                Assert.Equal(11, run.Field<Matrix[]>("forestTrunk").Length);
                Assert.NotNull(run.Field<Model>("treeModel"));
                Assert.NotNull(run.Field<Model>("trunkModel"));
                Assert.NotNull(run.Field<VSkyBox>("skybox"));
                Assert.NotNull(run.Field<VertexBuffer>("riverVB"));

                Assert.Equal("idle0", run.Clip);
                VCharacter beast = run.Field<VCharacter[]>("characters")[0];
                Assert.Equal("LookAround", beast.Animator.Animations[beast.AnimationIndex].Name);
                // Its 4 s clip has run for the 121 frames so far.
                Assert.Equal(121 * run.Game.TargetElapsedTime.Ticks, beast.Controller.ElapsedTime);

                // Fallen from 30 onto the ground, and no longer falling.
                Vector3 position = run.Player.Position;
                Assert.Equal(run.GroundUnder(position), position.Y, 3);
                Assert.Equal(0.0f, run.Player.Velocity.Y);
                Assert.Equal(100.0f, position.X, 3);
                Assert.Equal(100.0f, position.Z, 3);

                Assert.True(run.Field<VTextSystem[]>("textPool")[Game1.TEXTPOOLIDX_SHADOW_TECHNIQUE].IsActive());

                // A second character of the same asset gets the model that already holds the
                // skinning shader, and keeps it.
                Effect skin = run.Dwarf.Animator.Model.Meshes[0].MeshParts[0].Effect;
                VCharacter second = new VCharacter(run.Game, run.Field<GraphicsDeviceManager>("graphics").GraphicsDevice,
                    run.Field<ContentManager>("content"), run.Field<Effect>("skinEffect"), @"resources\models\dwarf\dwarfmodel");
                Assert.Same(skin, second.Animator.Model.Meshes[0].MeshParts[0].Effect);
            }
        }
    }
}
