/*
 * Shows the how-to-play instructions as six 720-pixel-tall pages stacked vertically, which the
 * player scrolls through with the camera. The top page first fades in for 500 ms. After that,
 * up/down input moves m_f_height, which Update clamps and copies into the camera's Y position each
 * frame. Draw renders the pages under the camera transform, then switches to an untransformed
 * batch for the fixed arrows and the back button. B or Backspace returns to the previous screen at
 * any point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using Heartblood.Source;
using Heartblood.Source.Menu;

namespace Vellavex.Source.Screens
{
    class HowToPlayScreen : Screen
    {
        private enum State
        {
            FadeIn,
            BeginningToScroll,
            Scrollin
        }

        /// <summary>
        /// Pixels per second of scrolling while a direction is held.
        /// </summary>
        private const float c_f_scrollSpeed = 300;

        Texture2D m_T_howToPlay01;
        Texture2D m_T_howToPlay02;
        Texture2D m_T_howToPlay03;
        Texture2D m_T_howToPlay04;
        Texture2D m_T_howToPlay05;
        Texture2D m_T_howToPlay06;
        Texture2D m_T_scroll;

        Vector2 m_v2_pos1;

        float m_f_height;
        float m_f_scrollSpeed;

        /// <summary>
        /// Input from the previous Update, kept so the button and key checks can compare against
        /// last frame.
        /// </summary>
        GamePadState m_G_gamePad;
        KeyboardState m_K_keyboard;

        private Camera2D m_C_camera;

        private State m_S_state;
        private double m_d_currentTime;

        private PaperScrollAnimation m_PSA_scroll;

        private VellavexPictureButton m_PB_back;

        public HowToPlayScreen(ScreenManager p_screenManager)
            : base(p_screenManager, "How To Play")
        {
            m_T_howToPlay01 = p_screenManager.Content.Load<Texture2D>("Textures\\how2play\\how2play_01");
            m_T_howToPlay02 = p_screenManager.Content.Load<Texture2D>("Textures\\how2play\\how2play_02");
            m_T_howToPlay03 = p_screenManager.Content.Load<Texture2D>("Textures\\how2play\\how2play_03");
            m_T_howToPlay04 = p_screenManager.Content.Load<Texture2D>("Textures\\how2play\\how2play_04");
            m_T_howToPlay05 = p_screenManager.Content.Load<Texture2D>("Textures\\how2play\\how2play_05");
            m_T_howToPlay06 = p_screenManager.Content.Load<Texture2D>("Textures\\how2play\\how2play_06");
            m_T_scroll = p_screenManager.Content.Load<Texture2D>("Textures\\GameModes\\arrowVertical");

            m_v2_pos1 = new Vector2();

            m_PSA_scroll = new PaperScrollAnimation();

            m_C_camera = new Camera2D();

            m_PB_back = new VellavexPictureButton(Game1.s_SF_buttonImages, "3", "Back To Main");
        }

        public override void Initialize()
        {
            // Resetting position, timer and state here makes each entry to the screen start again
            // with the fade-in at the top.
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
            m_C_camera.Update();

            switch (m_S_state)
            {
                case State.FadeIn:
                    {
                        // Fade-in timer in milliseconds; after 500 ms the state moves on and
                        // scrolling is enabled.
                        m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

                        if (m_d_currentTime >= 500)
                        {
                            m_S_state = State.BeginningToScroll;
                            m_d_currentTime = 0;
                        }

                        break;
                    }
            }            

            GamePadState t_gamePad = GamePad.GetState(m_SM_ScreenManager.PlayerIndices[0]);
            KeyboardState t_keyboard = Keyboard.GetState();

            // This is checked every frame regardless of state, so the player can also leave during
            // the fade-in.
            if (Util.ButtonFlagUp(Buttons.B, t_gamePad, m_G_gamePad) ||
                    Util.KeyFlagUp(Keys.Back, t_keyboard, m_K_keyboard))
            {
                m_SM_ScreenManager.SetCurrentScreen(m_SC_backward);
                Game1.PlaySound("MenuCancelled");
            }

            if (m_S_state != State.FadeIn)
            {
                // Down wins when both directions are held. The ±0.5 stick threshold ignores small
                // deflections.
                if (t_gamePad.ThumbSticks.Left.Y < -0.5f || t_gamePad.DPad.Down == ButtonState.Pressed ||
                        t_keyboard.IsKeyDown(Keys.Down))
                {
                    m_f_height -= c_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                }
                else if (t_gamePad.ThumbSticks.Left.Y > 0.5f || t_gamePad.DPad.Up == ButtonState.Pressed ||
                        t_keyboard.IsKeyDown(Keys.Up))
                {
                    m_f_height += c_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                }

                // The pages total 6 × 720 = 4320 pixels, so the lower bound lets the last page
                // reach the bottom of the screen. With a 720-pixel screen the range is −3600 to 0.
                m_f_height = MathHelper.Clamp(m_f_height, (long)m_SM_ScreenManager.ScreenHeight - 4320, 0);

                m_C_camera.PositionY = m_f_height;
            }

            // Stored after the checks so that next frame's comparisons see this frame as the
            // previous state.
            m_G_gamePad = t_gamePad;
            m_K_keyboard = t_keyboard;
        }

        public override void HandleInput()
        {
        }

        public override void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
        {
            // Ends the caller's open batch so a new one can begin with the camera's matrix. The
            // method finishes with a batch open again for the caller.
            p_spriteBatch.End();
            p_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, m_C_camera.SpriteBatchMatrix);

            switch (m_S_state)
            {
                case State.FadeIn:
                    {
                        m_v2_pos1.Y = m_f_height;
                        // Brightness is elapsed ms / 1000, so at the 500 ms switch the page has
                        // only reached half brightness; 250 ms gives 0.25.
                        float t_color = (float)(m_d_currentTime / 1000);

                        p_spriteBatch.Draw(m_T_howToPlay01, m_v2_pos1, new Color(t_color,t_color,t_color,1));

                        break;
                    }
                case State.Scrollin:
                case State.BeginningToScroll:
                    {
                        // Pages are drawn in world space from Y 0 downward in 720-pixel steps,
                        // under the camera transform.
                        m_v2_pos1.Y = 0;
                        p_spriteBatch.Draw(m_T_howToPlay01, m_v2_pos1, Util.ColorWhite);
                        m_v2_pos1.Y += 720;
                        p_spriteBatch.Draw(m_T_howToPlay02, m_v2_pos1, Util.ColorWhite);
                        m_v2_pos1.Y += 720;
                        p_spriteBatch.Draw(m_T_howToPlay03, m_v2_pos1, Util.ColorWhite);
                        m_v2_pos1.Y += 720;
                        p_spriteBatch.Draw(m_T_howToPlay04, m_v2_pos1, Util.ColorWhite);
                        m_v2_pos1.Y += 720;
                        p_spriteBatch.Draw(m_T_howToPlay05, m_v2_pos1, Util.ColorWhite);
                        m_v2_pos1.Y += 720;
                        p_spriteBatch.Draw(m_T_howToPlay06, m_v2_pos1, Util.ColorWhite);

                        break;
                    }
            }

            // The height passed in is −m_f_height + 775, so scrolling changes both where the roll
            // is drawn and which animation frame is chosen.
            m_PSA_scroll.Draw(p_spriteBatch, -m_f_height + 440 + 335, 0, 1.37F);

            p_spriteBatch.End();

            // A plain Begin with no matrix keeps the arrows and button at fixed screen positions.
            p_spriteBatch.Begin();

            // The same arrow texture is flipped vertically for the top marker and drawn normally
            // for the bottom one, both centred and scaled to 0.6.
            p_spriteBatch.Draw(m_T_scroll, new Vector2(245, 105), null, Color.White, 0, new Vector2(m_T_scroll.Width * 0.5f, m_T_scroll.Height * 0.5f), 0.6f, SpriteEffects.FlipVertically, 0);
            p_spriteBatch.Draw(m_T_scroll, new Vector2(245, 549), null, Color.White, 0, new Vector2(m_T_scroll.Width * 0.5f, m_T_scroll.Height * 0.5f), 0.6f, SpriteEffects.None, 0);

            // The back button appears once the player has scrolled to ScreenHeight − 2400 or
            // further; with a 720-pixel screen that means m_f_height ≤ −1680.
            if (m_f_height <= (long)m_SM_ScreenManager.ScreenHeight - 2400)
            {
                m_PB_back.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * 0.77f, m_SM_ScreenManager.ScreenHeight * 0.83f));
            }
        }
    }
}
