/*
 * Maps normalized device coordinates in the range -1 to 1 to pixel coordinates from 0 to the
 * viewport size.
 */
using Microsoft.Xna.Framework;

namespace ShadowMap.ZenroDor
{
    static class TransformHelper
    {
        public static Vector2 DeviceToScreen(Vector2 device, float viewportWidth, float viewportHeight)
        {
            Vector2 screen = new Vector2();

            // For an 800-wide viewport, device x = 0 gives (0 + 1) * 0.5 * 800 = 400.
            screen.X = (device.X + 1.0f) * 0.5f * viewportWidth;
            screen.Y = (device.Y + 1.0f) * 0.5f * viewportHeight;

            return screen;
        }
    }
}
