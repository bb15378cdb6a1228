/*
 * Pairs a mesh with its world transform. Both constructors start from the identity matrix, and the
 * default one leaves the mesh null.
 */
using Microsoft.Xna.Framework;

namespace ShadowMap.ZenroDor
{
    class VObject
    {
        public Matrix worldMatrix;
        public VMesh mesh;

        public VObject()
        {
            worldMatrix = Matrix.Identity;
            mesh = null;
        }

        public VObject(VMesh _mesh)
        {
            worldMatrix = Matrix.Identity;
            mesh = _mesh;
        }
    }
}
