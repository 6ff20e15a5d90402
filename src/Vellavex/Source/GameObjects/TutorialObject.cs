/*
 * Draws one tutorial image as a Waterfall-derived object, picked by index from the shared static
 * texture array at the object's position plus a vertical height offset.
 */
using Heartblood.Source;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Vellavex.Source
{
    class TutorialObject : Waterfall
    {
        // Static Fields
        public static Texture2D[] s_T_texture;

        // Fields
        int m_i_texture;

        // Constructor
        public TutorialObject(Vector2 p_positionLocal, int p_textureID) :
            base(p_positionLocal)
        {
            // The ID indexes s_T_texture, which must be filled before Draw runs.
            m_i_texture = p_textureID;
        }

        // Methods
        public override Rectangle Rectangle(float p_position)
        {
            // Ignores p_position and returns a fixed 1x1 box at x = -1000.
            return new Rectangle(-1000, 0, 1, 1);
        }

        public override void Draw(SpriteBatch p_spriteBatch, float p_height)
        {
            // Adds p_height to y only, e.g. position (10, 50) at height 200 draws at (10, 250).
            p_spriteBatch.Draw(s_T_texture[m_i_texture], new Vector2(0.0f, p_height) + m_v2_position, null, Util.ColorWhite, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 1.0f);
        }
    }
}
