/*
 * Describes a light as a perspective viewer: a position, three direction vectors, a projection
 * defined by field of view, aspect ratio and clip planes, plus power and radius values. View and
 * Projection are built lazily. Any setter or Modify method that touches the pose raises viewDirty,
 * and any that touches the lens raises projDirty, so each matrix is rebuilt only on its next read
 * after a change. Power and radius feed neither matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.ZenroDor
{
    class VLight
    {
        private float fov;
        private float aspectRatio;
        private float nearPlane;
        private float farPlane;

        /// <summary>
        /// lightPos3 mirrors X, Y and Z of lightPos with W dropped, and the view matrix uses
        /// lightPos3. Every write to lightPos therefore also refreshes lightPos3.
        /// </summary>
        private Vector4 lightPos;
        private Vector3 lightPos3;
        private Vector3 rightVector;
        private Vector3 upVector;
        private Vector3 lookVector;

        private float lightPower;
        private float lightRadius;

        private Matrix view;
        private Matrix proj;

        private bool viewDirty;
        private bool projDirty;

        /// <summary>
        /// Defaults: a 60 degree field of view, 4:3 aspect, clip range 1.01 to 5000, placed at the
        /// origin with an identity basis, power 1 and radius 50.
        /// </summary>
        public VLight()
        {
            fov = 60.0f;
            aspectRatio = 1.3333334f;
            nearPlane = 1.01f;
            farPlane = 5000.0f;

            lightPos = Vector4.Zero;
            lightPos3 = Vector3.Zero;

            rightVector = Vector3.UnitX;
            upVector = Vector3.UnitY;
            lookVector = Vector3.UnitZ;

            lightPower = 1.0f;
            lightRadius = 50.0f;

            view = Matrix.Identity;
            proj = Matrix.Identity;

            viewDirty = true;
            projDirty = true;
        }

        /// <summary>
        /// The field of view is in degrees. Both caches start dirty, so the first read of View or
        /// Projection builds them from these values.
        /// </summary>
        public VLight(float _fov, float _aspectRatio, float _nearPlane, float _farPlane, 
            Vector4 _lightPos, 
            Vector3 _rightVector, Vector3 _upVector, Vector3 _lookVector,
            float _lightPower, float _lightRadius)
        {
            fov = _fov;
            aspectRatio = _aspectRatio;
            nearPlane = _nearPlane;
            farPlane = _farPlane;

            lightPos = _lightPos;
            lightPos3.X = lightPos.X;
            lightPos3.Y = lightPos.Y;
            lightPos3.Z = lightPos.Z;
            
            rightVector = _rightVector;
            upVector = _upVector;
            lookVector = _lookVector;

            lightPower = _lightPower;
            lightRadius = _lightRadius;

            view = Matrix.Identity;
            proj = Matrix.Identity;

            viewDirty = true;
            projDirty = true;
        }

        /// <summary>
        /// Replaces all four lens values at once and marks only the projection for rebuild.
        /// </summary>
        public void ModifyLightProjection(float _fov, float _aspectRatio, float _nearPlane, float _farPlane)
        {
            fov = _fov;
            aspectRatio = _aspectRatio;
            nearPlane = _nearPlane;
            farPlane = _farPlane;

            projDirty = true;
        }

        public void ModifyLightView(Vector4 _lightPos, Vector3 _rightVector, Vector3 _upVector, Vector3 _lookVector)
        {
            lightPos = _lightPos;
            lightPos3.X = lightPos.X;
            lightPos3.Y = lightPos.Y;
            lightPos3.Z = lightPos.Z;

            rightVector = _rightVector;
            upVector = _upVector;
            lookVector = _lookVector;

            viewDirty = true;
        }

        /// <summary>
        /// Power and radius are part of neither matrix, so no dirty flag is raised.
        /// </summary>
        public void ModifyLightProperty(float _lightPower, float _lightRadius)
        {
            lightPower = _lightPower;
            lightRadius = _lightRadius;
        }

        public float FOV
        {
            get 
            {
                return fov;
            }
            set 
            {
                fov = value;
                projDirty = true;
            }
        }

        public float AspectRatio
        {
            get
            {
                return aspectRatio;
            }
            set
            {
                aspectRatio = value;
                projDirty = true;
            }
        }

        public float NearPlane
        {
            get
            {
                return nearPlane;
            }
            set
            {
                nearPlane = value;
                projDirty = true;
            }
        }

        public float FarPlane
        {
            get
            {
                return farPlane;
            }
            set
            {
                farPlane = value;
                projDirty = true;
            }
        }
        
        public Vector4 LightPos
        {
            get
            {
                return lightPos;
            }
            set 
            {
                lightPos = value;
                lightPos3.X = lightPos.X;
                lightPos3.Y = lightPos.Y;
                lightPos3.Z = lightPos.Z;
                viewDirty = true;
            }
        }

        public Vector3 LightPos3
        {
            get
            {
                return lightPos3;
            }
        }

        public Vector3 RightVector
        {
            get
            {
                return rightVector;
            }
            set 
            {
                rightVector = value;
                viewDirty = true;
            }
        }

        public Vector3 UpVector
        {
            get
            {
                return upVector;
            }
            set
            {
                upVector = value;
                viewDirty = true;
            }
        }

        public Vector3 LookVector
        {
            get
            {
                return lookVector;
            }
            set
            {
                lookVector = value;
                viewDirty = true;
            }
        }

        public float LightPower
        {
            get
            {
                return lightPower;
            }
            set
            {
                lightPower = value;
            }
        }

        public float LightRadius
        {
            get
            {
                return lightRadius;
            }
            set
            {
                lightRadius = value;
            }
        }

        /// <summary>
        /// Looks from lightPos3 toward lightPos3 + lookVector, so the light faces along
        /// +lookVector, the opposite of VCamera's convention. upVector is used as given and
        /// rightVector is not read here. The up vector must not be parallel to the look vector, or
        /// CreateLookAt cannot form a valid basis.
        /// </summary>
        public Matrix View
        {
            get
            {
                if (viewDirty)
                {
                    view = Matrix.CreateLookAt(lightPos3, lightPos3 + lookVector, upVector);
                    viewDirty = false;
                }

                return view;
            }
        }

        /// <summary>
        /// Converts the field of view to radians; with the defaults this is 60 degrees, 4:3 aspect
        /// and a clip range of 1.01 to 5000.
        /// </summary>
        public Matrix Projection
        {
            get
            {
                if (projDirty)
                {
                    proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fov), aspectRatio, nearPlane, farPlane);
                    projDirty = false;
                }

                return proj;
            }
        }

    }
}
