using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace OverscanSniperHD
{
    internal class GameObject
    {
        //------------------------------FIELDS AND METHODS THAT EXIST IN EVERY CLASS-------------------//
        //fields
        public Rectangle rectangle; //contains the object's boundaries
        public Texture2D texture; //contains the image currently being used to represent the object
        public Color color = Color.White; //contains the color of the image
        public GameObject parent; //refers to the object's parent (what object this object is on). The HUD Texture, for example, is needed here for the rectangle conversion math.
        public int objectWidth; // used because w and h in the constructor get reused to calculate the rectangle, adjusting proportional to the parent object's size
        public int objectHeight;
        public int xOrigin; //where the object is placed
        public int yOrigin;
        public int textureIndex = 0;
        public byte alpha;
        public int frameCounter = 0;

        //methods

        /// <summary>
        /// Constructor for rectangles, to be proportionate to objects on screen instead of normal x y placement.
        /// </summary>
        /// <param name="loadedTexture">What the object is currently represented by</param>
        /// <param name="referenceTexture">What the object's reference is currently represented by</param>
        /// <param name="referenceRectangle">the area of the reference on screen</param>
        public GameObject(Texture2D loadedTexture, Texture2D referenceTexture, Rectangle referenceRectangle)
        {
            texture = loadedTexture;

            // Width is the reference rectangle's width scaled by this texture's share of the
            // reference texture's width. Multiplying before dividing keeps integer precision. For
            // example, 1280 * 300 / 1920 = 200.
            objectWidth = referenceRectangle.Width * texture.Width / referenceTexture.Width;
            // Height keeps the texture's own aspect ratio. For example, a 300x150 texture at width
            // 200 gives height 100.
            objectHeight = texture.Height * objectWidth / texture.Width;

            // Centred horizontally on the reference rectangle, with its bottom edge on the
            // reference rectangle's bottom.
            xOrigin = referenceRectangle.Center.X - objectWidth / 2;
            yOrigin = referenceRectangle.Bottom - objectHeight;

            rectangle = new Rectangle(xOrigin, yOrigin, objectWidth, objectHeight);

            // Starts fully opaque, so the first Pulse call fades down from 255.
            alpha = 255;
        }
        /// <summary>
        /// Constructor for GameObjects with a scale.
        /// </summary>
        public GameObject(Texture2D loadedTexture, Texture2D referenceTexture, Rectangle referenceRectangle, int scale)
        {
            texture = loadedTexture;

            // scale is a percentage applied after proportional sizing, so 50 halves the width.
            // Integer division truncates at each step.
            objectWidth = referenceRectangle.Width * texture.Width / referenceTexture.Width *scale/100;
            objectHeight = texture.Height * objectWidth / texture.Width;

            xOrigin = referenceRectangle.Center.X - objectWidth / 2;
            // Raised by 1.875 object heights above the reference bottom rather than resting on it.
            yOrigin = referenceRectangle.Bottom - (int)(objectHeight*1.875f);

            rectangle = new Rectangle(xOrigin, yOrigin, objectWidth, objectHeight);
        }

        /// <summary>
        /// Constructor for GameObjects placed at a given position, sized in proportion to the parent object.
        /// </summary>
        public GameObject(Texture2D loadedTexture, GameObject parentObject, int xParentPosition, int yParentPosition)
        {
            parent = parentObject;
            texture = loadedTexture;

            objectWidth = parent.rectangle.Width * texture.Width / parent.texture.Width;
            objectHeight = (texture.Height * objectWidth) / texture.Width;
            xOrigin = xParentPosition;
            yOrigin = yParentPosition;

            rectangle = new Rectangle(xOrigin, yOrigin, objectWidth, objectHeight);
        }

        /// <summary>
        /// Used for GameObjects with no fixed width or height property. This constructor is used to scale it as needed.
        /// </summary>
        public GameObject(GameObject parentObject, int width, int height, int xParentPosition, int yParentPosition, int startTextureIndex, params Texture2D[] loadedTexture)
        {
            parent = parentObject;
            texture = loadedTexture[startTextureIndex];
            objectWidth = width ;
            objectHeight = height;
            xOrigin = xParentPosition;
            yOrigin = yParentPosition;

            rectangle = new Rectangle(xOrigin, yOrigin, objectWidth, objectHeight);
        }

        /// <summary>
        /// Class method to have sprites pulse in and out of visibility
        /// </summary>
        public void Pulse()
        {
            // Alpha moves in steps of 5 between 55 and 255. The 200 span is a multiple of 5, so
            // the equality checks are hit exactly when starting from one of those ends.
            if (reachedHiAlpha)
            {
                alpha -= 5;
                if (alpha == 55)
                {
                    reachedHiAlpha = false;
                }
            }
            else if (!reachedHiAlpha)
            {
                alpha += 5;
                if (alpha == 255)
                {
                    reachedHiAlpha = true; //this bool makes sure I actually hit 255 and 55, nothing lower or higher
                }
            }
        }

        public void DropDown(ref bool GUIisUp, ref bool GUIdismissed)
        { 
            // The flags are only set once the top edge reaches 720. Until then each call moves the
            // object down 15 pixels.
            if (rectangle.Y >= 720) //has the object dropped off screen? method is over, no need to re-call this
            {
                GUIisUp = false;
                GUIdismissed = true;
            }
            else
            {
                rectangle.Y += 15; //moves the object down 15 pixels every time it's called
            }
        }

        public void MoveUp(ref bool GUIisUp, ref bool GUIdismissed)
        {
            // Moves up 15 pixels per call until the top edge is at or above 450, then reports the
            // GUI as up.
            if (rectangle.Y <= 450)
            {
                GUIisUp = true;
                GUIdismissed = false;
            }
            else
            {
                rectangle.Y -= 15;
            }
        }

        /// <summary>
        /// With steps of 51, full opacity reaches 0 in five calls (255 = 5 * 51).
        /// </summary>
        public void FadeAway(ref bool GUIisUp, ref bool GUIdismissed)
        {
            if (alpha <= 0)
            {
                GUIisUp = false;
                GUIdismissed = true;
            }
            else alpha -= 51;
        }

        /// <summary>
        /// From 0, five calls of 51 reach 255, then the next call reports the GUI as up.
        /// </summary>
        public void FadeIn(ref bool GUIisUp, ref bool GUIdismissed)
        {
            if (alpha >= 255)
            {
                GUIisUp = true;
                GUIdismissed = false;
            }
            else alpha += 51;
        }

        public void FlipFramesFast(params Texture2D[] imageTextures)
        {
            frameCounter++;

            texture = imageTextures[textureIndex];

            if (frameCounter == fastFlipSpeed)
            {
                frameCounter = 0;
                if (textureIndex == imageTextures.Length - 1)
                {
                    textureIndex = 0;
                }
                else
                {
                    textureIndex++;
                }
            }
        }

        /// <summary>
        /// Advances one frame every 5 calls and holds the last frame. Reaching the last frame
        /// clears fireCrackerIsExploding, but the texture keeps being set to that frame on later
        /// calls.
        /// </summary>
        public void FlipFramesSlow(ref bool fireCrackerIsExploding, params Texture2D[] imageTextures)
        {
            texture = imageTextures[textureIndex];
            frameCounter++;
            if (textureIndex < imageTextures.Length - 1)
            {
                if (frameCounter == 5)
                {
                    textureIndex++;
                    frameCounter = 0;
                }
            }
            else if (textureIndex == imageTextures.Length - 1)
            {
                fireCrackerIsExploding = false;
            }
        }
        // ------------------------End of base class---------------------------//
        private int fastFlipSpeed = 1;
        /// <summary>
        /// True at start to match the initial alpha of 255, so Pulse first fades down.
        /// </summary>
        private bool reachedHiAlpha = true;
    }
}
