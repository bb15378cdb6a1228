// Stand-in for the Xclna.Xna.Animation skinned-animation library, which these machines can't
// have. Clips come from the model's placeholder file (name and duration); controllers advance with
// game time, and the animator draws the model's meshes with its World matrix.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Xclna.Xna.Animation
{
    public class AnimationInfo
    {
        public AnimationInfo(string name, long duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }

        /// <summary>In ticks of 100 ns, as TimeSpan counts them.</summary>
        public long Duration { get; private set; }
    }

    /// <summary>Clips by index, in the order the model lists them, and their names in Keys.</summary>
    public class AnimationInfoCollection : Collection<AnimationInfo>
    {
        public IList<string> Keys { get { return this.Select(clip => clip.Name).ToList(); } }
    }

    /// <summary>
    /// Plays one clip: each game Update moves ElapsedTime on by the frame's time, up to Duration,
    /// or round to the start when looping. It adds itself to the game's components.
    /// </summary>
    public class AnimationController : GameComponent
    {
        public AnimationController(Game game, AnimationInfo animation) : base(game)
        {
            Duration = animation.Duration;
            game.Components.Add(this);
        }

        public long ElapsedTime { get; set; }
        public long Duration { get; private set; }
        public bool IsLooping { get; set; }

        public override void Update(GameTime gameTime)
        {
            ElapsedTime += gameTime.ElapsedGameTime.Ticks;
            if (ElapsedTime > Duration)
                ElapsedTime = IsLooping ? ElapsedTime % Duration : Duration;
        }
    }

    public class BonePose
    {
        internal BonePose(string name) { Name = name; }
        public string Name { get; private set; }
        public AnimationController CurrentController { get; set; }
        public AnimationController CurrentBlendController { get; set; }
    }

    public class BasicPaletteEffect : Effect
    {
        public BasicPaletteEffect(GraphicsDevice device)
            : base(device, "technique BasicPaletteEffect { pass P0 { } }") { }

        public Texture2D Texture { get; set; }
    }

    /// <summary>
    /// Animates a skinned model: one BonePose per bone, the clips the model carries, and a World
    /// matrix set on every mesh effect that declares one. It adds itself to the game's components.
    /// </summary>
    public class ModelAnimator : DrawableGameComponent
    {
        private List<EffectParameter> worldParameters;

        public ModelAnimator(Game game, Model model) : base(game)
        {
            Model = model;
            Animations = (AnimationInfoCollection)model.Tag ?? new AnimationInfoCollection();
            BonePoses = new ReadOnlyCollection<BonePose>(model.Bones.Select(bone => new BonePose(bone.Name)).ToList());
            World = Matrix.Identity;
            InitializeEffectParams();
            game.Components.Add(this);
        }

        public Model Model { get; private set; }
        public AnimationInfoCollection Animations { get; private set; }
        public ReadOnlyCollection<BonePose> BonePoses { get; private set; }
        public Matrix World { get; set; }

        /// <summary>Finds the World parameters again; called after the mesh effects change.</summary>
        public void InitializeEffectParams()
        {
            worldParameters = Model.Meshes.SelectMany(mesh => mesh.Effects)
                .Select(effect => effect.Parameters["World"]).Where(p => p != null).ToList();
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (EffectParameter world in worldParameters)
                world.SetValue(World);
            foreach (ModelMesh mesh in Model.Meshes)
                mesh.Draw();
        }
    }
}
