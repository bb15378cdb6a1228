/*
 * Copies another camera's position, axes, projection settings, viewport and volume, then lets the
 * view be turned about the player's own axes as a first-person camera. If the source camera is in
 * spacecraft mode, the copied axes are levelled against world up so the view starts horizontal.
 * Both methods only mark the cached view and frustum stale (the copy also marks projection),
 * leaving the rebuild to later use.
 */
using System;
using Xclna.Xna.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.ZenroDor{
    class VCam1stPerson : VCamera{
          public VCam1stPerson(VCamera camera){
            SetCameraDetails(camera);
          }

          public override CameraMode GetCameraMode(){
            return CameraMode.ModeFps;
          }

          /// <summary>
          /// Angles are in degrees and are applied in the order x about the player's right axis, y
          /// about its up axis, then z about its look axis, so the result depends on that order.
          /// The player's axes are used rather than the camera's own, and nothing changes while
          /// there is no player.
          /// </summary>
          public override void Rotate(float x,float y,float z){

            if(player == null)
              return;
            Matrix matrix;
			if (x != 0.0f){
				matrix = Matrix.CreateFromAxisAngle(player.RightVector, MathHelper.ToRadians(x));
				vecLook = Vector3.TransformNormal(vecLook, matrix);
				vecUp = Vector3.TransformNormal(vecUp, matrix);
				vecRight = Vector3.TransformNormal(vecRight, matrix);
			}
			if (y != 0.0f){
				matrix = Matrix.CreateFromAxisAngle(player.UpVector, MathHelper.ToRadians(y));
				vecLook = Vector3.TransformNormal(vecLook, matrix);
				vecUp = Vector3.TransformNormal(vecUp, matrix);
				vecRight = Vector3.TransformNormal(vecRight, matrix);
			}
			if (z != 0.0f){
				matrix = Matrix.CreateFromAxisAngle(player.LookVector, MathHelper.ToRadians(z));
				vecLook = Vector3.TransformNormal(vecLook, matrix);
				vecUp = Vector3.TransformNormal(vecUp, matrix);
				vecRight = Vector3.TransformNormal(vecRight, matrix);
			}			
			viewDirty = true;
			frustumDirty = true;                
          }

          public override void SetCameraDetails(VCamera camera){

          if(camera == null)
            return;
            vecPos = camera.Position;
            vecRight=camera.RightVector;
            vecLook=camera.LookVector;
            vecUp=camera.UpVector;
		    fov = camera.FOV;
		    nearClip = camera.NearClip;
		    farClip = camera.FarClip;
		    viewport = camera.ViewPort;
            volume = camera.VolumeInfo;

            // Dropping the Y parts and renormalising keeps only the horizontal heading, e.g. a
            // look of (0.6, 0.8, 0) becomes (0.6, 0, 0) and then (1, 0, 0).
            if(camera.GetCameraMode() == CameraMode.ModeSpaceCraft){
              vecUp=new Vector3(0f,1f,0f);
              vecRight.Y = 0f;
              vecLook.Y = 0f;
              vecRight.Normalize();
              vecLook.Normalize();
            }

            viewDirty=true;
            // Field of view, clip planes and viewport may have changed, so the projection and the
            // frustum planes are rebuilt as well.
            projDirty=true;
            frustumDirty=true;

          }
    }
}
