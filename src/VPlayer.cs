/*
 * Models a movable player with its own position and orthonormal right/up/look axes, which owns one
 * camera whose type follows the chosen mode. Each Update adds gravity, clamps speed, moves the
 * player and camera, runs the registered player callbacks, updates the camera, runs the camera
 * callbacks, and finally applies friction. Movement goes through one Move path, so the camera is
 * shifted by the same vector as the player. Rotation is kept in step between the camera and the
 * player's axes. In third-person mode, Render and RenderShadow draw an animated character built
 * from the same axes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.ZenroDor
{
    public class VPlayer
    {

        /// <summary>
        /// Bit flags, so one Move call can combine several directions, for example DirForward |
        /// DirRight.
        /// </summary>
        public enum Direction
        {
            DirNone = 0,
            DirForward = 0x01,
            DirBackward = 0x02,
            DirLeft = 0x04,
            DirRight = 0x08,
            DirUp = 0x10,
            DirDown = 0x20,
            DirForce32Bit = 0x7fffffff
        }

        /// <summary>
        /// The player starts at the origin with axes along +X, +Y and +Z and has no camera;
        /// SetCameraMode must be called before Update, Move or the render methods are used.
        /// </summary>
        public VPlayer()
        {
            camera = null;
            thirdPersonCharacter = null;
            // Not one of the modes handled in SetCameraMode, so it marks that no mode has been
            // chosen yet.
            cameraMode = VCamera.CameraMode.ModeForce32Bit;
            updatePlayer = new CallbackFunc[MaxCallbackFunction];
            updateCamera = new CallbackFunc[MaxCallbackFunction];
            updatePlayerCount = 0;
            updateCameraCount = 0;
            vecPos = new Vector3(0, 0, 0);
            vecRight = new Vector3(1, 0, 0);
            vecUp = new Vector3(0, 1, 0);
            vecLook = new Vector3(0, 0, 1);
            vecCamOffset = new Vector3(0, 0, 0);
            cameraLag = 0;
            vecVelocity = new Vector3(0, 0, 0);
            vecGravity = new Vector3(0, 0, 0);
            maxVelocityXZ = 125.0f;
            maxVelocityY = 125.0f;
            friction = 250.0f;
            volume.Min = new Vector3(0, 0, 0);
            volume.Max = new Vector3(0, 0, 0);
            lastDir = 1.0f;
        }

        /// <summary>
        /// Returns false for a mode with no camera class here and then leaves the current camera
        /// untouched. Asking again for the active mode returns true without making a new camera.
        /// </summary>
        public bool SetCameraMode(VCamera.CameraMode mode)
        {
            if (camera != null && cameraMode == mode)
                return true;

            VCamera newCamera = null;

            switch (mode)
            {
                case VCamera.CameraMode.ModeFps:
                    newCamera = new VCam1stPerson(camera);
                    break;
                case VCamera.CameraMode.ModeThirdPerson:
                    newCamera = new VCam3rdPerson(camera);
                    break;
                case VCamera.CameraMode.ModeSpaceCraft:
                    newCamera = new VCamSpaceCraft(camera);
                    break;
            }

            if (newCamera == null)
                return false;

            // cameraMode still holds the old mode here, so this branch runs when leaving
            // spacecraft mode. The axes are flattened onto the XZ plane, and yaw is rebuilt from
            // the look vector. For example, look (1,0,0) gives acos(0) = 90 degrees, and look
            // (-1,0,0) is negated to -90.
            if (cameraMode == VCamera.CameraMode.ModeSpaceCraft)
            {
                // initialize pitch,roll,yaw and up-vector
                vecUp = new Vector3(0, 1, 0);
                vecRight.Y = 0.0f;
                vecLook.Y = 0.0f;

                vecRight.Normalize();
                vecLook.Normalize();

                pitch = 0.0f;
                roll = 0.0f;
                yaw = MathHelper.ToDegrees((float)Math.Acos(Vector3.Dot(Vector3.UnitZ, vecLook)));
                
                if (vecLook.X < 0)
                    yaw = -yaw;
            }
            else if (camera != null && mode == VCamera.CameraMode.ModeSpaceCraft)
            {
                vecRight = camera.RightVector;
                vecLook = camera.LookVector;
                vecUp = camera.UpVector;
            }

            cameraMode = mode;
            newCamera.AttachToPlayer(this);
            camera = newCamera;
            return true;
        }

        /// <summary>
        /// timeScale scales gravity, movement and friction alike, so it must be in the same time
        /// unit as those rates.
        /// </summary>
        public void Update(float timeScale)
        {
            vecVelocity += vecGravity * timeScale;

            // Horizontal speed is capped on its own and keeps its direction. Velocity (300,0,400)
            // has length 500, so with the 125 limit both parts are multiplied by 0.25 and become
            // (75,0,100).
            float velocityXZ = (float)Math.Sqrt(vecVelocity.X * vecVelocity.X + vecVelocity.Z * vecVelocity.Z);
            if (velocityXZ > maxVelocityXZ)
            {
                vecVelocity.X *= maxVelocityXZ / velocityXZ;
                vecVelocity.Z *= maxVelocityXZ / velocityXZ;
            }

            // This is the absolute vertical speed. Capping it apart from XZ lets falling speed be
            // limited separately.
            float velocityY = (float)Math.Sqrt(vecVelocity.Y * vecVelocity.Y);
            if (velocityY > maxVelocityY)
                vecVelocity.Y *= maxVelocityY / velocityY;

            // Passing false applies the step to the position at once instead of adding it to the
            // velocity again.
            Move(vecVelocity * timeScale, false);

            uint i = 0;

            // Player callbacks run after the move so they can correct the new position, for
            // example the terrain clamp in VTerrain.UpdatePlayer.
            for (; i < updatePlayerCount; ++i)
            {
                UpdatePlayer callback = (UpdatePlayer)updatePlayer[i].function;
                callback(updatePlayer[i].context, this, timeScale);
            }

            // The camera updates after the player callbacks, so it follows the corrected position.
            // The camera callbacks then run and can override what the camera computed.
            camera.Update(timeScale, cameraLag);

            i = 0;
            for (; i < updateCameraCount; ++i)
            {
                UpdateCamera callback = (UpdateCamera)updateCamera[i].function;
                callback(updateCamera[i].context, camera, timeScale);
            }

            // slow down the player speed
            Vector3 shift = -vecVelocity;
            float length = shift.Length();
            if (length > 0)
            {
                shift /= length;

                float currVel = vecVelocity.Length();
                float shiftVel = friction * timeScale;

                if (shiftVel > currVel)
                    shiftVel = currVel;

                vecVelocity += shift * shiftVel;
            }
        }

        /// <summary>
        /// Appends to a fixed array of MaxCallbackFunction slots. Registering the same pair twice
        /// stores it twice and runs it twice.
        /// </summary>
        public void AddPlayerCallback(UpdatePlayer func, Object context)
        {
            updatePlayer[updatePlayerCount].function = func;
            updatePlayer[updatePlayerCount].context = context;
            ++updatePlayerCount;
        }

        public void AddCameraCallback(UpdateCamera func, Object context)
        {
            updateCamera[updateCameraCount].function = func;
            updateCamera[updateCameraCount].context = context;
            ++updateCameraCount;
        }

        /// <summary>
        /// Only the first entry whose delegate and context both match is removed. The later entries
        /// shift down one place, so the order in which callbacks run is kept.
        /// </summary>
        public void RemovePlayerCallback(UpdatePlayer func, Object context)
        {
            int i = 0;
            for (; i < updatePlayerCount; ++i)
                if ((UpdatePlayer)updatePlayer[i].function == func && updatePlayer[i].context == context)
                    break;
            if (i == updatePlayerCount)
                return;

            // When the match is the last entry, decrementing the count is enough.
            if (i < (updatePlayerCount - 1))
            {
                ++i;
                for (; i < updatePlayerCount; ++i)
                    updatePlayer[i - 1] = updatePlayer[i];
            }
            updatePlayerCount--;
        }

        /// <summary>
        /// Works the same way as RemovePlayerCallback, but on the camera callback list.
        /// </summary>
        public void RemoveCameraCallback(UpdateCamera func, Object context)
        {
            int i = 0;
            for (; i < updateCameraCount; ++i)
                if ((UpdateCamera)updateCamera[i].function == func && updateCamera[i].context == context)
                    break;

            if (i == updateCameraCount)
                return;

            if (i < (updateCameraCount - 1))
            {
                ++i;
                for (; i < updateCameraCount; ++i)
                    updateCamera[i - 1] = updateCamera[i];
            }

            --updateCameraCount;
        }

        /// <summary>
        /// Forward moves along the negative look vector. lastDir records the last forward or
        /// backward step so the render methods can turn the model around. If both flags are set,
        /// the shifts cancel and lastDir ends at -1.
        /// </summary>
        public void Move(Direction direction, float distance, bool velocity)
        {
            Vector3 shiftVec = new Vector3(0, 0, 0);

            if ((direction & Direction.DirForward) != 0)
            {
                shiftVec -= vecLook * distance;
                lastDir = 1.0f;
            }

            if ((direction & Direction.DirBackward) != 0)
            {
                shiftVec += vecLook * distance;
                lastDir = -1.0f;
            }

            if ((direction & Direction.DirRight) != 0)
                shiftVec += vecRight * distance;

            if ((direction & Direction.DirLeft) != 0)
                shiftVec -= vecRight * distance;

            if ((direction & Direction.DirUp) != 0)
                shiftVec += vecUp * distance;

            if ((direction & Direction.DirDown) != 0)
                shiftVec -= vecUp* distance;

            // The whole move is dropped, not clipped, when the target leaves the open range 10 to
            // 400 on X or Z. For example, X 395 with a shift of +10 gives 405, so nothing moves.
            // The same test applies when the shift is only added to the velocity.
            Vector3 newpos = vecPos + shiftVec;

            if (10.0f < newpos.X && newpos.X < 400.0f && 10.0f < newpos.Z && newpos.Z < 400.0f && distance != 0)
                Move(shiftVec, velocity);
        }

        /// <summary>
        /// With velocity true the shift builds up in vecVelocity and takes effect on the next
        /// Update. Otherwise the position and the camera move together, so the offset between them
        /// stays the same.
        /// </summary>
        public void Move(Vector3 vecShift, bool velocity)
        {
            if (velocity)
                vecVelocity += vecShift;
            else
            {
                vecPos += vecShift;
                camera.Move(vecShift);
            }
        }

        /// <summary>
        /// Angles are in degrees: x is pitch, y is yaw and z is roll. The method does nothing until
        /// a camera exists.
        /// </summary>
        public void Rotate(float x, float y, float z)
        {
            if (camera == null)
                return;

            Matrix rotMat;

            if (cameraMode == VCamera.CameraMode.ModeFps || cameraMode == VCamera.CameraMode.ModeThirdPerson)
            {
                //
                // going up/down
                //
                if (x != 0)
                {
                    // Pitch is held to ±89 degrees, and x is cut by the overshoot so the camera
                    // turns only by what was allowed. Pitch 85 plus x 10 gives 95, so x becomes 4
                    // and pitch becomes 89.
                    pitch += x;
                    if (pitch > 89.0f)
                    {
                        x -= (pitch - 89.0f);
                        pitch = 89.0f;
                    }

                    if (pitch < -89.0f)
                    {
                        x -= (pitch + 89.0f);
                        pitch = -89.0f;
                    }
                }

                //
                // oppositely turning left/right
                //
                if (y != 0)
                {
                    // Yaw wraps into the range 0 to 360 degrees, so a step of up to 360 in either
                    // direction stays in range.
                    yaw += y;
                    if (yaw > 360)
                        yaw -= 360.0f;
                    if (yaw < 0)
                        yaw += 360.0f;
                }

                //
                // tilting
                //
                if (z != 0)
                {
                    // Roll is held to ±20 degrees, and z is cut by the overshoot in the same way
                    // as pitch.
                    roll += z;
                    if (roll > 20.0f)
                    {
                        z -= (roll - 20.0f);
                        roll = 20.0f;
                    }

                    if (roll < -20.0f)
                    {
                        z -= (roll + 20.0f);
                        roll = -20.0f;
                    }
                }

                camera.Rotate(x, y, z);

                // In these modes only yaw turns the player's own axes, so pitch and roll tilt the
                // camera while the player stays level.
                if (y != 0)
                {
                    rotMat = Matrix.CreateFromAxisAngle(vecUp, MathHelper.ToRadians(y));
                    vecLook = Vector3.TransformNormal(vecLook, rotMat);
                    vecRight = Vector3.TransformNormal(vecRight, rotMat);
                }
            }
            else if (cameraMode == VCamera.CameraMode.ModeSpaceCraft)
            {
                // Spacecraft mode rotates about the player's current axes in the order pitch, yaw,
                // then roll. Each step uses axes already changed by the step before it.
                camera.Rotate(x, y, z);

                if (x != 0)
                {
                    rotMat = Matrix.CreateFromAxisAngle(vecRight, MathHelper.ToRadians(x));
                    vecLook = Vector3.TransformNormal(vecLook, rotMat);
                    vecUp = Vector3.TransformNormal(vecUp, rotMat);
                }

                if (y != 0)
                {
                    rotMat = Matrix.CreateFromAxisAngle(vecUp, MathHelper.ToRadians(y));
                    vecLook = Vector3.TransformNormal(vecLook, rotMat);
                    vecRight = Vector3.TransformNormal(vecRight, rotMat);
                }

                if (z != 0)
                {
                    rotMat = Matrix.CreateFromAxisAngle(vecLook, MathHelper.ToRadians(z));
                    vecUp = Vector3.TransformNormal(vecUp, rotMat);
                    vecRight = Vector3.TransformNormal(vecRight, rotMat);
                }
            }

            // The axes are rebuilt from look and up after each rotation, which keeps them unit
            // length and at right angles despite float drift.
            vecLook.Normalize();

            vecRight = Vector3.Cross(vecUp, vecLook);
            vecRight.Normalize();

            vecUp = Vector3.Cross(vecLook, vecRight);
            vecUp.Normalize();
        }

        /// <summary>
        /// Same as Render, but also gives the character the world-light matrix and the shadow
        /// textures it is shaded with.
        /// </summary>
        public void RenderShadow(GameTime gameTime, Matrix view, Matrix projection, Matrix trapezoidal, bool renderDepth, float yoffset, Matrix lightViewProjection, Texture2D shadowMap, Texture2D penumbraMap, Texture2D intensityMap, bool softShadow)
        {
            if (camera.GetCameraMode() != VCamera.CameraMode.ModeThirdPerson)
                return;

            Matrix world = Matrix.Identity;

            float scale = 0.75f;

            // The world matrix rows are the player's axes scaled by 0.75, with the translation in
            // the last row. When lastDir is -1, both right and look are negated, which turns the
            // model 180 degrees about up and keeps its handedness.
            world.M11 = lastDir * vecRight.X * scale;
            world.M12 = lastDir * vecRight.Y * scale;
            world.M13 = lastDir * vecRight.Z * scale;
            world.M21 = vecUp.X * scale;
            world.M22 = vecUp.Y * scale;
            world.M23 = vecUp.Z * scale;
            world.M31 = lastDir * vecLook.X * scale;
            world.M32 = lastDir * vecLook.Y * scale;
            world.M33 = lastDir * vecLook.Z * scale;
            world.M41 = vecPos.X;
            world.M42 = vecPos.Y + yoffset;
            world.M43 = vecPos.Z;

            Xclna.Xna.Animation.ModelAnimator animator = thirdPersonCharacter.Animator;

            // The character's render state has to be set before animator.Draw uses it.
            thirdPersonCharacter.RenderDepth = renderDepth;
            thirdPersonCharacter.SetViewProjectionTrapezoidal(view, projection, trapezoidal);
            thirdPersonCharacter.SetLightWorldViewProjection(world * lightViewProjection, shadowMap, penumbraMap, intensityMap, softShadow);

            animator.World = world;
            animator.Draw(gameTime);
        }

        /// <summary>
        /// Draws the animated character only in third-person mode; other modes return without
        /// drawing. yoffset raises or lowers the model relative to the player's position.
        /// </summary>
        public void Render(GameTime gameTime, Matrix view, Matrix projection, Matrix trapezoidal, bool renderDepth, float yoffset)
        {
            if (camera.GetCameraMode() != VCamera.CameraMode.ModeThirdPerson)
                return;

            Matrix world = Matrix.Identity;

            float scale = 0.75f;

            world.M11 = lastDir * vecRight.X * scale;
            world.M12 = lastDir * vecRight.Y * scale;
            world.M13 = lastDir * vecRight.Z * scale;
            world.M21 = vecUp.X * scale;
            world.M22 = vecUp.Y * scale;
            world.M23 = vecUp.Z * scale;
            world.M31 = lastDir * vecLook.X * scale;
            world.M32 = lastDir * vecLook.Y * scale;
            world.M33 = lastDir * vecLook.Z * scale;
            world.M41 = vecPos.X;
            world.M42 = vecPos.Y + yoffset;
            world.M43 = vecPos.Z;

            Xclna.Xna.Animation.ModelAnimator animator = thirdPersonCharacter.Animator;

            thirdPersonCharacter.RenderDepth = renderDepth;
            thirdPersonCharacter.SetViewProjectionTrapezoidal(view, projection, trapezoidal);

            animator.World = world;
            animator.Draw(gameTime);
        }

        /// <summary>
        /// Capacity of each callback array. The counts must stay at or below it, because adding a
        /// callback does not check it.
        /// </summary>
        private const uint MaxCallbackFunction = 255;
        private VCamera camera;
        private VCharacter thirdPersonCharacter;

        /// <summary>
        /// Only stored and returned through VolumeInfo here.
        /// </summary>
        private BoundingBox volume;

        private VCamera.CameraMode cameraMode;

        private Vector3 vecPos; // keeps player's current position
        private Vector3 vecUp; // keeps "up" vector
        private Vector3 vecRight; // keeps "right" vector
        private Vector3 vecLook; // keeps "look" vector
        /// <summary>
        /// Applied only when CameraOffset is set. Ordinary moves keep the existing gap because the
        /// camera is shifted by the same vector.
        /// </summary>
        private Vector3 vecCamOffset; // keeps an offset between player and camera
        private float pitch; // amount of rotation along x axis
        private float roll; // amout of rotation along z axis
        private float yaw; // amount of rotation along y axis
        /// <summary>
        /// Either 1 or -1, set by forward and backward moves and used to flip the rendered model.
        /// </summary>
        private float lastDir;

        private Vector3 vecVelocity;
        private Vector3 vecGravity;
        private float maxVelocityXZ;
        private float maxVelocityY;
        private float friction; // when player not moving, friction slow down speed
        /// <summary>
        /// Passed to camera.Update on every frame.
        /// </summary>
        private float cameraLag;

        private CallbackFunc[] updatePlayer; // keeps update callback functions
        private CallbackFunc[] updateCamera; // keeps update callback functions

        private UInt16 updatePlayerCount;
        private UInt16 updateCameraCount;

        public float Friction
        {
            set
            {
                friction = value;
            }
        }
        public Vector3 Gravity
        {
            set
            {
                vecGravity = value;
            }
        }
        public float MaxVelocityXZ
        {
            set
            {
                maxVelocityXZ = value;
            }
        }
        public float MaxVelocityY
        {
            set
            {
                maxVelocityY = value;
            }
        }
        public Vector3 Velocity
        {
            set
            {
                vecVelocity = value;
            }
            get
            {
                return vecVelocity;
            }
        }
        public float CamLag
        {
            set
            {
                cameraLag = value;
            }
        }
        /// <summary>
        /// Setting the offset places the camera at once at the player's position plus the offset.
        /// </summary>
        public Vector3 CameraOffset
        {
            set
            {
                vecCamOffset = value;
                if (camera != null)
                    camera.SetPosition(vecPos + value);
            }
            get
            {
                return vecCamOffset;
            }
        }

        public BoundingBox VolumeInfo
        {
            set
            {
                volume = value;
            }
            get
            {
                return volume;
            }
        }

        public VCharacter ThirdPersonCharacter
        {
            set
            {
                thirdPersonCharacter = value;
            }
            get
            {
                return thirdPersonCharacter;
            }
        }

        public VCamera Camera
        {
            get
            {
                return camera;
            }
        }
        /// <summary>
        /// Setting the position goes through Move, so the camera shifts by the same amount and the
        /// velocity is unchanged.
        /// </summary>
        public Vector3 Position
        {
            set
            {
                Move(value - vecPos, false);
            }
            get
            {
                return vecPos;
            }
        }
        public Vector3 LookVector
        {
            get
            {
                return vecLook;
            }
        }
        public Vector3 UpVector
        {
            get
            {
                return vecUp;
            }
        }
        public Vector3 RightVector
        {
            get
            {
                return vecRight;
            }
        }
        public float Yaw
        {
            get
            {
                return yaw;
            }
        }
        public float Pitch
        {
            get
            {
                return pitch;
            }
        }
        public float Roll
        {
            get
            {
                return roll;
            }
        }

    };
}
