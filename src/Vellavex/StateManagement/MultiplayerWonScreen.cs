/*
 * Shows the end-of-match results of a multiplayer round. Each player gets a waterfall column that
 * rises to a height proportional to their score or survival time, then the winner's name fades in
 * and menu buttons appear. Initialize reads the players from the backward screen and picks the
 * winner and the value used to scale the columns. Update runs a timed state machine (fade from
 * black, rising, message fade, end) that moves the column offsets, and HandleInput lets player one
 * skip phases, open the highscore overlay or leave. Draw blends the waterfalls through two render
 * targets and multiplies the result over a background, so Initialize must run before Update and
 * Draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Heartblood.Source;
using Heartblood.Source.Menu;

namespace Vellavex.Source.Screens
{
    class MultiplayerWonScreen : Screen
    {
        /// <summary>
        /// Phases run in declaration order, each advanced by Update once its duration in
        /// m_d_currentTime has passed; End has no timer and stays until the screen is left.
        /// </summary>
        private enum State
        {
            FadeFromBlack,
            Rising,
            FadeInMessage,
            End
        }

        private State m_S_state;

        private Texture2D m_T_textureBackground;
        private Texture2D m_T_textureHasWon;
        private Texture2D m_T_textureMountains;

        private RenderTarget2D m_RT_waterRenderTarget;
        private RenderTarget2D m_RT_gameplayRenderTarget;

        /// <summary>
        /// Milliseconds spent in the current phase; reset to zero on every phase change so each
        /// phase times itself from its own start.
        /// </summary>
        private double m_d_currentTime;

        /// <summary>
        /// Phase durations in milliseconds, compared against m_d_currentTime.
        /// </summary>
        const double c_d_fadeFromBlackTime = 2000f;
        const double c_d_fadeRisingTime = 2000f;
        const double c_d_fadeInText = 500f;

        /// <summary>
        /// Vertical screen positions of a column's top edge, where smaller y is higher: a
        /// full-value column reaches 330 and an empty one sits at 540. The 210 pixel gap between
        /// them is also written as a literal in Update and DrawScore, so changing either constant
        /// means changing that literal too.
        /// </summary>
        const float c_f_maxHeight = 330f;
        const float c_f_minHeight = 540f;

        /// <summary>
        /// Fixed at four entries, so the player count read in Initialize must not exceed four or
        /// indexing these arrays fails.
        /// </summary>
        WaterfallStandard[] m_W_waterfalls;
        float[] m_f_waterfallOffsets;

        int m_i_playerCount;
        List<Player> m_P_players;

        /// <summary>
        /// Value that maps to a full-height column. It starts at 1, so if no player scores above 1
        /// it stays 1, winner index 0 is kept, and the divisions in Update never divide by zero.
        /// </summary>
        float m_f_maxValue;
        int m_i_winner;

        /// <summary>
        /// Multiply blending: with source factor zero and destination factor source colour, each
        /// output pixel is the background colour times the drawn colour. White leaves the
        /// background unchanged and darker pixels darken it.
        /// </summary>
        BlendState m_BS_multiply;

        KeyboardState m_K_oldKeyboard;
        GamePadState m_G_oldGamePad;

        HighscoresScreen m_HSc_highscores;

        bool m_b_showScores;

        bool m_b_newHighscore;
        VellavexPictureButton m_PB_rematch;
        VellavexPictureButton m_PB_backToMain;
        VellavexPictureButton m_PB_showHighscores;
        VellavexPictureButton m_PB_newHighscore;

        /// <summary>
        /// Loads the textures and builds everything whose size does not depend on the match: two
        /// 975x720 render targets, four waterfalls with phases 0, 0.25, 0.5 and 0.75, and the four
        /// buttons.
        /// </summary>
        public MultiplayerWonScreen( ScreenManager p_screenManager, GraphicsDevice p_graphics, HighscoresScreen p_scores)
            : base(p_screenManager)
        {
            m_HSc_highscores = p_scores;

            m_T_textureBackground = p_screenManager.Content.Load<Texture2D>("Textures\\MultiplayerWon\\MultiplayerWonScreen");
            m_T_textureHasWon = p_screenManager.Content.Load<Texture2D>("Textures\\MultiplayerWon\\hasWon");
            m_T_textureMountains = p_screenManager.Content.Load<Texture2D>("Textures\\MultiplayerWon\\mountains");

            m_RT_waterRenderTarget = new RenderTarget2D(p_graphics, 975, 720);
            m_RT_gameplayRenderTarget = new RenderTarget2D(p_graphics, 975, 720);

            m_W_waterfalls = new WaterfallStandard[4];
            m_f_waterfallOffsets = new float[4];

            for (int i = 0; i < 4; i++)
            {
                m_W_waterfalls[i] = new WaterfallStandard(Vector2.Zero, 11, (i / (float)4));
                m_f_waterfallOffsets[i] = c_f_minHeight;
            }

            m_BS_multiply = new BlendState();
            m_BS_multiply.ColorSourceBlend = Blend.Zero;
            m_BS_multiply.AlphaSourceBlend = Blend.Zero;
            m_BS_multiply.ColorDestinationBlend = Blend.SourceColor;
            m_BS_multiply.AlphaDestinationBlend = Blend.SourceColor;

            m_PB_rematch = new VellavexPictureButton(Game1.s_SF_buttonImages, "0", "Rematch");
            m_PB_showHighscores = new VellavexPictureButton(Game1.s_SF_buttonImages, "2", "Show Highscores");
            m_PB_newHighscore = new VellavexPictureButton(Game1.s_SF_buttonImages, "2", "!!!New Highscore!!!");
            m_PB_backToMain = new VellavexPictureButton(Game1.s_SF_buttonImages, "3", "Back To Main");
        }

		/// <summary>
		/// Resets the screen for a new showing. It requires the backward screen to be a
		/// GameScreen02, because the player list and game time are read from it through an as-cast.
		/// </summary>
		public override void Initialize()
        {
            m_HSc_highscores.Initialize();
            m_HSc_highscores.SetDrawAsOverlay(true);
            m_b_showScores = false;
            m_b_newHighscore = false;

            for (int i = 0; i < 4; i++)
            {
                m_f_waterfallOffsets[i] = c_f_minHeight;
            }

            m_S_state = State.FadeFromBlack;
            m_d_currentTime = 0f;

            m_i_playerCount = (m_SC_backward as GameScreen02).Players.Count;
            m_P_players = (m_SC_backward as GameScreen02).Players;

            Game1.PlaySound("MenuStart");

            m_f_maxValue = 1;
            m_i_winner = 0;

            // The winner is the first player with the strictly highest value, so ties go to the
            // lower index. For example, scores 4, 9, 9 leave max 9 and winner 1.
            switch (WinningCondition.GetWinningCondition())
            {
                case WinningCondition.Condition.PointLimit:
                    for (int i = 0; i < m_i_playerCount; i++)
                    {
                        if (m_P_players[i].Score > m_f_maxValue)
                        {
                            m_f_maxValue = m_P_players[i].Score;
                            m_i_winner = i;
                        }
                    }
                    break;
                case WinningCondition.Condition.Time:
                    for (int i = 0; i < m_i_playerCount; i++)
                    {
                        if (m_P_players[i].Score > m_f_maxValue)
                        {
                            m_f_maxValue = m_P_players[i].Score;
                            m_i_winner = i;
                        }
                    }
                    break;
                case WinningCondition.Condition.LastFishSwimming:
                    for (int i = 0; i < m_i_playerCount; i++)
                    {
                        if (m_P_players[i].HighScoreData.time > m_f_maxValue)
                        {
                            m_f_maxValue = (float)m_P_players[i].HighScoreData.time;
                            m_i_winner = i;
                        }
                    }
                    // Raising the maximum by 10% keeps bars below the top. For example, times 50
                    // and 80 give max 88, so the 80 bar rises 80/88*210 ≈ 191 pixels instead of
                    // the full 210. The winner's HighscoreDataTime gets the same factor.
                    m_f_maxValue *= 1.1f;

                    m_P_players[m_i_winner].HighscoreDataTime *= 1.1f;
                    break;
            }

            // Splits a 600 pixel band centred on the screen into equal sections and puts each
            // waterfall in the middle of its section. With four players, sections are 150 wide and
            // the x offsets from centre are -225, -75, +75 and +225.
            float sectionWidth = 600f / m_i_playerCount;

            for (int i = 0; i < m_i_playerCount; i++)
            {
                m_W_waterfalls[i].Initialize();
                m_W_waterfalls[i].PositionX = m_SM_ScreenManager.ScreenWidthOver2 - 300f + (0.5f + i) * sectionWidth;
            }
        }

		public override void Unload()
        {
        }

		public override void Update(GameTime p_gameTime)
        {
            double deltaTime = p_gameTime.ElapsedGameTime.TotalSeconds;

            // The shared waterfall animation is advanced every frame in every phase, so the
            // columns keep flowing even during the fades and in End.
            Waterfall.Update(p_gameTime, (float)deltaTime, 0);

            switch (m_S_state)
            {
                case State.FadeFromBlack:
                    m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (m_d_currentTime >= c_d_fadeFromBlackTime)
                    {
                        m_S_state = State.Rising;
                        m_d_currentTime = 0;
                    }
                    break;
                case State.Rising:
                    m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

                    switch (WinningCondition.GetWinningCondition())
                    {
                        case WinningCondition.Condition.PointLimit:
                            for (int i = 0; i < m_i_playerCount; i++)
                            {
                                // The lerp runs from 540 towards 330 as time passes and keeps
                                // extrapolating past t = 1. The clamp's lower bound stops each bar
                                // at 540 minus its share of 210. For example, with score 50 and
                                // max 100 the floor is 435: at t = 0.25 the offset is 487.5, and
                                // from t = 0.5 on it stays 435.
                                m_f_waterfallOffsets[i] = MathHelper.Clamp(MathHelper.Lerp(c_f_minHeight, c_f_maxHeight, (float)(m_d_currentTime / c_d_fadeRisingTime)), c_f_minHeight - (m_P_players[i].HighScoreData.score / m_f_maxValue) * 210.0f, c_f_minHeight);
                            }
                            break;
                        case WinningCondition.Condition.Time:
                            for(int i= 0; i < m_i_playerCount; i++)
                            {
                                m_f_waterfallOffsets[i] = MathHelper.Clamp(MathHelper.Lerp(c_f_minHeight, c_f_maxHeight, (float)(m_d_currentTime / c_d_fadeRisingTime)), c_f_minHeight - (m_P_players[i].HighScoreData.score / m_f_maxValue) * 210.0f, c_f_minHeight);
                            }
                            break;
                        case WinningCondition.Condition.LastFishSwimming:
                            for (int i = 0; i < m_i_playerCount; i++)
                            {
                                m_f_waterfallOffsets[i] = MathHelper.Clamp(MathHelper.Lerp(c_f_minHeight, c_f_maxHeight, (float)(m_d_currentTime / c_d_fadeRisingTime)), c_f_minHeight - (float)m_P_players[i].HighScoreData.time / m_f_maxValue * 210.0f, c_f_minHeight);
                            }
                            break;
                    }

                    // The strict comparison matters for the skip in HandleInput. That sets the
                    // time to exactly 2000, then this frame's elapsed time is added before this
                    // test, so the heights are computed at their final values and the phase
                    // changes in the same Update.
                    if (m_d_currentTime > c_d_fadeRisingTime)
                    {
                        // Only the winner's waterfall gets the cloud effect, once, at the moment
                        // the bars finish rising.
                        m_W_waterfalls[m_i_winner].ActivateCloud(null);
                        m_d_currentTime = 0;
                        m_S_state = State.FadeInMessage;


                    }
                    break;
                case State.FadeInMessage:
                    m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (m_d_currentTime > c_d_fadeInText)
                    {
                        m_d_currentTime = 0;
                        m_S_state = State.End;
                    }
                    break;
            }

        }

		/// <summary>
		/// Reads player one's pad and the keyboard and compares them with last frame's states kept
		/// in m_G_oldGamePad and m_K_oldKeyboard. While the highscore overlay is open, only the
		/// close keys are checked, so a key that closes it cannot also trigger a menu action in the
		/// same frame.
		/// </summary>
		public override void HandleInput()
		{
			KeyboardState keyboardState = Keyboard.GetState();
            GamePadState gamePadState = GamePad.GetState(m_SM_ScreenManager.PlayerIndexOne);

            if (m_b_showScores)
            {
                if (Util.ButtonFlagUp(Buttons.Y, gamePadState, m_G_oldGamePad ) || 
                    Util.ButtonFlagUp(Buttons.B, gamePadState, m_G_oldGamePad) || 
                    Util.ButtonFlagUp(Buttons.Back, gamePadState, m_G_oldGamePad) ||
                    Util.KeyFlagUp(Keys.Escape, keyboardState, m_K_oldKeyboard)||
                    Util.KeyFlagUp(Keys.Back, keyboardState, m_K_oldKeyboard) || 
                    Util.KeyFlagUp(Keys.Enter, keyboardState, m_K_oldKeyboard) ||
                    Util.KeyFlagUp(Keys.Space, keyboardState, m_K_oldKeyboard))
                {
                    m_b_showScores = false;
                }
            }
            else
            {
                switch (m_S_state)
                {
                    // A or Enter skips the current timed phase by jumping its clock to the phase
                    // length; Update then performs the transition. Because the state only changes
                    // in Update, an Enter used to skip FadeInMessage cannot also satisfy the
                    // End-only Enter check below in the same frame.
                    case State.Rising:
                        if (Util.ButtonFlagUp(Buttons.A, gamePadState, m_G_oldGamePad) || Util.KeyFlagUp(Keys.Enter, keyboardState, m_K_oldKeyboard))
                        {
                            m_d_currentTime = c_d_fadeRisingTime;
                        }
                        break;
                    case State.FadeInMessage:
                        if (Util.ButtonFlagUp(Buttons.A, gamePadState, m_G_oldGamePad) || Util.KeyFlagUp(Keys.Enter, keyboardState, m_K_oldKeyboard))
                        {
                            m_d_currentTime = c_d_fadeInText;
                        }
                        break;
                }

                // Leaving or opening scores is blocked only during the initial fade. From Rising
                // on, X/Backspace returns to the backward screen, Y/Space opens the overlay, and
                // B, or Enter once in End, goes to the first forward screen. The else-if chain
                // lets at most one of these fire per frame.
                if (m_S_state != State.FadeFromBlack)
                {
                    if (Util.ButtonFlagUp(Buttons.X, gamePadState, m_G_oldGamePad) || Util.KeyFlagUp(Keys.Back, keyboardState, m_K_oldKeyboard))
                    {
                        m_SM_ScreenManager.SetCurrentScreen(m_SC_backward);
                    }
                    else if (Util.ButtonFlagUp(Buttons.Y, gamePadState, m_G_oldGamePad) || Util.KeyFlagUp(Keys.Space, keyboardState, m_K_oldKeyboard))
                    {
                        m_b_showScores = true;
                    }
                    else if (Util.ButtonFlagUp(Buttons.B, gamePadState, m_G_oldGamePad) || (m_S_state == State.End && Util.KeyFlagUp(Keys.Enter, keyboardState, m_K_oldKeyboard)))
                    {
                        m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[0]);
                    }
                }
            }

            // Stored unconditionally, after both branches, so the flag checks next frame compare
            // against this frame whichever branch ran.
            m_G_oldGamePad = gamePadState;
            m_K_oldKeyboard = keyboardState;
		}

		/// <summary>
		/// Expects the caller to have begun the sprite batch, which it ends first because it
		/// switches render targets. It returns with a batch begun at the end, left open for the
		/// caller to end.
		/// </summary>
		public override void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
        {
            p_spriteBatch.End();

            // Texture slot 3 is filled for the waterfall effect used in the shader passes below.
            p_graphics.Textures[3] = Waterfall.s_SS_verlauf.Texture;

            // Render Differentmap
            p_graphics.SetRenderTarget(m_RT_waterRenderTarget);

            // First pass: each waterfall's shader output goes into a transparent target. The -150
            // x translation maps screen-space PositionX values into the 975-wide target, which is
            // later drawn back at x = 150 so everything lands where it started.
            p_graphics.Clear(new Color(0, 0, 0, 0));

            Waterfall.Effect.CurrentTechnique = Waterfall.Effect.Techniques[0];
            PatternPreset.BeginDrawShader(p_spriteBatch, null, p_graphics);

            p_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, Waterfall.Effect, Matrix.CreateTranslation(-150, 0, 0));

            for (int i = 0; i < m_i_playerCount; i++)
            {
                m_W_waterfalls[i].DrawShader(p_spriteBatch, m_f_waterfallOffsets[i]);
            }



            p_spriteBatch.End();

            // Second pass builds the coloured layer on white: mountains, then the first pass's
            // result through effect technique 2 at 75% opacity, then the normal waterfall sprites
            // on top.
            p_graphics.SetRenderTarget(m_RT_gameplayRenderTarget);
            p_graphics.Clear(Util.ColorWhite);

            p_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, Matrix.CreateTranslation(-150, 0, 0));

            // Drawn at 150 to cancel the -150 translation, so the mountains sit at the target's
            // left edge.
            p_spriteBatch.Draw(m_T_textureMountains, new Vector2(150, 0), Util.ColorWhite);

            p_spriteBatch.End();

            Waterfall.Effect.CurrentTechnique = Waterfall.Effect.Techniques[2];
            PatternPreset.BeginDrawShader(p_spriteBatch, null, p_graphics);
            
            p_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, Waterfall.Effect, Matrix.CreateTranslation(-150, 0, 0));

            p_spriteBatch.Draw(m_RT_waterRenderTarget, new Vector2(150, 0), new Color(1, 1, 1, 0.75f));


            p_spriteBatch.End();


            p_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, Matrix.CreateTranslation(-150, 0, 0));

            for (int i = 0; i < m_i_playerCount; i++)
            {
                m_W_waterfalls[i].Draw(p_spriteBatch, m_f_waterfallOffsets[i]);
            }

            p_spriteBatch.End();

            p_graphics.SetRenderTarget(null);

            // Third pass on the back buffer: the background fills the screen, then the second
            // pass's target is multiplied over it, so its white areas show the background
            // unchanged.
            p_spriteBatch.Begin();

            p_spriteBatch.Draw(m_T_textureBackground, new Rectangle(0, 0, (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight), Util.ColorWhite);

            p_spriteBatch.End();

            p_spriteBatch.Begin(SpriteSortMode.Immediate, m_BS_multiply, SamplerState.LinearClamp, null, null);

            p_spriteBatch.Draw(m_RT_gameplayRenderTarget, new Vector2(150, 0), Util.ColorWhite);
            p_spriteBatch.End();

            p_spriteBatch.Begin();

            for (int i = 0; i < m_i_playerCount; i++)
            {
                // Each player's name is centred above their column, 70 pixels over its top edge,
                // so it rises with the bar.
                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, m_P_players[i].HighScoreData.name, new Vector2(m_W_waterfalls[i].PositionX - Game1.s_SF_vellavexFont25.MeasureString(m_P_players[i].HighScoreData.name).X * 0.5f, m_f_waterfallOffsets[i] - 70f), m_P_players[i].Color);
            }

            Color fadeOffColor;

            switch (m_S_state)
            {
                case State.FadeFromBlack:
                    // A black copy of the background covers the screen with opacity falling from 1
                    // to 0 over the fade. For example, at 500 ms the opacity is (2000 - 500) /
                    // 2000 = 0.75.
                    fadeOffColor = new Color(0, 0, 0, (float)((c_d_fadeFromBlackTime - m_d_currentTime) / c_d_fadeFromBlackTime));
                    p_spriteBatch.Draw(m_T_textureBackground, new Rectangle(0, 0, (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight), fadeOffColor);
                    break;
                case State.Rising:
                    DrawScore(p_spriteBatch);
                    break;
                case State.FadeInMessage:
                    // The winner text's opacity rises linearly from 0 to 1 over the 500 ms phase,
                    // and the same colour is used for the name, the "has won" image and the time.
                    fadeOffColor = new Color(0, 0, 0, MathHelper.Lerp(0, 1, (float)(m_d_currentTime / c_d_fadeInText)));
                    DrawScore(p_spriteBatch);
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFontBig, m_P_players[m_i_winner].HighScoreData.name, new Vector2(m_SM_ScreenManager.ScreenWidthOver2, 55), fadeOffColor, 0, new Vector2(Game1.s_SF_vellavexFontBig.MeasureString(m_P_players[m_i_winner].HighScoreData.name).X * 0.5f, 0), 1, SpriteEffects.None, 0);
                    p_spriteBatch.Draw(m_T_textureHasWon, new Vector2(m_SM_ScreenManager.ScreenWidthOver2 - m_T_textureHasWon.Width * 0.5f, 130), fadeOffColor);
                    if (WinningCondition.GetWinningCondition() == WinningCondition.Condition.PointLimit)
                    {
                        // TotalGameTime is treated as seconds and shown as
                        // minutes:seconds:hundredths, each zero-padded to two digits. For example,
                        // 75.34 seconds becomes 75340 ms, giving "01:15:34". TimeSpan.Minutes only
                        // covers 0 to 59, so whole hours are not shown.
                        var time = new TimeSpan(0, 0, 0, 0, (int)((m_SC_backward as GameScreen02).TotalGameTime * 1000));
                        p_spriteBatch.DrawString(Game1.s_SF_numberFont20, (time.Minutes < 10 ? "0" : "") + time.Minutes + ":" + (time.Seconds < 10 ? "0" : "") + time.Seconds + ":" + (time.Milliseconds / 10 < 10 ? "0" : "") + time.Milliseconds / 10, new Vector2(m_SM_ScreenManager.ScreenWidthOver2 - 88, 215), fadeOffColor);
                    }
                    break;
                case State.End:
                    DrawScore(p_spriteBatch);
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFontBig, m_P_players[m_i_winner].HighScoreData.name, new Vector2(m_SM_ScreenManager.ScreenWidthOver2, 55), Color.Black, 0, new Vector2(Game1.s_SF_vellavexFontBig.MeasureString(m_P_players[m_i_winner].HighScoreData.name).X * 0.5f, 0), 1, SpriteEffects.None, 0);
                    p_spriteBatch.Draw(m_T_textureHasWon, new Vector2(m_SM_ScreenManager.ScreenWidthOver2 - m_T_textureHasWon.Width * 0.5f, 130), Util.ColorWhite);
                    // Buttons sit at 20%, 45% and 70% of the screen width, at 87% of its height.
                    // The middle one is omitted for LastFishSwimming and otherwise shows the
                    // new-highscore label when GameScreen02's static flag is set.
                    m_PB_rematch.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth*0.2f,m_SM_ScreenManager.ScreenHeight*0.87f));

                    if (WinningCondition.GetWinningCondition() != WinningCondition.Condition.LastFishSwimming)
                    {
                        if (!GameScreen02.s_b_newHighscore)
                        {
                            m_PB_showHighscores.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * 0.45f, m_SM_ScreenManager.ScreenHeight * 0.87f));
                        }
                        else
                        {
                            m_PB_newHighscore.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * 0.45f, m_SM_ScreenManager.ScreenHeight * 0.87f));
                        }
                    }

                    m_PB_backToMain.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * 0.7f, m_SM_ScreenManager.ScreenHeight * 0.87f));
                    if (WinningCondition.GetWinningCondition() == WinningCondition.Condition.PointLimit)
                    {
                        var time = new TimeSpan(0, 0, 0, 0, (int)((m_SC_backward as GameScreen02).TotalGameTime * 1000));
                        p_spriteBatch.DrawString(Game1.s_SF_numberFont20, (time.Minutes < 10 ? "0" : "") + time.Minutes + ":" + (time.Seconds < 10 ? "0" : "") + time.Seconds + ":" + (time.Milliseconds / 10 < 10 ? "0" : "") + time.Milliseconds / 10, new Vector2(m_SM_ScreenManager.ScreenWidthOver2 - 88, 215), Color.Black);
                    }
                    break;
            }

            // The overlay darkens the whole frame with an 80% black copy of the background before
            // the highscores screen draws on top.
            if (m_b_showScores)
            {
                p_spriteBatch.Draw(m_T_textureBackground, new Rectangle(0, 0, (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight), new Color(0,0,0,0.8f));
                m_HSc_highscores.Draw(p_spriteBatch, p_graphics);
            }

		}

        /// <summary>
        /// Shows each column's number under its top edge by reversing the height mapping from
        /// Update, so the figure counts up while the bar rises. For example, with max 100 an offset
        /// of 435 gives (540 - 435) / 210 = 0.5, which is 50. The int cast truncates, and nothing
        /// is drawn in LastFishSwimming.
        /// </summary>
        private void DrawScore(SpriteBatch p_spriteBatch)
        {
            if (WinningCondition.GetWinningCondition() != WinningCondition.Condition.LastFishSwimming)
            {
                for (int i = 0; i < m_i_playerCount; i++)
                {
                    int score = (int)MathHelper.Lerp(0, m_f_maxValue, (c_f_minHeight - m_f_waterfallOffsets[i]) / 210.0f);
                    string text = score.ToString();
                    p_spriteBatch.DrawString(Game1.s_SF_brushedOutline, text, new Vector2(m_W_waterfalls[i].PositionX, m_f_waterfallOffsets[i] + 20f), m_P_players[i].Color, 0, new Vector2(Game1.s_SF_brushedOutline.MeasureString(text).X * 0.5f, 0), 0.5f, SpriteEffects.None, 0);
                }
            }
        }
	}
}
