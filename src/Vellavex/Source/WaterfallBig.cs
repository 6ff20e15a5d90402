/*
 * Builds a wide waterfall from several WaterfallStandard lanes placed side by side. Initialize,
 * Update and collisions go to the lanes and then to the base class, while shader drawing goes to
 * the lanes alone. The cloud on top depends on the lane count (three lanes use the big-cloud
 * sheets, any other count the huge-cloud sheets) and on whether the waterfall has been activated,
 * animating at 12 frames per second. LoadContent must run before any Draw, because the sprite
 * sheets and their origins are static.
 */
using Heartblood.Source;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace Vellavex.Source
{
    class WaterfallBig : Waterfall
    {
        //static bigCloud
        static SpriteSheet s_SS_bigCloudHappy, s_SS_bigCloudSad;
        static Vector2 s_v2_bigCloudHappyOffset;
        static Vector2 s_v2_bigCloudSadOffset;
        static SpriteSheet s_SS_hugeCloudHappy, s_SS_hugeCloudSad;
        static Vector2 s_v2_hugeCloudHappyOffset;
        static Vector2 s_v2_hugeCloudSadOffset;

        /// <summary>
        /// Each origin centres the cloud horizontally on its first frame's width and uses a fixed
        /// vertical origin, which differs between the happy and sad sheets.
        /// </summary>
        public static void LoadContent(ContentManager p_content)
        {
            s_SS_bigCloudHappy = p_content.Load<SpriteSheet>("SpriteSheets/BigCloudHappy");
            s_SS_bigCloudSad = p_content.Load<SpriteSheet>("SpriteSheets/BigCloudSad");
            s_v2_bigCloudHappyOffset = new Vector2(s_SS_bigCloudHappy.SourceRectangle(0).Width * 0.5f, 30);
            s_v2_bigCloudSadOffset = new Vector2(s_SS_bigCloudSad.SourceRectangle(0).Width * 0.5f, 43);
            s_SS_hugeCloudHappy = p_content.Load<SpriteSheet>("SpriteSheets/HugeCloudHappy");
            s_SS_hugeCloudSad = p_content.Load<SpriteSheet>("SpriteSheets/HugeCloudSad");
            s_v2_hugeCloudHappyOffset = new Vector2(s_SS_hugeCloudHappy.SourceRectangle(0).Width * 0.5f, 30);
            s_v2_hugeCloudSadOffset = new Vector2(s_SS_hugeCloudSad.SourceRectangle(0).Width * 0.5f, 43);
        }

        /// <summary>
        /// One lane per requested lane, created in the constructor in left-to-right order.
        /// </summary>
        WaterfallStandard[] m_W_lanes;
        
        public WaterfallBig(Vector2 p_positionLocal, int p_lanes)
            : base(p_positionLocal)
        {
            int i_length = 40;
            
            // Lane x positions start left of centre by half of 28 × lanes, nudged right by 17.5.
            // For example, 3 lanes at x = 200 start at 175.5.
            float f_xStart = p_positionLocal.X - 28f * p_lanes / 2 + 28f * 1.25f / 2;
            m_W_lanes = new WaterfallStandard[p_lanes];
            for (int i = 0; i < p_lanes; i++)
            {
                // Changing the parameter copy moves each lane without altering the caller's
                // vector.
                p_positionLocal.X = f_xStart + i * c_f_width * 0.85f;
                // The third argument is the lane's centre as a fraction of the total width: 1/6,
                // 1/2 and 5/6 for three lanes.
                m_W_lanes[i] = new WaterfallStandard(p_positionLocal, i_length, (0.5f + i) * (1f/p_lanes));
                // Red encodes the lane's index fraction, roughly 0, 85 and 170 for three lanes.
                // Green encodes each lane's share, roughly 85, so every lane gets a different red
                // value.
                m_W_lanes[i].m_C_color.R = (byte)((float)(i) / (float)p_lanes * 255);
                m_W_lanes[i].m_C_color.G = (byte)(1f / (float)p_lanes * 255);
            }
            // The collision bounds are centred on the waterfall, c_f_width per lane wide and 40
            // cells tall. Each cast truncates its constant before the multiplication.
            m_R_rectangle = new Rectangle((int)(m_v2_position.X - c_f_width * p_lanes / 2), 0, (int)c_f_width * p_lanes, (int)c_f_size * i_length);
        }

        public override void Initialize()
        {
            foreach (WaterfallStandard waterfall in m_W_lanes)
            {
                waterfall.Initialize();
            }
            base.Initialize();
        }

        public override void Update(double p_elapsedSeconds)
        {
            foreach (WaterfallStandard waterfall in m_W_lanes)
            {
                waterfall.Update(p_elapsedSeconds);
            }
            base.Update(p_elapsedSeconds);
        }

        /// <summary>
        /// Only lanes whose rectangle meets the player receive the collision; each rectangle is
        /// shifted by the gap between the bounds' top and the waterfall position. The base handler
        /// runs afterwards.
        /// </summary>
        public override void OnCollision(Player p_player)
        {
            foreach (WaterfallStandard w in m_W_lanes)
            {
                if (p_player.Rectangle.Intersects(w.Rectangle(m_R_rectangle.Y - m_v2_position.Y)))
                {
                    w.OnCollision(p_player);
                }
            }

            base.OnCollision(p_player);
        }

        /// <summary>
        /// Only the cloud is drawn here: the happy version once activated, the sad one otherwise.
        /// The lanes draw through DrawShader.
        /// </summary>
        public override void Draw(SpriteBatch p_spriteBatch, float p_height)
        {
            if (m_b_activatedAtAll)
            {
                DrawCloudHappy(p_spriteBatch, p_height);
            }
            else
            {
                DrawCloudSad(p_spriteBatch, p_height);
            }
        }

        public override void DrawCloudHappy(SpriteBatch p_spriteBatch, float p_height)
        {
            int index;
            if (m_W_lanes.Length == 3) //normal sized cloud
            {
                // An m_d_wakeUpTime of -1 means no wake-up is playing, so the idle happy loop
                // cycles through 8 frames at 12 frames per second.
                if (m_d_wakeUpTime == -1)
                {
                    index = s_SS_bigCloudHappy.GetIndex("bigCloudHappy_01") + (int)((s_d_elapsedTime * 12) % 8);

                }
                else
                {
                    // During a wake-up, frames advance from the shift frame by the time since
                    // m_d_wakeUpTime. Once the absolute sheet index passes 8 the wake-up time is
                    // cleared, and the next draw returns to the idle loop.
                    index = s_SS_bigCloudHappy.GetIndex("bigCloudShift_03") + (int)(((s_d_elapsedTime - m_d_wakeUpTime) * 12) % 9 );
                    if (index > 8)
                    {
                        m_d_wakeUpTime = -1;
                    }
                }

                // Drawn 14 px higher than the sad cloud, at layer depth 0.1.
                p_spriteBatch.Draw(s_SS_bigCloudHappy.Texture, m_v2_position + new Vector2(0, p_height-14), s_SS_bigCloudHappy.SourceRectangle(index), Color.White, 0, s_v2_bigCloudHappyOffset, 1f, SpriteEffects.None, 0.1f);
            }
            else
            {
                if (m_d_wakeUpTime == -1)
                {
                    index = s_SS_hugeCloudHappy.GetIndex("hugeCloudHappy_01") + (int)((s_d_elapsedTime * 12) % 8);
                }
                else
                {
                    // Same wake-up logic for the huge sheet, which ends once the absolute index
                    // passes 7.
                    index = s_SS_hugeCloudHappy.GetIndex("hugeCloudShift_04") + (int)(((s_d_elapsedTime - m_d_wakeUpTime) * 12) % 9);
                    if (index > 7)
                    {
                        m_d_wakeUpTime = -1;
                    }
                }
                p_spriteBatch.Draw(s_SS_hugeCloudHappy.Texture, m_v2_position + new Vector2(0, p_height-14), s_SS_hugeCloudHappy.SourceRectangle(index), Color.White, 0, s_v2_hugeCloudHappyOffset, 1f, SpriteEffects.None, 0.1f);
            }
        }

        public override void DrawCloudSad(SpriteBatch p_spriteBatch, float p_height)
        {
            int index;
            if (m_W_lanes.Length == 3)
            {
                // Sad clouds loop from sheet index 0 without a named start frame: 15 frames for
                // the big sheet and 14 for the huge one.
                index = (int)((s_d_elapsedTime * 12) % 15);
                p_spriteBatch.Draw(s_SS_bigCloudSad.Texture, m_v2_position + new Vector2(0, p_height), s_SS_bigCloudSad.SourceRectangle(index), Color.White, 0, s_v2_bigCloudSadOffset, 1f, SpriteEffects.None, 0.1f);
            }
            else
            {
                index = (int)((s_d_elapsedTime * 12) % 14);
                p_spriteBatch.Draw(s_SS_hugeCloudSad.Texture, m_v2_position + new Vector2(0, p_height), s_SS_hugeCloudSad.SourceRectangle(index), Color.White, 0, s_v2_hugeCloudSadOffset, 1f, SpriteEffects.None, 0.1f);
            }

        }

        /// <summary>
        /// Lanes are drawn in their own pass, and each receives the same height.
        /// </summary>
        public override void DrawShader(SpriteBatch p_spriteBatch, float p_height)
        {
            foreach (WaterfallStandard w in m_W_lanes)
            {
                w.DrawShader(p_spriteBatch, p_height);
            }
        }
    }

}
