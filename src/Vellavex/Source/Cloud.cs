/*
 * A stationary cloud that reuses the waterfall base for position, collision rectangle and
 * activation, but draws itself from one shared three-frame sprite sheet instead of water tiles.
 * LoadTextures must run before any Cloud is built, because the constructor sizes the rectangle
 * from that sheet, and Waterfall.InitializeParticles must already have created the random
 * generator used for the animation phase. Draw stores the current height offset, which PositionY
 * then adds, and picks the frame from the shared clock Waterfall.s_d_elapsedTime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Heartblood.Source;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework.Content;
namespace Vellavex.Source
{
    /// <summary>
    /// Wolken
    /// Bleiben währen des Levels an einer Stelle
    /// Müssen einfach nur gestreichelt werden,
    /// Dann werden sie eine Wasserzelle
    /// </summary>
    class Cloud : Waterfall
    {
        //Statisch, damit alle Wolken die selbe Grafik benutzen
        static SpriteSheet s_SS_texture; //die verwendete Grafik

        static Vector2[] s_v2_offsets;

        static Rectangle s_R_rectangleCloud;


        public static int CloudHeight
        {
            get { return s_R_rectangleCloud.Height; }
        }

        public static void LoadTextures(ContentManager p_content)
        {
            s_SS_texture = p_content.Load<SpriteSheet>("SpriteSheets\\Cloud");
            // Draw origins per frame: frames 0 and 1 share one origin, while frame 2 uses a larger
            // vertical origin.
            s_v2_offsets = new Vector2[3] { new Vector2(55, 22), new Vector2(55, 22), new Vector2(55, 43) };
        }

        private float m_f_offsetY;
        private double m_d_animationOffset;

        public Cloud( Vector2 p_localPosition)
            :base(p_localPosition)
        {
            // Centers the rectangle horizontally on the X position using frame 0's width; Y stays
            // 0 until the base Rectangle(float) sets it.
            m_R_rectangle = new Rectangle((int)(p_localPosition.X - s_SS_texture.SourceRectangle(0).Width*0.5f), 0, s_SS_texture.SourceRectangle(0).Width, s_SS_texture.SourceRectangle(0).Height);
            // Random phase of 0 to 5 seconds, so clouds built at the same time do not swap frames
            // in step.
            m_d_animationOffset = Waterfall.s_R_random.NextDouble() * 5;
        }

        public float PositionY
        {
            // Uses the offset from the most recent Draw call, so before the first Draw the offset
            // is 0.
            get { return m_v2_position.Y + m_f_offsetY; }
        }

        // <summary>
        /// Initialisiert eine Zelle des Levels für einen bestimmten Platz.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

        }

        // <summary>
        /// Zeichenvorgang!!!
        /// </summary>
        /// <param name="p_spriteBatch">Der zu verwendende SpriteBatch</param>
        public override void Draw(SpriteBatch p_spriteBatch, float p_heightOffset)
        {
            m_f_offsetY = p_heightOffset;
            // Frame 2 is shown while the wake-up time lies in the future; Initialize sets it to
            // -1, so the two-frame idle loop runs by default.
            if (m_d_wakeUpTime > s_d_elapsedTime)
            {
                p_spriteBatch.Draw(s_SS_texture.Texture,new Vector2(m_v2_position.X, m_v2_position.Y+p_heightOffset+ m_R_rectangle.Height*0.5f), s_SS_texture.SourceRectangle(2),
                  Util.ColorWhite, 0, s_v2_offsets[2], 1, SpriteEffects.None, 0.19f);
            }
            else
            {
                // Alternates frames 0 and 1 every 1.1 seconds: elapsed 3.0 with phase 0.5 gives
                // 3.5 / 1.1 ≈ 3.18, mod 2 ≈ 1.18, so frame 1.
                int index = (int)((s_d_elapsedTime + m_d_animationOffset) / 1.1f % 2);
                p_spriteBatch.Draw(s_SS_texture.Texture, new Vector2(m_v2_position.X, m_v2_position.Y + p_heightOffset+ m_R_rectangle.Height * 0.5f), s_SS_texture.SourceRectangle(index),
                    Util.ColorWhite, 0, s_v2_offsets[index], 1, SpriteEffects.None, 0.19f);
            }
         


        }

    }
}
