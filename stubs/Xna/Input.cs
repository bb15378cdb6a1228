// Stand-in for the XNA Framework 1.0 keyboard (Microsoft.Xna.Framework.Input), which these
// machines can't have. The keys held are those the game window has reported down and not yet up;
// tests press and release keys through the same two members.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>Windows virtual-key values, so a WinForms key code casts straight over.</summary>
    public enum Keys
    {
        A = 65, D = 68, S = 83, W = 87,
        Left = 37, Up = 38, Right = 39, Down = 40,
        Add = 107, Subtract = 109,
        F1 = 112, F2 = 113, F3 = 114
    }

    public struct KeyboardState
    {
        private readonly Keys[] pressedKeys;

        public KeyboardState(params Keys[] keys)
        {
            pressedKeys = keys;
        }

        public bool IsKeyDown(Keys key)
        {
            return pressedKeys != null && Array.IndexOf(pressedKeys, key) >= 0;
        }
    }

    public static class Keyboard
    {
        private static readonly HashSet<Keys> held = new HashSet<Keys>();

        public static KeyboardState GetState()
        {
            lock (held)
                return new KeyboardState(held.ToArray());
        }

        public static void Press(Keys key)
        {
            lock (held)
                held.Add(key);
        }

        public static void Release(Keys key)
        {
            lock (held)
                held.Remove(key);
        }
    }
}
