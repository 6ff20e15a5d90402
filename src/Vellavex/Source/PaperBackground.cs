/*
 * Fills the camera's vertical span with repeated copies of one static paper texture, tiled upward
 * from Y = 0 towards negative Y. LoadTexture must run before Draw. Tiles are drawn at layer depth
 * 0.99.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Heartblood.Source;
using Storage = Microsoft.Xna.Framework.Storage;

namespace Vellavex.Source
{
    class PaperBackground
    {
        public static Texture2D s_T_texture;

        Vector2 m_v2_position;
        float m_f_height;

        public static void LoadTexture(ContentManager p_content)
        {
            s_T_texture = p_content.Load<Texture2D>("Textures\\paperBackground_01");
        }

        public PaperBackground()
        {
            m_v2_position = new Vector2();
        }

        public void Draw(SpriteBatch p_spriteBatch, float p_cameraPosition, float p_cameraHeight)
        {
            int texturePosition = (int)(p_cameraPosition / s_T_texture.Height);

            m_v2_position.Y = texturePosition * -s_T_texture.Height;


            int texturePositionBottom = (int)((p_cameraPosition - p_cameraHeight) / s_T_texture.Height);

            // Covers tile indices from the camera's bottom edge to one past its top. With a 1000
            // px texture, camera 2500 and camera height 720, it draws tiles 1–3 at Y -1000, -2000
            // and -3000.
            for (int i = texturePositionBottom; i <= texturePosition + 1; i++)
            {
                m_v2_position.Y = i * -s_T_texture.Height;

                p_spriteBatch.Draw(s_T_texture, m_v2_position, null, Util.ColorWhite, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.99f);
            }
        }
    }
}
