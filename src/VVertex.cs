/*
 * Holds the terrain vertex: a position, a normal and two texture coordinate sets. The memory
 * layout is described by VertexElements and SizeInBytes. The field order must match the element
 * offsets, 0, 12, 24 and 32 bytes, and the 40-byte total is used as the stride when VTerrain binds
 * its vertex buffers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.ZenroDor
{
    public struct VVertex
    {
        public VVertex(Vector3 _position, Vector3 _normal, Vector2 _texCoord0, Vector2 _texCoord1)
        {
            Position = _position;
            Normal = _normal;
            TexCoord0 = _texCoord0;
            TexCoord1 = _texCoord1;
        }

        public static bool operator !=(VVertex left, VVertex right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Compares all four fields exactly. The hash below XORs the same fields, so vertices that
        /// compare equal get the same hash.
        /// </summary>
        public static bool operator ==(VVertex left, VVertex right)
        {
            return left.Position.Equals(right.Position) && left.Normal.Equals(right.Normal) &&
                left.TexCoord0.Equals(right.TexCoord0) && left.TexCoord1.Equals(right.TexCoord1);
        }

        public override bool Equals(object obj)
        {
            return this == (VVertex)obj;
        }

        public override int GetHashCode()
        {
            return Position.GetHashCode() ^ Normal.GetHashCode() ^ TexCoord0.GetHashCode() ^ TexCoord1.GetHashCode();
        }

        public static readonly int SizeInBytes = Vector3.SizeInBytes * 2 + Vector2.SizeInBytes * 2;
        public static readonly VertexElement[] VertexElements =
        {
             new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
             new VertexElement(0, Vector3.SizeInBytes, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
             new VertexElement(0, Vector3.SizeInBytes * 2, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
             new VertexElement(0, Vector3.SizeInBytes * 2 + Vector2.SizeInBytes, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
        };

        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TexCoord0;
        public Vector2 TexCoord1;
    };
}
