using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ShadowMap.ZenroDor;
using Xunit;

// The keyboard is one for the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShadowMap.Tests
{
    /// <summary>
    /// Game1 as Program makes it, stepped frame by frame at a fixed 1/60 s, with keys held through
    /// the stand-in keyboard. Private state is read by reflection where nothing public shows it.
    /// </summary>
    sealed class GameRun : IDisposable
    {
        public readonly Game1 Game = new Game1();

        public GameRun()
        {
            Game.IsFixedTimeStep = true;
            Game.Tick();
        }

        public VPlayer Player { get { return Field<VPlayer>("player"); } }
        public VTerrain Terrain { get { return Field<VTerrain>("terrain"); } }
        public VCharacter Dwarf { get { return Player.ThirdPersonCharacter; } }

        public string Clip
        {
            get { return Dwarf.AnimationIndex < 0 ? null : Dwarf.Animator.Animations[Dwarf.AnimationIndex].Name; }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.Tick();
        }

        public void Hold(Keys key, int frames)
        {
            Keyboard.Press(key);
            Frames(frames);
            Keyboard.Release(key);
        }

        public T Field<T>(string name)
        {
            return Get<T>(Game, name);
        }

        public static T Get<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Set(object owner, string name, object value)
        {
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);
        }

        public float GroundUnder(Vector3 position)
        {
            return Terrain.GetHeight(position.X, position.Z, ((int)(position.Z / Terrain.Scale.Z) % 2) != 0);
        }

        public void Dispose()
        {
            foreach (Keys key in Enum.GetValues(typeof(Keys)))
                Keyboard.Release(key);
            Game.Dispose();
        }
    }
}
