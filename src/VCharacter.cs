/*
 * Wraps a skinned model loaded through the content manager. LoadModel replaces each part's
 * BasicPaletteEffect with a clone of the given shader, copies its texture across, disposes the old
 * effects and builds a ModelAnimator over the model. SetAnimation swaps in a new
 * AnimationController and points every bone pose at it, while UpdateIsAnimating clears the
 * IsAnimating flag once that controller has run its full duration. The remaining setters write
 * camera, light, trapezoidal and shadow-map values into every effect of every mesh, so the effects
 * must declare the parameters they name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Xclna.Xna.Animation;

namespace ShadowMap.ZenroDor
{
    public class VCharacter
    {
        private ModelAnimator animator;
        private AnimationController controller;
        private Game game;
        private GraphicsDevice graphicsDevice;
        private int currentAnimation;
        private bool isAnimating;

        public VCharacter(Game _game, GraphicsDevice _graphicsDevice,
            ContentManager content, Effect effect, String assetName)
        {
            this.game = _game;
            this.graphicsDevice = _graphicsDevice;

            LoadModel( effect, content, assetName );
            // −1 matches no valid index, so the first SetAnimation call always builds a
            // controller.
            this.currentAnimation = -1;
            this.isAnimating = false;
        }

        /// <summary>
        /// Needs a controller once IsAnimating is true. When the elapsed time reaches Duration, the
        /// clip is rewound to 0 and the flag is cleared. While the flag is false, nothing is
        /// checked.
        /// </summary>
        public void UpdateIsAnimating()
        {
            if (isAnimating && controller.ElapsedTime >= controller.Duration)
            {
                controller.ElapsedTime = 0;
                isAnimating = false;
            }
        }

        /// <summary>
        /// Expects every part to hold a BasicPaletteEffect, because the cast throws otherwise. Each
        /// part gets its own clone of newEffect. The animator's InitializeEffectParams runs once
        /// all parts are swapped.
        /// </summary>
        public void ChangeEffect(Effect newEffect)
        {
            List<Effect> oldEffects = new List<Effect>();
            // Get all BasicPaletteEffect from the model.
            foreach (ModelMesh mesh in animator.Model.Meshes)
            {
                for (int i = 0; i < mesh.MeshParts.Count; i++)
                {
                    ModelMeshPart part = mesh.MeshParts[i];
                    BasicPaletteEffect oldEffect = (BasicPaletteEffect)part.Effect;
                    part.Effect = newEffect.Clone( graphicsDevice );
                    // The texture is read from the old effect before that effect is disposed. Parts
                    // may share it, so it is disposed after the last part has read it.
                    part.Effect.Parameters["BasicTexture"].SetValue( oldEffect.Texture );
                    // Contains keeps each shared effect listed once, so it is disposed only once.
                    if (!oldEffects.Contains(oldEffect))
                        oldEffects.Add(oldEffect);
                }
            }
            foreach (Effect oldEffect in oldEffects)
                oldEffect.Dispose();
            animator.InitializeEffectParams();
        }

        public void LoadModel(Effect effect, ContentManager content, String assetName)
        {
            // Load Model
            Model model = content.Load<Model>(assetName);

            // Get all BasicPaletteEffect and change it to use skinning shader.
            // NOTE We change its effect to use skinning shader HERE!
            // The content manager hands out one model per asset, so a part that an earlier
            // character already changed keeps its skinning shader.
            if (effect != null)
            {
                List<Effect> oldEffects = new List<Effect>();
                foreach (ModelMesh mesh in model.Meshes)
                {
                    for (int i = 0; i < mesh.MeshParts.Count; i++)
                    {
                        ModelMeshPart part = mesh.MeshParts[i];
                        BasicPaletteEffect oldEffect = part.Effect as BasicPaletteEffect;
                        if (oldEffect == null)
                            continue;
                        // Each part gets its own clone, so later per-effect parameter writes never
                        // alias between parts.
                        part.Effect = effect.Clone( graphicsDevice );
                        part.Effect.Parameters["BasicTexture"].SetValue( oldEffect.Texture );
                        if (!oldEffects.Contains(oldEffect))
                            oldEffects.Add(oldEffect);
                    }
                }
                foreach (Effect oldEffect in oldEffects)
                    oldEffect.Dispose();
            }
            // A repeat call replaces the animator, leaving the current controller and animation
            // index as they were.
            animator = new ModelAnimator(game, model);
            animator.Visible = false;
        }

        /// <summary>
        /// Returns early when animIdx is already current, so a repeat call neither changes the loop
        /// flag nor restarts the clip. Otherwise the old controller is taken out of
        /// game.Components, and every bone pose is switched to the new controller with blending
        /// cleared.
        /// </summary>
        public void SetAnimation(int animIdx, bool loop)
        {
            if (currentAnimation == animIdx)
                return;

            this.currentAnimation = animIdx;
            if (this.controller != null)
                game.Components.Remove(this.controller);
            this.controller = new AnimationController(game, animator.Animations[animIdx]);

            foreach (BonePose bp in animator.BonePoses)
            {
                bp.CurrentController = this.controller;
                bp.CurrentBlendController = null;
            }
            this.controller.IsLooping = loop;
        }

        public void SetAnimation(String animName, bool loop)
        {
            // An unknown name gives -1 and is ignored, so the current clip keeps playing.
            int currAnimationIdx = animator.Animations.Keys.IndexOf(animName);
            if (currAnimationIdx != -1)
                SetAnimation(currAnimationIdx, loop);
        }

        /// <summary>
        /// Sets View, Projection and Trapezoidal on every effect in one pass. These are the same
        /// values the three setters below write one at a time.
        /// </summary>
        public void SetViewProjectionTrapezoidal(Matrix view, Matrix projection, Matrix trapezoidal)
        {
            foreach (ModelMesh mesh in animator.Model.Meshes)
            {
                foreach (Effect eff in mesh.Effects)
                {
                    eff.Parameters["View"].SetValue( view );
                    eff.Parameters["Projection"].SetValue( projection );
                    eff.Parameters["Trapezoidal"].SetValue( trapezoidal );
                }
            }
        }

        /// <summary>
        /// When softShadow is false only the flag is written, so penumbra and intensity maps from
        /// an earlier soft-shadow call stay bound in the effects.
        /// </summary>
        public void SetLightWorldViewProjection(Matrix lightWorldViewProjection, Texture2D shadowMap,
            Texture2D penumbraMap, Texture2D intensityMap, bool softShadow)
        {
            foreach (ModelMesh mesh in animator.Model.Meshes)
            {
                foreach (Effect eff in mesh.Effects)
                {
                    eff.Parameters["LightWorldViewProjection"].SetValue( lightWorldViewProjection );
                    eff.Parameters["ShadowMap"].SetValue( shadowMap );

                    if (softShadow)
                    {
                        eff.Parameters["RenderSoftShadow"].SetValue( true );
                        eff.Parameters["PenumbraMap"].SetValue( penumbraMap );
                        eff.Parameters["IntensityMap"].SetValue( intensityMap );
                    }
                    else
                    {
                        eff.Parameters["RenderSoftShadow"].SetValue( false );
                    }
                }
            }
        }

        public int AnimationIndex
        {
            get { return this.currentAnimation; }
        }

        public ModelAnimator Animator
        {
            get { return this.animator; }
        }

        public AnimationController Controller
        {
            get { return this.controller; }
        }

        public Matrix World
        {
            set { animator.World = value; }
        }

        /// <summary>
        /// UpdateIsAnimating only clears this flag; setting it true is left to callers through this
        /// setter.
        /// </summary>
        public bool IsAnimating
        {
            get { return isAnimating; }
            set { isAnimating = value; }
        }

        /// <summary>
        /// Write-only. Each setter copies the value into every effect of every mesh and keeps no
        /// copy to read back.
        /// </summary>
        public Matrix View
        {
            set
            {
                foreach (ModelMesh mesh in animator.Model.Meshes)
                {
                    foreach (Effect eff in mesh.Effects)
                    {
                        eff.Parameters["View"].SetValue( value );
                    }
                }
            }
        }

        public Matrix Projection
        {
            set
            {
                foreach (ModelMesh mesh in animator.Model.Meshes)
                {
                    foreach (Effect eff in mesh.Effects)
                    {
                        eff.Parameters["Projection"].SetValue( value );
                    }
                }
            }
        }

        public Matrix Trapezoidal
        {
            set 
            {
                foreach (ModelMesh mesh in animator.Model.Meshes)
                {
                    foreach (Effect eff in mesh.Effects)
                    {
                        eff.Parameters["Trapezoidal"].SetValue(value);
                    }
                }
            }
        }

        /// <summary>
        /// Written into every effect like the setters above, so all meshes switch together.
        /// </summary>
        public bool RenderDepth
        {
            set 
            {
                foreach (ModelMesh mesh in animator.Model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.Parameters["RenderDepth"].SetValue( value );
                    }
                }
            }
        }
    }
}
