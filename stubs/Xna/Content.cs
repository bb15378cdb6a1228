// Stand-in for the XNA Framework 1.0 content pipeline (Microsoft.Xna.Framework.Content), which
// these machines can't have. It reads plain placeholder files beside the executable instead of
// compiled assets: name.png for a Texture2D, name.fx for an Effect, name.xml for a Model or a Font.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using Xclna.Xna.Animation;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        private readonly IServiceProvider services;
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
        {
            services = serviceProvider;
        }

        /// <summary>
        /// Loads an asset once and keeps it until Unload. Backslashes in the name are folder
        /// separators, relative to the executable's folder. A missing file throws.
        /// </summary>
        public T Load<T>(string assetName)
        {
            object asset;
            if (loaded.TryGetValue(assetName, out asset))
                return (T)asset;

            GraphicsDevice device = ((IGraphicsDeviceService)services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assetName.Replace('\\', Path.DirectorySeparatorChar));
            if (typeof(T) == typeof(Texture2D))
                asset = Texture2D.FromFile(device, path + ".png");
            else if (typeof(T) == typeof(Effect))
                asset = new Effect(device, File.ReadAllText(path + ".fx"));
            else if (typeof(T) == typeof(Model))
                asset = LoadModel(device, XElement.Load(path + ".xml"));
            else
                asset = new FontRenderer.Font(XElement.Load(path + ".xml"));

            loaded[assetName] = asset;
            return (T)asset;
        }

        /// <summary>
        /// One part per Mesh element. A model with Animation elements is skinned: its parts start
        /// with a BasicPaletteEffect and its clips go in Tag.
        /// </summary>
        private static Model LoadModel(GraphicsDevice device, XElement root)
        {
            AnimationInfoCollection animations = new AnimationInfoCollection();
            foreach (XElement clip in root.Elements("Animation"))
                animations.Add(new AnimationInfo((string)clip.Attribute("Name"),
                    TimeSpan.FromSeconds((double)clip.Attribute("Duration")).Ticks));

            List<ModelMesh> meshes = new List<ModelMesh>();
            foreach (XElement mesh in root.Elements("Mesh"))
            {
                Effect effect = animations.Count > 0 ? (Effect)new BasicPaletteEffect(device) : new BasicEffect(device, null);
                meshes.Add(new ModelMesh((string)mesh.Attribute("Name"), new[] { new ModelMeshPart(effect) }));
            }
            return new Model(meshes, animations.Count > 0 ? animations : null);
        }

        public void Unload()
        {
            foreach (IDisposable asset in loaded.Values.OfType<IDisposable>())
                asset.Dispose();
            loaded.Clear();
        }

        public void Dispose()
        {
            Unload();
        }
    }
}
