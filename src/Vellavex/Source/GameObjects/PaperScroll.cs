/*
 * Moves a scroll edge upward at a speed picked from height thresholds that the highest player has
 * passed, and draws it through PaperScrollAnimation at its Y. Initialize must run before Update to
 * place it at c_f_desiredDistanceToScreenTop and select the first speed, which is zero.
 */
using Heartblood.Source;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Vellavex.Source
{
    class PaperScroll
    {
        // Constants
        public const float c_f_desiredDistanceToScreenTop = 729.00006f;

        // Fields
        Vector2 m_v2_position;
        float m_f_currentSpeed;
        float[,] m_f_arrayHeightSpeed;
        int m_i_currentHeightSpeedIndex;
        float m_f_tutorialHeight;

        Texture2D m_T_texture;
        PaperScrollAnimation m_PSA_scrollAnimation;

        // Constructor
        public PaperScroll(int p_textureID, ContentManager p_content)
        {
            m_T_texture = p_content.Load<Texture2D>("Textures\\Scroll\\ScrollRotate_00");
            m_PSA_scrollAnimation = new PaperScrollAnimation();

            m_v2_position = new Vector2(ScreenManager.s_SM_screenManager.ScreenWidthOver2, 0.0f);

            // Rows are {player Y threshold, scroll speed per second}, with up as negative Y.
            // Passing -1400 selects -200, passing -5000 selects -250 and passing -15000 selects
            // -300. Passing the last row's threshold never advances the index.
            m_f_arrayHeightSpeed = new float[,]{
                {-1400, 0},
                {-5000, -200},
                {-15000, -250},
                {-30000, -300}
            };

            m_f_tutorialHeight = -1400;
	}

        public void Initialize()
        {
            m_v2_position.Y = c_f_desiredDistanceToScreenTop;

            m_i_currentHeightSpeedIndex = 0;
            m_f_currentSpeed = m_f_arrayHeightSpeed[0,1];
	}

        // Accessors
        public Vector2 Position
        {
            get
            {
                return m_v2_position;
            }
        }

        public float PositionY
        {
            set
            {
                m_v2_position.Y = value;
            }
        }

        public float Height
        {
            get
            {
                return m_T_texture.Height;
            }
        }

        // Methods
        public bool Update(GameTime p_gameTime, float p_higestPlayerPosition)
        {
            // Advances at most one row per call, even if the player skipped several thresholds;
            // later calls catch up.
            if(p_higestPlayerPosition < m_f_arrayHeightSpeed[m_i_currentHeightSpeedIndex, 0])
            {
                // Length counts all 8 elements, so dividing by 2 gives the 4 rows.
                if(m_i_currentHeightSpeedIndex + 1 < m_f_arrayHeightSpeed.Length / 2)
                {
                    ++m_i_currentHeightSpeedIndex;
                    m_f_currentSpeed = m_f_arrayHeightSpeed[m_i_currentHeightSpeedIndex, 1];
                }
            }

            // Speed 0 from the first row leaves the scroll still and returns false.
            if(m_f_currentSpeed < 0.0f)
            {
                m_v2_position.Y += m_f_currentSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;

                // When the scroll is more than 600 below the highest player, it closes 10% of the
                // excess per call. A player at -2000 and a scroll at -1300 give a gap of 700 and a
                // step of -10, to -1310.
                if(m_v2_position.Y - p_higestPlayerPosition > 600.0f)
                {
                    m_v2_position.Y += (p_higestPlayerPosition + 600.0f - m_v2_position.Y) * 0.1f;
                }

                return true;
            }

            return false;
        }

        public bool IsLowerThanTutorial
        {
            get
            {
                // Larger Y is lower on screen.
                return m_v2_position.Y > m_f_tutorialHeight;
            }
        }

        public void Draw(SpriteBatch p_spriteBatch)
        {
            m_PSA_scrollAnimation.Draw(p_spriteBatch, m_v2_position.Y, 0, 1.0f);
        }
    }
}
