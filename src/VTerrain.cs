/*
 * Builds terrain from a height texture, keeping one byte per texel as height. The grid is split
 * into blocks of 16 by 16 quads, and each block gets a vertex buffer and an index buffer drawn as
 * a single triangle strip. LoadHeightMap needs a device from SetDevice, then sets the scale and
 * allocates the blocks before BuildMeshes fills them. GetHeight samples the surface at a world
 * position. The static UpdatePlayer and UpdateCamera callbacks use it to keep a VPlayer and its
 * third-person camera above the ground.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Diagnostics;



namespace ShadowMap.ZenroDor
{
    class VHeightMap
    {
        public VHeightMap()
        {
            Data = null;
            Width = 0;
            Height = 0;
        }

        public VHeightMap(ContentManager content, string assetName)
        {
            LoadHeightMap(content, assetName);
        }
        /// <summary>
        /// Keeps the first byte of each four-byte texel, so every height is in the range 0 to 255.
        /// </summary>
        public void LoadHeightMap(ContentManager content, string assetName)
        {
            Texture2D heightMap;
            heightMap = content.Load<Texture2D>(assetName);

            Width = heightMap.Width;
            Height = heightMap.Height;

            Data = new byte[Width * Height];
            byte[] rgbData = new byte[Width * Height * 4];

            heightMap.GetData(rgbData);

            for (int i = 0; i < Data.Length; ++i)
            {
                Data[i] = rgbData[i * 4];
            }

            rgbData = null;
        }

        public byte[] Data;
        public int Height;
        public int Width;
    }

    class VTerrain
    {
        public VTerrain()
        {
            device = null;
            heightMap = null;
            mesh = null;

            vecScale = new Vector3(1, 1, 1);
        }

        public void SetDevice(GraphicsDevice _device, bool _hardwareTnL)
        {
            if (_device == null)
                return;

            device = _device;
            hardwareTnL = _hardwareTnL;
        }

        /// <summary>
        /// Fails if meshes already exist or no device has been set.
        /// </summary>
        public bool LoadHeightMap(ContentManager content)
        {
            if (mesh != null)
                return false;

            if (device == null)
                return false;

            heightMap = new VHeightMap(content, @"resources\textures\heightmap");

            // The division is done in integers before converting to float. A 257-wide map gives
            // 512 / 256 = 2, a 513-wide map gives 1, and a 300-wide map gives 512 / 299 = 1.
            vecScale.X = 1.0f * (512 / (heightMap.Width - 1));
            // The largest height byte, 255, becomes 38.25 world units.
            vecScale.Y = 0.15f;
            vecScale.Z = 1.0f * (512 / (heightMap.Height - 1));

            // There is one block per 16 by 16 quads. A 257 by 257 map gives 16 × 16 = 256 blocks.
            if (AddMesh((uint)(((heightMap.Width - 1) / QuadsWide) * ((heightMap.Height - 1) / QuadsHigh))) < 0)
                return false;

            return BuildMeshes();
        }

        /// <summary>
        /// Returns 0 outside the grid. Inside, it picks the triangle of the quad that holds the
        /// point, which depends on the diagonal chosen by reverseQuad. The fourth corner is rebuilt
        /// as a parallelogram from the other three, so the bilinear blend below gives the height on
        /// that triangle's plane.
        /// </summary>
        public float GetHeight(float x, float z, bool reverseQuad)
        {
            x /= vecScale.X;
            z /= vecScale.Z;

            if (x < 0.0f || z < 0.0f || x >= heightMap.Width - 1 || z >= heightMap.Height - 1)
                return 0.0f;

            float height1, height2, height3, height4;

            int nTileX = (int)x;
            int nTileZ = (int)z;

            float partialX = x - nTileX;
            float partialZ = z - nTileZ;

            // Corners 1 to 4 are (x,z), (x+1,z), (x,z+1) and (x+1,z+1). The reversed quad splits
            // along the 1–4 diagonal, and the normal one along the 2–3 diagonal.
            if (reverseQuad == true)
            {
                height1 = heightMap.Data[nTileX + (nTileZ * heightMap.Width)] * vecScale.Y;
                height4 = heightMap.Data[(nTileX + 1) + ((nTileZ + 1) * heightMap.Width)] * vecScale.Y;

                if (partialX < partialZ)
                {
                    height3 = heightMap.Data[nTileX + (nTileZ+1) * heightMap.Width] * vecScale.Y;
                    height2 = height1 + (height4 - height3);
                }
                else
                {
                    height2 = heightMap.Data[(nTileX + 1) + (nTileZ * heightMap.Width)] * vecScale.Y;
                    height3 = height1 + (height4 - height2);
                }
            }
            else
            {
                height2 = heightMap.Data[(nTileX + 1) + (nTileZ * heightMap.Width)] * vecScale.Y;
                height3 = heightMap.Data[nTileX + (nTileZ + 1) * heightMap.Width] * vecScale.Y;

                // Example: heights 0, 10 and 20 at corners 1, 2 and 3, with partialX and partialZ
                // both 0.2. Corner 4 becomes 30, h1 = 2, h2 = 22, and the result is 6, which
                // equals 0 + 10×0.2 + 20×0.2.
                if (partialX < 1.0f - partialZ)
                {
                    height1 = heightMap.Data[nTileX + (nTileZ * heightMap.Width)] * vecScale.Y;
                    height4 = height3 + (height2 - height1);
                }
                else
                {
                    height4 = heightMap.Data[(nTileX + 1) + ((nTileZ + 1) * heightMap.Width)] * vecScale.Y;
                    height1 = height2 + (height3 - height4);
                }
            }

            float h1 = height1 + (height2 - height1) * partialX;
            float h2 = height3 + (height4 - height3) * partialX;
            return h1 + (h2 - h1) * partialZ;
        }

        /// <summary>
        /// Every block shares one vertex count and one primitive count, because all blocks have the
        /// same size.
        /// </summary>
        public void Render()
        {
            if (device == null)
                return;

            for (uint i = 0; i < (uint)mesh.Length; i++)
            {
                device.Vertices[0].SetSource(mesh[i].vertexBuffer, 0, VVertex.SizeInBytes);
                device.Indices = mesh[i].indexBuffer;
                device.DrawIndexedPrimitives(PrimitiveType.TriangleStrip, 0, 0, BlockWidth * BlockHeight, 0, (int)primitiveCount);
            }
        }

        public void Release()
        {
            heightMap = null;
            mesh = null;
            device = null;
        }

        /// <summary>
        /// Grows the mesh array by count fresh VMesh objects and keeps the existing ones. It
        /// returns the index of the first new slot, since start was advanced count times.
        /// </summary>
        private int AddMesh(uint count)
        {
            uint start = (uint)(mesh == null ? 0 : mesh.Length);
            VMesh[] dest = new VMesh[start + count];
            System.Array.Clear(dest, 0, (int)(start + count));

            if (mesh != null)
            {
                System.Array.Copy(mesh, dest, mesh.Length);
                mesh = null;
            }

            mesh = dest;

            for (uint i = 0; i < count; ++i)
                mesh[start++] = new VMesh();

            return (int)(start - count);
        }





        /// <summary>
        /// Neighbouring blocks share their edge row and column: each block starts every 16 vertices
        /// but is 17 wide, so the blocks join without gaps.
        /// </summary>
        private bool BuildMeshes()
        {
            int numBlocksWide = (heightMap.Width - 1) / QuadsWide;
            int numBlocksHigh = (heightMap.Height - 1) / QuadsHigh;

            //
            // build mesh blocks
            //

            uint nVertexCount = BlockWidth * BlockHeight;
            // Each of the 16 rows gives 16 pairs plus one turning index, 33 in all. One closing
            // index is added after them, so a block has 529 indices and 527 strip primitives.
            uint nIndexCount = (BlockWidth * 2 - 1) * QuadsHigh + 1;
            primitiveCount = nIndexCount - 2;
            int nVertex, i;
            uint x, z;

            for (uint yBlock = 0; yBlock < numBlocksHigh; ++yBlock)
            {
                for (uint xBlock = 0; xBlock < numBlocksWide; ++xBlock)
                {
                    VMesh currentMesh = mesh[yBlock * numBlocksWide + xBlock];

                    if (currentMesh.AddVertex(nVertexCount) < 0 ||
                        currentMesh.AddIndex(nIndexCount) < 0)                    
                        return false;

                    nVertex = 0;
                    uint xStart = xBlock * QuadsWide;
                    uint zStart = yBlock * QuadsHigh;

                    for (z = zStart; z < zStart + BlockHeight; ++z)
                    {
                        for (x = xStart; x < xStart + BlockWidth; ++x)
                        {
                            Vector3 position = new Vector3(x * vecScale.X, heightMap.Data[z * heightMap.Width + x] * vecScale.Y, z * vecScale.Z);
                            // The normal is the average of four samples around the vertex. Samples
                            // past the last row or column come back as straight up.
                            Vector3 normal = (GetHeightMapNormal(x, z) + GetHeightMapNormal(x + 1, z) + GetHeightMapNormal(x + 1, z + 1) + GetHeightMapNormal(x, z + 1)) / 4.0f;
                            Vector2 texCoord0 = new Vector2((float)x / heightMap.Width, (float)z / heightMap.Height);
                            // The first set of texture coordinates spans the whole map once. The
                            // second repeats every 6 grid cells.
                            Vector2 texCoord1 = new Vector2(x / 6.0f, z / 6.0f);

                            currentMesh.vertex[nVertex++] = new VVertex(position, normal, texCoord0, texCoord1);
                        }
                    }
                    Trace.Assert(nVertex == nVertexCount);

                    ushort nStart = 0;

                    nVertex = 0;
                    // Even rows run left to right and odd rows right to left, so one strip snakes
                    // through the block with no restart. In row 0, nStart goes 0 to 16 and then
                    // jumps to 33, the right end of row 1. Row 1 walks back to 17 and then jumps
                    // to 34.
                    for (i = 0; i < QuadsHigh; ++i)
                    {
                        if ((i % 2) != 0)
                        {
                            for (x = 0; x < BlockWidth; ++x)
                            {
                                currentMesh.index[nVertex++] = nStart;
                                if (x < QuadsWide)
                                {
                                    currentMesh.index[nVertex++] = (ushort)(nStart + BlockWidth);
                                    --nStart;
                                }
                            }
                        }
                        else
                        {
                            for (x = 0; x < BlockWidth; ++x)
                            {
                                currentMesh.index[nVertex++] = nStart;
                                if (x < QuadsWide)
                                {
                                    currentMesh.index[nVertex++] = (ushort)(nStart + BlockWidth);
                                    ++nStart;
                                }
                            }
                        }

                        nStart += BlockWidth;
                    }

                    // After the last row, nStart is 272, the left vertex of the bottom row, which
                    // closes the final triangle.
                    currentMesh.index[nVertex++] = nStart;
                    Trace.Assert(nVertex == nIndexCount);

                    // create geom
                    if (currentMesh.BuildBuffers(device, hardwareTnL, true) == false)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the raw byte without the height scale.
        /// </summary>
        public float GetHeightData(uint vx, uint vz)
        {
            uint index = vz * (uint)heightMap.Width + vx;
            return heightMap.Data[index];
        }

        /// <summary>
        /// Uses a forward difference, or a backward one on the last row or column. On flat ground
        /// the tangents are (sx,0,0) and (0,0,sz), and their cross product in this order is (0,
        /// sx·sz, 0), which points up.
        /// </summary>
        public Vector3 GetHeightMapNormal(uint x, uint z)
        {
            if (x < 0 || x >= heightMap.Width ||
                z < 0 || z >= heightMap.Height)
            {
                return Vector3.Up;
            }

            int index = (int)(z * heightMap.Width + x);
            int deltaX = (x < heightMap.Width - 1) ? 1 : -1;
            int deltaZ = (z < heightMap.Height - 1) ? 1 : -1;

            // compute the cross product of tangent vectors
            float height1 = heightMap.Data[index] * vecScale.Y;
            float height2 = heightMap.Data[index + deltaX] * vecScale.Y;
            float height3 = heightMap.Data[index + deltaZ * heightMap.Width] * vecScale.Y;

            Vector3 tangentX = new Vector3(vecScale.X, height2 - height1, 0.0f);
            Vector3 tangentZ = new Vector3(0.0f, height3 - height1, vecScale.Z);

            Vector3 normal = Vector3.Cross(tangentZ, tangentX);
            normal.Normalize();

            return normal;
        }

        public Vector3 Scale
        {
            get
            {
                return vecScale;
            }
        }

        /// <summary>
        /// context must be the VTerrain. A player below the surface is set onto it with zero
        /// vertical speed. The setter moves the camera along with the player, and a player above
        /// the surface is left alone.
        /// </summary>
        public static void UpdatePlayer(Object context, VPlayer player, float timeScale)
        {
            if (context == null || player == null)
                return;

            Vector3 playerPosition = player.Position;
            Vector3 playerVelocity = player.Velocity;

            bool isReverseQuad = false;

            // Odd tile rows use the reversed diagonal when sampling the height.
            int tileZ = (int)(playerPosition.Z / ((VTerrain)context).vecScale.Z);
            if ((tileZ % 2) != 0)
                isReverseQuad = true;
            else
                isReverseQuad = false;

            float playerHeight = ((VTerrain)context).GetHeight(playerPosition.X, playerPosition.Z, isReverseQuad);

            if (playerPosition.Y < playerHeight)
            {
                playerVelocity.Y = 0.0f;
                playerPosition.Y = playerHeight;
                player.Velocity = playerVelocity;
                player.Position = playerPosition;
            }
        }

        /// <summary>
        /// A single stored delegate that callers can pass to both AddPlayerCallback and
        /// RemovePlayerCallback.
        /// </summary>
        public static readonly UpdatePlayer UpdatePlayerCallback = new UpdatePlayer(UpdatePlayer);

        /// <summary>
        /// Only works on third-person cameras; this makes the later cast to VCam3rdPerson valid. It
        /// keeps the camera at least -Min.Y above the ground, for example 2 units when Min.Y is -2,
        /// and then aims it at the player.
        /// </summary>
        public static void UpdateCamera(Object context, VCamera camera, float timeScale)
        {
            if (context == null || camera == null)
                return;

            if (camera.GetCameraMode() != VCamera.CameraMode.ModeThirdPerson)
                return;

            BoundingBox box = camera.VolumeInfo;
            Vector3 cameraPosition = camera.Position;
            bool isReverseQuad = false;
            uint tileZ = (uint)(cameraPosition.Z / ((VTerrain)context).vecScale.Z);
            if ((tileZ % 2) != 0)
                isReverseQuad = true;
            else
                isReverseQuad = false;
            
            float cameraHeight = ((VTerrain)context).GetHeight(cameraPosition.X, cameraPosition.Z, isReverseQuad) - box.Min.Y;

            if (cameraPosition.Y < cameraHeight)
            {
                cameraPosition.Y = cameraHeight;
                camera.SetPosition(cameraPosition);
            }

            // update lookto target position
            VPlayer player = camera.Player;
            if (player == null)
                return;

            ((VCam3rdPerson)camera).SetLookAt(player.Position);
        }

        /// <summary>
        /// Like UpdatePlayerCallback, a single delegate to register and remove with
        /// AddCameraCallback and RemoveCameraCallback.
        /// </summary>
        public static readonly UpdateCamera UpdateCameraCallback = new UpdateCamera(UpdateCamera);




        /// <summary>
        /// A block is 16 quads across, so it needs 17 vertices across.
        /// </summary>
        private const ushort BlockWidth = 17;
        private const ushort BlockHeight = 17;
        private const ushort QuadsWide = 16;
        private const ushort QuadsHigh = 16;

        private Vector3 vecScale;

        private VHeightMap heightMap;
        private VMesh[] mesh;
        private GraphicsDevice device;
        private bool hardwareTnL;
        /// <summary>
        /// Set by BuildMeshes and used by Render for every block.
        /// </summary>
        private uint primitiveCount;
    };
}
