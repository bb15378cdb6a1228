// Stand-in for the XNA Framework 1.0 renderer (Microsoft.Xna.Framework.Graphics), which these
// machines can't have. A plain stand-in: the device keeps the state it is given and rasterises
// nothing; its back buffer is a System.Drawing bitmap that Clear fills and the window shows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat { Color, Vector4, HalfVector4 }
    public enum DepthFormat { Depth24Stencil8 }
    public enum MultiSampleType { None }
    public enum CreateOptions { HardwareVertexProcessing }
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum FillMode { Solid }
    public enum Blend { SourceAlpha, InverseSourceAlpha }
    public enum PrimitiveType { LineList, TriangleList, TriangleStrip, TriangleFan }
    [Flags]
    public enum ResourceUsage { None = 0, WriteOnly = 8, SoftwareProcessing = 16 }
    public enum ResourceManagementMode { Automatic }
    public enum IndexElementSize { SixteenBits }
    public enum VertexElementFormat { Vector2, Vector3, Color }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Normal, TextureCoordinate, Color }
    public enum SpriteBlendMode { AlphaBlend }
    public enum SpriteSortMode { Immediate }
    public enum SaveStateMode { SaveState }

    /// <summary>
    /// Packed as in XNA's SurfaceFormat.Color: bytes B, G, R, A from the lowest up.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Color
    {
        private uint packedValue;

        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }

        public Color(Vector4 vector)
            : this(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), ToByte(vector.W)) { }

        private Color(byte r, byte g, byte b, byte a)
        {
            packedValue = (uint)(b | (g << 8) | (r << 16) | (a << 24));
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Max(0.0f, Math.Min(1.0f, value)) * 255.0f);
        }

        public byte B { get { return (byte)packedValue; } }
        public byte G { get { return (byte)(packedValue >> 8); } }
        public byte R { get { return (byte)(packedValue >> 16); } }
        public byte A { get { return (byte)(packedValue >> 24); } }

        public Vector4 ToVector4()
        {
            return new Vector4(R / 255.0f, G / 255.0f, B / 255.0f, A / 255.0f);
        }

        internal System.Drawing.Color ToDrawing()
        {
            return System.Drawing.Color.FromArgb(A, R, G, B);
        }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
    }

    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public float MinDepth;
        public float MaxDepth;
    }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    /// <summary>
    /// Copies arrays of plain structs to and from the raw bytes that buffers and textures keep.
    /// </summary>
    static class RawData
    {
        public static byte[] From<T>(T[] data) where T : struct
        {
            return Into(data, new byte[Marshal.SizeOf(typeof(T)) * data.Length]);
        }

        /// <summary>Copies as much of data as the bytes hold, and returns them.</summary>
        public static byte[] Into<T>(T[] data, byte[] bytes) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, Math.Min(bytes.Length, Marshal.SizeOf(typeof(T)) * data.Length)); }
            finally { handle.Free(); }
            return bytes;
        }

        public static void To<T>(byte[] bytes, T[] data) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { Marshal.Copy(bytes, 0, handle.AddrOfPinnedObject(), Math.Min(bytes.Length, Marshal.SizeOf(typeof(T)) * data.Length)); }
            finally { handle.Free(); }
        }
    }

    /// <summary>
    /// Every property here starts at its C# default: depth off, CullMode.None and SourceAlpha for
    /// both blends. XNA starts a device with depth testing and writing on and with
    /// counter-clockwise culling.
    /// </summary>
    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public FillMode FillMode { get; set; }
        public CullMode CullMode { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
    }

    public class GraphicsDeviceCreationParameters
    {
        internal GraphicsDeviceCreationParameters(CreateOptions options) { CreationOptions = options; }
        public CreateOptions CreationOptions { get; private set; }
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vertexBuffer;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public class VertexStreamCollection
    {
        private readonly VertexStream[] streams = { new VertexStream(), new VertexStream() };
        public VertexStream this[int index] { get { return streams[index]; } }
    }

    public class GraphicsDevice : IDisposable
    {
        private RenderTarget2D renderTarget;

        internal GraphicsDevice(int width, int height)
        {
            RenderState = new RenderState();
            Vertices = new VertexStreamCollection();
            CreationParameters = new GraphicsDeviceCreationParameters(CreateOptions.HardwareVertexProcessing);
            ResetBackBuffer(width, height);
            DepthStencilBuffer = new DepthStencilBuffer(this, width, height, DepthFormat.Depth24Stencil8, MultiSampleType.None, 0);
        }

        /// <summary>What the window shows; drawn on only while no render target is set.</summary>
        internal Bitmap BackBuffer { get; private set; }

        internal void ResetBackBuffer(int width, int height)
        {
            if (BackBuffer != null)
                BackBuffer.Dispose();
            BackBuffer = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Viewport = new Viewport { Width = width, Height = height, MaxDepth = 1 };
        }

        public RenderState RenderState { get; private set; }
        public Viewport Viewport { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public IndexBuffer Indices { get; set; }
        public VertexStreamCollection Vertices { get; private set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public GraphicsDeviceCreationParameters CreationParameters { get; private set; }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            if (renderTargetIndex == 0)
                this.renderTarget = renderTarget;
        }

        /// <summary>
        /// Nothing is copied here, so a render target's texture holds only what SetData put there.
        /// In XNA, resolving fills the texture with what was drawn.
        /// </summary>
        public void ResolveRenderTarget(int renderTargetIndex)
        {
        }

        public void Clear(Color color)
        {
            // While a render target is set, Clear does nothing here. XNA clears the render target
            // instead.
            if (renderTarget != null)
                return;
            using (System.Drawing.Graphics canvas = System.Drawing.Graphics.FromImage(BackBuffer))
                canvas.Clear(color.ToDrawing());
        }

        /// <summary>
        /// This method and DrawIndexedPrimitives draw nothing here. XNA rasterises the primitives
        /// into the current target.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void Dispose()
        {
            BackBuffer.Dispose();
        }
    }

    public class DepthStencilBuffer : IDisposable
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
        {
            Format = format;
            MultiSampleType = multiSampleType;
            MultiSampleQuality = multiSampleQuality;
        }

        public DepthFormat Format { get; private set; }
        public MultiSampleType MultiSampleType { get; private set; }
        public int MultiSampleQuality { get; private set; }
        public void Dispose() { }
    }

    public struct VertexElement
    {
        public VertexElement(int stream, int offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, int usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }

        public int Stream;
        public int Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public int UsageIndex;
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            Elements = (VertexElement[])elements.Clone();
        }

        public VertexElement[] Elements { get; private set; }

        public void Dispose() { }
    }

    /// <summary>Keeps the bytes it is given, for vertex and index buffers alike.</summary>
    public class GraphicsBuffer
    {
        internal GraphicsBuffer(int sizeInBytes, ResourceUsage usage)
        {
            SizeInBytes = sizeInBytes;
            ResourceUsage = usage;
        }

        public int SizeInBytes { get; private set; }
        public ResourceUsage ResourceUsage { get; private set; }
        internal byte[] Data { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            // The data is kept whole and is never checked against SizeInBytes here. XNA rejects
            // data larger than the buffer.
            Data = RawData.From(data);
        }

        public void Dispose()
        {
            Data = null;
        }
    }

    public class VertexBuffer : GraphicsBuffer
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, ResourceUsage usage,
            ResourceManagementMode resourceManagementMode) : base(sizeInBytes, usage) { }
    }

    public class IndexBuffer : GraphicsBuffer
    {
        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, ResourceUsage usage,
            ResourceManagementMode resourceManagementMode, IndexElementSize elementSize) : base(sizeInBytes, usage) { }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public static readonly int SizeInBytes = 16;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly int SizeInBytes = 24;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public static readonly int SizeInBytes = 20;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
    }

    public class Texture : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>
    /// Keeps its pixels as raw bytes in its format (Color: B, G, R, A), made on first use.
    /// </summary>
    public class Texture2D : Texture
    {
        private byte[] pixels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            ResourceUsage usage, SurfaceFormat format, ResourceManagementMode resourceManagementMode)
        {
            Width = width;
            Height = height;
            Format = format;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }

        private byte[] Pixels
        {
            get
            {
                int bytesPerPixel = Format == SurfaceFormat.Color ? 4 : Format == SurfaceFormat.HalfVector4 ? 8 : 16;
                return pixels ?? (pixels = new byte[Width * Height * bytesPerPixel]);
            }
        }

        public void SetData<T>(T[] data) where T : struct
        {
            // Data longer than the texture is cut off here, and shorter data leaves the rest of
            // the pixels as they were. XNA throws when the size of the data does not match the
            // texture.
            RawData.Into(data, Pixels);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            RawData.To(Pixels, data);
        }

        internal static Texture2D FromFile(GraphicsDevice graphicsDevice, string fileName)
        {
            using (Bitmap image = new Bitmap(fileName))
            {
                Texture2D texture = new Texture2D(graphicsDevice, image.Width, image.Height, 1,
                    ResourceUsage.None, SurfaceFormat.Color, ResourceManagementMode.Automatic);
                BitmapData bits = image.LockBits(new Rectangle(0, 0, image.Width, image.Height),
                    ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < image.Height; y++)
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, texture.Pixels, y * image.Width * 4, image.Width * 4);
                image.UnlockBits(bits);
                return texture;
            }
        }
    }

    public class RenderTarget2D
    {
        private readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D(graphicsDevice, width, height, numberLevels, ResourceUsage.None, format,
                ResourceManagementMode.Automatic);
        }

        public int Width { get { return texture.Width; } }
        public int Height { get { return texture.Height; } }

        public Texture2D GetTexture()
        {
            return texture;
        }
    }

    public class EffectPool
    {
    }

    public class EffectParameter
    {
        private object value;

        internal EffectParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void SetValue(bool value) { this.value = value; }
        public void SetValue(int value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(Vector4 value) { this.value = value; }
        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Texture value) { this.value = value; }

        public int GetValueInt32() { return (int)value; }
        public float GetValueSingle() { return (float)value; }
        public Matrix GetValueMatrix() { return (Matrix)value; }
        public Texture2D GetValueTexture2D() { return (Texture2D)value; }

        internal EffectParameter Clone()
        {
            return (EffectParameter)MemberwiseClone();
        }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(string name) { Name = name; Passes = new List<EffectPass>(); }
        public string Name { get; private set; }
        public List<EffectPass> Passes { get; private set; }
    }

    /// <summary>A list whose items can also be looked up by name; an unknown name gives null.</summary>
    public class NamedCollection<T> : ReadOnlyCollection<T>
    {
        private readonly Func<T, string> nameOf;

        internal NamedCollection(IList<T> items, Func<T, string> nameOf) : base(items) { this.nameOf = nameOf; }

        public T this[string name] { get { return this.FirstOrDefault(item => nameOf(item) == name); } }
    }

    /// <summary>
    /// Parameters and techniques as its .fx source declares them: a parameter for each top-level
    /// declaration, and each technique with its passes. No shader code runs.
    /// </summary>
    public class Effect : IDisposable
    {
        protected internal Effect(GraphicsDevice graphicsDevice, string source)
        {
            GraphicsDevice = graphicsDevice;
            List<EffectParameter> parameters = new List<EffectParameter>();
            List<EffectTechnique> techniques = new List<EffectTechnique>();
            int depth = 0;
            source = Regex.Replace(source, @"//.*|/\*[\s\S]*?\*/", "");
            foreach (Match m in Regex.Matches(source, @"[{}]|technique\s+(\w+)|pass\s+(\w+)|\w+\s+(\w+)\s*(?:=[^;]*)?;"))
            {
                if (m.Value == "{")
                    depth++;
                else if (m.Value == "}")
                    depth--;
                else if (m.Groups[1].Success)
                    techniques.Add(new EffectTechnique(m.Groups[1].Value));
                else if (m.Groups[2].Success)
                    techniques[techniques.Count - 1].Passes.Add(new EffectPass());
                else if (depth == 0)
                    parameters.Add(new EffectParameter(m.Groups[3].Value));
            }
            Parameters = new NamedCollection<EffectParameter>(parameters, p => p.Name);
            Techniques = new NamedCollection<EffectTechnique>(techniques, t => t.Name);
            CurrentTechnique = techniques.FirstOrDefault();
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public NamedCollection<EffectParameter> Parameters { get; private set; }
        public NamedCollection<EffectTechnique> Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }
        public void End() { }

        public Effect Clone(GraphicsDevice device)
        {
            // MemberwiseClone leaves the clone sharing Techniques and their Passes with this
            // effect, and only the parameters are copied. An XNA clone is a separate effect.
            Effect clone = (Effect)MemberwiseClone();
            clone.GraphicsDevice = device;
            clone.Parameters = new NamedCollection<EffectParameter>(Parameters.Select(p => p.Clone()).ToList(), p => p.Name);
            return clone;
        }

        public void Dispose() { }
    }

    public class BasicEffect : Effect
    {
        /// <summary>
        /// World, View, Projection and the other properties are plain fields here and do not appear
        /// in Parameters, which is empty. In XNA, BasicEffect's properties are backed by named
        /// effect parameters.
        /// </summary>
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
            : base(device, "technique BasicEffect { pass P0 { } }") { }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Texture2D Texture { get; set; }
        public bool TextureEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
    }

    public class ModelBone
    {
        internal ModelBone(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class ModelMeshPart
    {
        internal ModelMeshPart(Effect effect) { Effect = effect; }
        public Effect Effect { get; set; }
    }

    public class ModelMesh
    {
        internal ModelMesh(string name, IList<ModelMeshPart> parts)
        {
            Name = name;
            MeshParts = new ReadOnlyCollection<ModelMeshPart>(parts);
        }

        public string Name { get; private set; }
        public ReadOnlyCollection<ModelMeshPart> MeshParts { get; private set; }
        public IEnumerable<Effect> Effects { get { return MeshParts.Select(part => part.Effect); } }

        /// <summary>Runs every pass of each part's current technique; nothing is rasterised.</summary>
        public void Draw()
        {
            foreach (ModelMeshPart part in MeshParts)
            {
                part.Effect.Begin();
                foreach (EffectPass pass in part.Effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    pass.End();
                }
                part.Effect.End();
            }
        }
    }

    /// <summary>A root bone and one bone per mesh, as XNA gives every model.</summary>
    public class Model
    {
        internal Model(IList<ModelMesh> meshes, object tag)
        {
            Meshes = new ReadOnlyCollection<ModelMesh>(meshes);
            Bones = new ReadOnlyCollection<ModelBone>(new[] { new ModelBone("Root") }
                .Concat(meshes.Select(mesh => new ModelBone(mesh.Name))).ToList());
            Tag = tag;
        }

        public ReadOnlyCollection<ModelMesh> Meshes { get; private set; }
        public ReadOnlyCollection<ModelBone> Bones { get; private set; }
        public object Tag { get; set; }
    }

    /// <summary>
    /// Draws onto the device's back buffer between Begin and End; the font stand-in writes its text
    /// through Canvas.
    /// </summary>
    public class SpriteBatch : IDisposable
    {
        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        internal System.Drawing.Graphics Canvas { get; private set; }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            // The arguments are ignored, and drawing always goes to the back buffer, even while a
            // render target is set. XNA honours the blend, sort and state modes and draws to the
            // current render target.
            Canvas = System.Drawing.Graphics.FromImage(GraphicsDevice.BackBuffer);
            Canvas.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        }

        public void End()
        {
            Canvas.Dispose();
            Canvas = null;
        }

        public void Dispose() { }
    }
}

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    /// <summary>Four 16-bit floats, X in the lowest bits.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HalfVector4
    {
        public ulong PackedValue;

        public Vector4 ToVector4()
        {
            return new Vector4(ToSingle(PackedValue), ToSingle(PackedValue >> 16),
                               ToSingle(PackedValue >> 32), ToSingle(PackedValue >> 48));
        }

        private static float ToSingle(ulong bits)
        {
            int sign = (bits & 0x8000) != 0 ? -1 : 1;
            int exponent = (int)(bits >> 10) & 0x1f;
            int mantissa = (int)bits & 0x3ff;
            if (exponent == 0)
                return sign * mantissa * (float)Math.Pow(2, -24);
            if (exponent == 31)
                return mantissa == 0 ? sign * float.PositiveInfinity : float.NaN;
            return sign * (1 + mantissa / 1024.0f) * (float)Math.Pow(2, exponent - 15);
        }
    }
}
