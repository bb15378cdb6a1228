/*
 * Holds a mesh as growable CPU arrays of vertices and 16-bit indices, and copies them into GPU
 * vertex and index buffers on request. Callers fill the public arrays after AddVertex or AddIndex
 * reserve space. BuildBuffers must run after the arrays are complete.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.ZenroDor
{
    class VMesh
    {
        public VVertex[] vertex;
        public UInt16[] index;
        public VertexBuffer vertexBuffer;
        public IndexBuffer indexBuffer;

        public VMesh()
        {
            vertex = null;
            index = null;
            vertexBuffer = null;
            indexBuffer = null;
        }

        /// <summary>
        /// A zero count leaves the matching array null rather than empty.
        /// </summary>
        public VMesh(uint vertexCount, uint indexCount)
        {
            vertex = null;
            index = null;
            vertexBuffer = null;
            indexBuffer = null;

            if (vertexCount > 0)
            {
                AddVertex(vertexCount);
            }

            if (indexCount > 0)
            {
                AddIndex(indexCount);
            }
        }

        /// <summary>
        /// Grows the array by count, keeps the existing entries, and returns the index of the first
        /// new slot. For example, 10 existing vertices plus 4 gives a length of 14 and returns 10.
        /// Each call allocates a new array, so references taken earlier no longer point at vertex.
        /// </summary>
        public int AddVertex(uint count)
        {
            VVertex[] copy;
            if (vertex != null)
            {
                copy = new VVertex[vertex.Length + count];
                vertex.CopyTo(copy, 0);
            }
            else
            {
                copy = new VVertex[count];
            }

            vertex = copy;
            return vertex.Length - (int)count;
        }
        
        /// <summary>
        /// Follows the same growth rule as AddVertex. Indices are UInt16, so they can address at
        /// most 65,536 vertices.
        /// </summary>
        public int AddIndex(uint count)
        {
            UInt16[] copy;
            if (index != null)
            {
                copy = new UInt16[index.Length + count];
                index.CopyTo(copy, 0);
            }
            else
            {
                copy = new UInt16[count];
            }

            index = copy;
            return index.Length - (int)count;
        }

        /// <summary>
        /// Both arrays must be non-null. Buffers are write-only, with software vertex processing
        /// added when hardwareTnL is false. Each buffer's size is its element count times its
        /// element size, which is two bytes per index.
        /// </summary>
        public bool BuildBuffers(GraphicsDevice device, bool hardwareTnL, bool releaseOriginals)
        {
            //vertex buffer
            ResourceUsage usage = ResourceUsage.WriteOnly;
            if (hardwareTnL == false)
            {
                usage |= ResourceUsage.SoftwareProcessing;
            }
            vertexBuffer = null;
            indexBuffer = null;

            vertexBuffer = new VertexBuffer(device, vertex.Length * VVertex.SizeInBytes, usage, ResourceManagementMode.Automatic);
            vertexBuffer.SetData(vertex);

            indexBuffer = new IndexBuffer(device, index.Length * sizeof(UInt16), usage, ResourceManagementMode.Automatic, IndexElementSize.SixteenBits);
            indexBuffer.SetData(index);

            return true;
        }
    }
}
