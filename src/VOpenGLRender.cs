/*
 * Emulates OpenGL-style immediate-mode drawing on top of XNA. glBegin records the primitive type,
 * the glColor, glTexCoord, glNormal and glVertex calls append to parallel lists, and glEnd builds
 * a temporary vertex buffer from those lists. glEnd then draws it through either the custom effect
 * or the built-in BasicEffect and clears the lists for the next batch. Projection, view, world and
 * texture reach only the BasicEffect. The same file holds a third-person camera that, on each
 * Update, moves part of the way toward a point offset from the player and turns to face the
 * player.
 */
#region Using Statements

using System;
using System.Collections;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#endregion


namespace ShadowMap.ZenroDor
{
    /// <summary>
    /// A simple OpenGL compatable render utility.
    /// It is not recommanded to be used for production.
    /// </summary>
    class VOpenGLRender
    {
        #region Fields

        private GraphicsDevice graphicsDevice;

        private PrimitiveType primitiveType;
        private BasicEffect basicEffect;
        /// <summary>
        /// When non-null, glEnd draws with this effect instead of basicEffect; it receives none of
        /// the matrices or the texture set through this class.
        /// </summary>
        private Effect customEffect;

        /// <summary>
        /// Parallel per-vertex lists of boxed values; glVertex3fv keeps colorList, and texcoordList
        /// and normalList once used, the same length as positionList by repeating the last entry.
        /// </summary>
        private ArrayList positionList;
        private ArrayList texcoordList;
        private ArrayList normalList;
        private ArrayList colorList;

        /// <summary>
        /// Each is set once any call of that kind happens in the current batch and is cleared by
        /// Reset; glEnd uses them to decide whether to draw and which vertex format to use.
        /// </summary>
        private bool hasPosition;
        private bool hasTexCoord;
        private bool hasNormal;
        private bool hasColor;

        #endregion


        #region Constructors

        public VOpenGLRender( GraphicsDevice _graphicsDevice )
        {
            graphicsDevice = _graphicsDevice;
            // The second argument is the EffectPool; null gives this effect no shared parameter
            // pool.
            basicEffect = new BasicEffect( graphicsDevice, null );
            customEffect = null;

            positionList = new ArrayList();
            texcoordList = new ArrayList();
            normalList = new ArrayList();
            colorList = new ArrayList();

            // Puts the lists, flags and world matrix into the empty-batch state that glBegin
            // relies on.
            Reset();
        }

        /// <summary>
        /// Empties every vertex list, clears the flags and sets the world matrix back to identity.
        /// Because glEnd calls this, a World set through the property lasts only until the end of
        /// the next batch, while View and Projection persist.
        /// </summary>
        private void Reset()
        {
            positionList.Clear();
            texcoordList.Clear();
            normalList.Clear();
            colorList.Clear();

            hasPosition = false;
            hasTexCoord = false;
            hasNormal = false;
            hasColor = false;

            basicEffect.World = Matrix.Identity;
        }

        #endregion


        #region Public Properties

        public Matrix Projection
        {
            set { basicEffect.Projection = value; }
        }

        public Matrix View
        {
            set { basicEffect.View = value; }
        }

        public Matrix World
        {
            set { basicEffect.World = value; }
        }

