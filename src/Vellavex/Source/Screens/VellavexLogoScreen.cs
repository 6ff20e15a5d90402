/*
 * Plays the startup logo sequence as a countdown-driven state machine, then handles player sign-in
 * and high-score loading before handing over to the main menu. Update subtracts elapsed
 * milliseconds from m_d_currentTime; each timed state moves on once the timer drops below zero and
 * reloads it for the next state. EndLogoScreen switches to Loading and records where the sequence
 * was, so Initialize resumes there when the screen is shown again. Draw derives each fade's
 * brightness from the same timer, so Update and Draw must agree on what it means in each state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Heartblood.Source;
using Heartblood.Source.Menu;
using System;
using Vellavex.Source;

namespace Vellavex.Source.Screens
{
    class VellavexLogoScreen : LogoScreen
    {
        /// <summary>
        /// FadeInBM lasts 3000 ms, BM 2000 ms, FadeToBlack 1500 ms and FadeToVellavex 1500 ms.
        /// Vellavex waits with no time limit, and Loading runs the sign-in and score steps.
        /// </summary>
        enum State
        {
            FadeInBM,
            BM,
            FadeToBlack,
            FadeToVellavex,
            Vellavex,
            Loading
        }

        private const double c_d_fadeInTime = 3000;
        private const double c_d_logoTime = 2000;
        private const double c_d_fadeToBlackTime = 1500;

        Texture2D m_T_logoBM;
        Texture2D m_T_logoVellavex;
        Color m_C_color;

        Texture2D m_T_pressStart;

        State m_S_state;
        State m_S_lastState;

        double m_d_currentTime;

        bool m_b_signInRequested;
        bool m_b_scoresLoaded;
        bool m_b_singnInShowed;

        public VellavexLogoScreen(ScreenManager p_screenManager)
            : base(p_screenManager)
        {
            m_T_logoBM = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\logo_02");
            m_T_logoVellavex = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\logo_Vellavex_01");
            m_T_pressStart = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Logo_PressStart");
            m_C_color = Color.White;

            // Set only here rather than in Initialize, so only the first showing starts from the
            // beginning; the timer is also not reset on later showings.
            m_S_lastState = State.FadeInBM;
            m_d_currentTime = c_d_fadeInTime;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Resumes the state saved by EndLogoScreen, or FadeInBM the first time.
            m_S_state = m_S_lastState;
            // Because this starts true, the not-signed-in exit below does not wait for the guide
            // to have been seen.
            m_b_singnInShowed = true;
            m_b_signInRequested = false;
            m_b_scoresLoaded = false;
            m_SM_ScreenManager.ResetStorageSelection();
        }

        public override void Unload()
        {
        }

        public override void Update(GameTime p_GameTime)
        {
            // The timer keeps falling in every state, including Vellavex, where its growing
            // negative value drives the press-start pulse.
            m_d_currentTime -= p_GameTime.ElapsedGameTime.TotalMilliseconds;

            switch (m_S_state)
            {
                case State.FadeInBM:
                    {
                        if (m_d_currentTime < 0)
                        {
                            m_S_state = State.BM;
                            m_d_currentTime = c_d_logoTime;
                        }

                        break;
                    }
                case State.BM:
                    {
                        if (m_d_currentTime < 0)
                        {
                            m_S_state = State.FadeToBlack;
                            m_d_currentTime = c_d_fadeToBlackTime;
                        }

                        break;
                    }
                case State.FadeToBlack:
                    {
                        if (m_d_currentTime < 0)
                        {
                            m_S_state = State.FadeToVellavex;
                            // The fade into the second logo reuses the fade-to-black duration.
                            m_d_currentTime = c_d_fadeToBlackTime;
                        }

                        break;
                    }
                case State.FadeToVellavex:
                    {
                        if (m_d_currentTime < 0)
                        {
                            // There is no timer reload: Vellavex holds until EndLogoScreen moves
                            // to Loading.
                            m_S_state = State.Vellavex;
                        }

                        break;
                    }
                case State.Loading:
                    {
                        if (!m_b_scoresLoaded)
                        {
                            // Requests sign-in once, when the first player index has no signed-in
                            // gamer and the guide is not already open.
                            if ((Gamer.SignedInGamers[m_SM_ScreenManager.PlayerIndices[0]] == null || Gamer.SignedInGamers.Count == 0) && !m_b_signInRequested && !Guide.IsVisible)
                            {
                                m_b_signInRequested = true;

                                try
                                {
                                    m_b_signInRequested = true;
                                    Guide.ShowSignIn(1, false);
                                }
                                catch
                                {
                                    // If ShowSignIn throws, the flag is cleared so the request is
                                    // retried on a later frame.
                                    m_b_signInRequested = false;
                                }
                            }

                            if (m_b_signInRequested && Guide.IsVisible)
                            {
                                m_b_singnInShowed = true;
                            }

                            // If the player is still not signed in after the guide closes, high
                            // scores are initialised without loading, saving is disabled and the
                            // base EndLogoScreen is called. The return skips base.Update for this
                            // frame.
                            if (m_b_singnInShowed && !Guide.IsVisible && Gamer.SignedInGamers[m_SM_ScreenManager.PlayerIndices[0]] == null)
                            {
                                HighscoreTables.Initialize();
                                m_SM_ScreenManager.DisableSaving();
                                base.EndLogoScreen();

                                return;
                            }

                            // Loads scores once the player is signed in and either a storage
                            // device is available or saving is off. Setting m_b_scoresLoaded sends
                            // the next frame to the hand-over branch.
                            if ((m_SM_ScreenManager.GetStorageDevice() != null || !m_SM_ScreenManager.SavingEnabled) && (!m_b_scoresLoaded && Gamer.SignedInGamers[m_SM_ScreenManager.PlayerIndices[0]] != null))
                            {
                                m_b_scoresLoaded = true;

                                HighscoreTables.Initialize();
                                HighscoreTables.LoadScores(m_SM_ScreenManager.GetStorageDevice());
                            }
                        }
                        else
                        {
                            ((VellavexMainMenuScreen)m_LSc_forward[0]).m_PS_pausedState = VellavexMainMenuScreen.PausedState.NotDecided;
                            // Runs on the frame after scores load, once the main menu's paused
                            // state has been set back to NotDecided.
                            base.EndLogoScreen();
                        }

                        break;
                    }
            }

            base.Update(p_GameTime);
        }

        protected override void EndLogoScreen()
        {
            // This guard stops repeated calls during loading from overwriting the saved state with
            // Loading.
            if (m_S_state != State.Loading)
            {
                HighscoreTables.Initialize();
                // Saving the current state lets Initialize resume the sequence here, for example
                // at Vellavex if the screen ended after both logos.
                m_S_lastState = m_S_state;
                m_S_state = State.Loading;
                SubmitPlayerIndices();
            }
        }

        public override void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
        {
            // No case matches in Loading, so only this black clear is shown.
            p_graphics.Clear(Color.Black);

            switch (m_S_state)
            {
                case State.FadeInBM:
                    {
                        // Brightness rises as the timer falls, as 1 − t/3000; 1500 ms left gives
                        // 0.5, about 127.
                        m_C_color.R = m_C_color.G = m_C_color.B = (byte)((1 - MathHelper.Clamp((float)(m_d_currentTime / c_d_fadeInTime), 0, 1)) * 255);

                        p_spriteBatch.Draw(m_T_logoBM, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), m_C_color);

                        break;
                    }
                case State.BM:
                    {
                        p_spriteBatch.Draw(m_T_logoBM, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), Color.White);

                        break;
                    }
                case State.FadeToBlack:
                    {
                        // The reverse of the fade-in: brightness is t/1500, going from 255 down to
                        // 0 as the timer runs out.
                        m_C_color.R = m_C_color.G = m_C_color.B = (byte)((MathHelper.Clamp((float)(m_d_currentTime / c_d_fadeToBlackTime), 0, 1)) * 255);

                        p_spriteBatch.Draw(m_T_logoBM, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), m_C_color);

                        break;
                    }
                case State.FadeToVellavex:
                    {
                        // The same rising formula over 1500 ms, now applied to the second logo.
                        m_C_color.R = m_C_color.G = m_C_color.B = (byte)((1 - MathHelper.Clamp((float)(m_d_currentTime / c_d_fadeToBlackTime), 0, 1)) * 255);

                        p_spriteBatch.Draw(m_T_logoVellavex, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), null, m_C_color, 0, Vector2.Zero, SpriteEffects.None, 1f);

                        break;
                    }
                case State.Vellavex:
                    {
                        p_spriteBatch.Draw(m_T_logoVellavex, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), Color.White);

                        p_spriteBatch.End();
                        // Restarted with non-premultiplied blending so the alpha in the
                        // press-start colour fades the texture directly. The batch is left open
                        // for the caller.
                        p_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);

                        // Alpha is sin(t/500) + 0.5 clamped to 0..1, a pulse that repeats about
                        // every 3142 ms. The text is fully visible while the sine is at least 0.5
                        // and hidden while it is −0.5 or lower.
                        Color t_color = new Color(1 * 1, 1 * 1, 1 * 1, MathHelper.Clamp((float)System.Math.Sin(m_d_currentTime / 500) + 0.5f, 0, 1));
                        p_spriteBatch.Draw(m_T_pressStart, new Vector2(m_SM_ScreenManager.ScreenWidthOver2 - m_T_pressStart.Width * 0.5f, m_SM_ScreenManager.ScreenHeight * 0.8f), t_color);

                        break;
                    }
            }
        }
    }
}
