/*
 * A button that draws a picture, either a texture or a string in a given font, centred on the
 * position, with the button text shifted to its right. Each constructor overwrites the X part of
 * the base text origin with a negative value: half the picture width plus 10. Only the unselected
 * state draws the picture; other states use the base drawing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Heartblood.Source;

namespace Vellavex.Source.Screens
{
    class VellavexPictureButton : VellavexButton
    {
        Texture2D m_T_texture;
        Vector2 m_v2_textureOffset;

        SpriteFont m_SF_font;
        string m_s_character;

        public VellavexPictureButton(Texture2D p_texture, string p_text)
            : base(p_text)
        {
            m_T_texture = p_texture;
            // For a texture 40 wide, offset.X becomes -30, so the text begins to the right of the
            // picture's centre, scaled with the text.
            m_v2_offset.X = -(p_texture.Width / 2f + 10);
            // Half the picture size as the origin centres the picture on the position.
            m_v2_textureOffset = new Vector2(p_texture.Width / 2f, p_texture.Height / 2f);
        }

        public VellavexPictureButton(SpriteFont p_font, string p_pictureString, string p_text)
            : base(p_text)
        {
            m_s_character = p_pictureString;
            m_SF_font = p_font;
            m_v2_offset.X = -(p_font.MeasureString(p_pictureString).X / 2f + 10);
            m_v2_textureOffset = new Vector2(p_font.MeasureString(p_pictureString).X / 2f, p_font.MeasureString(p_pictureString).Y / 2f);
        }

        public VellavexPictureButton(SpriteFont p_font, string p_pictureString, Color p_color, string p_text)
            : base(p_text)
        {
            m_s_character = p_pictureString;
            m_SF_font = p_font;
            m_v2_offset.X = -(p_font.MeasureString(p_pictureString).X / 2f + 10);
            m_v2_textureOffset = new Vector2(p_font.MeasureString(p_pictureString).X / 2f, p_font.MeasureString(p_pictureString).Y / 2f);
            // Replaces the base black colour; it is used only when menu style is off.
            m_C_color = p_color;
        }

        protected override void DrawUnselected(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
            // The font constructors leave the texture null, so the picture string is drawn
            // instead.
            if (m_T_texture != null)
            {
                p_spriteBatch.Draw(
                    m_T_texture, p_position, null,
                    Util.ColorWhite,
                    0.0f, m_v2_textureOffset, 1.0f, SpriteEffects.None, 0.0f);
            }
            else
            {
                p_spriteBatch.DrawString(m_SF_font, m_s_character, p_position, Util.ColorWhite, 0.0f, m_v2_textureOffset, 1.0f, SpriteEffects.None, 0.0f);
            }
            // Text is drawn after the picture, using the shifted origin.
            base.DrawUnselected(p_spriteBatch, p_position);
        }

    }

}
