/*
 * Draws a texture onto a fixed screen rectangle through a custom effect. The constructor converts
 * the pixel rectangle into clip-space vertices once, using the viewport current at that time.
 * Render binds that quad, sets the effect parameters and draws it, with optional alpha blending.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.ZenroDor
{
    public class VScreenMap
    {
        private GraphicsDevice graphicsDevice;

        private VertexBuffer screenVB;
        private VertexDeclaration screenVertexDecl;

        private Effect screenMapFx;

        public VScreenMap(GraphicsDeviceManager graphics, Effect screenFx, int x, int y, int width, int height)
        {
            graphicsDevice = graphics.GraphicsDevice;

            //vertex declaration
            screenVertexDecl = new VertexDeclaration(graphics.GraphicsDevice, VertexPositionColorTexture.VertexElements);

            //vertex buffer
            Viewport viewport = graphics.GraphicsDevice.Viewport;
            // Maps pixels to clip space with y growing upward from the bottom edge. On an 800 by
            // 600 viewport, the rectangle x = 0, y = 0, width = 200, height = 150 spans -1 to -0.5
            // on both axes.
            Matrix projMatrix = Matrix.CreateOrthographicOffCenter(0, viewport.Width, 0, viewport.Height, -1.0f, 1.0f);

            VertexPositionColorTexture[] vertexTri = new VertexPositionColorTexture[4];
            // The bottom corners take v = 1 and the top corners v = 0, so the texture's first row
            // appears at the top of the quad.
            vertexTri[0] = new VertexPositionColorTexture(Vector3.Transform(new Vector3(x, y, 0), projMatrix), Color.White, new Vector2(0, 1));
            vertexTri[1] = new VertexPositionColorTexture(Vector3.Transform(new Vector3(x + width, y, 0), projMatrix), Color.White, new Vector2(1, 1));
            vertexTri[2] = new VertexPositionColorTexture(Vector3.Transform(new Vector3(x + width, y + height, 0), projMatrix), Color.White, new Vector2(1, 0));
            vertexTri[3] = new VertexPositionColorTexture(Vector3.Transform(new Vector3(x, y + height, 0), projMatrix), Color.White, new Vector2(0, 0));

            screenVB = new VertexBuffer(graphicsDevice, VertexPositionColorTexture.SizeInBytes * vertexTri.Length, ResourceUsage.None, ResourceManagementMode.Automatic);
            screenVB.SetData(vertexTri);

            //fx
            screenMapFx = screenFx;
            // The effect must contain a technique named ScreenMap. The caller's effect object
            // itself has its current technique changed.
            screenMapFx.CurrentTechnique = screenMapFx.Techniques["ScreenMap"];
        }

        /// <summary>
        /// Culling and depth testing are switched off and stay off after the call. Alpha blending
        /// is turned back off only when this call turned it on. With alpha of 1 or more, the blend
        /// state is left as it was found.
        /// </summary>
        public void Render(Texture2D texture, ScreenMapRenderMode renderMode, float alpha, float divFactor)
        {
            graphicsDevice.RenderState.CullMode = CullMode.None;
            graphicsDevice.RenderState.DepthBufferEnable = false;

            graphicsDevice.VertexDeclaration = screenVertexDecl;
            graphicsDevice.Vertices[0].SetSource(screenVB, 0, VertexPositionColorTexture.SizeInBytes);

            if (alpha < 1.0f)
            {
                graphicsDevice.RenderState.AlphaBlendEnable = true;
                graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                graphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            }

            screenMapFx.Parameters["ScreenTexture"].SetValue(texture);
            screenMapFx.Parameters["Channel"].SetValue((int)renderMode);
            screenMapFx.Parameters["DivFactor"].SetValue(divFactor);
            screenMapFx.Parameters["Alpha"].SetValue(alpha);

            screenMapFx.Begin();
            foreach (EffectPass pass in screenMapFx.CurrentTechnique.Passes)
            {
                pass.Begin();

                // A fan of 4 vertices gives the 2 triangles 0-1-2 and 0-2-3.
                graphicsDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

                pass.End();
            }
            screenMapFx.End();

            if (alpha < 1.0f)
            {
                graphicsDevice.RenderState.AlphaBlendEnable = false;
            }

        }

    }
}
