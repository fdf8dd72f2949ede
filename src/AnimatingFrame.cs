/*
 * Sizes a sprite box from a reference rectangle, keeping the texture's aspect ratio, and centers
 * the box on that rectangle; the animation flags start false and the texture index starts at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OverscanSniperHD
{
    class AnimatingFrame
    {
        public Vector2 Position;
        public Color Color;
        public Texture2D Texture;
        public int TextureIndex;
        public bool IsAnimating;
        public bool IsDoneAnimating;
        public int Framecounter;
        public Rectangle Rectangle;
        public int BoxWidth;
        public int BoxHeight;

        public AnimatingFrame(Texture2D loadedTexture, Rectangle referenceRectangle, int referenceTextureWidth)
        {
            Texture = loadedTexture;
            TextureIndex = 0;
            // Multiplying before dividing means integer division truncates only once; for example,
            // a 400-wide reference, a 200-wide texture and an 800-wide reference texture give 100,
            // and a 300-high texture then gives a height of 150.
            BoxWidth = referenceRectangle.Width * loadedTexture.Width / referenceTextureWidth;
            BoxHeight = BoxWidth * Texture.Height / Texture.Width;
            Position.X = referenceRectangle.Center.X - BoxWidth / 2;
            Position.Y = referenceRectangle.Center.Y - BoxHeight / 2;
            Rectangle = new Rectangle((int)Position.X, (int)Position.Y, BoxWidth, BoxHeight);
            Color = Color.White;
            IsAnimating = false;
            IsDoneAnimating = false;
        }
    }
}
