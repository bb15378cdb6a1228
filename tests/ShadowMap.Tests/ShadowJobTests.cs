/*
 * Runs Game1 and checks the shadow options from outside. F1, F2 and F3 pick the standard,
 * trapezoidal and jump-flood modes; each sets the mesh effect's technique and Trapezoidal matrix,
 * the inset's channel, and a technique name that fades in and out. Keypad plus and minus move the
 * trapezoidal focus cut, and the FPS counter reports the last second. Expected matrices are
 * rebuilt with TSM.ComputeTsmMatrix from the game's own camera and light, then compared element by
 * element.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ShadowMap.ZenroDor;
using Xunit;

namespace ShadowMap.Tests
{
    /// <summary>Shadow modes, the TSM focus cut and the FPS counter, through Game1.</summary>
    public class ShadowJobTests
    {
        private static Matrix Tsm(GameRun run, float cut)
        {
            // Rebuilds the matrix for a given cut from the player's camera and the private light0,
            // so the effect's matrix can be matched to a known cut.
            return TSM.ComputeTsmMatrix(run.Player.Camera, run.Field<VLight>("light0"), cut, 80, Game1.SHADOW_MAP_SIZE);
        }

        /// <summary>The largest difference of two matrices' elements.</summary>
        private static float Difference(Matrix a, Matrix b)
        {
            float[] x = { a.M11, a.M12, a.M13, a.M14, a.M21, a.M22, a.M23, a.M24, a.M31, a.M32, a.M33, a.M34, a.M41, a.M42, a.M43, a.M44 };
            float[] y = { b.M11, b.M12, b.M13, b.M14, b.M21, b.M22, b.M23, b.M24, b.M31, b.M32, b.M33, b.M34, b.M41, b.M42, b.M43, b.M44 };
            float most = 0;
            for (int i = 0; i < x.Length; i++)
                most = Math.Max(most, Math.Abs(x[i] - y[i]));
            return most;
        }

        private static float TechniqueTextAlpha(GameRun run)
        {
            VTextSystem text = run.Field<VTextSystem[]>("textPool")[Game1.TEXTPOOLIDX_SHADOW_TECHNIQUE];
            // The W of textColor is the alpha that the fade drives.
            return GameRun.Get<Vector4>(text, "textColor").W;
        }

        [Fact]
        public void FunctionKeysSwitchTheShadowModeItsTechniqueInsetMatrixAndFadingName()
        {
            using (GameRun run = new GameRun())
            {
                Effect mesh = run.Field<Effect>("meshEffect");
                Effect inset = run.Field<Effect>("screenMapEffect");
                VTextSystem name = run.Field<VTextSystem[]>("textPool")[Game1.TEXTPOOLIDX_SHADOW_TECHNIQUE];
                run.Frames(10);

                run.Hold(Keys.F1, 1);
                Assert.Equal("StandardShadowMap", run.Field<object>("shadowMode").ToString());
                Assert.Equal("TrapezoidalShadowMap", mesh.CurrentTechnique.Name);
                // The standard mode keeps the trapezoidal technique but feeds it the identity, so
                // the shadow map is not warped.
                Assert.Equal(Matrix.Identity, mesh.Parameters["Trapezoidal"].GetValueMatrix());
                Assert.Equal((int)ScreenMapRenderMode.RenderAlphaStretch, inset.Parameters["Channel"].GetValueInt32());
                Assert.Equal(600.0f, inset.Parameters["DivFactor"].GetValueSingle());
                Assert.Equal(Game1.SSM_STRING, GameRun.Get<string>(name, "text"));

                run.Hold(Keys.F2, 1);
                Assert.Equal("TrapezoidalShadowMap", run.Field<object>("shadowMode").ToString());
                Assert.Equal("TrapezoidalShadowMap", mesh.CurrentTechnique.Name);
                Assert.True(Difference(Tsm(run, 80), mesh.Parameters["Trapezoidal"].GetValueMatrix()) < 1e-3f);
                Assert.Equal((int)ScreenMapRenderMode.RenderAlphaStretch, inset.Parameters["Channel"].GetValueInt32());
                Assert.Equal(Game1.TSM_STRING, GameRun.Get<string>(name, "text"));

                run.Hold(Keys.F3, 1);
                Assert.Equal("JumpShadowMap", run.Field<object>("shadowMode").ToString());
                Assert.Equal("JfaLightSoftShadow", mesh.CurrentTechnique.Name);
                // The jump-flood mode keeps the trapezoidal matrix as well, so its shadow map is
                // warped the same way.
                Assert.True(Difference(Tsm(run, 80), mesh.Parameters["Trapezoidal"].GetValueMatrix()) < 1e-3f);
                Assert.Equal((int)ScreenMapRenderMode.RenderBlueChannel, inset.Parameters["Channel"].GetValueInt32());
                Assert.Equal(1.0f, inset.Parameters["DivFactor"].GetValueSingle());
                Assert.Equal(Game1.JSM_STRING, GameRun.Get<string>(name, "text"));
                // The boundary pass reads the shadow map; seven jump-flood passes end on the
                // one-texel step in the second target, which the scene and the inset then read.
                Texture2D shadowMap = run.Field<Texture2D>("shadowMap");
                Effect boundary = run.Field<Effect>("findBoundaryEffect");
                Effect penumbra = run.Field<Effect>("penumbraEffect");
                Texture2D[] penumbraMap = run.Field<Texture2D[]>("penumbraMap");
                Assert.Same(shadowMap, boundary.Parameters["ShadowMap"].GetValueTexture2D());
                Assert.Equal(1.0f / Game1.SHADOW_MAP_SIZE, penumbra.Parameters["JfaStepLength"].GetValueSingle());
                Assert.Same(penumbraMap[0], penumbra.Parameters["SourceTexture"].GetValueTexture2D());
                // After the passes currentTexture is 1, the slot whose render target texture is
                // penumbraMap[1], while the last pass read slot 0.
                Assert.Equal(1, run.Field<int>("currentTexture"));
                Assert.Same(run.Field<RenderTarget2D[]>("renderTarget")[1].GetTexture(), penumbraMap[1]);
                Assert.Same(penumbraMap[1], mesh.Parameters["PenumbraMap"].GetValueTexture2D());
                Assert.Same(penumbraMap[1], inset.Parameters["ScreenTexture"].GetValueTexture2D());

                // The name fades in over 2 s, stays 7 s, fades out over 2 s, then goes.
                run.Frames(59);
                // One frame of Hold plus 59 more make one second, half of the two-second fade-in,
                // hence about 0.5.
                Assert.Equal(0.5f, TechniqueTextAlpha(run), 1);
                run.Frames(4 * 60);
                // 240 more frames reach five seconds, inside the seven-second hold at full alpha.
                Assert.Equal(1.0f, TechniqueTextAlpha(run), 1);
                run.Frames(5 * 60);
                // At ten seconds the fade-out, begun at nine, is halfway.
                Assert.Equal(0.5f, TechniqueTextAlpha(run), 1);
                Assert.True(name.IsActive());
                run.Frames(60 + 5);
                // 65 more frames pass the eleven-second end of the fade-out, so the text is no
                // longer active and no longer counted.
                Assert.False(name.IsActive());
                Assert.Equal(0, run.Field<int>("numOfAnimText"));
            }
        }

        [Fact]
        public void NumericPadPlusAndMinusMoveTheFocusCutInTrapezoidalModeOnly()
        {
            using (GameRun run = new GameRun())
            {
                Effect mesh = run.Field<Effect>("meshEffect");
                Assert.Equal(80.0f, run.Field<float>("tsmFrustumCut"));

                run.Hold(Keys.Add, 10);
                // The cut moves one unit per frame held: ten frames take it from 80 to 90. The
                // matrix follows, now clearly apart from the one for 80.
                Assert.Equal(90.0f, run.Field<float>("tsmFrustumCut"));
                Assert.True(Difference(Tsm(run, 90), mesh.Parameters["Trapezoidal"].GetValueMatrix()) < 1e-3f);
                Assert.True(Difference(Tsm(run, 80), mesh.Parameters["Trapezoidal"].GetValueMatrix()) > 1e-2f);

                run.Hold(Keys.Subtract, 25);
                Assert.Equal(65.0f, run.Field<float>("tsmFrustumCut"));
                Assert.True(Difference(Tsm(run, 65), mesh.Parameters["Trapezoidal"].GetValueMatrix()) < 1e-3f);

                run.Hold(Keys.F1, 1);
                run.Hold(Keys.Add, 5);
                run.Hold(Keys.F3, 1);
                run.Hold(Keys.Subtract, 5);
                // Plus under the standard mode and minus under the jump-flood mode both leave the
                // cut at 65. The matrix, which jump-flood also uses, still matches 65.
                Assert.Equal(65.0f, run.Field<float>("tsmFrustumCut"));
                Assert.True(Difference(Tsm(run, 65), mesh.Parameters["Trapezoidal"].GetValueMatrix()) < 1e-3f);
            }
        }

        [Fact]
        public void TheFpsCounterShowsTheFramesOfTheLastSecond()
        {
            using (GameRun run = new GameRun())
            {
                Assert.Equal(0, run.Field<int>("fps"));
                run.Frames(60 - 1);
                Assert.Equal(60, run.Field<int>("fps"));

                // 333,334 ticks are about 1/30 s. After 29 frames, 9,666,686 ticks have passed,
                // under the 10,000,000 of a second, so the count stays at 60. The thirtieth frame
                // passes the second and shows the 30 frames within it.
                run.Game.TargetElapsedTime = TimeSpan.FromTicks(333334);
                run.Frames(29);
                Assert.Equal(60, run.Field<int>("fps"));
                run.Frames(1);
                Assert.Equal(30, run.Field<int>("fps"));
            }
        }
    }
}
