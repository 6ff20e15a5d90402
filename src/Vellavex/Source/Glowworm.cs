/*
 * Simulates and draws a drifting light particle on a 1280 by 720 area. Each instance picks a
 * random position, velocity, sine wobble and scale when it is constructed. Update bounces the
 * velocity at the area bounds and moves the particle, and the two draw methods render a glow
 * sprite and a tinted light sprite from the shared static textures. PrepareDraw binds the alpha
 * texture to texture slot 1 and FinishDraw clears that slot, so the draw calls belong between
 * them.
 */
using System;
using Heartblood.Source;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Vellavex.Source
{
    internal class Glowworm
    {
        private static Random s_R_random = new Random();
        public static Texture2D s_T_textureAlpha;
        public static Texture2D s_T_textureGlow;
        public static Texture2D s_T_textureLight;
        private static Vector2 s_v2_offset = new Vector2(128f, 128f);
        private static Vector2 s_v2_offsetGlow = new Vector2(128f, 128f);
        public static Effect s_E_effect;
        private Vector2 m_v2_velocity;
        private Vector2 m_v2_acceleration;
        private float m_f_sinusX;
        private float m_f_sinusY;
        private float m_f_sinusOffsetX;
        private float m_f_sinusOffsetY;
        private Rectangle m_R_position;
        private Rectangle m_R_source;
        private Color m_C_color;
        private Vector2 m_v2_position;
        private float m_f_scale;

        public Glowworm()
        {
            // Fixed 256 by 256 box whose X and Y follow the float position.
            m_R_position = new Rectangle(0, 0, 256, 256);
            this.m_C_color = new Color(0, 0, 0, 0);
            m_v2_position.X = s_R_random.Next(0, 1280);
            m_v2_position.Y = s_R_random.Next(0, 720);

            m_v2_acceleration = new Vector2((float)s_R_random.NextDouble() * 0.3f + 0.2f, (float)s_R_random.NextDouble() * 0.3f + 0.2f);
            m_v2_velocity = new Vector2((float)s_R_random.NextDouble() * 25.0f + 10.0f, (float)s_R_random.NextDouble() * 25.0f + 10.0f);

            m_f_sinusX = (float)s_R_random.NextDouble() * 1.5f;
            m_f_sinusY = (float)s_R_random.NextDouble() * 1.3f;

            m_f_sinusOffsetX = (float)s_R_random.NextDouble() * 18f - 9f;
            m_f_sinusOffsetY = (float)s_R_random.NextDouble() * 18f - 9f;

            // NextDouble times 1.5 lies in [0, 1.5). The clamp sends 0.1 to 0.4 and 1.2 to 1, so
            // scale stays in [0.4, 1].
            m_f_scale = MathHelper.Clamp((float)s_R_random.NextDouble() * 1.5f, 0.4f, 1);

            // Next(1, 100) yields 1 to 99, so each sign flips on 49 of 99 values, just under half
            // the time.
            if (s_R_random.Next(1, 100) > 50) m_v2_acceleration.X *= -1;
            if (s_R_random.Next(1, 100) > 50) m_v2_acceleration.Y *= -1;
            if (s_R_random.Next(1, 100) > 50) m_v2_velocity.X *= -1;
            if (s_R_random.Next(1, 100) > 50) m_v2_velocity.Y *= -1;
        }

        public void Update(GameTime p_gameTime)
        {
            // Velocity flips only while it still points outward, so a particle already heading
            // back is not flipped again while it is outside the bounds. The vertical band runs
            // from 128 to 650.
            if (m_R_position.X < 0 && m_v2_velocity.X < 0) m_v2_velocity.X *= -1;
            else if (m_R_position.X > 1280 && m_v2_velocity.X > 0) m_v2_velocity.X *= -1;

            if (m_R_position.Y > (720 - 70) && m_v2_velocity.Y > 0) m_v2_velocity.Y *= -1;
            else if (m_R_position.Y < 128 && m_v2_velocity.Y < 0) m_v2_velocity.Y *= -1;

            // Frame-time velocity plus a sine wobble, both multiplied by scale squared. At scale
            // 0.5, movement drops to a quarter, so smaller particles drift slower. The wobble term
            // is not multiplied by elapsed time.
            m_v2_position.X += (float)(m_v2_velocity.X * p_gameTime.ElapsedGameTime.TotalSeconds + Math.Sin(p_gameTime.TotalGameTime.TotalSeconds + m_f_sinusOffsetX) * m_f_sinusX) * (m_f_scale * m_f_scale);
            m_v2_position.Y += (float)(m_v2_velocity.Y * p_gameTime.ElapsedGameTime.TotalSeconds + Math.Sin(p_gameTime.TotalGameTime.TotalSeconds + m_f_sinusOffsetY) * m_f_sinusY) * (m_f_scale * m_f_scale);

            // The float position keeps sub-pixel motion that the integer box would lose each
            // frame.
            m_R_position.X = (int)m_v2_position.X;
            m_R_position.Y = (int)m_v2_position.Y;
        }

        public static void PrepareDraw(GraphicsDevice p_graphics)
        {
            p_graphics.Textures[1] = s_T_textureAlpha;
        }

        public static void FinishDraw(GraphicsDevice p_graphics)
        {
            p_graphics.Textures[1] = null;
        }

        public void DrawTexture(SpriteBatch p_spriteBatch)
        {
            // Centres the glow texture on the box before the origin offset is applied. Layer depth
            // is 0.05.
            p_spriteBatch.Draw(s_T_textureGlow, new Vector2(m_R_position.X + m_R_position.Width / 2 - s_T_textureGlow.Width / 2, m_R_position.Y + m_R_position.Height / 2 - s_T_textureGlow.Height / 2), default(Rectangle?), Util.ColorWhite, 0.0f, s_v2_offsetGlow, m_f_scale, SpriteEffects.None, 0.05f);
        }

        public void DrawLight(SpriteBatch p_spriteBatch)
        {
            Rectangle l_R_position = new Rectangle();
            // Shrinks the box about its centre. Scale 0.5 gives an inset of 64 and a size of 128.
            l_R_position.X = m_R_position.X + (int)(m_R_position.Width * (1 - m_f_scale) * 0.5f);
            l_R_position.Y = m_R_position.Y + (int)(m_R_position.Height * (1 - m_f_scale) * 0.5f);
            l_R_position.Width = (int)(m_R_position.Width * m_f_scale);
            l_R_position.Height = (int)(m_R_position.Height * m_f_scale);

            // Tint encodes screen position: X 640 gives R 127. Blue grows only when the box is
            // above the top edge.
            m_C_color.R = (Byte)(((float)l_R_position.X / 1280.0f) * 255);
            m_C_color.G = (Byte)(((float)l_R_position.Y / 720.0f) * 255);
            if (l_R_position.Y < 0) m_C_color.B = (Byte)(((float)-l_R_position.Y / 720.0f) * 255);
            else m_C_color.B = (Byte)0;
            m_C_color.A = (Byte)(255 * m_f_scale);

            p_spriteBatch.Draw(s_T_textureLight, l_R_position, l_R_position, m_C_color, 0.0f, s_v2_offset, SpriteEffects.None, 0.5f);
        }
    }
}
