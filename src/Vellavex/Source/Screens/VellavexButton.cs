/*
 * A text button for the menu, built on ButtonHeartblood. The text is drawn centred on the given
 * position by using half its measured size as the origin. The constructor sets both fade durations
 * to zero, and the fade and inactive draw overrides draw nothing. In menu style, a black shadow
 * offset by (2, 2.5) is drawn behind the text.
 */
namespace Vellavex.Source.Screens
{
    using Heartblood.Source.Menu;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using Vellavex.Source;

    class VellavexButton : ButtonHeartblood
    {
        private string m_s_text;
        private static Vector2 s_v2_shadowOffset = new Vector2(2.0f, 2.5f);
        private bool m_b_drawMenuStyle = false;
        protected Color m_C_color;

        public VellavexButton(string p_text)
        {
            m_d_durationFadeToSelected = 0d;
            m_d_durationFadeToUnselected = 0d;
            m_s_text = p_text;
            // Half the string size as the origin centres the text on the position; scaling at 0.8
            // or 1.2 happens around this point.
            m_v2_offset = Game1.s_SF_vellavexFont25.MeasureString(p_text) / 2f;
            // Default text colour for non-menu style; subclasses may replace it.
            m_C_color = Color.Black;
        }

        public bool DrawInMenuStyle
        {
            // Write-only property; it picks which branch the draw methods take.
            set { m_b_drawMenuStyle = value; }
        }
        protected override void DrawUnselected(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
            if (!m_b_drawMenuStyle)
            {
                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, m_s_text, p_position, m_C_color, 0.0f, m_v2_offset, 0.8f, SpriteEffects.None, 0.0f);
            }
            else
            {
                // The shadow uses layer depth 0.1 and the text 0.0, which orders them when the
                // sprite batch sorts by depth.
                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, m_s_text, p_position + s_v2_shadowOffset, Color.Black, 0.0f, m_v2_offset, 0.8f, SpriteEffects.None, 0.1f);
                // Menu style ignores m_C_color and always uses this cyan colour.
                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, m_s_text, p_position, new Color(24, 255, 220), 0.0f, m_v2_offset, 0.8f, SpriteEffects.None, 0.0f);
            }
        }

        /// <summary>
        /// Nothing is drawn while fading to unselected.
        /// </summary>
        protected override void DrawFadeToUnselected(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
        }

        /// <summary>
        /// The selected state always draws red text at scale 1.2, larger than the 0.8 used when
        /// unselected.
        /// </summary>
        protected override void DrawSelected(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
            p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, m_s_text, p_position, Color.Red, 0.0f, m_v2_offset, 1.2f, SpriteEffects.None, 0.0f);

            if (!m_b_drawMenuStyle)
            {
                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, m_s_text, p_position, Color.Red, 0.0f, m_v2_offset, 1.2f, SpriteEffects.None, 0.0f);
            }
            else
            {
                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, m_s_text, p_position + s_v2_shadowOffset, Color.Black, 0.0f, m_v2_offset, 1.2f, SpriteEffects.None, 0.1f);
                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, m_s_text, p_position, Color.Red, 0.0f, m_v2_offset, 1.2f, SpriteEffects.None, 0.0f);
            }

        }

        /// <summary>
        /// Nothing is drawn while fading to selected.
        /// </summary>
        protected override void DrawFadeToSelected(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
        }

        /// <summary>
        /// Inactive buttons draw nothing.
        /// </summary>
        protected override void DrawInactive(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
        }
    }
}
