/*
 * Holds the shared state of a camera: a position, three basis vectors, lens settings, a viewport,
 * and lazily built view, projection and frustum-plane data. Setters and movement only raise dirty
 * flags. GetViewMatrix, GetProjMatrix and CalcFrustumPlanes rebuild their cached value on the
 * first request after a change, and the frustum rebuild pulls the other two through their getters.
 * BoundsInFrustum culls boxes against those planes, and GetFrustumWorld returns the frustum's
 * eight world-space corners.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.ZenroDor
{
    abstract public class VCamera
    {
        public enum CameraMode
        {
            ModeFps = 1,
            ModeThirdPerson = 2,
            ModeSpaceCraft = 3,
            ModeForce32Bit    =0x7fffffff,
        };

        abstract public CameraMode GetCameraMode();

        protected VPlayer player;
        protected BoundingBox volume;
        protected Matrix view;
        protected Matrix projection;
        /// <summary>
        /// Six planes in the order left, right, bottom, top, near, far, filled by
        /// CalcFrustumPlanes.
        /// </summary>
        protected Plane[] frustum;
        /// <summary>
        /// viewDirty tracks position and basis changes, and projDirty tracks lens and viewport
        /// changes. frustumDirty is raised by either, because the planes depend on both.
        /// </summary>
        protected bool viewDirty;
        protected bool projDirty;
        protected bool frustumDirty;

        protected float fov;
        protected float nearClip;
        protected float farClip;

        protected Viewport viewport;

        protected Vector3 vecPos;
        protected Vector3 vecUp;
        protected Vector3 vecLook;
        protected Vector3 vecRight;

        public float FOV
        {
            get { return fov; }
            set
            {
                fov = value;
                projDirty = true;
                frustumDirty = true;
            }
        }

        public float NearClip
        {
            get { return nearClip; }
        }

        public float FarClip
        {
            get { return farClip; }
        }

        public Viewport ViewPort
        {
            get { return viewport; }
        }

        public VPlayer Player
        {
            get
            {
                return player;
            }
        }

        public Vector3 Position
        {
            get { return vecPos; }
        }

        public Vector3 LookVector
        {
            get { return vecLook; }
        }

        public Vector3 UpVector
        {
            get { return vecUp; }
        }

        public Vector3 RightVector
        {
            get { return vecRight; }
        }

        public BoundingBox VolumeInfo
        {
            get { return volume; }
            set { volume = value; }
        }

        /// <summary>
        /// Starts at the origin with an identity basis, a 60 degree vertical field of view, a clip
        /// range of 1 to 100 and an 800 by 600 viewport. All caches start dirty, so the first
        /// request builds them.
        /// </summary>
        public VCamera()
        {
            player = null;

            vecRight = new Vector3(1, 0, 0);
            vecUp = new Vector3(0, 1, 0);
            vecLook = new Vector3(0, 0, 1);
            vecPos = new Vector3(0, 0, 0);

            fov = 60.0f;
            nearClip = 1.0f;
            farClip = 100.0f;
            viewport.X = 0;
            viewport.Y = 0;
            viewport.Width = 800;
            viewport.Height = 600;
            viewport.MinDepth = 0;
            viewport.MaxDepth = 1;

            viewDirty = true;
            projDirty = true;
            frustumDirty = true;

            view = Matrix.Identity;
            projection = Matrix.Identity;
            frustum = new Plane[6];
        }

        /// <summary>
        /// Copies the player, pose, lens and viewport of another camera but not its bounding
        /// volume. The caches are rebuilt on demand rather than copied.
        /// </summary>
        public VCamera(VCamera camera)
        {
            player = camera.Player;
            vecRight = camera.RightVector;
            vecUp = camera.UpVector;
            vecLook = camera.LookVector;
            vecPos = camera.Position;

            fov = camera.FOV;
            nearClip = camera.nearClip;
            farClip = camera.farClip;
            viewport = camera.ViewPort;

            viewDirty = true;
            projDirty = true;
            frustumDirty = true;

            view = Matrix.Identity;
            projection = Matrix.Identity;
            frustum = new Plane[6];
        }

        /// <summary>
        /// Replaces the viewport rectangle and clip range, with the depth range fixed at 0 to 1.
        /// The graphics device is updated only when one is passed; a null device changes only the
        /// camera's own state.
        /// </summary>
        public void SetViewport(int left, int top, int width, int height, float _nearClip, float _farClip, GraphicsDevice device)
        {
            viewport.X = left;
            viewport.Y = top;
            viewport.Width = width;
            viewport.Height = height;
            viewport.MinDepth = 0;
            viewport.MaxDepth = 1;

            nearClip = _nearClip;
            farClip = _farClip;

            projDirty = true;
            frustumDirty = true;

            if (device != null)
            {
                device.Viewport = viewport;
            }


        }

        public void UpdateRenderView(GraphicsDevice device)
        {
        }

        public void UpdateRenderProj(GraphicsDevice device)
        {
        }

        /// <summary>
        /// Rebuilds only when projDirty is set. An 800 by 600 viewport gives an aspect of 800 / 600
        /// = 1.333, which is combined with the field of view converted to radians and the stored
        /// clip range.
        /// </summary>
        public Matrix GetProjMatrix()
        {
            if (projDirty == true)
            {
                //update projection
                float aspect = (float)viewport.Width / (float)viewport.Height;
                projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fov), aspect, nearClip, farClip);
                projDirty = false;
            }

            return projection;
        }

        /// <summary>
        /// Rebuilds only when viewDirty is set. The target is vecPos - vecLook, so the camera views
        /// along the negative look vector; GetFrustumWorld places its corners on the same side.
        /// </summary>
        public Matrix GetViewMatrix()
        {
            if (viewDirty == true)
            {
                //update viewmatrix
                vecLook.Normalize();
                // With look already normalized, right is derived from up and look, and then up is
                // derived again from look and right. This leaves all three as perpendicular unit
                // vectors even after repeated rotations have let them drift.
                vecRight = Vector3.Cross(vecUp, vecLook);
                vecRight.Normalize();
                vecUp = Vector3.Cross(vecLook, vecRight);
                vecUp.Normalize();

                //update view
                view = Matrix.CreateLookAt(vecPos, vecPos - vecLook, vecUp);

                viewDirty = false;
            }

            return view;
        }

        /// <summary>
        /// Conservative box test in world space. For each plane it takes the box corner farthest
        /// toward the inside, using min on each axis where the normal is positive and max
        /// otherwise. If even that corner is outside any plane, the whole box is outside and the
        /// method returns false. Boxes that cross a plane or sit near a frustum corner still return
        /// true.
        /// </summary>
        public bool BoundsInFrustum(Vector3 min, Vector3 max)
        {
            CalcFrustumPlanes();

            Vector3 bboxPos;
            bboxPos.X = 0;
            bboxPos.Y = 0;
            bboxPos.Z = 0;

            //for every plane, which point of the unit cube is most likely to be in that half-space.
            for (uint i = 0; i < 6; i++)
            {
                Vector3 vec = frustum[i].Normal;

                if (vec.X > 0)
                {
                    if (vec.Y > 0)
                    {
                        if (vec.Z > 0)
                        {
                            bboxPos.X = min.X;
                            bboxPos.Y = min.Y;
                            bboxPos.Z = min.Z;
                        }
                        else
                        {
                            bboxPos.X = min.X;
                            bboxPos.Y = min.Y;
                            bboxPos.Z = max.Z;
                        }
                    }
                    else
                    {
                        if (vec.Z > 0)
                        {
                            bboxPos.X = min.X;
                            bboxPos.Y = max.Y;
                            bboxPos.Z = min.Z;
                        }
                        else
                        {
                            bboxPos.X = min.X;
                            bboxPos.Y = max.Y;
                            bboxPos.Z = max.Z;
                        }
                    }
                }
                else
                {
                    if (vec.Y > 0)
                    {
                        if (vec.Z > 0)
                        {
                            bboxPos.X = max.X;
                            bboxPos.Y = min.Y;
                            bboxPos.Z = min.Z;
                        }
                        else
                        {
                            bboxPos.X = max.X;
                            bboxPos.Y = min.Y;
                            bboxPos.Z = max.Z;
                        }
                    }
                    else
                    {
                        if (vec.Z > 0)
                        {
                            bboxPos.X = max.X;
                            bboxPos.Y = max.Y;
                            bboxPos.Z = min.Z;
                        }
                        else
                        {
                            bboxPos.X = max.X;
                            bboxPos.Y = max.Y;
                            bboxPos.Z = max.Z;
                        }
                    }
                }

                // The planes are normalized with outward normals, so a positive value means the
                // chosen corner lies that far outside the plane.
                if (Vector3.Dot(vec, bboxPos) + frustum[i].D > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Extracts world-space planes from the combined view-projection matrix. With XNA's row
        /// vectors, clip x is Dot(p, (M11, M21, M31)) + M41, and y, z and w follow the same
        /// pattern. Each clip-space inequality therefore rearranges into a plane whose Dot(normal,
        /// p) + D is at most zero for points inside.
        /// </summary>
        protected void CalcFrustumPlanes()
        {
            if (frustumDirty == false)
            {
                return;
            }

            Matrix viewProj = GetViewMatrix() * GetProjMatrix();

            // Clip space keeps -w <= x <= w, -w <= y <= w and 0 <= z <= w. The planes are left,
            // right, bottom, top, near and far, each with its normal pointing out of the frustum.
            Vector3 x = new Vector3(viewProj.M11, viewProj.M21, viewProj.M31);
            Vector3 y = new Vector3(viewProj.M12, viewProj.M22, viewProj.M32);
            Vector3 z = new Vector3(viewProj.M13, viewProj.M23, viewProj.M33);
            Vector3 w = new Vector3(viewProj.M14, viewProj.M24, viewProj.M34);
            // Left plane: -w <= x becomes (-w - x) · p + (-M44 - M41) <= 0. The other planes
            // follow the same rearrangement.
            frustum[0].Normal = -w - x;
            frustum[0].D = -viewProj.M44 - viewProj.M41;
            frustum[1].Normal = x - w;
            frustum[1].D = viewProj.M41 - viewProj.M44;
            frustum[2].Normal = -w - y;
            frustum[2].D = -viewProj.M44 - viewProj.M42;
            frustum[3].Normal = y - w;
            frustum[3].D = viewProj.M42 - viewProj.M44;
            frustum[4].Normal = -z;
            frustum[4].D = -viewProj.M43;
            frustum[5].Normal = z - w;
            frustum[5].D = viewProj.M43 - viewProj.M44;

            //normalize planes
            for (uint i = 0; i < 6; i++)
            {
                // Dividing the normal and D by the same length leaves the plane where it is but
                // makes Dot(normal, p) + D a signed distance in world units.
                float length = frustum[i].Normal.Length();

                frustum[i].Normal = frustum[i].Normal / length;
                frustum[i].D = frustum[i].D / length;
            }

            frustumDirty = false;
        }

        /// <summary>
        /// Attaching only stores the reference. Orbiting subclasses such as VCamSpaceCraft read the
        /// player's position and axes on each rotation.
        /// </summary>
        virtual public void AttachToPlayer(VPlayer _player)
        {
            player = _player;
        }

        virtual public void DetachFromPlayer()
        {
            player = null;
        }

        /// <summary>
        /// Position changes invalidate the view and the frustum but not the projection.
        /// </summary>
        virtual public void SetPosition(Vector3 position)
        {
            vecPos = position;
            viewDirty = true;
            frustumDirty = true;
        }

        virtual public void Move(Vector3 shift)
        {
            vecPos += shift;
            viewDirty = true;
            frustumDirty = true;
        }

        virtual public void Rotate(float x, float y, float z)
        {
        }

        virtual public void Update(float timeScale, float lag)
        {
        }

        virtual public void SetCameraDetails(VCamera camera)
        {
        }

        /// <summary>
        /// Returns eight world-space corners: indices 0 to 3 lie on the near plane and 4 to 7 on
        /// the far plane. Each set is ordered (-right, -up), (+right, -up), (+right, +up), (-right,
        /// +up). Distances are measured along the negative look vector, and the basis vectors are
        /// used as currently stored, without the normalization that GetViewMatrix performs.
        /// </summary>
        public Vector3[] GetFrustumWorld(float znear, float zfar)
        {
            float ratio = (float)viewport.Width / (float)viewport.Height;
            float tanHalfFov = (float)Math.Tan(MathHelper.ToRadians(fov / 2.0f));
            // These are half-extents. With a 60 degree field of view, tan 30° ≈ 0.577, so znear =
            // 1 gives a half-height of 0.577 and, at 4:3, a half-width of about 0.770.
            float nearHeight = tanHalfFov * znear;
            float nearWidth = nearHeight * ratio;

            float farHeight = tanHalfFov * zfar;
            float farWidth = farHeight * ratio;

            Vector3[] points = new Vector3[8];

            points[0] = vecPos - (nearWidth * vecRight) - (nearHeight * vecUp) - (znear * vecLook);
            points[1] = vecPos + (nearWidth * vecRight) - (nearHeight * vecUp) - (znear * vecLook);
            points[2] = vecPos + (nearWidth * vecRight) + (nearHeight * vecUp) - (znear * vecLook);
            points[3] = vecPos - (nearWidth * vecRight) + (nearHeight * vecUp) - (znear * vecLook);

            points[4] = vecPos - (farWidth  * vecRight) - (farHeight  * vecUp) - (zfar  * vecLook);
            points[5] = vecPos + (farWidth  * vecRight) - (farHeight  * vecUp) - (zfar  * vecLook);
            points[6] = vecPos + (farWidth  * vecRight) + (farHeight  * vecUp) - (zfar  * vecLook);
            points[7] = vecPos - (farWidth  * vecRight) + (farHeight  * vecUp) - (zfar  * vecLook);
            
            return points;
        }
    }
}
