/*
 * A coloured cloud sprite with two moving states. While Active it springs toward a moving target,
 * with a side offset that swings back and forth, and it uses up its lifetime. While Rotating it is
 * set straight onto a point worked out from the target and m_d_currentTime. Callers construct it
 * with an id, call Initialize to place and activate it, then call Update each frame and switch
 * states through SetRotating and SetInactive. The shared s_T_texture must be set before Draw.
 */
using Heartblood.Source;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Vellavex.Source
{
    class ComboCloud
    {
        /// <summary>
        /// Lifetime in milliseconds; Update subtracts ElapsedGameTime.TotalMilliseconds from it.
        /// </summary>
        private const double c_d_lifeTime = 1400;
        public static Texture2D s_T_texture;

        private Vector2 m_v2_position;
        private Vector2 m_V2_velocity;
        private int m_i_offset;
        /// <summary>
        /// Read in the Rotating state as milliseconds divided by 1000; nothing in this class
        /// advances it, so the owner must.
        /// </summary>
        public double m_d_currentTime;
        private double m_d_lifeTime;
        private State m_S_state;
        private Color m_C_color;

        public ComboCloud(int p_id)
        {
            m_v2_position = new Vector2();
            m_V2_velocity = new Vector2();
            m_S_state = State.Inactive;
            // The hue spreads ids in sevenths of the circle: id 0 gives 0°, id 1 about 51.4°, id 3
            // about 154°.
            m_C_color = Heartblood.Source.Util.CalculateHSLColor((float)p_id / 7 * 360, 1, 0.625f);
            m_i_offset = p_id;
        }

        /// <summary>
        /// Clears any leftover velocity and restarts the 1400 ms lifetime, so a reused cloud starts
        /// fresh.
        /// </summary>
        public void Initialize(Vector2 p_position)
        {
            m_v2_position.X = p_position.X;
            m_v2_position.Y = p_position.Y;
            m_V2_velocity.X =  m_V2_velocity.Y = 0; ;
            m_S_state = State.Active;
            m_d_lifeTime = c_d_lifeTime;
        }

        public void Update(Vector2 p_destinationPosition, GameTime p_gameTime)
        {
            if (m_S_state == State.Active)
            {
                Vector2 l_V2_offset = new Vector2(50, 0);
                // The 50-pixel offset swings between -50 and 50 once per second of game time, and
                // adding m_i_offset (as radians) shifts the phase per id.
                l_V2_offset.X *= (float)Math.Sin(p_gameTime.TotalGameTime.TotalSeconds * Util.TwoPi + m_i_offset);
                // The angle steps by TwoPi/14 per id, half the TwoPi/7 spacing used while
                // Rotating.
                p_destinationPosition += Heartblood.Source.VectorMath.vektorDrehen2D(l_V2_offset, (float)Heartblood.Source.Util.TwoPi / 14 * m_i_offset);

                Vector2 l_V2_direction = p_destinationPosition - m_v2_position;
                float l_f_distance = l_V2_direction.Length();
                // Spring step: velocity gains 0.4 of the whole displacement on every call, however
                // long the frame was.
                m_V2_velocity += (p_destinationPosition - m_v2_position) * 0.4f;
                // Beyond 20 px velocity is damped 2% per call; beyond 100 px the cloud also jumps
                // 5% of the gap, e.g. 10 px when 200 px away.
                if (l_f_distance > 20)
                {
                    m_V2_velocity *= 0.98f;
                    if (l_f_distance > 100)
                    {
                        m_v2_position += l_V2_direction * 0.05f;
                    }
                }
                m_v2_position += m_V2_velocity * (float)p_gameTime.ElapsedGameTime.TotalSeconds;

                // Lifetime drains only in the Active state, so a Rotating cloud stays alive.
                m_d_lifeTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            else if (m_S_state == State.Rotating)
            {
                // The radius (50 to 10) and the extra angle (0 to 24) both go through
                // Util.Interpolate with m_d_currentTime in seconds.
                Vector2 l_V2_offset = new Vector2(Util.Interpolate(50,10,(float)(m_d_currentTime / 1000), 3), 0);
                p_destinationPosition += Heartblood.Source.VectorMath.vektorDrehen2D(l_V2_offset, (float)Heartblood.Source.Util.TwoPi / 7 * m_i_offset 
                    + Util.Interpolate(0,24,(float)(m_d_currentTime / 1000), 3));  //cloud_offset in order to be the same
                                                                                  //position as in lab_combo.
                m_v2_position = p_destinationPosition;
            }
        }

        /// <summary>
        /// Checks only the remaining lifetime, not the state.
        /// </summary>
        public bool IsAlive()
        {
            return m_d_lifeTime > 0;
        }

        public void SetInactive()
        {
            m_S_state = State.Inactive;
        }

        public void SetRotating()
        {
            m_S_state = State.Rotating;
        }

        public void Draw(SpriteBatch p_spriteBatch)
        {
            if(m_S_state != State.Inactive)
            {
                p_spriteBatch.Draw(s_T_texture, m_v2_position, m_C_color);
            }
        }

        public enum State
        {
            Active,
            Rotating,
            Inactive
        };
    }
}
