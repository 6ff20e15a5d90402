/*
 * Animates and hit-tests a small cloud at a fixed local position, moved vertically by a height
 * offset when drawn and tested. All clouds share one sprite sheet, set through SmallCloud before
 * any drawing. Frames 0–9 of that sheet are the shock animation and frames 10–33 the idle loop.
 * Hit starts the shock, and Update returns to the idle loop when it ends.
 */
using Heartblood.Source;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Vellavex.Source
{
    class LightningCloud
    {
        private const int c_i_idleFrames = 24;
        private const int c_i_shockingFrames = 10;
        /// <summary>
        /// Compared with the result of Util.SquaredLengthXY in TestCollision; Height also returns
        /// it.
        /// </summary>
        private const float c_f_radiusCloudSmall = 2500;

        private static SpriteSheetRuntime.SpriteSheet s_SS_texture;
        private static Vector2 s_v2_offsetCloudSmall;
        /// <summary>
        /// This class only lowers it, in TestCollision, so it holds the smallest distance seen
        /// since it was last set elsewhere.
        /// </summary>
        public static float s_f_smallestDistance;
        /// <summary>
        /// Scratch vector shared by all clouds and rewritten on each Draw.
        /// </summary>
        protected static Vector2 s_v2_position;

        Vector2 m_v2_localPosition;

        double m_d_aniationTime;
        double m_d_animationTimeOffset;
        int m_i_animationFrame;

        public static SpriteSheetRuntime.SpriteSheet SmallCloud
        {
            set
            {
                s_SS_texture = value;
                // Every frame is drawn about the centre of frame 0.
                s_v2_offsetCloudSmall = new Vector2(value.SourceRectangle(0).Width * 0.5f, value.SourceRectangle(0).Height * 0.5f);
            }
        }

        public LightningCloud(Vector2 p_positionLocal)
        {
            m_v2_localPosition = p_positionLocal;
        }

        public virtual void Initialize()
        {
            // -1 marks the idle loop; any other value is the shock time left in ms.
            m_d_aniationTime = -1;
            // A random phase of up to one idle cycle (50 ms × 24 frames = 1200 ms), so the clouds
            // do not animate in step.
            m_d_animationTimeOffset = Waterfall.s_R_random.NextDouble() * 50 * c_i_idleFrames;
        }

        public virtual void Hit()
        {
            // 10 frames × 25 ms = 250 ms of shock animation.
            m_d_aniationTime = c_i_shockingFrames * 25;
        }

        public virtual void Update(GameTime p_gameTime)
        {
            if (m_d_aniationTime == -1)
            {
                // Idle shows each of frames 10–33 for 50 ms, shifted by this cloud's phase.
                m_i_animationFrame = c_i_shockingFrames + (int)(((float)(p_gameTime.TotalGameTime.TotalMilliseconds + m_d_animationTimeOffset) / 50f) % c_i_idleFrames);
            }
            else
            {
                m_d_aniationTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
                // Shock frames rise from 0 with 250 ms left, to 5 at 125 ms and 9 near 0. Between
                // 0 and -1 ms this gives frame 10, the first idle frame.
                m_i_animationFrame = (int)((1 - (m_d_aniationTime / (c_i_shockingFrames * 25))) * c_i_shockingFrames);

                if (m_d_aniationTime <= -1)
                {
                    // Resets to exactly -1 so the idle test above matches again.
                    m_d_aniationTime = -1;
                }
            }
        }

        public virtual void Draw(SpriteBatch p_spriteBatch, float p_heightOffset)
        {
            s_v2_position.X = m_v2_localPosition.X;
            s_v2_position.Y = m_v2_localPosition.Y + p_heightOffset;

            p_spriteBatch.Draw(s_SS_texture.Texture, s_v2_position, s_SS_texture.SourceRectangle(m_i_animationFrame), Util.ColorWhite, 0f, s_v2_offsetCloudSmall, 1f, SpriteEffects.None, 0.19f);
        }

        public virtual bool TestCollision(Player p_player, float p_heightOffset)
        {
            float distance = Util.SquaredLengthXY(p_player.Position.X - m_v2_localPosition.X, p_player.Position.Y - (m_v2_localPosition.Y + p_heightOffset));
            if (distance < s_f_smallestDistance)
            {
                s_f_smallestDistance = distance;
            }
            return distance < c_f_radiusCloudSmall;
        }

        public virtual float Height
        {
            get
            {
                return c_f_radiusCloudSmall;
            }
        }
    }
}
