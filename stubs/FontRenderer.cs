// Stand-in for the FontRenderer bitmap-font library, which these machines can't have. The font
// file names a system font family and a pixel size; text is drawn with System.Drawing onto the
// back buffer through the sprite batch, at the colour's alpha. Each scale's face is made once.
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FontRenderer
{
    public class Font
    {
        private readonly string family;
        private readonly float size;
        private readonly Dictionary<float, System.Drawing.Font> faces = new Dictionary<float, System.Drawing.Font>();

        internal Font(XElement description)
        {
            family = (string)description.Attribute("Family");
            size = (float)description.Attribute("Size");
        }

        public void DrawArgs(Vector2 position, float scale, Microsoft.Xna.Framework.Graphics.Color color,
            SpriteBatch batch, string format, params object[] args)
        {
            System.Drawing.Font face;
            if (!faces.TryGetValue(scale, out face))
                faces[scale] = face = new System.Drawing.Font(family, size * scale, GraphicsUnit.Pixel);
            using (SolidBrush brush = new SolidBrush(color.ToDrawing()))
                batch.Canvas.DrawString(string.Format(format, args), face, brush, position.X, position.Y);
        }
    }
}