        public Effect CustomEffect
        {
            set { customEffect = value; }
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Turns the vertex count into the primitive count DrawPrimitives needs: 6 vertices give 3
        /// lines, 2 triangles in a list or 4 in a strip. Leftover vertices are dropped by the
        /// integer division, and any other primitive type yields 0.
        /// </summary>
        private int CountPrimitive()
        {
            switch ( primitiveType )
            {
                case PrimitiveType.LineList:
                    return positionList.Count / 2;
                case PrimitiveType.TriangleList:
                    return positionList.Count / 3;
                case PrimitiveType.TriangleStrip:
                    return positionList.Count - 2;
            }

            return 0;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Only stores the type; the lists are already empty, since the constructor and every glEnd
        /// finish with Reset.
        /// </summary>
        public void glBegin( PrimitiveType _primitiveType )
        {
            primitiveType = _primitiveType;
        }

        public void glEnd()
        {
            // A batch is drawn only when it has positions and no normals were given; otherwise it
            // is simply discarded by the Reset below.
            if ( hasPosition && !hasNormal )
            {
                // These flags are saved so settings made outside a batch survive it; they are
                // restored after drawing, whichever effect drew.
                bool vertexColorEnabledTemp = basicEffect.VertexColorEnabled;
                bool textureEnabledTemp = basicEffect.TextureEnabled;
                VertexBuffer vertexBuffer = null;

                // Texture coordinates select the position-color-texture format and turn on
                // BasicEffect texturing; without them the position-color format is used. Indexing
                // needs a texcoord entry per vertex, which holds when glTexCoord is called before
                // the first glVertex.
                if ( hasTexCoord )
                {
                    VertexPositionColorTexture[] vertices2 = new VertexPositionColorTexture[ positionList.Count ];

                    for ( int i = 0; i < vertices2.Length; ++i )
                    {
                        vertices2[i] = new VertexPositionColorTexture( (Vector3)positionList[i], (Color)colorList[i], (Vector2)texcoordList[i] );
                    }

                    // Byte size is the vertex stride times the vertex count, so 3 vertices take 3
                    // times VertexPositionColorTexture.SizeInBytes.
                    vertexBuffer = new VertexBuffer( graphicsDevice, VertexPositionColorTexture.SizeInBytes * vertices2.Length, ResourceUsage.None, ResourceManagementMode.Automatic );
                    vertexBuffer.SetData<VertexPositionColorTexture>( vertices2 );

                    // The declaration must match the array type written into the buffer, and the
                    // stream stride must equal that type's size, or the device reads the vertices
                    // misaligned.
                    graphicsDevice.VertexDeclaration = new VertexDeclaration( graphicsDevice, VertexPositionColorTexture.VertexElements );
                    graphicsDevice.Vertices[0].SetSource( vertexBuffer, 0, VertexPositionColorTexture.SizeInBytes );

                    basicEffect.TextureEnabled = true;
                }
                else
                {
                    VertexPositionColor[] vertices = new VertexPositionColor[ positionList.Count ];

                    for ( int i = 0; i < vertices.Length; ++i )
                    {
                        vertices[i] = new VertexPositionColor( (Vector3)positionList[i], (Color)colorList[i] );
                    }

                    vertexBuffer = new VertexBuffer( graphicsDevice, VertexPositionColor.SizeInBytes * vertices.Length, ResourceUsage.None, ResourceManagementMode.Automatic );
                    vertexBuffer.SetData<VertexPositionColor>( vertices );

                    graphicsDevice.VertexDeclaration = new VertexDeclaration( graphicsDevice, VertexPositionColor.VertexElements );
                    graphicsDevice.Vertices[0].SetSource( vertexBuffer, 0, VertexPositionColor.SizeInBytes );
                }

                // Each pass of the current technique draws the whole buffer starting from vertex
                // 0.
                if ( customEffect != null )
                {
                    customEffect.Begin();
                    foreach ( EffectPass pass in customEffect.CurrentTechnique.Passes )
                    {
                        pass.Begin();
                        graphicsDevice.DrawPrimitives( primitiveType, 0, CountPrimitive() );
                        pass.End();
                    }
                    customEffect.End();
                }
                else
                {
                    // Vertex colors are switched on because every vertex carries a color, white by
                    // default.
                    basicEffect.VertexColorEnabled = true;

                    basicEffect.Begin();
                    foreach ( EffectPass pass in basicEffect.CurrentTechnique.Passes )
                    {
                        pass.Begin();
                        graphicsDevice.DrawPrimitives( primitiveType, 0, CountPrimitive() );
                        pass.End();
                    }
                    basicEffect.End();
                }

                basicEffect.VertexColorEnabled = vertexColorEnabledTemp;
                basicEffect.TextureEnabled = textureEnabledTemp;

                // The buffer and declaration are made for this batch alone.
                vertexBuffer.Dispose();
                // Reads back the declaration assigned above, which this class keeps no other
                // reference to, in order to dispose it.
                graphicsDevice.VertexDeclaration.Dispose();
            }

            // Runs whether or not anything was drawn, so each glBegin/glEnd pair starts from empty
            // lists.
            Reset();
        }

        /// <summary>
        /// Sets up 2D drawing: world and view become identity, so vertex x and y map straight
        /// through an orthographic box spanning left to right and bottom to top, with depth limited
        /// to -1..1.
        /// </summary>
        public void glOrtho2D( float left, float right, float bottom, float top )
        {
            basicEffect.World = Matrix.Identity;
            basicEffect.View = Matrix.Identity;
            basicEffect.Projection = Matrix.CreateOrthographicOffCenter( left, right, bottom, top, -1.0f, 1.0f );
        }

        public void glOrthoTrapezoidal2D( float left, float right, float bottom, float top, Matrix tsm )
        {
            basicEffect.World = Matrix.Identity;
            basicEffect.View = Matrix.Identity;
            // tsm is multiplied on the right, so under XNA's row-vector convention it acts after
            // the orthographic mapping, in clip space.
            basicEffect.Projection = Matrix.CreateOrthographicOffCenter( left, right, bottom, top, -1.0f, 1.0f ) * tsm;
        }

        //------------------------------------------------------------------------------------

        #region Geometry Specifications

        /// <infom>
        /// define a Vertex
        /// </infom>
        public void glVertex3fv( Vector3 vector )
        {
            // Each vertex closes the attribute set for its slot: an attribute list that is exactly
            // one entry short gets its last entry copied, much like OpenGL's current-state
            // behavior.
            positionList.Add( vector );
            hasPosition = true;

            if ( hasTexCoord && texcoordList.Count + 1 == positionList.Count )
            {
                texcoordList.Add( texcoordList[texcoordList.Count - 1] );
            }

            if ( hasNormal && normalList.Count + 1 == positionList.Count )
            {
                normalList.Add( normalList[normalList.Count - 1] );
            }

            // Color is padded even if never set, so with no glColor call the vertex gets white.
            // For example, glColor3f(1,0,0) followed by three glVertex calls gives red, red, red,
            // since the second and third vertices copy the last color.
            if ( colorList.Count + 1 == positionList.Count )
            {
                colorList.Add( hasColor ? colorList[colorList.Count - 1] : Color.White );
            }
        }

        /// <infom>
        /// define a Vertex
        /// </infom>
        public void glVertex2fv( Vector2 vector )
        {
            // z is set to 0, so 2D vertices fall inside glOrtho2D's -1..1 depth range.
            glVertex3fv( new Vector3( vector, 0.0f ) );
        }

        /// <infom>
        /// define a Vertex
        /// </infom>
        public void glVertex3f( float x, float y, float z )
        {
            glVertex3fv( new Vector3( x, y, z ) );
        }

        /// <infom>
        /// define a Vertex
        /// </infom>
        public void glVertex2f( float x, float y )
        {
            glVertex3fv( new Vector3( x, y, 0.0f ) );
        }
        #endregion


        //------------------------------------------------------------------------------------
        #region Texturing

        //===================================================
        // !Tips: FFP ont old Hardware doesn't support multi-
        // textures.
        //===================================================
        public void glBindTexture0( Texture2D _texture0 )
        {
            // Goes to basicEffect only; a custom effect must be given its texture separately.
            basicEffect.Texture = _texture0;
        }

        #endregion


        //------------------------------------------------------------------------------------
        #region Texture Coordinates

        /// <infom>
        /// define a Texture Coordinate for vertex.
        /// </infom>
        public void glTexCoord2fv( Vector2 texcoord )
        {
            // Call this before the glVertex it belongs to; that vertex then finds the lists equal
            // in length and adds no copy.
            texcoordList.Add( texcoord );
            hasTexCoord = true;
        }

        public void glTexCoord2f( float u, float v )
        {
            glTexCoord2fv( new Vector2( u, v ) );
        }
        #endregion


        //------------------------------------------------------------------------------------
        #region Normals

        /// <infom>
        /// define a Normal for vertex.
        /// </infom>
        public void glNormal3fv( Vector3 normal )
        {
            // Any normal in a batch makes glEnd skip drawing it.
            normalList.Add( normal );
            hasNormal = true;
        }

        /// <infom>
        /// define a Normal for vertex.
        /// </infom>
        public void glNormal3f( float x, float y, float z )
        {
            glNormal3fv( new Vector3( x, y, z ) );
        }

        #endregion


        //------------------------------------------------------------------------------------
        #region Color

        /// <infom>
        /// define a Color for vertex.
        /// </infom>
        public void glColor3fv( Color color )
        {
            colorList.Add( color );
            hasColor = true;
        }

        /// <infom>
        /// define a Color for vertex.
        /// </infom>
        public void glColor3f( float r, float g, float b )
        {
            // Components are expected in 0..1 and are scaled to bytes by truncation: 1.0 gives 255
            // and 0.5 gives 127.
            glColor3fv( new Color( (byte)( r * 255.0f ), (byte)( g * 255.0f ), (byte)( b * 255.0f ) ) );
        }

        /// <infom>
        /// define a Color for vertex.
        /// </infom>
        public void glColor3b( byte r, byte g, byte b )
        {
            glColor3fv( new Color( r, g, b ) );
        }

        #endregion


        #endregion
    }

    /// <summary>
    /// Third person camera
    /// </summary>
    /// <remarks>
    /// This implements a simple third person camera. The goal is to keep the
    /// player in view at all times - the camera moves towards a point offset
    /// from the player and looks at the player.
    /// </remarks>
    class VCam3rdPerson : VCamera
    {
        /// <summary>
        /// Starts from a copy of another camera's position, orientation and projection settings.
        /// </summary>
        public VCam3rdPerson( VCamera camera )
        {
            SetCameraDetails( camera );
        }

        public override CameraMode GetCameraMode()
        {
            return CameraMode.ModeThirdPerson;
        }

        /// <summary>
        /// Left empty: position and orientation are driven only by Update following the player.
        /// </summary>
        public override void Move( Vector3 vecShift )
        {
        }

        public override void Rotate( float x, float y, float z )
        {
        }

        /// <summary>
        /// Moves the camera a fraction of the remaining gap toward player.Position plus
        /// CameraOffset on each call, so it eases in. With a gap of 10 units and timeScale 0.1 it
        /// moves 1 unit, leaving 9.
        /// </summary>
        public override void Update( float timeScale, float lag )
        {
            if ( player == null )
            {
                return;
            }
            float farDist = 0.0f;

            // Target is normally placed behind and above camera.
            Vector3 vecCamShift = player.CameraOffset;
            Vector3 vecTarget = player.Position + vecCamShift;
            Vector3 vecDiff = vecTarget - vecPos;
            farDist = vecDiff.Length();

            vecDiff.Normalize();

            float speedOfMove = farDist * timeScale;

            // A timeScale of 1 or more would overshoot, so the step is capped and the camera lands
            // exactly on the target.
            if ( speedOfMove > farDist )
            {
                speedOfMove = farDist;
            }

            // Gaps under 0.01 are closed in one step so the camera does not keep making tiny
            // moves.
            if ( farDist < 0.01f )
            {
                speedOfMove = farDist;
            }

            // A zero gap, or outside the snap range a zero or negative timeScale, leaves the
            // camera and its dirty flags untouched.
            if ( speedOfMove > 0.0f )
            {
                vecPos += vecDiff * speedOfMove;

                // Re-aims at the player itself, not at the offset target, after moving.
                SetLookAt( player.Position );

                viewDirty = true;
                frustumDirty = true;
            }
        }

        /// <summary>
        /// Does nothing for a null camera.
        /// </summary>
        public override void SetCameraDetails( VCamera camera )
        {
            if ( camera == null )
            {
                return;
            }

            vecPos = camera.Position;
            vecRight = camera.RightVector;
            vecLook = camera.LookVector;
            vecUp = camera.UpVector;

            fov = camera.FOV;
            this.nearClip = camera.NearClip;
            this.farClip = camera.FarClip;
            this.viewport = camera.ViewPort;
            this.volume = camera.VolumeInfo;

            // A spacecraft camera may be rolled or pitched, so up is reset to world Y and right
            // and look are flattened onto the XZ plane and renormalized.
            if ( camera.GetCameraMode() == CameraMode.ModeSpaceCraft )
            {
                this.vecUp = new Vector3( 0.0f, 1.0f, 0.0f );
                this.vecRight.Y = 0.0f;
                this.vecLook.Y = 0.0f;
                this.vecRight.Normalize();
                this.vecLook.Normalize();
            }

            // All cached matrices and the frustum must be rebuilt from the copied values.
            viewDirty = true;
            projDirty = true;
            frustumDirty = true;
        }

        /// <summary>
        /// Requires a non-null player, whose up vector orients the view.
        /// </summary>
        public void SetLookAt( Vector3 vecLookAt )
        {
            Matrix view = Matrix.CreateLookAt( vecPos, vecLookAt, player.UpVector );
            // The columns of the look-at view matrix's rotation part hold the camera axes: the
            // first column is right, the second up and the third the view's z axis.
            vecRight.X = view.M11;
            vecRight.Y = view.M21;
            vecRight.Z = view.M31;
            vecUp.X = view.M12;
            vecUp.Y = view.M22;
            vecUp.Z = view.M32;
            vecLook.X = view.M13;
            vecLook.Y = view.M23;
            vecLook.Z = view.M33;

            viewDirty = true;
            frustumDirty = true;
        }
    }
}
