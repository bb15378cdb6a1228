/*
 * Implements a camera mode that orbits an attached player. Rotations turn the camera's basis
 * vectors around the player's own axes and swing the camera's position around the player's
 * position. Each change only marks the cached view and frustum as dirty, so VCamera rebuilds them
 * the next time they are requested.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.ZenroDor
{
    /// <summary>
    /// 飞行模式
    /// </summary>
    class VCamSpaceCraft : VCamera
    {
        public VCamSpaceCraft(VCamera camera)
        {

        }

        override public CameraMode GetCameraMode()
        {
            return CameraMode.ModeSpaceCraft;
        }

        /// <summary>
        /// Angles are in degrees and are applied in the order x, y, z, about the player's current
        /// right, up and look axes respectively. With no attached player nothing changes.
        /// </summary>
        override public void Rotate(float x, float y, float z)
        {
            if (player == null)
                return;

            Matrix matRot = Matrix.Identity;

            if (x != 0)
            {
                matRot = Matrix.CreateFromAxisAngle(player.RightVector, MathHelper.ToRadians(x));
                vecLook = Vector3.TransformNormal(vecLook, matRot);
                vecUp = Vector3.TransformNormal(vecUp, matRot);

                // Moving into player-relative coordinates before rotating, and back afterwards,
                // makes the camera orbit the player instead of turning in place.
                vecPos -= player.Position;
                vecPos = Vector3.Transform(vecPos, matRot);
                vecPos += player.Position;
            }

            if (y != 0)
            {
                matRot = Matrix.CreateFromAxisAngle(player.UpVector, MathHelper.ToRadians(y));
                vecLook = Vector3.Transform(vecLook, matRot);
                vecRight = Vector3.Transform(vecRight, matRot);

                vecPos -= player.Position;
                vecPos = Vector3.Transform(vecPos, matRot);
                vecPos += player.Position;
            }

            if (z != 0)
            {
                matRot = Matrix.CreateFromAxisAngle(player.LookVector, MathHelper.ToRadians(z));
                vecUp = Vector3.Transform(vecUp, matRot);
                vecRight = Vector3.Transform(vecRight, matRot);

                vecPos -= player.Position;
                vecPos = Vector3.Transform(vecPos, matRot);
                vecPos += player.Position;
            }

            viewDirty = true;
            frustumDirty = true;
        }

        /// <summary>
        /// Copies the pose, lens, viewport and bounding volume from another camera but keeps this
        /// camera's own player. A null argument leaves everything unchanged.
        /// </summary>
        override public void SetCameraDetails(VCamera camera)
        {
            if ((camera == null))
                return;

            vecPos = camera.Position;
            vecRight = camera.RightVector;
            vecLook = camera.LookVector;
            vecUp = camera.UpVector;

            fov = camera.FOV;
            nearClip = camera.NearClip;
            farClip = camera.FarClip;
            viewport = camera.ViewPort;
            volume = camera.VolumeInfo;

            viewDirty = true;
            projDirty = true;
            frustumDirty = true;
        }
    }
}
