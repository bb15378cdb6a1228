/*
 * Builds a textured cube around the camera as a sky and draws it behind everything else. The
 * constructor fills 24 vertices (four per face, so each face has its own texture coordinates), 24
 * indices, a vertex declaration, and loads the skybox effect. Render strips the translation from
 * the camera's view so the cube moves with the camera, turns depth testing and writing off, draws
 * each face with its own texture, and then turns depth on again. Because depth is off, the sky
 * must be drawn before other geometry or it will paint over it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FontRenderer;
using Xclna.Xna.Animation;

namespace ShadowMap.ZenroDor{
    class VSkyBox{

      /// <summary>
      /// One texture per face, used in vertex order: +Z, -Z, -X, +X, +Y (top), -Y (bottom); the
      /// array needs at least six entries.
      /// </summary>
      Texture2D[] skyboxTexture;	
	  VertexBuffer vertexBuffer;       
	  IndexBuffer indexBuffer;
	  Effect skyboxFx;
	  VertexDeclaration vertexDecl;
	  GraphicsDevice graphicsDevice;

      public VSkyBox(ContentManager content, GraphicsDevice graphicsDevice, Texture2D[] texture, float radius){
      
      // Each face lists its corners as top-left, top-right, bottom-right, bottom-left with texture
      // coordinates (0,0), (1,0), (1,1), (0,1).
      VertexPositionTexture[] vertice = new VertexPositionTexture[24];

      vertice[0].Position = new Vector3(-radius, radius, radius);
      vertice[0].TextureCoordinate = new Vector2(0,0);
      vertice[1].Position = new Vector3(radius, radius, radius);
      vertice[1].TextureCoordinate = new Vector2(1,0);
      vertice[2].Position = new Vector3(radius, -radius, radius);
      vertice[2].TextureCoordinate = new Vector2(1,1);
      vertice[3].Position = new Vector3(-radius, -radius, radius);
      vertice[3].TextureCoordinate = new Vector2(0,1);

      vertice[4].Position = new Vector3(radius,radius,-radius);
      vertice[4].TextureCoordinate = new Vector2(0,0);
      vertice[5].Position = new Vector3(-radius,radius,-radius);
      vertice[5].TextureCoordinate = new Vector2(1,0);
      vertice[6].Position = new Vector3(-radius,-radius,-radius);
      vertice[6].TextureCoordinate = new Vector2(1,1);
      vertice[7].Position = new Vector3(radius,-radius,-radius);
      vertice[7].TextureCoordinate = new Vector2(0,1);

      vertice[8].Position = new Vector3(-radius,radius,-radius);
      vertice[8].TextureCoordinate = new Vector2(0,0);
      vertice[9].Position = new Vector3(-radius,radius,radius);
      vertice[9].TextureCoordinate = new Vector2(1,0);
      vertice[10].Position = new Vector3(-radius,-radius,radius);
      vertice[10].TextureCoordinate = new Vector2(1,1);
      vertice[11].Position = new Vector3(-radius,-radius,-radius);
      vertice[11].TextureCoordinate = new Vector2(0,1);

      vertice[12].Position = new Vector3(radius,radius,radius);
      vertice[12].TextureCoordinate = new Vector2(0,0);
      vertice[13].Position = new Vector3(radius,radius,-radius);
      vertice[13].TextureCoordinate = new Vector2(1,0);
      vertice[14].Position = new Vector3(radius,-radius,-radius);
      vertice[14].TextureCoordinate = new Vector2(1,1);
      vertice[15].Position = new Vector3(radius,-radius,radius);
      vertice[15].TextureCoordinate = new Vector2(0,1);

      vertice[16].Position = new Vector3(-radius,radius,-radius);
      vertice[16].TextureCoordinate = new Vector2(0,0);
      vertice[17].Position = new Vector3(radius,radius,-radius);
      vertice[17].TextureCoordinate = new Vector2(1,0);
      vertice[18].Position = new Vector3(radius,radius,radius);
      vertice[18].TextureCoordinate = new Vector2(1,1);
      vertice[19].Position = new Vector3(-radius,radius,radius);
      vertice[19].TextureCoordinate = new Vector2(0,1);

      vertice[20].Position = new Vector3(-radius,-radius,radius);
      vertice[20].TextureCoordinate = new Vector2(0,0);
      vertice[21].Position = new Vector3(radius,-radius,radius);
      vertice[21].TextureCoordinate = new Vector2(1,0);
      vertice[22].Position = new Vector3(radius,-radius,-radius);
      vertice[22].TextureCoordinate = new Vector2(1,1);
      vertice[23].Position = new Vector3(-radius,-radius,-radius);
      vertice[23].TextureCoordinate = new Vector2(0,1);

            // Buffer size is in bytes: 24 vertices times the size of one vertex.
            vertexBuffer = new VertexBuffer(graphicsDevice, vertice.Length * VertexPositionTexture.SizeInBytes, ResourceUsage.None,
           ResourceManagementMode.Automatic);

            vertexBuffer.SetData<VertexPositionTexture>(vertice);

            ushort[] indice = new ushort[24];

            int offset = 0;
            // The order 0, 1, 3, 2 turns each face's corner loop into a triangle strip giving
            // triangles (0,1,3) and (1,3,2); for face 2 the indices are 8, 9, 11, 10.
            for (int i = 0; i < 6; i++){
                indice[offset++] = (ushort)(i * 4 + 0);
                indice[offset++] = (ushort)(i * 4 + 1);
                indice[offset++] = (ushort)(i * 4 + 3);
                indice[offset++] = (ushort)(i * 4 + 2);
            }

            indexBuffer = new IndexBuffer(graphicsDevice, indice.Length * sizeof(ushort), ResourceUsage.None, ResourceManagementMode.Automatic,IndexElementSize.SixteenBits);
            indexBuffer.SetData<ushort>(indice);

            this.skyboxTexture = texture;

            vertexDecl = new VertexDeclaration(graphicsDevice,VertexPositionTexture.VertexElements);

			// The effect must expose the SkyBox technique and the FogColor, WorldView, Projection
			// and SkyTexture parameters used here and in Render; fog is set to white.
			skyboxFx = content.Load<Effect>("resources\\effects\\skybox");
			skyboxFx.CurrentTechnique = skyboxFx.Techniques["SkyBox"];
            skyboxFx.Parameters["FogColor"].SetValue(Vector4.One);
                        
            this.graphicsDevice = graphicsDevice;
          }

          

	public void Render(VCamera camera)
	{

         // Zeroing the translation keeps only the view's rotation, so the cube stays centred on
         // the camera and its walls never come closer as the camera moves.
         Matrix world = camera.GetViewMatrix();
         world.Translation = Vector3.Zero;

        // The translation comes first in the product, so the cube is shifted two units up in world
        // space before the view rotation.
        skyboxFx.Parameters["WorldView"].SetValue(Matrix.CreateTranslation(0, 2, 0) * world);
        skyboxFx.Parameters["Projection"].SetValue(camera.GetProjMatrix());
		graphicsDevice.RenderState.DepthBufferWriteEnable = false;
		graphicsDevice.RenderState.DepthBufferEnable = false;
		graphicsDevice.VertexDeclaration = vertexDecl;
		graphicsDevice.Indices = indexBuffer;
		graphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, VertexPositionTexture.SizeInBytes);

		skyboxFx.Begin();
		for (int face = 0; face < 6; face++)
		{
			// Each face draws indices face*4 to face*4+3 as one strip with the matching
			// texture.
			skyboxFx.Parameters["SkyTexture"].SetValue(skyboxTexture[face]);

			foreach (EffectPass pass in skyboxFx.CurrentTechnique.Passes)
			{
				pass.Begin();
				graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleStrip, 0, 0, 24, face * 4, 2);
				pass.End();
			}
		}
		skyboxFx.End();
        
        // Both depth flags are set back to true, not to whatever they were before Render.
        graphicsDevice.RenderState.DepthBufferWriteEnable = true;
		graphicsDevice.RenderState.DepthBufferEnable = true;
	}        

    }
}
