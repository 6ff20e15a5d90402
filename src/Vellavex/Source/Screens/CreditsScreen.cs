/*
 * Shows a credits sequence made of five stacked texture pages, driven by a four-stage state
 * machine that Update advances and Draw reads. Update fades in the first page, ramps the scroll
 * speed up, then scrolls at a steady speed until the last page reaches the screen bottom. Both
 * methods share the vertical offset m_f_height and the timer m_d_currentTime. Initialize resets
 * all of this state, so calling it restarts the sequence from the fade.
 */
using Heartblood.Source;
using Heartblood.Source.Menu;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Vellavex.Source.Screens
{
    class CreditsScreen : Screen
    {
        #region Enumerations

        /// <summary>
        /// Stages run in order: FadeIn for 500 ms, BeginningToScroll for 2000 ms, Scrollin until
        /// the bottom is reached, then Idle, which Update leaves unchanged.
        /// </summary>
        enum State
        {
            FadeIn,
            BeginningToScroll,
            Scrollin,
            Idle
        }

        #endregion

        #region Constants

        /// <summary>
        /// Pixels per second, because it is multiplied by ElapsedGameTime.TotalSeconds.
        /// </summary>
        private const float c_f_scrollSpeed = 100;

        #endregion

        #region Fields

        Texture2D m_T_credits01, m_T_credits02, m_T_credits03, m_T_credits04, m_T_credits05;
        Vector2 m_v2_pos1;
        /// <summary>
        /// Y position of the top of the first page; it only decreases, which moves the content
        /// upward.
        /// </summary>
        float m_f_height;
        float m_f_scrollSpeed;
        /// <summary>
        /// Input from the previous frame, which HandleInput compares with the current frame's
        /// input.
        /// </summary>
        GamePadState m_G_gamePad;
        KeyboardState m_K_keyboard;
        State m_S_state;
        /// <summary>
        /// Milliseconds spent in the current timed stage; it is reset when FadeIn ends but not when
        /// BeginningToScroll ends.
        /// </summary>
        double m_d_currentTime;

        VellavexPictureButton m_PB_back;

        #endregion

        public CreditsScreen(Heartblood.Source.Menu.ScreenManager p_screenManager)
            : base(p_screenManager, "Credits")
        {
            m_T_credits01 = p_screenManager.Content.Load<Texture2D>("Textures\\Credits\\credits_01");
            m_T_credits02 = p_screenManager.Content.Load<Texture2D>("Textures\\Credits\\credits_02");
            m_T_credits03 = p_screenManager.Content.Load<Texture2D>("Textures\\Credits\\credits_03");
            m_T_credits04 = p_screenManager.Content.Load<Texture2D>("Textures\\Credits\\credits_04");
            m_T_credits05 = p_screenManager.Content.Load<Texture2D>("Textures\\Credits\\credits_05");

            m_v2_pos1 = new Vector2();

            m_PB_back = new VellavexPictureButton(Game1.s_SF_buttonImages, "3", "Back To Main");
        }

        public override void Initialize()
        {
            m_v2_pos1.X = m_v2_pos1.Y = 0;
            m_f_height = 0;
            m_G_gamePad = new GamePadState();
            m_K_keyboard = new KeyboardState();
            m_S_state = State.FadeIn;
            m_d_currentTime = 0;
            m_f_scrollSpeed = 0;
        }

        public override void Unload()
        {
        }

        public override void Update(GameTime p_gameTime)
        {
            switch (m_S_state)
            {
                case State.FadeIn:
                    m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

                    // Draw uses m_d_currentTime / 1000 as the brightness, so at 250 ms the page is
                    // drawn at 0.25 gray.
                    if (m_d_currentTime >= 500)
                    {
                        m_S_state = State.BeginningToScroll;
                        m_d_currentTime = 0;
                    }

                    break;
                case State.BeginningToScroll:
                    m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // The fraction runs from 0 to 1 over 2000 ms (0.5 at 1000 ms) and can pass 1
                    // slightly on the last frame of this stage.
                    m_f_scrollSpeed = Util.Interpolate(0, c_f_scrollSpeed, (float)(m_d_currentTime / 2000.0f), 2);
                    m_f_height -= m_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;

                    if (m_d_currentTime >= 2000)
                    {
                        m_S_state = State.Scrollin;
                    }

                    break;
                case State.Scrollin:

                    // Five 720 px pages span 3600 px, so scrolling stops once the offset reaches
                    // -3600 + ScreenHeight. For a 720 px screen it stops at -2880, with the bottom
                    // of the last page at the bottom of the screen.
                    if (m_f_height > -3600 + m_SM_ScreenManager.ScreenHeight)
                    {
                        m_f_height -= c_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                    }else
                    {
                        m_S_state = State.Idle;
                    }
                    break;
            }
        }

        public override void HandleInput()
        {
            // Only the first entry in PlayerIndices is read.
            GamePadState l_G_temp = GamePad.GetState(m_SM_ScreenManager.PlayerIndices[0]);
            KeyboardState l_K_temp = Keyboard.GetState();

            // Checked in every state, so the player can leave during the fade or the scroll.
            if (Util.ButtonFlagUp(Buttons.B, l_G_temp, m_G_gamePad) || Util.KeyFlagUp(Keys.Back, l_K_temp, m_K_keyboard))
            {
                m_SM_ScreenManager.SetCurrentScreen(m_SC_backward);
                Game1.PlaySound("MenuCancelled");
            }

            // Saved after the check so the next frame compares against this frame's input.
            m_G_gamePad = l_G_temp;
            m_K_keyboard = l_K_temp;

        }

        public override void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
        {
            switch (m_S_state)
            {
                case State.FadeIn:
                    m_v2_pos1.Y = m_f_height;
                    float num = (float)(m_d_currentTime / 1000);
                    Color l_C_color = new Color(num, num, num, 1.0f);
                    p_spriteBatch.Draw(m_T_credits01, m_v2_pos1, l_C_color);

                    break;
                case State.BeginningToScroll:
                case State.Scrollin:
                    m_v2_pos1.Y = m_f_height;
                    p_spriteBatch.Draw(m_T_credits01, m_v2_pos1, Util.ColorWhite);
                    // Each page is placed 720 px below the previous one.
                    m_v2_pos1.Y += 720;
                    p_spriteBatch.Draw(m_T_credits02, m_v2_pos1, Util.ColorWhite);
                    m_v2_pos1.Y += 720;
                    p_spriteBatch.Draw(m_T_credits03, m_v2_pos1, Util.ColorWhite);
                    m_v2_pos1.Y += 720;
                    p_spriteBatch.Draw(m_T_credits04, m_v2_pos1, Util.ColorWhite);
                    m_v2_pos1.Y += 720;
                    p_spriteBatch.Draw(m_T_credits05, m_v2_pos1, Util.ColorWhite);
                    break;
                case State.Idle:
                    // Ends the caller's batch and begins a new one in Immediate mode with alpha
                    // blending, leaving it open for the caller to end.
                    p_spriteBatch.End();
                    p_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                    m_v2_pos1.Y = m_f_height;
                    // 2880 is 4 × 720, the offset of the fifth page, the only page drawn once
                    // scrolling has stopped.
                    m_v2_pos1.Y += 2880;
                    p_spriteBatch.Draw(m_T_credits05, m_v2_pos1, Util.ColorWhite);
                    // The back button is placed at 70% of the screen width and 90% of the screen
                    // height.
                    m_PB_back.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * 0.7f, m_SM_ScreenManager.ScreenHeight * 0.90f));
                    break;
            }
        }
    }
}
