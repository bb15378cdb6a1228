using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.ZenroDor
{
    public static class VModelHelper
    {
        /// <summary>
        /// Each part gets its own clone so per-part textures stay separate. Every part must still
        /// hold a BasicEffect, or the cast throws. Parts may share an effect, so the old effects are
        /// disposed only after every part has read its texture.
        /// </summary>
        public static void ChangeModelEffect(GraphicsDevice graphicsDevice, Model model, Effect newEffect)
        {
            List<Effect> oldEffects = new List<Effect>();
            foreach (ModelMesh mesh in model.Meshes)
            {
                for (int i=0; i<mesh.MeshParts.Count; i++)
                {
                    ModelMeshPart part = mesh.MeshParts[i];

                    BasicEffect oldEffect = (BasicEffect)part.Effect;
                    part.Effect = newEffect.Clone(graphicsDevice);
                    part.Effect.Parameters["BasicTexture"].SetValue(oldEffect.Texture);
                    if (!oldEffects.Contains(oldEffect))
                        oldEffects.Add(oldEffect);
                }
            }
            foreach (Effect oldEffect in oldEffects)
                oldEffect.Dispose();
        }
    }
}
