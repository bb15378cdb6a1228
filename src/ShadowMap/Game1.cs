/*
 * Runs a third-person demo that compares three shadow techniques, switched with F1, F2 and F3, on
 * a height-mapped terrain with trees, trunks, animated characters, a skybox and a river. Each
 * frame, Draw renders depth from the light into a 2048-square target, warped by a trapezoidal
 * matrix except in the standard mode. The JFA-L mode then ping-pongs two more targets to build a
 * penumbra map. RenderScene then draws the lit scene sampling those maps, and text overlays
 * follow. Update reads keys, changes shadowMode and animations, and moves the player.
 * SetupXNADevice must run before SetupGameState, which sizes the light projection from
 * shadowRenderTarget.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xclna.Xna.Animation;
using ShadowMap.ZenroDor;
using FontRenderer;
#endregion

namespace ShadowMap {
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game {
        /// <summary>
        /// Created in the constructor. Its GraphicsDevice is used by every setup and render method
        /// below.
        /// </summary>
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Loads the effects, models, textures and font, all from the resources folder. Its Unload
        /// call in UnloadGraphicsContent releases everything it loaded at once.
        /// </summary>
        ContentManager content;

        // Dimensions of the depth buffer, and of the shadow map.
        public const int DEPTH_BUFFER_SIZE = 2048;
        /// <summary>
        /// Side length of all three HalfVector4 render targets. It matches DEPTH_BUFFER_SIZE, so
        /// the replacement depth buffer covers a whole target.
        /// </summary>
        public const int SHADOW_MAP_SIZE = 2048;
        /// <summary>
        /// Side length of the generated intensity texture. Its byte array holds 256 * 256 * 4 =
        /// 262144 bytes, four per pixel.
        /// </summary>
        public const int INTENSITY_BUFFER_SIZE = 256;
        // Strings for aur shadow techniques
        public const string SSM_STRING = "Standard Shadow Map (SSM)";
        /// <summary>
        /// The text shown when F2 selects the trapezoidal mode, and also at load time, since
        /// shadowMode starts as TrapezoidalShadowMap.
        /// </summary>
        public const string TSM_STRING = "Trapezoidal Shadow Map (TSM)";
        public const string JSM_STRING = "JFA-L Soft Shadow Map (JSM)";
        /// <summary>
        /// Index into textPool of the banner that names the current shadow technique. The pool has
        /// exactly one slot, so 0 is its only valid index.
        /// </summary>
        public const int TEXTPOOLIDX_SHADOW_TECHNIQUE = 0;

        // The game objects
        VPlayer player;
        /// <summary>
        /// Built in the constructor, and filled by BuildObjects once the device exists. Its height
        /// lookup is used by CreateMatrix to sit objects on the ground.
        /// </summary>
        VTerrain terrain;

        // The vertex declaration for rendering the scene
        VertexDeclaration terrainVertexDeclaration;

        //SkyBox stuff
        Texture2D[] skyboxTexture;
        /// <summary>
        /// Created in LoadGraphicsContent from the six face textures. It is drawn first on the back
        /// buffer each frame.
        /// </summary>
        VSkyBox skybox;

        //Light stuff
        VLight light0;
        
        /// <summary>
        /// A 90-degree rotation about X, used once in SetupGameState to rotate the unit axes into
        /// the light's basis.
        /// </summary>
        Matrix lightXform;

        // Effects
        private Effect skinEffect;
        /// <summary>
        /// The terrain effect. RenderScene switches it between the DepthMap, TrapezoidalShadowMap
        /// and JfaLightSoftShadow techniques.
        /// </summary>
        private Effect meshEffect;
        /// <summary>
        /// Used only in the JFA-L mode, to turn the shadow map into a boundary map before the
        /// penumbra passes.
        /// </summary>
        private Effect findBoundaryEffect;
        /// <summary>
        /// Runs once per JFA step in Draw, reading the previous penumbra texture and writing the
        /// next.
        /// </summary>
        private Effect penumbraEffect;
        private Effect screenMapEffect;
        /// <summary>
        /// Assigned to every mesh part of treeModel and trunkModel by
        /// VModelHelper.ChangeModelEffect. This lets RenderScene pick techniques by name on each
        /// mesh effect.
        /// </summary>
        private Effect treeEffect, trunkEffect;
        private Effect riverEffect;

        // Models
        private Model treeModel, trunkModel;
        /// <summary>
        /// World matrices of the five tree instances. Each one is drawn with the same treeModel in
        /// RenderScene.
        /// </summary>
        private Matrix[] forestTree;
        /// <summary>
        /// World matrices of the eleven trunk instances. Each one is drawn with the same
        /// trunkModel.
        /// </summary>
        private Matrix[] forestTrunk;

        //Model
        private VCharacter[] characters;
        /// <summary>
        /// Parallel to characters: entry i is the world matrix of characters[i]. It is created with
        /// the same length in BuildObjects.
        /// </summary>
        private Matrix[] charWorldMatrix;

        /// <summary>
        /// Base and detail textures for the terrain. They are bound to meshEffect in both lit
        /// render modes.
        /// </summary>
        Texture2D terrainBase;
        Texture2D terrainDetail;

        // Textures and render targets
        private RenderTarget2D[] renderTarget;
        /// <summary>
        /// Receives the light-space depth pass every frame, whatever the shadow mode. Its width and
        /// height also set the light's aspect ratio.
        /// </summary>
        private RenderTarget2D shadowRenderTarget;
        /// <summary>
        /// The texture resolved from shadowRenderTarget after each depth pass. It is read by the
        /// terrain, trunk and character shaders and by the preview.
        /// </summary>
        private Texture2D shadowMap;
        /// <summary>
        /// Two slots that alternate with renderTarget[0] and renderTarget[1] during the JFA passes.
        /// currentTexture points at the newest result.
        /// </summary>
        private Texture2D[] penumbraMap;
        /// <summary>
        /// The 256-square radial lookup texture generated in LoadGraphicsContent. It is sampled by
        /// the penumbra pass and by the soft-shadow scene shaders.
        /// </summary>
        private Texture2D intensityMap;
        /// <summary>
        /// Written only in the JFA branch of Draw. In other modes it keeps its last value, and
        /// RenderScene still indexes penumbraMap with it.
        /// </summary>
        private int currentTexture;
        /// <summary>
        /// Orthographic projection that maps the unit quad in quadVB from [0,1] to clip space
        /// [-1,1], so a full-screen pass covers the whole target.
        /// </summary>
        private Matrix quadMatrix;

        // A simple quad, that is rendered with a different effect to
        // find the shadow boundary and to generate soft shadows
        private VertexBuffer quadVB;
        /// <summary>
        /// Declaration for quadVB. RenderQuad binds it itself, because RenderScene leaves the
        /// terrain declaration bound.
        /// </summary>
        private VertexDeclaration quadVertexDecl;

        // A vertex buffer and declaration for the river
        private VertexBuffer riverVB;
        /// <summary>
        /// A world-space quad at height 10 spanning the scaled terrain, drawn with riverEffect and
        /// alpha blending.
        /// </summary>
        private VertexDeclaration riverVertDecl;

        // To store the state of the keyboard to notice changes
        KeyboardState oldInputState;

        /// <summary>
        /// On-screen preview of the shadow or penumbra map, created from screenMapEffect in
        /// LoadGraphicsContent.
        /// </summary>
        private VScreenMap shadowScreenMap;
        /// <summary>
        /// The F1 and F2 keys set alpha-stretch; F3 sets blue-channel, so the preview matches the
        /// map each mode produces.
        /// </summary>
        private ScreenMapRenderMode shadowScreenRenderMode = ScreenMapRenderMode.RenderAlphaStretch;
        /// <summary>
        /// Starting technique. LoadGraphicsContent uses it to pick the first banner text.
        /// </summary>
        private ShadowMode shadowMode = ShadowMode.TrapezoidalShadowMap;

        // FPS counter
        int fps;
        /// <summary>
        /// Frames counted since the last one-second rollover. fps shows the published count.
        /// </summary>
        int internalFps;
        /// <summary>
        /// Seconds accumulated toward the next FPS rollover. It resets to 0 instead of carrying the
        /// excess.
        /// </summary>
        float total;

        /// <summary>
        /// Seeded once in the constructor. It is used only to pick a random idle animation.
        /// </summary>
        Random rand;

        // Font stuff
        SpriteBatch spriteBatch;
        /// <summary>
        /// Loaded in LoadGraphicsContent. It draws every overlay string and backs the text banner.
        /// </summary>
        Font font;

        // Text Animation
        VTextSystem[] textPool;
        /// <summary>
        /// Holds the textPool indices whose animation is still running. Only the first
        /// numOfAnimText entries are live, and the array has room for 10.
        /// </summary>
        int[] animText;
        /// <summary>
        /// The count of live entries in animText. Update shrinks it when an animation ends;
        /// LoadGraphicsContent and the F keys grow it.
        /// </summary>
        int numOfAnimText;

        // Idle Animation Check
        string[] idleAnimation = new string[] { "idle0", "idle1" };

        // Miscellaneous Values
        float tsmFrustumCut = 80;   // Defines the focused frustum region
        /// <summary>
        /// Passed as DepthFactor and DepthConstant to the terrain and trunk shaders in both lit
        /// modes.
        /// </summary>
        float depthFactor = 0.5f;   // Depth Factor for shadow bias
        float depthConstant = 0.11f;    // Depth Constant for shadow bias
        /// <summary>
        /// Passed to player.Render in the depth pass. renderYOffset goes to player.RenderShadow in
        /// the lit passes.
        /// </summary>
        float depthYOffset = 0;     // Shadow map rendering offset
        float renderYOffset = 0;    // Scene rendering offset
        /// <summary>
        /// Seconds spent idle without moving or playing an action. After more than 5, a new idle
        /// animation is picked at random.
        /// </summary>
        float idleTimeOut;          // For idle animation randomization
        /// <summary>
        /// Index into idleAnimation. It starts at 0, which is "idle0".
        /// </summary>
        int currentIdleAnim;        

        // Defines a rendering mode
        private enum RenderSceneMode {
            /// <summary>
            /// Writes light-space depth into shadowRenderTarget. The river is skipped in this mode.
            /// </summary>
            RenderDepth,
            /// <summary>
            /// Draws from the camera and compares against shadowMap only. Used by the standard and
            /// trapezoidal modes.
            /// </summary>
            RenderHardShadow,
            /// <summary>
            /// Draws from the camera and also reads penumbraMap and intensityMap. Used only by the
            /// JFA-L mode.
            /// </summary>
            RenderSoftShadow,
        }
        // Defines a shadow technique
        private enum ShadowMode {
            /// <summary>
            /// Uses an identity trapezoidal matrix, so the depth pass is in plain light space.
            /// </summary>
            StandardShadowMap,
            /// <summary>
            /// Warps light space with TSM.ComputeTsmMatrix. The + and - keys change tsmFrustumCut
            /// only in this mode.
            /// </summary>
            TrapezoidalShadowMap,
            /// <summary>
            /// Also uses the trapezoidal matrix, and adds the boundary and JFA penumbra passes in
            /// Draw.
            /// </summary>
            JumpShadowMap,
        }
        /// <summary>
        /// Game Class Contructor
        /// </summary>
        public Game1() {
            // Disable fixed timestep.  This ensures that our timings are
            // accurate, since VSync often loses a lot of time
            this.IsFixedTimeStep = false;
            internalFps = 0;

            // Creating the GraphicsDeviceManager in the constructor lets it create the device
            // before Initialize. The ContentManager is built on the same Services so it can reach
            // that device.
            graphics = new GraphicsDeviceManager( this );
            content = new ContentManager(Services);

            // Create our game object
            player = new VPlayer();
            // These objects exist before any device does. Device-bound setup for them happens
            // later, in SetupGameState and BuildObjects.
            terrain = new VTerrain();
            light0 = new VLight();

            rand = new Random();

            // Takes a first keyboard snapshot, so oldInputState holds a value before the first
            // Update.
            oldInputState = Keyboard.GetState();
        }

        /// <summary>
        /// Sets an 800x600 full-screen back buffer, swaps in a 2048-square depth buffer, and
        /// creates the three render targets. The depth buffer in use must be at least as large as
        /// the render target bound with it. Without the swap, drawing into the 2048 targets with
        /// the 800x600 default buffer would fail.
        /// </summary>
        private void SetupXNADevice() {
            // Wrangle the settings in the device manager
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;
            graphics.IsFullScreen = true;
            graphics.ApplyChanges();

            Window.Title = "Shadow Map";

            // Replace the depth buffer with one large enough for the shadow map
            DepthStencilBuffer oldBuffer = graphics.GraphicsDevice.DepthStencilBuffer;
            // The new buffer copies the old format and multisample settings, changing only its
            // size to DEPTH_BUFFER_SIZE.
            DepthStencilBuffer newBuffer = new DepthStencilBuffer(graphics.GraphicsDevice,
                DEPTH_BUFFER_SIZE, DEPTH_BUFFER_SIZE, oldBuffer.Format, oldBuffer.MultiSampleType, oldBuffer.MultiSampleQuality);
            graphics.GraphicsDevice.DepthStencilBuffer = newBuffer;
            // The old buffer is disposed only after the device holds the new one, so the device is
            // never left without a depth buffer.
            oldBuffer.Dispose();

            // Create the render targets for the shadow map and the penumbra maps
            penumbraMap = new Texture2D[2];
            renderTarget = new RenderTarget2D[2];
            // The two ping-pong targets of the JFA passes. One mip level each, in half-float RGBA
            // so the depth and penumbra values keep precision.
            renderTarget[0] = new RenderTarget2D(graphics.GraphicsDevice, SHADOW_MAP_SIZE, SHADOW_MAP_SIZE, 1, SurfaceFormat.HalfVector4);
            renderTarget[1] = new RenderTarget2D(graphics.GraphicsDevice, SHADOW_MAP_SIZE, SHADOW_MAP_SIZE, 1, SurfaceFormat.HalfVector4);
            // The depth pass target. Its size is read by SetupGameState for the light aspect and
            // by Draw for the TSM matrix.
            shadowRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, SHADOW_MAP_SIZE, SHADOW_MAP_SIZE, 1, SurfaceFormat.HalfVector4);
        }

        /// <summary>
        /// Initial Game State Setup
        /// </summary>
        private void SetupGameState() {
            // Sets player physics and camera, places the light, and loads most effects with their
            // constant parameters. It needs the device from SetupXNADevice, because it reads the
            // viewport and shadowRenderTarget.
            player.Friction = 120;
            player.Gravity = new Vector3(0, -200, 0);
            player.MaxVelocityXZ = 12.5f;
            player.MaxVelocityY = 200;
            player.CamLag = 0.25f;
            player.SetCameraMode(VCamera.CameraMode.ModeThirdPerson);

            // The same bounds serve as the player's and the camera's collision volume, assigned
            // below.
            BoundingBox playerBox = new BoundingBox(new Vector3(-1.470f, -2.34978f, 0.277515f),
                                                     new Vector3(1.23092f, 3.18830f, 9.54445f));
            player.VolumeInfo = playerBox;
            player.Camera.FOV = 60.0f;
            // The camera viewport fills the device viewport, with near plane 1.01 and far plane
            // 500. These two values feed every PlaneDivFactor below.
            player.Camera.SetViewport(graphics.GraphicsDevice.Viewport.X,
                                       graphics.GraphicsDevice.Viewport.Y,
                                       graphics.GraphicsDevice.Viewport.Width,
                                       graphics.GraphicsDevice.Viewport.Height,
                                       1.01f,
                                       500.0f, graphics.GraphicsDevice);
            player.Camera.VolumeInfo = playerBox;
            // Both callbacks are static VTerrain methods, registered with terrain as their
            // argument, so player and camera updates go through the terrain object.
            player.AddPlayerCallback(new UpdatePlayer(VTerrain.UpdatePlayerCallback), terrain);
            player.AddCameraCallback(new UpdateCamera(VTerrain.UpdateCameraCallback), terrain);

            // Start point and facing. The camera trails at offset (0, 5, 20) from the player.
            player.Position = new Vector3(100.0f, 30.0f, 100.0f);
            player.Rotate(0.0f, -135.0f, 0.0f);
            player.CameraOffset = new Vector3(0.0f, 5.0f, 20.0f);

            // Initial light setup.
            lightXform = Matrix.CreateRotationX(MathHelper.ToRadians(90));

            // The light sits at (256, 512, 256). Its axes are UnitX unchanged, UnitY turned to (0,
            // 0, 1) and UnitZ turned to (0, -1, 0) by the 90-degree X rotation.
            light0.ModifyLightView(new Vector4(256, 512, 256, 1.0f),
                                   Vector3.Transform(Vector3.UnitX, lightXform),
                                   Vector3.Transform(Vector3.UnitY, lightXform),
                                   Vector3.Transform(Vector3.UnitZ, lightXform));

            // Field of view 60, aspect 2048 / 2048 = 1, near 10 and far 700. The light frustum
            // therefore matches the square shadow target.
            light0.ModifyLightProjection(60, 
                                         (float)shadowRenderTarget.Width / (float)shadowRenderTarget.Height, 
                                         10,
                                         700);
            light0.ModifyLightProperty(1.0f, 50.0f);

            // Light position and fog are set here once. Any later change to light0 would not reach
            // skinEffect unless these parameters were set again.
            skinEffect = content.Load<Effect>(@"resources\effects\skin");
            skinEffect.Parameters["LightPos"].SetValue(light0.LightPos);
            skinEffect.Parameters["FogColor"].SetValue(Vector4.One);
            skinEffect.Parameters["FogDensity"].SetValue(2.0f);
            skinEffect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
            // With near 1.01 and far 500, this is 1 / 498.99, about 0.002004, which scales view
            // depth into the 0..1 range between the clip planes.
            skinEffect.Parameters["PlaneDivFactor"].SetValue(1.0f / (player.Camera.FarClip-player.Camera.NearClip));
                    
            meshEffect = content.Load<Effect>(@"resources\effects\mesh");
            meshEffect.Parameters["AmbientLight"].SetValue(new Vector4(0.05f,0.05f,0.05f,1.0f));
            meshEffect.Parameters["FogColor"].SetValue(Vector4.One);
            meshEffect.Parameters["FogDensity"].SetValue(2.0f);
            meshEffect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
            // meshEffect's View, Projection and textures are not set here. RenderScene sets them
            // per pass, because they depend on the render mode.
            meshEffect.Parameters["PlaneDivFactor"].SetValue(1.0f / (player.Camera.FarClip-player.Camera.NearClip));            
            
            findBoundaryEffect = content.Load<Effect>(@"resources\effects\findboundary");
            penumbraEffect = content.Load<Effect>(@"resources\effects\penumbra");
            screenMapEffect = content.Load<Effect>(@"resources\effects\screenmap");
            treeEffect = content.Load<Effect>(@"resources\effects\tree");

            // Reset effect variables for tree
            treeEffect.Parameters["LightPos"].SetValue(light0.LightPos);
            treeEffect.Parameters["AmbientLight"].SetValue(new Vector4(0.05f,0.05f,0.05f,0.0f));
            
            trunkEffect = content.Load<Effect>(@"resources\effects\trunk");
            // Reset effect variables for trunk
            trunkEffect.Parameters["LightPos"].SetValue(light0.LightPos);
            trunkEffect.Parameters["AmbientLight"].SetValue(new Vector4(0.05f, 0.05f, 0.05f, 0.0f));
            
            riverEffect = content.Load<Effect>(@"resources\effects\river");
            // The river technique and projection are fixed here. Only WorldView is updated per
            // frame, in RenderScene.
            riverEffect.CurrentTechnique = riverEffect.Techniques["River"];
            riverEffect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());
            riverEffect.Parameters["FogColor"].SetValue(Vector4.One);
            riverEffect.Parameters["FogDensity"].SetValue(2.0f);
            riverEffect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
            riverEffect.Parameters["PlaneDivFactor"].SetValue(1.0f / (player.Camera.FarClip - player.Camera.NearClip));
        }

        /// <summary>
        /// Resets depth test, solid fill, culling and the terrain vertex declaration, and pushes
        /// the camera matrices to the device. LoadGraphicsContent calls it on every load, including
        /// after a device reset.
        /// </summary>
        private void SetupRenderState() {
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.FillMode = FillMode.Solid;
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            // Setup the terrain vertex declaration
            terrainVertexDeclaration = new VertexDeclaration(graphics.GraphicsDevice,
                                                  VVertex.VertexElements);
            // Bound here and rebound at the start of RenderScene, because RenderQuad and
            // RenderRiver switch to their own declarations.
            graphics.GraphicsDevice.VertexDeclaration = terrainVertexDeclaration;

            player.Camera.UpdateRenderView(graphics.GraphicsDevice);
            player.Camera.UpdateRenderProj(graphics.GraphicsDevice);
        }


        /// <summary>
        /// Builds a world matrix: scale, then rotations in degrees about X, then Y, then Z, then a
        /// translation onto the terrain surface at (transx, transz). Matrices compose left to right
        /// here, so scale applies first. For example, CreateMatrix(.1, .1, .1, 0, 0, 0, 10, 10)
        /// shrinks a model tenfold and sets it at ground height at x = 10, z = 10. It calls
        /// terrain.GetHeight, so the height map must already be loaded.
        /// </summary>
        private Matrix CreateMatrix(float scalex, float scaley, float scalez, float rotx, float roty, float rotz,
            float transx, float transz) {
            return Matrix.CreateScale(scalex, scaley, scalez) * Matrix.CreateRotationX(MathHelper.ToRadians(rotx))
                * Matrix.CreateRotationY(MathHelper.ToRadians(roty)) * Matrix.CreateRotationZ(MathHelper.ToRadians(rotz))
                * Matrix.CreateTranslation(transx, terrain.GetHeight(transx,transz,true), transz);
        }
        
        /// <summary>
        /// Rebuilds the terrain and places trees, trunks and characters. It returns false at once
        /// if the height map fails to load, leaving those arrays unassigned. It returns true after
        /// all objects are created.
        /// </summary>
        bool BuildObjects() {
            bool hardwareVertexProcessing = graphics.GraphicsDevice.CreationParameters.CreationOptions
                == CreateOptions.HardwareVertexProcessing;

            // Unbinds the old terrain buffers before terrain.SetDevice rebuilds them, so a rebuild
            // does not leave stale buffers on the device.
            ReleaseObjects();
            terrain.SetDevice(graphics.GraphicsDevice, hardwareVertexProcessing);
            // Load the height map
            if (!terrain.LoadHeightMap(content))
                return false;

            // Forest of trees & its location
            forestTree = new Matrix[5];
            // Five trees with small scales and no rotation. Their heights come from the terrain at
            // each (x, z).
            forestTree[0] = CreateMatrix(.10f, .10f, .10f, 0, 0, 0, 10, 10);
            forestTree[1] = CreateMatrix(.10f, .15f, .12f, 0, 0, 0, 100, 200);
            forestTree[2] = CreateMatrix(.14f, .13f, .14f, 0, 0, 0, 131, 40);
            forestTree[3] = CreateMatrix(.13f, .13f, .15f, 0, 0, 0, 185, 186);
            forestTree[4] = CreateMatrix(.08f, .08f, .08f, 0, 0, 0, 50, 120);

            // Forest of trunks
            forestTrunk = new Matrix[11];
            // Eleven trunks at scales around 0.3 to 0.58. Each has small X and Z tilts and a Y
            // turn, so the copies look different.
            forestTrunk[0] = CreateMatrix(0.5f, 0.5f, 0.5f, 0, 10, 0, 100, 10);
            forestTrunk[1] = CreateMatrix(0.4f, 0.4f, 0.3f, 0, 90, 0, 200, 40);
            forestTrunk[2] = CreateMatrix(0.39f, 0.58f, 0.44f, 2, 123, 7, 150, 100);
            forestTrunk[3] = CreateMatrix(0.44f, 0.38f, 0.34f, 1, 180, 2, 280, 10);
            forestTrunk[4] = CreateMatrix(0.52f, 0.52f, 0.54f, -1, 123, -1, 450, 30);
            forestTrunk[5] = CreateMatrix(0.43f, 0.48f, 0.54f, 0, 113, 0, 200, 410);
            forestTrunk[6] = CreateMatrix(0.5f, 0.5f, 0.5f, -2, 5, 4, 105, 320);
            forestTrunk[7] = CreateMatrix(0.4f, 0.4f, 0.3f, -2, 208, 2, 205, 220);
            forestTrunk[8] = CreateMatrix(0.39f, 0.58f, 0.44f, 1, -45, 7, 305, 20);
            forestTrunk[9] = CreateMatrix(0.44f, 0.38f, 0.34f, 0, -29, -3, 445, 240);
            forestTrunk[10] = CreateMatrix(0.52f, 0.52f, 0.54f, -3, 300, 1, 155, 120);

            // Load character model
            VCharacter playerCharacter =
                new VCharacter(this, graphics.GraphicsDevice, content, skinEffect, @"resources\models\dwarf\dwarfmodel");
            // The player starts looping "idle0", matching idleAnimation[0] and the initial
            // currentIdleAnim.
            playerCharacter.SetAnimation("idle0", true);
            player.ThirdPersonCharacter = playerCharacter;

            // Load the other characters           
            characters = new VCharacter[1];
            // Sized from characters, so both arrays stay the same length for the index loops in
            // RenderScene.
            charWorldMatrix = new Matrix[characters.Length];            
            characters[0] = new VCharacter(this, graphics.GraphicsDevice, content, skinEffect, @"resources\models\beast\beast");
            characters[0].SetAnimation("LookAround", true);
            // The beast is scaled 2x, turned 20 degrees about Y, and placed on the ground at (60,
            // 60).
            charWorldMatrix[0] = CreateMatrix(2,2,2, 0, 20, 0, 60, 60);
            
            return true;
        }

        /// <summary>
        /// Only unload VIndexBuffer and VVertexBuffer on the VTerrain object
        /// (this is important in case the device is lost, and doesn't actually
        /// dispose those vertex buffers)
        /// </summary>
        void ReleaseObjects() {
            // Clearing the index buffer and vertex stream 0 first means the device holds no
            // reference to the terrain buffers that terrain.Release frees.
            graphics.GraphicsDevice.Indices = null;
            graphics.GraphicsDevice.Vertices[0].SetSource(null, 0, 0);
            terrain.Release();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize() {
            // Device setup must come first, because SetupGameState reads the viewport and
            // shadowRenderTarget size.
            SetupXNADevice();
            SetupGameState();

            // The base call then initializes components and leads into content loading, so
            // SetupGameState's effects exist before LoadGraphicsContent runs.
            base.Initialize();
        }

        /// <summary>
        /// LoadGraphicsContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadGraphicsContent( bool loadAllContent ) {

            // True on the first load. On a device reset it is false, and only SetupRenderState and
            // the banner restart below run again.
            if (loadAllContent) {
                // Build the objects
                try {
                    // The bool result is not checked. If the height map fails to load, loading
                    // continues without the forest and character arrays.
                    BuildObjects();

                    // force the garbage collector to clear the workspace
                    // earlier to prevent a small chance of running out of memory later
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }
                catch (Exception e) {
                    // The exception is only converted to a string and discarded. Loading carries
                    // on with the models and textures below.
                    e.ToString();
                }

                // Load the tree textures
                treeModel = content.Load<Model>(@"resources\models\tree\tree");
                // Swaps every mesh effect of the tree for treeEffect. RenderScene can then select
                // the "TreeDepth" and "TreeScene" techniques on each one.
                VModelHelper.ChangeModelEffect(graphics.GraphicsDevice, treeModel, treeEffect);

                // Load the trunk textures
                trunkModel = content.Load<Model>(@"resources\models\trunk1\trunk1");
                VModelHelper.ChangeModelEffect(graphics.GraphicsDevice, trunkModel, trunkEffect);

                // Six faces in the order front, back, left, right, top, bottom, passed as one
                // array to VSkyBox.
                skyboxTexture = new Texture2D[6];

                    // Create the skybox textures
                skyboxTexture[0] = content.Load<Texture2D>(@"resources\textures\SkyBox_Front");
                skyboxTexture[1] = content.Load<Texture2D>(@"resources\textures\SkyBox_Back");
                skyboxTexture[2] = content.Load<Texture2D>(@"resources\textures\SkyBox_Left");
                skyboxTexture[3] = content.Load<Texture2D>(@"resources\textures\SkyBox_Right");
                skyboxTexture[4] = content.Load<Texture2D>(@"resources\textures\SkyBox_Top");
                skyboxTexture[5] = content.Load<Texture2D>(@"resources\textures\SkyBox_Bottom");

                //Create the skybox
                skybox = new VSkyBox(content, graphics.GraphicsDevice, skyboxTexture, 10.0f);

                // Set the terrain device and vertex declaration
                terrainBase = content.Load<Texture2D>(@"resources\textures\TerrainBaseTexture");
                // Bound to meshEffect in both lit modes of RenderScene.
                terrainDetail = content.Load<Texture2D>(@"resources\textures\TerrainDetailTexture");

                // Create an object to store the the 2ch linear blending function
                byte[] intensity = new byte[INTENSITY_BUFFER_SIZE * INTENSITY_BUFFER_SIZE * 4];

                // Rmax is 256 / 2 = 128 pixels, the radius of the disc; pixels farther from the
                // centre get zero.
                float Rmax = INTENSITY_BUFFER_SIZE / 2;
                // Fills the table row by row, with t as the row and s as the column.
                for (int t = 0; t < INTENSITY_BUFFER_SIZE; t++) {
                    for (int s = 0; s < INTENSITY_BUFFER_SIZE; s++) {

                        // Find the distance between the current pixel and
                        // the center of the shadow map
                        float area = 0;
                        // The + 0.5 samples each pixel centre. s = 0 gives -127.5 and s = 255
                        // gives 127.5, so the grid is symmetric about the middle.
                        float x = s - INTENSITY_BUFFER_SIZE/2 + 0.5f;
                        float y = t - INTENSITY_BUFFER_SIZE/2 + 0.5f;
                        // Distance from the texture centre in pixels. At a corner it is about
                        // 180.3, beyond Rmax.
                        float r = (float)Math.Sqrt((double)(x * x + y * y));

                        // Generate the intensity image
                        if (r > Rmax) {
                            // Pixels outside the disc (r > 128) are stored as zero intensity.
                            area = 0.0f;
                        }
                        else {
                            // The formula calculates the area of the intersection
                            // of two circle where their overlapping area is
                            // proportional to the intensity
                            // Refer this link to understand: http://mathworld.wolfram.com/Circle-CircleIntersection.html
                            float a = r*(float)Math.Sqrt((double)(Rmax*Rmax-r*r));
                            // For r = 0: a = 0 and b = 128² · acos(0) = 128² · π/2, so c / (128² ·
                            // π) gives area 0.5. For r = 128: acos(1) = 0 and a = 0, so area is 0.
                            // Values therefore fall from 0.5 at the centre to 0 at the rim.
                            float b = Rmax*Rmax*(float)Math.Acos((double)(r/Rmax));
                            float c = b-a;
                            // Dividing by the full disc area R²π normalizes the result, so it
                            // never exceeds 0.5 for r in [0, Rmax].
                            area = c/(Rmax*Rmax*(float)Math.PI);
                        }

                        // Row-major RGBA layout, 4 bytes per pixel. Pixel (s = 2, t = 1) starts at
                        // byte 1 · 1024 + 2 · 4 = 1032. At the centre, 0.5 · 255 truncates to 127.
                        intensity[t * INTENSITY_BUFFER_SIZE*4 + s*4 + 0] = (byte)(area * 255);
                        intensity[t * INTENSITY_BUFFER_SIZE*4 + s*4 + 1] = (byte)(area * 255);
                        intensity[t * INTENSITY_BUFFER_SIZE*4 + s*4 + 2] = (byte)(area * 255);
                        // Alpha is always fully opaque; only RGB carries the intensity.
                        intensity[t * INTENSITY_BUFFER_SIZE*4 + s*4 + 3] = 255;
                    }
                }
                // The Color surface format is 4 bytes per pixel, matching the byte array, so
                // SetData fills the texture exactly.
                intensityMap = new Texture2D(graphics.GraphicsDevice, INTENSITY_BUFFER_SIZE, INTENSITY_BUFFER_SIZE, 1, ResourceUsage.None, SurfaceFormat.Color, ResourceManagementMode.Automatic);
                intensityMap.SetData<byte>(intensity);
        
                font = content.Load<Font>(@"resources\fonts\drummon");
                spriteBatch = new SpriteBatch(graphics.GraphicsDevice);
                // The static field shares one SpriteBatch across all VTextSystem instances. Their
                // Draw calls must therefore fall inside this batch's Begin/End in Draw.
                VTextSystem.spriteBatch = spriteBatch;

                // A pool with a single slot, the shadow technique banner.
                textPool = new VTextSystem[1];

                // The banner plays its animation once. Update drops it from animText when its
                // Update returns false.
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE] = new VTextSystem(font, TextAnimationLife.TextAnimationOnce);
                // The text is anchored at (450, 550) with white fill and black outline colours.
                // Its string follows shadowMode, so at first load it reads TSM_STRING.
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].SetText(
                    new Vector2(450, 550),
                    new Vector4(1, 1, 1, 1),
                    new Vector4(0, 0, 0, 1),
                    1,
                    (shadowMode == ShadowMode.StandardShadowMap) ? SSM_STRING : (shadowMode == ShadowMode.TrapezoidalShadowMap) ? TSM_STRING : JSM_STRING
                );

                // Enter, idle and leave phases: fade in over 2, hold for 7, fade out over 2, in
                // the units VTextSystem uses.
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].SetAnimation(TextAnimationState.TextAnimationEnter, TextAnimation.TextFadeIn, 2);
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].SetAnimation(TextAnimationState.TextAnimationIdle, TextAnimation.TextNull, 7);
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].SetAnimation(TextAnimationState.TextAnimationLeave, TextAnimation.TextFadeOut, 2);

                // Room for 10 live animation indices. numOfAnimText counts the live prefix.
                animText = new int[10];
                numOfAnimText = 0;

                VertexPositionColor[] quad = new VertexPositionColor[4];
                // The river quad lies at height 10 and spans 0 to 256 in X and Z, scaled by
                // terrain.Scale. Its vertices are in fan order around the rectangle.
                quad[0] = new VertexPositionColor(new Vector3(0 * terrain.Scale.X, 10, 0 * terrain.Scale.Z), Color.CornflowerBlue);
                quad[1] = new VertexPositionColor(new Vector3(256 * terrain.Scale.X, 10, 0 * terrain.Scale.Z), Color.CornflowerBlue);
                quad[2] = new VertexPositionColor(new Vector3(256 * terrain.Scale.X, 10, 256 * terrain.Scale.Z), Color.CornflowerBlue);
                quad[3] = new VertexPositionColor(new Vector3(0 * terrain.Scale.X, 10, 256 * terrain.Scale.Z), Color.CornflowerBlue);

                // Sized for exactly the four vertices, 4 · VertexPositionColor.SizeInBytes.
                riverVB = new VertexBuffer(graphics.GraphicsDevice, VertexPositionColor.SizeInBytes * quad.Length, ResourceUsage.None, ResourceManagementMode.Automatic);
                riverVB.SetData<VertexPositionColor>(quad);
                riverVertDecl = new VertexDeclaration(graphics.GraphicsDevice, VertexPositionColor.VertexElements);

                // Create a simple quad to render quans from the underlying shadow map
                VertexPositionColor[] verts = new VertexPositionColor[4];
                // The unit square in fan order. quadMatrix later stretches it over the whole
                // render target.
                verts[0] = new VertexPositionColor(new Vector3(0.0f, 0.0f, 0.0f), Color.White);
                verts[1] = new VertexPositionColor(new Vector3(1.0f, 0.0f, 0.0f), Color.White);
                verts[2] = new VertexPositionColor(new Vector3(1.0f, 1.0f, 0.0f), Color.White);
                verts[3] = new VertexPositionColor(new Vector3(0.0f, 1.0f, 0.0f), Color.White);

                quadVB = new VertexBuffer(graphics.GraphicsDevice,
                    VertexPositionColor.SizeInBytes * verts.Length, 
                    ResourceUsage.None, ResourceManagementMode.Automatic);
                quadVB.SetData<VertexPositionColor>(verts);

                // Setup the vertex declaration to render the above quad
                quadVertexDecl = new VertexDeclaration(graphics.GraphicsDevice,
                    VertexPositionColor.VertexElements);

                // Create a transformation matrix that shifts the quad from
                // ([0,1], [0,1]) to ([-1,1],[-1,1]
                quadMatrix = Matrix.CreateOrthographicOffCenter(0, 1, 0, 1, -1, 1);

                // The preview rectangle is placed with these four numbers and drawn through
                // screenMapEffect.
                shadowScreenMap = new VScreenMap(graphics, screenMapEffect, 10, 10, 225, 168);

            }

            // Always setup the render states since they are 100% lost when the device is Reset
            SetupRenderState();

            // Runs on every LoadGraphicsContent call, first load or reset. It appends the banner
            // index and restarts its animation, so the technique name is shown again.
            animText[numOfAnimText++] = TEXTPOOLIDX_SHADOW_TECHNIQUE;
            textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].ActivateAnimation();

        }

        /// <summary>
        /// Only unload managed contents
        /// </summary>
        /// <param name="unloadAllContent"></param>
        protected override void UnloadGraphicsContent(bool unloadAllContent) {

            // Only a full unload empties the ContentManager. This releases everything loaded
            // through it at once.
            if (unloadAllContent == true) {
                content.Unload();
            }
        }
        
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime) {
            // Update the FPS counter
            total += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Counts frames until a full second has passed, then publishes the count. For example,
            // 60 frames of 1/60 s each reach total = 1.0, set fps to 60, and restart both
            // counters.
            internalFps++;
            if (total >= 1.0f) {
                fps = internalFps;
                internalFps = 0;
                total = 0.0f;
            }

            //get input
            KeyboardState ks = Keyboard.GetState();
            // Movement is built as flags, so Up and Down held together set both forward and
            // backward.
            VPlayer.Direction pdir = VPlayer.Direction.DirNone;
            // Scales elapsed seconds to 60 per second. At 60 fps, dt = 1/60 gives time = 1, so
            // each arrow turns the player by 1 per frame, in the same units as Rotate(0, -135, 0)
            // in setup.
            float speedReduction = 60.0f;
            // Scale the time from seconds to frames assuming 60 frames/sec
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds*speedReduction;

            // Key forward...
            if (ks.IsKeyDown(Keys.Up))
                pdir |= VPlayer.Direction.DirForward;
            // Key backwards...
            if (ks.IsKeyDown(Keys.Down))
                pdir |= VPlayer.Direction.DirBackward;
            // Key left...
            if (ks.IsKeyDown(Keys.Left))
                player.Rotate(0.0f, time*1, 0.0f);
            // Key right...
            if (ks.IsKeyDown(Keys.Right))
                player.Rotate(0.0f, -time*1, 0.0f);

            // Refreshes IsAnimating on the character before this frame's action keys are read.
            if (player.ThirdPersonCharacter.IsAnimating == true) {
                player.ThirdPersonCharacter.UpdateIsAnimating();
            }
            // Jump the character
            if (ks.IsKeyDown(Keys.W)) {
                // W, A, S and D are checked in that order. Each sets IsAnimating and a non-looping
                // animation, so with several held, the last call of the frame, D's, is the one
                // left set.
                player.ThirdPersonCharacter.IsAnimating = true;
                player.ThirdPersonCharacter.SetAnimation("jump", false);
            }
            // Attack 1st
            if (ks.IsKeyDown(Keys.A)) {
                player.ThirdPersonCharacter.IsAnimating = true;
                player.ThirdPersonCharacter.SetAnimation("attack1", false);
            }
            // Attack 2nd
            if (ks.IsKeyDown(Keys.S)) {
                player.ThirdPersonCharacter.IsAnimating = true;
                player.ThirdPersonCharacter.SetAnimation("attack2", false);
            }
            // Attak 3rd
            if (ks.IsKeyDown(Keys.D)) {
                player.ThirdPersonCharacter.IsAnimating = true;
                player.ThirdPersonCharacter.SetAnimation("attack3", false);
            }

            // F1 Key
            if (ks.IsKeyDown(Keys.F1)) {
                // Holding a key re-runs this every frame. The banner index is added only while the
                // banner is inactive, so repeated frames do not add it again to animText.
                shadowMode = ShadowMode.StandardShadowMap;
                shadowScreenRenderMode = ScreenMapRenderMode.RenderAlphaStretch;

                if (!textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].IsActive())
                    animText[numOfAnimText++] = TEXTPOOLIDX_SHADOW_TECHNIQUE;

                // The text is changed and its animation restarted even when it is already running,
                // so the banner shows the new name at once.
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].UpdateText(SSM_STRING);
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].ActivateAnimation();
            }

            // F2 Key
            if (ks.IsKeyDown(Keys.F2)) {
                shadowMode = ShadowMode.TrapezoidalShadowMap;
                shadowScreenRenderMode = ScreenMapRenderMode.RenderAlphaStretch;

                if (!textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].IsActive())
                    animText[numOfAnimText++] = TEXTPOOLIDX_SHADOW_TECHNIQUE;

                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].UpdateText(TSM_STRING);
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].ActivateAnimation();
            }

            // F3 Key
            if (ks.IsKeyDown(Keys.F3)) {
                shadowMode = ShadowMode.JumpShadowMap;
                // The JFA-L preview shows the blue channel of the penumbra map instead of the
                // alpha-stretched depth.
                shadowScreenRenderMode = ScreenMapRenderMode.RenderBlueChannel;

                if (!textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].IsActive())
                    animText[numOfAnimText++] = TEXTPOOLIDX_SHADOW_TECHNIQUE;

                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].UpdateText(JSM_STRING);
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].ActivateAnimation();
            }

            // In TSM mode - change frustum cutres
            if (shadowMode == ShadowMode.TrapezoidalShadowMap) {
                // Key Plus
                if (ks.IsKeyDown(Keys.Add))
                    tsmFrustumCut += 1;

                // Key Minus
                if (ks.IsKeyDown(Keys.Subtract))
                    tsmFrustumCut -= 1;
            }

            // Saves this frame's keys. The key handling above reads only the current state, ks.
            oldInputState = ks;

            // Update Text Animation
            for (int i = 0; i < numOfAnimText; i++) {
                // Removes finished entries by swapping them with the last live one and shrinking
                // the count. The i-- makes the swapped-in entry get checked too. Example: live [0,
                // 5, 7], entry 0 finishes, giving [7, 5, 0] with count 2, and i returns to 0 to
                // update 7.
                int j = animText[i];
                if (!textPool[j].Update(gameTime)) {
                    int temp = animText[i];
                    animText[i] = animText[numOfAnimText - 1];
                    animText[numOfAnimText - 1] = temp;
                    i--;
                    numOfAnimText--;
                }
            }

            // Update Idle Animation Randomizer
            if (player.ThirdPersonCharacter.IsAnimating == false) {
                // Only when no action is playing and no move key is held does idle time build up.
                // Every time it passes 5 seconds, it resets and re-draws between "idle0" and
                // "idle1".
                if (pdir == VPlayer.Direction.DirNone) {
                    idleTimeOut += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (idleTimeOut > 5.0f) {
                        idleTimeOut = 0;
                        // rand.Next() is non-negative, so the remainder by idleAnimation.Length
                        // (2) is always 0 or 1.
                        currentIdleAnim = rand.Next() % idleAnimation.Length;
                    }
                    // Set every idle frame with the same name and looping on, which keeps the
                    // chosen idle running.
                    player.ThirdPersonCharacter.SetAnimation(idleAnimation[currentIdleAnim], true);
                }
                else {
                    // A move key switches the player to looping "walk". Move gets a distance
                    // factor of 500 · dt, for example about 8.33 at 60 fps.
                    player.ThirdPersonCharacter.SetAnimation("walk", true);
                    if (pdir != VPlayer.Direction.DirNone)
                        player.Move(pdir, (float)(gameTime.ElapsedGameTime.TotalSeconds * 500), true);
                }
            }

            // Runs the player and camera update, with the callbacks registered on terrain, once
            // per frame after input is applied.
            player.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws terrain, trunks, trees, the player, the other characters and, in lit modes, the
        /// river, all with the given trapezoidal matrix. In RenderDepth mode the meshes use depth
        /// techniques; World, View and the textures are not set there. The light matrices and
        /// trapezoidal matrix set after each switch drive the depth output. The two lit modes bind
        /// camera matrices, shadowMap, and for soft shadows penumbraMap[currentTexture] and
        /// intensityMap.
        /// </summary>
        private void RenderScene(GameTime gameTime, Matrix trapezoidal, RenderSceneMode renderSceneMode) {

            // Always setup the vertex declaration since we are reusing it
            graphics.GraphicsDevice.VertexDeclaration = terrainVertexDeclaration;

            // Enable depth buffering and cull clockwise faces for the terrain
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            // The terrain is drawn with clockwise faces culled. The models below switch to
            // counter-clockwise culling.
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            switch (renderSceneMode) {
                case RenderSceneMode.RenderDepth:

                    meshEffect.CurrentTechnique = meshEffect.Techniques["DepthMap"];
                    break;

                case RenderSceneMode.RenderHardShadow:

                    meshEffect.CurrentTechnique = meshEffect.Techniques["TrapezoidalShadowMap"];
                    meshEffect.Parameters["World"].SetValue(Matrix.Identity);
                    meshEffect.Parameters["View"].SetValue(player.Camera.GetViewMatrix());
                    meshEffect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());
                    meshEffect.Parameters["LightPos"].SetValue(light0.LightPos);
                    meshEffect.Parameters["ShadowMap"].SetValue(shadowMap);
                    meshEffect.Parameters["BasicTexture"].SetValue(terrainBase);
                    meshEffect.Parameters["DetailTexture"].SetValue(terrainDetail);
                    meshEffect.Parameters["DepthFactor"].SetValue(depthFactor);
                    meshEffect.Parameters["DepthConstant"].SetValue(depthConstant);
                    break;

                case RenderSceneMode.RenderSoftShadow:

                    meshEffect.CurrentTechnique = meshEffect.Techniques["JfaLightSoftShadow"];
                    meshEffect.Parameters["World"].SetValue(Matrix.Identity);
                    meshEffect.Parameters["View"].SetValue(player.Camera.GetViewMatrix());
                    meshEffect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());
                    meshEffect.Parameters["LightPos"].SetValue(light0.LightPos);
                    meshEffect.Parameters["ShadowMap"].SetValue(shadowMap);
                    meshEffect.Parameters["PenumbraMap"].SetValue(penumbraMap[currentTexture]);
                    meshEffect.Parameters["IntensityMap"].SetValue(intensityMap);
                    meshEffect.Parameters["BasicTexture"].SetValue(terrainBase);
                    meshEffect.Parameters["DetailTexture"].SetValue(terrainDetail);
                    meshEffect.Parameters["DepthFactor"].SetValue(depthFactor);
                    meshEffect.Parameters["DepthConstant"].SetValue(depthConstant);
                    break;
            }
            // Set in every mode, because both the depth pass and the lookups in the lit passes
            // transform through light space and the trapezoid.
            meshEffect.Parameters["Trapezoidal"].SetValue(trapezoidal);
            meshEffect.Parameters["LightWorldView"].SetValue(light0.View);
            meshEffect.Parameters["LightProjection"].SetValue(light0.Projection);
           
            // Render the scene, using the above technique
            meshEffect.Begin();
            // Each pass of the chosen technique redraws the whole terrain between Begin and End.
            foreach (EffectPass pass in meshEffect.CurrentTechnique.Passes) {
                pass.Begin();

                terrain.Render();

                pass.End();
            }
            meshEffect.End();
            // Trunks and trees are wound the other way from the terrain, so culling is flipped
            // before drawing them.
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            // Render forest of trunks
            for(int i=0;i<forestTrunk.Length;i++)
                foreach (ModelMesh mesh in trunkModel.Meshes) {
                    // Setup each effects in that mesh
                    foreach (Effect effect in mesh.Effects) {
                        // Parameters are reset per instance before each mesh.Draw, because all
                        // trunk instances share the same effect objects.
                        switch (renderSceneMode) {

                            case RenderSceneMode.RenderDepth:

                                effect.CurrentTechnique = effect.Techniques["TrunkDepth"];
                                break;

                            case RenderSceneMode.RenderHardShadow:

                                effect.Parameters["DepthFactor"].SetValue(depthFactor);
                                effect.Parameters["DepthConstant"].SetValue(depthConstant);
                                effect.CurrentTechnique = effect.Techniques["TrunkHardShadow"];

                                effect.Parameters["World"].SetValue(forestTrunk[i]);
                                effect.Parameters["View"].SetValue(player.Camera.GetViewMatrix());
                                effect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());
                                effect.Parameters["LightPos"].SetValue(light0.LightPos);
                                effect.Parameters["ShadowMap"].SetValue(shadowMap);

                                effect.Parameters["FogColor"].SetValue(Vector4.One);
                                effect.Parameters["FogDensity"].SetValue(2.0f);
                                effect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
                                effect.Parameters["PlaneDivFactor"].SetValue(1.0f/(player.Camera.FarClip-player.Camera.NearClip));
                                break;

                            case RenderSceneMode.RenderSoftShadow:

                                effect.CurrentTechnique = effect.Techniques["TrunkSoftShadow"];

                                effect.Parameters["World"].SetValue(forestTrunk[i]);
                                effect.Parameters["View"].SetValue(player.Camera.GetViewMatrix());
                                effect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());
                                effect.Parameters["LightPos"].SetValue(light0.LightPos);
                                effect.Parameters["ShadowMap"].SetValue(shadowMap);
                                effect.Parameters["PenumbraMap"].SetValue(penumbraMap[currentTexture]);
                                effect.Parameters["IntensityMap"].SetValue(intensityMap);
                                effect.Parameters["DepthFactor"].SetValue(depthFactor);
                                effect.Parameters["DepthConstant"].SetValue(depthConstant);

                                // Reset effect variables
                                effect.Parameters["FogColor"].SetValue(Vector4.One);
                                effect.Parameters["FogDensity"].SetValue(2.0f);
                                effect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
                                effect.Parameters["PlaneDivFactor"].SetValue(1.0f / (player.Camera.FarClip - player.Camera.NearClip));
                                break;
                        } 
         
                        effect.Parameters["Trapezoidal"].SetValue(trapezoidal);
                        // Matrices compose left to right here, so world then light view gives the
                        // instance's light-space transform. The trunk's own position is included
                        // in its shadow lookup.
                        effect.Parameters["LightWorldView"].SetValue(forestTrunk[i] * light0.View);
                        effect.Parameters["LightProjection"].SetValue(light0.Projection);
                    }
                    mesh.Draw();
                }

            // Render forest of Trees
            for( int j=0; j<forestTree.Length; j++ ) {
                foreach (ModelMesh mesh in treeModel.Meshes) {
                    // Setup each effects in that mesh
                    foreach (Effect effect in mesh.Effects) {
                        // Trees use the same "TreeScene" technique for hard and soft modes. They
                        // are lit but do not take shadowMap or penumbraMap as parameters here.
                        switch (renderSceneMode) {
                            case RenderSceneMode.RenderDepth:

                                effect.CurrentTechnique = effect.Techniques["TreeDepth"];
                                break;

                            case RenderSceneMode.RenderHardShadow:
                            case RenderSceneMode.RenderSoftShadow:

                                effect.CurrentTechnique = effect.Techniques["TreeScene"];
                                effect.Parameters["World"].SetValue(forestTree[j]);
                                effect.Parameters["View"].SetValue(player.Camera.GetViewMatrix());
                                effect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());
                                effect.Parameters["LightPos"].SetValue(light0.LightPos);

                                // Reset effect variables
                                effect.Parameters["FogColor"].SetValue(Vector4.One);
                                effect.Parameters["FogDensity"].SetValue(2.0f);
                                effect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
                                effect.Parameters["PlaneDivFactor"].SetValue(1.0f / (player.Camera.FarClip-player.Camera.NearClip));
                                break;
                        }
                        
                        effect.Parameters["Trapezoidal"].SetValue(trapezoidal);
                        // The same world-then-light-view order as the trunks, so each tree
                        // instance is placed correctly in the depth pass.
                        effect.Parameters["LightWorldView"].SetValue(forestTree[j] * light0.View);
                        effect.Parameters["LightProjection"].SetValue(light0.Projection);
                    }
                    mesh.Draw();
                }

                // Reset Alpha Effects
                graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
                graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            }
  
            // Render the Player
            switch (renderSceneMode) {
                case RenderSceneMode.RenderDepth:
                    // In the depth pass the player is drawn with the light's view and projection,
                    // the depth flag true and depthYOffset.
                    player.Render(gameTime, light0.View, light0.Projection, trapezoidal, true, depthYOffset);

                    // Render other characters
                    for (int i = 0; i < characters.Length; i++ ) {
                        VCharacter myCharacter = characters[i];
                        ModelAnimator skinAnimator = myCharacter.Animator;

                        // Each character switches to its depth technique and uses light matrices
                        // before its animator draws it at charWorldMatrix[i].
                        myCharacter.RenderDepth = true;
                        myCharacter.SetViewProjectionTrapezoidal(light0.View, light0.Projection, trapezoidal);

                        skinAnimator.World = charWorldMatrix[i];
                        skinAnimator.Draw(gameTime);
                    }
                    
                    break;

                case RenderSceneMode.RenderHardShadow:

                    // In this case the last argument evaluates to false, so the player is drawn
                    // with hard shadows.
                    player.RenderShadow(gameTime, player.Camera.GetViewMatrix(), player.Camera.GetProjMatrix(),
                        trapezoidal, false, renderYOffset,
                        light0.View * light0.Projection, shadowMap, penumbraMap[currentTexture], intensityMap,
                        renderSceneMode == RenderSceneMode.RenderSoftShadow);

                    // Render other characters
                    for (int i = 0; i < characters.Length; i++ ) {
                        VCharacter myCharacter = characters[i];
                        ModelAnimator skinAnimator = myCharacter.Animator;

                        myCharacter.RenderDepth = false;
                        myCharacter.SetViewProjectionTrapezoidal(player.Camera.GetViewMatrix(), 
                            player.Camera.GetProjMatrix(), trapezoidal);
                        // The light transform includes the character's world matrix, so shadowMap
                        // is looked up at the character's placed position. No penumbra map is
                        // passed in hard mode.
                        myCharacter.SetLightWorldViewProjection(charWorldMatrix[i] * light0.View * light0.Projection, 
                            shadowMap, null, intensityMap, renderSceneMode == RenderSceneMode.RenderSoftShadow);

                        skinAnimator.World = charWorldMatrix[i];
                        skinAnimator.Draw(gameTime);
                    }

                    break;
                case RenderSceneMode.RenderSoftShadow:

                    // Here the last argument evaluates to true, so the player uses
                    // penumbraMap[currentTexture] and intensityMap for soft shadows.
                    player.RenderShadow(gameTime, player.Camera.GetViewMatrix(), player.Camera.GetProjMatrix(),
                        trapezoidal, false, renderYOffset,
                        light0.View * light0.Projection, shadowMap, penumbraMap[currentTexture], intensityMap,
                        renderSceneMode == RenderSceneMode.RenderSoftShadow);

                    // Render other characters
                    for (int i = 0; i < characters.Length; i++ ) {
                        VCharacter myCharacter = characters[i];
                        ModelAnimator skinAnimator = myCharacter.Animator;

                        myCharacter.RenderDepth = false;
                        myCharacter.SetViewProjectionTrapezoidal(player.Camera.GetViewMatrix(), player.Camera.GetProjMatrix(), trapezoidal);
                        // Same as the hard case, except penumbraMap[currentTexture] is passed and
                        // the soft flag is true.
                        myCharacter.SetLightWorldViewProjection(charWorldMatrix[i] * light0.View * light0.Projection, shadowMap, penumbraMap[currentTexture], intensityMap, renderSceneMode == RenderSceneMode.RenderSoftShadow);

                        skinAnimator.World = charWorldMatrix[i];
                        skinAnimator.Draw(gameTime);
                    }

                    break;
            }

            // Display the river
            if (renderSceneMode != RenderSceneMode.RenderDepth) {

                // The river is left out of the depth pass, so it casts no shadow. With culling
                // off, its quad is visible from either side.
                graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
                // The river vertices are already in world space, so the camera view alone serves
                // as WorldView; the projection was set once in SetupGameState.
                riverEffect.Parameters["WorldView"].SetValue( player.Camera.GetViewMatrix() );

                RenderRiver(riverEffect);
            }
        }
        
        /// <summary>
        /// Draws the terrain and player straight from the light's view and projection, with an
        /// identity trapezoid, using the hard-shadow terrain technique.
        /// </summary>
        private void RenderSceneFromLight(GameTime gameTime) {
            // Always setup the vertex declaration since we are reusing it
            graphics.GraphicsDevice.VertexDeclaration = terrainVertexDeclaration;
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            meshEffect.CurrentTechnique = meshEffect.Techniques["TrapezoidalShadowMap"];
            meshEffect.Parameters["World"].SetValue(Matrix.Identity);
            meshEffect.Parameters["View"].SetValue(light0.View);
            meshEffect.Parameters["Projection"].SetValue(light0.Projection);
            meshEffect.Parameters["LightPos"].SetValue(light0.LightPos);
            meshEffect.Parameters["LightWorldView"].SetValue(light0.View);
            meshEffect.Parameters["LightProjection"].SetValue(light0.Projection);

            // Render the scene, using the above technique
            meshEffect.Begin();
            foreach (EffectPass pass in meshEffect.CurrentTechnique.Passes) {
                pass.Begin();

                terrain.Render();

                pass.End();
            }
            meshEffect.End();

            // Render player
            player.Render(gameTime, light0.View, light0.Projection, Matrix.Identity, false, 0);
        }

        /// <summary>
        /// Binds the unit quad and draws it as a two-triangle fan through every pass of the given
        /// effect. Callers set the effect's WorldViewProjection to quadMatrix first, so the quad
        /// covers the whole bound target.
        /// </summary>
        private void RenderQuad(Effect effect) {

            // Setup the vertex declaration and vertices to draw the quad
            graphics.GraphicsDevice.VertexDeclaration = quadVertexDecl;
            graphics.GraphicsDevice.Vertices[0].SetSource(quadVB, 0, VertexPositionColor.SizeInBytes);
            
            // Render the quad, using the above effect
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                pass.Begin();

                // Four vertices in a fan make 2 triangles, starting at vertex 0.
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

                pass.End();
            }
            effect.End();
        }

        /// <summary>
        /// Binds the river quad and draws it with source-alpha blending, then turns blending off. A
        /// later draw therefore starts without blending.
        /// </summary>
        private void RenderRiver(Effect effect) {

            // Setup the vertex declaration and vertices to draw the quad
            graphics.GraphicsDevice.VertexDeclaration = riverVertDecl;
            graphics.GraphicsDevice.Vertices[0].SetSource(riverVB, 0, VertexPositionColor.SizeInBytes);

            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            // Blends as src · srcAlpha + dest · (1 - srcAlpha), so the river's alpha sets how much
            // terrain shows through.
            graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            // Render the quad, using the above effect
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                pass.Begin();

                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

                pass.End();
            }
            effect.End();

            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        }

        protected override void Draw( GameTime gameTime ) {
            // The trapezoid below is identity in the standard mode. Otherwise it is computed from
            // the camera, light0, tsmFrustumCut, 80 and the target height of 2048.
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;

            // Create a matrix for trapezoidal shadow mapping
            Matrix trapezoidal = (shadowMode == ShadowMode.StandardShadowMap) ?
                Matrix.Identity : TSM.ComputeTsmMatrix(player.Camera, light0, tsmFrustumCut, 80, shadowRenderTarget.Height);
             
            // Use the shadow map as the render target, and clear it to black
            graphics.GraphicsDevice.SetRenderTarget(0, shadowRenderTarget);
            // Black is cleared to before the depth pass writes into the target.
            graphics.GraphicsDevice.Clear(Color.Black);

            // Depth is always rendered first, because every later pass reads the shadowMap texture
            // resolved from it.
            RenderScene(gameTime, trapezoidal, RenderSceneMode.RenderDepth);

            // Resolve the rendertarget
            graphics.GraphicsDevice.ResolveRenderTarget(0);

            // Store render target to be used as texture later
            shadowMap = shadowRenderTarget.GetTexture();

            // The JFA-L path: a boundary pass into renderTarget[0], then one penumbra pass per
            // step length. Each pass swaps target and source texture, so no pass reads the texture
            // it writes.
            if (shadowMode == ShadowMode.JumpShadowMap) {
                // We perform one JFA pass per step length below.  Since we can
                // not render from the shadow map to itself, we need two temporary
                // render targets to perform this.
                int currentTarget = 0;

                // We start out with target 0 as our render target, and we'll
                // be rendering from the shadow map
                currentTexture = 0;
                // The boundary pass writes into target 0, and its result becomes penumbraMap[0].
                graphics.GraphicsDevice.SetRenderTarget(0, renderTarget[currentTarget]);
                graphics.GraphicsDevice.Clear(Color.Black);
                // Culling is turned off so the full-screen quad is drawn whatever its winding.
                graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;

                // Use the "Find Boundary Effect" to find the shadow boundary
                findBoundaryEffect.CurrentTechnique = findBoundaryEffect.Techniques["FindBoundary"];
                // quadMatrix makes the unit quad fill the target, so every shadow map texel gets a
                // boundary result.
                findBoundaryEffect.Parameters["WorldViewProjection"].SetValue(quadMatrix);
                findBoundaryEffect.Parameters["ShadowMap"].SetValue(shadowMap);
                findBoundaryEffect.Parameters["DeltaZ"].SetValue(0.4f);
                // One texel in texture coordinates, 1 / 2048, about 0.000488.
                findBoundaryEffect.Parameters["ShadowMapDelta"].SetValue(1.0f / shadowMap.Width);
                RenderQuad(findBoundaryEffect);

                // Resolve the render target
                graphics.GraphicsDevice.ResolveRenderTarget(0);

                // And store the penumbra map boundary
                penumbraMap[currentTexture] = renderTarget[currentTarget].GetTexture();

                // Now use the penumbra boundary effect
                penumbraEffect.CurrentTechnique = penumbraEffect.Techniques["JfaLight_Penumbra"];
                // These parameters stay the same for every JFA step. Only SourceTexture and
                // JfaStepLength change inside the loop.
                penumbraEffect.Parameters["WorldViewProjection"].SetValue(quadMatrix);
                penumbraEffect.Parameters["LightRadius"].SetValue(light0.LightRadius);
                penumbraEffect.Parameters["IntensityTexture"].SetValue(intensityMap);
                penumbraEffect.Parameters["ShadowMap"].SetValue(shadowMap);
                penumbraEffect.Parameters["ShadowMapDelta"].SetValue(1.0f / shadowMap.Width);

                // Step lengths, in texels, of each JFA pass
                int[] depth = new int[] {
					1, 		32, 	16, 	8,
					4, 		2, 		1 };

                // Iterate over the pixels 'deep' number of steps away
                foreach (int k in depth) {
                    // Move render targets around
                    currentTarget = 1 - currentTarget;
                    // Trace: step one writes target 1 from penumbraMap[0] into penumbraMap[1],
                    // step two writes target 0 from penumbraMap[1] into penumbraMap[0], and so on.
                    // After the seven steps currentTexture is 1.
                    currentTexture = 1 - currentTexture;
                    graphics.GraphicsDevice.SetRenderTarget(0, renderTarget[currentTarget]);

                    // The source is always the other slot, the one written by the previous pass,
                    // never the one being rendered now.
                    penumbraEffect.Parameters["SourceTexture"].SetValue(penumbraMap[1 - currentTexture]);
                    // Step length in texture coordinates. For example, 32 / 2048 = 0.015625 and 1
                    // / 2048 ≈ 0.000488.
                    penumbraEffect.Parameters["JfaStepLength"].SetValue((float)k / shadowMap.Width);

                    RenderQuad(penumbraEffect);

                    // Resolve
                    graphics.GraphicsDevice.ResolveRenderTarget(0);
                    // Storing the result advances currentTexture's slot, so the next step, the
                    // scene pass and the preview read the newest penumbra map.
                    penumbraMap[currentTexture] = renderTarget[currentTarget].GetTexture();
                }
            }
        	// Now revert back to the main surface, and clear it
        	graphics.GraphicsDevice.SetRenderTarget(0, null);
        	// Rendering returns to the back buffer and clears it to black.
        	graphics.GraphicsDevice.Clear(Color.Black);
            // Culling is turned off for the skybox; RenderScene sets its own cull modes
            // afterwards.
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;    

            // The skybox is drawn first, before the scene geometry.
            skybox.Render(player.Camera);

            // Only the JFA-L mode uses the soft-shadow pass. Its preview then shows
            // penumbraMap[currentTexture]; the other modes preview shadowMap with different
            // scaling values.
            if (shadowMode == ShadowMode.JumpShadowMap)
                RenderScene(gameTime, trapezoidal, RenderSceneMode.RenderSoftShadow);
            else
                RenderScene(gameTime, trapezoidal, RenderSceneMode.RenderHardShadow);

            // Draw the shadow map
            if (shadowMode == ShadowMode.JumpShadowMap)
                shadowScreenMap.Render(penumbraMap[currentTexture], shadowScreenRenderMode, 0.5f, 1.0f);
            else
                shadowScreenMap.Render(shadowMap, shadowScreenRenderMode, 0.8f, 600);

            // Immediate mode draws each string as it is called. SaveState restores the device
            // state captured at Begin when End is called, so the 3D render state is kept.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                            SpriteSortMode.Immediate, SaveStateMode.SaveState);
            // Each label is drawn four times in black, offset by 2 pixels to the left, right,
            // above and below, then once in white at the centre, giving an outline.
            font.DrawArgs(new Vector2(8, 10), 1, Color.Black, spriteBatch, "FPS:{0}", fps);
            font.DrawArgs(new Vector2(12, 10), 1, Color.Black, spriteBatch, "FPS:{0}", fps);
            font.DrawArgs(new Vector2(10, 8), 1, Color.Black, spriteBatch, "FPS:{0}", fps);
            font.DrawArgs(new Vector2(10, 12), 1, Color.Black, spriteBatch, "FPS:{0}", fps);
            font.DrawArgs(new Vector2(10, 10), 1, Color.White, spriteBatch, "FPS:{0}", fps);
            
            // The controls legend repeats the same five-draw outline at 0.6 scale, one row every
            // 10 pixels.
            font.DrawArgs(new Vector2(9,30), 0.6f, Color.Black, spriteBatch, "Controls:");
            font.DrawArgs(new Vector2(11,30), 0.6f, Color.Black, spriteBatch, "Controls:");
            font.DrawArgs(new Vector2(10,29), 0.6f, Color.Black, spriteBatch, "Controls:");
            font.DrawArgs(new Vector2(10,31), 0.6f, Color.Black, spriteBatch, "Controls:");
            font.DrawArgs(new Vector2(10,30), 0.6f, Color.White, spriteBatch, "Controls:");
            
            font.DrawArgs(new Vector2(9,40), 0.6f, Color.Black, spriteBatch, "Arrow Keys: Player Movement");
            font.DrawArgs(new Vector2(11,40), 0.6f, Color.Black, spriteBatch, "Arrow Keys: Player Movement");
            font.DrawArgs(new Vector2(10,39), 0.6f, Color.Black, spriteBatch, "Arrow Keys: Player Movement");
            font.DrawArgs(new Vector2(10,41), 0.6f, Color.Black, spriteBatch, "Arrow Keys: Player Movement");
            font.DrawArgs(new Vector2(10,40), 0.6f, Color.White, spriteBatch, "Arrow Keys: Player Movement");
            
            font.DrawArgs(new Vector2(9,50), 0.6f, Color.Black, spriteBatch, "W,S,A,D: Actions");
            font.DrawArgs(new Vector2(11,50), 0.6f, Color.Black, spriteBatch, "W,S,A,D: Actions");
            font.DrawArgs(new Vector2(10,49), 0.6f, Color.Black, spriteBatch, "W,S,A,D: Actions");
            font.DrawArgs(new Vector2(10,51), 0.6f, Color.Black, spriteBatch, "W,S,A,D: Actions");
            font.DrawArgs(new Vector2(10,50), 0.6f, Color.White, spriteBatch, "W,S,A,D: Actions");
            
            font.DrawArgs(new Vector2(9,60), 0.6f, Color.Black, spriteBatch, "F1,F2,F3: Change Shadow Mode");
            font.DrawArgs(new Vector2(11,60), 0.6f, Color.Black, spriteBatch, "F1,F2,F3: Change Shadow Mode");
            font.DrawArgs(new Vector2(10,59), 0.6f, Color.Black, spriteBatch, "F1,F2,F3: Change Shadow Mode");
            font.DrawArgs(new Vector2(10,61), 0.6f, Color.Black, spriteBatch, "F1,F2,F3: Change Shadow Mode");
            font.DrawArgs(new Vector2(10,60), 0.6f, Color.White, spriteBatch, "F1,F2,F3: Change Shadow Mode");

            // The caption at y = 400 names what the preview shows in the current mode: light-space
            // shadow map, trapezoidal shadow map or penumbra map.
            switch (shadowMode) {
                case ShadowMode.StandardShadowMap:
                    font.DrawArgs(new Vector2(14,400), 0.6f, Color.Black, spriteBatch, "Shadow Map (Light Space)");
                    font.DrawArgs(new Vector2(16,400), 0.6f, Color.Black, spriteBatch, "Shadow Map (Light Space)");
                    font.DrawArgs(new Vector2(15,399), 0.6f, Color.Black, spriteBatch, "Shadow Map (Light Space)");
                    font.DrawArgs(new Vector2(15,401), 0.6f, Color.Black, spriteBatch, "Shadow Map (Light Space)");
                    font.DrawArgs(new Vector2(15,400), 0.6f, Color.White, spriteBatch, "Shadow Map (Light Space)");
                    break;

                case ShadowMode.TrapezoidalShadowMap:
                    font.DrawArgs(new Vector2(14,400), 0.6f, Color.Black, spriteBatch, "Shadow Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(16,400), 0.6f, Color.Black, spriteBatch, "Shadow Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15,399), 0.6f, Color.Black, spriteBatch, "Shadow Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15,401), 0.6f, Color.Black, spriteBatch, "Shadow Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15,400), 0.6f, Color.White, spriteBatch, "Shadow Map (Trapezoidal Space)");
                    break;
                    
                case ShadowMode.JumpShadowMap:
                    font.DrawArgs(new Vector2(14,400), 0.6f, Color.Black, spriteBatch, "Penumbra Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(16,400), 0.6f, Color.Black, spriteBatch, "Penumbra Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15,399), 0.6f, Color.Black, spriteBatch, "Penumbra Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15,401), 0.6f, Color.Black, spriteBatch, "Penumbra Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15,400), 0.6f, Color.White, spriteBatch, "Penumbra Map (Trapezoidal Space)");
                    break;
            }

            // Only the live prefix of animText is drawn, inside the same batch, since VTextSystem
            // shares this SpriteBatch.
            for (int i = 0; i < numOfAnimText; i++)
                textPool[animText[i]].Draw();

            spriteBatch.End();

            // Called last, after the SpriteBatch has ended and restored device state.
            base.Draw(gameTime);
        }
    }
}
