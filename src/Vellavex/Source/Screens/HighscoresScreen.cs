/*
 * Shows ten-entry highscore tables for eight game modes, one at a time. It runs either as a full
 * screen layered over the main menu or as an overlay with white text whose table follows the
 * current winning condition. HandleInput starts a scroll only while idle. Update then drives a 750
 * ms animation that slides the current table out, switches m_S_state once at the halfway point,
 * and slides the next table in. Draw uses m_S_state to pick a heading, a table and a first-column
 * delegate, and DrawTable lays out the rows shifted by m_f_scrollOffset. Update and Draw cast
 * m_SC_backward to VellavexMainMenuScreen, so the previous screen must be of that type.
 */
using Heartblood.Source;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace Vellavex.Source.Screens
{
    class HighscoresScreen : Screen
    {
        /// <summary>
        /// Returns the text for a table's first, right-aligned column: the header when p_title is
        /// true, otherwise that entry's value. Score, Height, Combo and Time all match this shape.
        /// </summary>
        delegate string PrimaryKeyDelegate(HighScoreData p_data, bool p_title);

        /// <summary>
        /// Selects which table is shown. Scrolling steps through the members in declared order and
        /// wraps between Story and Points3, so reordering them changes the browsing order.
        /// </summary>
        enum State
        {
            Story,
            Survival,
            Endless,
            Time5,
            Time10,
            Points1,
            Points2,
            Points3
        }

        /// <summary>
        /// Idle accepts new scroll input. ScrollUp and ScrollDown each run one timed animation and
        /// then return to Idle.
        /// </summary>
        enum ScreenState
        {
            ScrollUp,
            ScrollDown,
            Idle
        }

        /// <summary>
        /// Column widths in pixels, added after the gap m_f_spacingX when a column is drawn. With
        /// name and combo shown, the name starts at x 495 and the combo at 495 + 35 + 190 = 720.
        /// </summary>
        private const float c_f_nameSpace = 190;
        private const float c_f_scoreSpace = 190;
        private const float c_f_comboSpace = 65;
        private const float c_f_timeSpace = 250;
        /// <summary>
        /// Full scroll duration in milliseconds. Each half, 375 ms, moves a table by the scroll
        /// distance.
        /// </summary>
        private const double c_d_scrollTime = 750;
        /// <summary>
        /// 9 * 40 * 2 = 720 pixels, how far a table slides out or in during a scroll. The value is
        /// also passed to the paper background.
        /// </summary>
        private const float c_f_scorllDistance = 9 * 40 * 2;
        
        private Texture2D m_T_scroll;
        private State m_S_state;
        private ScreenState m_SS_screenState;
        private KeyboardState m_K_oldKeyboard;
        private GamePadState m_G_oldGamepad;

        /// <summary>
        /// Anchor of the table. The first column is right-aligned to this x, the other columns
        /// follow it, and each row is m_f_spacingY below the previous one.
        /// </summary>
        private Vector2 m_v2_startPosition;
        /// <summary>
        /// Vertical shift applied to the table rows during a scroll. It is 0 when idle.
        /// </summary>
        private float m_f_scrollOffset;
        private float m_f_spacingX, m_f_spacingY;

        /// <summary>
        /// Set once the table has switched in the second half of a scroll, so m_S_state changes
        /// only once per scroll.
        /// </summary>
        private bool m_b_scrolled;
        /// <summary>
        /// Milliseconds since the current scroll began, clamped to c_d_scrollTime.
        /// </summary>
        private double m_d_currentTime;
        
        /// <summary>
        /// In overlay mode the text is white and the menu, background, arrows and back button are
        /// not drawn. Otherwise the text is black.
        /// </summary>
        private bool m_b_drawAsOverlay;

        private Color m_C_color;
        

        private PaperBackground m_PB_background;
        /// <summary>
        /// Running sum of each frame's change in m_f_scrollOffset, used as the background
        /// translation. Because the sum telescopes, a finished scroll leaves it where it started,
        /// after a one-frame jump of about 2 × 720 at the midpoint. Initialize does not reset it.
        /// </summary>
        private float m_f_totalScrollOffset;
        private VellavexButton m_NB_back;

        /// <summary>
        /// Sets fixed layout values and loads the arrow texture drawn above and below the table.
        /// The mode state is set later, in Initialize.
        /// </summary>
        public HighscoresScreen(ScreenManager p_screenManager)
            : base(p_screenManager, "Highscores")
        {
            m_v2_startPosition = new Vector2(460, 150);
            m_f_spacingX = 35;
            m_f_spacingY = 40;
            
            m_PB_background = new PaperBackground();
            m_NB_back = new VellavexPictureButton(Game1.s_SF_buttonImages, "3", "Back");

            m_T_scroll = p_screenManager.Content.Load<Texture2D>("Textures/GameModes/arrowVertical");
        }

        /// <summary>
        /// Resets to the Story table, idle, with no scroll offset and in non-overlay mode (black
        /// text). It also clears the stored input states that HandleInput compares against.
        /// </summary>
        public override void Initialize()
        {
            m_S_state = State.Story;
            m_SS_screenState = ScreenState.Idle;
            m_f_scrollOffset = 0;
            SetDrawAsOverlay(false);

            m_K_oldKeyboard = new KeyboardState();
            m_G_oldGamepad = new GamePadState();
        }

        public override void Unload()
        {
        }

        /// <summary>
        /// Advances an active scroll animation. In non-overlay mode it also updates the main menu
        /// drawn behind this screen.
        /// </summary>
        public override void Update(GameTime p_gameTime)
        {
            if (!m_b_drawAsOverlay)
            {
                ((VellavexMainMenuScreen)m_SC_backward).Update(p_gameTime);
            }

            switch (m_SS_screenState)
            {
                case ScreenState.ScrollUp:
                    // Clamping makes the last frame land exactly on 750 ms, so the offset ends at
                    // 0 and the state returns to Idle.
                    m_d_currentTime = Math.Min(m_d_currentTime + p_gameTime.ElapsedGameTime.TotalMilliseconds, c_d_scrollTime);
                    float f_previousOffset = m_f_scrollOffset;
                    // First half: t / 375 runs from 0 to 1, and the table slides up from 0 to
                    // -720.
                    if(m_d_currentTime < c_d_scrollTime * 0.5)
                    {
                        m_f_scrollOffset = MathHelper.Lerp(0, -c_f_scorllDistance, (float)(m_d_currentTime / (c_d_scrollTime * 0.5)));
                        m_b_scrolled = false;
                    }
                    else
                    {
                        // The first frame of the second half advances to the next table, wrapping
                        // Points3 to Story, and m_b_scrolled blocks further changes. A long frame
                        // that skips the first half still advances exactly once.
                        if(!m_b_scrolled)
                        {
                            m_S_state++;
                            if(m_S_state >= State.Points3 + 1)
                            {
                                m_S_state = State.Story;
                            }
                            m_b_scrolled = true;
                        }                        
                        // Second half: t / 375 - 1 runs from 0 to 1, so the new table enters from
                        // +720 (below) and rises to 0. For example, at t = 562.5 the offset is
                        // 360.
                        m_f_scrollOffset = MathHelper.Lerp(c_f_scorllDistance, 0, (float)(m_d_currentTime / (c_d_scrollTime * 0.5)) - 1);
                    }
                    m_f_totalScrollOffset += m_f_scrollOffset - f_previousOffset;
                    if (m_d_currentTime >= c_d_scrollTime)
                    {
                        m_SS_screenState = ScreenState.Idle;
                    }
                    break;
                // Mirror of ScrollUp. The table slides down to +720, the previous table is
                // selected (Story wraps to Points3), and it then enters from -720 above.
                case ScreenState.ScrollDown:
                    m_d_currentTime = Math.Min(m_d_currentTime + p_gameTime.ElapsedGameTime.TotalMilliseconds, c_d_scrollTime);
                    f_previousOffset = m_f_scrollOffset;
                    if (m_d_currentTime < c_d_scrollTime * 0.5)
                    {
                        m_f_scrollOffset = MathHelper.Lerp(0, c_f_scorllDistance, (float)(m_d_currentTime / (c_d_scrollTime * 0.5)));
                        m_b_scrolled = false;
                    }
                    else
                    {
                        m_f_scrollOffset = MathHelper.Lerp(-c_f_scorllDistance, 0, (float)(m_d_currentTime / (c_d_scrollTime * 0.5)) - 1);
                        if (!m_b_scrolled)
                        {
                            m_S_state--;
                            if (m_S_state < State.Story)
                            {
                                m_S_state = State.Points3;
                            }
                            m_b_scrolled = true;
                        }
                    }
                    m_f_totalScrollOffset += m_f_scrollOffset - f_previousOffset;
                    if (m_d_currentTime >= c_d_scrollTime)
                    {
                        m_SS_screenState = ScreenState.Idle;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gamepad B or the keyboard Back key returns to the previous screen without storing this
        /// frame's input. Otherwise, and only while idle, Down/Right start a scroll to the next
        /// table and Up/Left to the previous one.
        /// </summary>
        public override void HandleInput()
        {
            KeyboardState a_KS_inputKeyboard = Keyboard.GetState();
            GamePadState a_GS_inputGamepad = GamePad.GetState(m_SM_ScreenManager.PlayerIndices[0]);

            if (Heartblood.Source.Util.ButtonFlagUp(Buttons.B, a_GS_inputGamepad, m_G_oldGamepad)
               || Heartblood.Source.Util.KeyFlagUp(Keys.Back, a_KS_inputKeyboard, m_K_oldKeyboard))
            {
                m_SM_ScreenManager.SetCurrentScreen(m_SC_backward);
            }
            else
            {
                // Input during a running scroll is ignored, so a scroll cannot restart midway.
                if (m_SS_screenState == ScreenState.Idle)
                {
                    if (VellavexMainMenuScreen.Down(a_GS_inputGamepad, m_G_oldGamepad) || Heartblood.Source.Util.KeyFlagUp(Keys.Right, a_KS_inputKeyboard, m_K_oldKeyboard))
                    {
                        // The offset and timer restart at 0 so the new animation begins from the
                        // table's resting position.
                        m_f_scrollOffset = 0;
                        m_SS_screenState = ScreenState.ScrollUp;
                        m_d_currentTime = 0;
                    }
                    else if (VellavexMainMenuScreen.Up(a_GS_inputGamepad, m_G_oldGamepad) || Heartblood.Source.Util.KeyFlagUp(Keys.Left, a_KS_inputKeyboard, m_K_oldKeyboard))
                    {
                        m_f_scrollOffset = 0;
                        m_SS_screenState = ScreenState.ScrollDown;
                        m_d_currentTime = 0;
                    }
                }

                // Stored for the next frame's comparison. This is skipped when leaving via Back.
                m_G_oldGamepad = a_GS_inputGamepad;
                m_K_oldKeyboard = a_KS_inputKeyboard;
            }
        }

        /// <summary>
        /// Turning overlay mode on also picks the table for the currently configured mode through
        /// ShowCurrentTable. Turning it off keeps the current table.
        /// </summary>
        public void SetDrawAsOverlay(bool p_value)
        {
            m_b_drawAsOverlay = p_value;
            if(p_value)
            {
                m_C_color = Util.ColorWhite;
                ShowCurrentTable();
            }
            else
            {
                m_C_color = Color.Black;
            }
        }

        /// <summary>
        /// Maps the active winning condition to a table. A point limit matching neither of the
        /// first two configured values falls to Points3. A time limit matching neither of the first
        /// two leaves m_S_state unchanged, as does any other condition.
        /// </summary>
        public void ShowCurrentTable()
        {
            switch (WinningCondition.GetWinningCondition())
            {
                case WinningCondition.Condition.Story:
                    m_S_state = State.Story;
                    break;
                case WinningCondition.Condition.Endless:
                    m_S_state = State.Endless;
                    break;
                case WinningCondition.Condition.Survival:
                    m_S_state = State.Survival;
                    break;
                case WinningCondition.Condition.PointLimit:
                    if(WinningCondition.GetValue() == GameConfigurationScreen.m_i_points[0])
                    {
                        m_S_state = State.Points1;
                    } else if(WinningCondition.GetValue() == GameConfigurationScreen.m_i_points[1])
                    {
                        m_S_state = State.Points2;
                    } else
                    {
                        m_S_state = State.Points3;
                    }
                    break;
                case WinningCondition.Condition.Time:
                    if(WinningCondition.GetValue() == GameConfigurationScreen.m_i_time[0])
                    {
                        m_S_state = State.Time5;
                    } else if(WinningCondition.GetValue() == GameConfigurationScreen.m_i_time[1])
                    {
                        m_S_state = State.Time10;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Non-overlay mode draws in layers. First the main menu, rendered to a target and drawn
        /// opaque. Then the paper background, translated by m_f_totalScrollOffset. Then the back
        /// button, title and arrows, untranslated. The table heading and rows are drawn in both
        /// modes.
        /// </summary>
        public override void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
        {
            if (!m_b_drawAsOverlay)
            {
                RenderTarget2D menuImage = ((VellavexMainMenuScreen)m_SC_backward).RenderToRendertarget(p_spriteBatch, p_graphics);

                p_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque);
                p_spriteBatch.Draw(menuImage, Vector2.Zero, Util.ColorWhite);
                p_spriteBatch.End();
                
                p_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, Matrix.CreateTranslation(0, m_f_totalScrollOffset, 0));
                m_PB_background.Draw(p_spriteBatch, m_f_totalScrollOffset, c_f_scorllDistance);
                p_spriteBatch.End();

                p_spriteBatch.Begin();

                // The back button is placed relative to the screen size, for example at about
                // (863, 612) on a 1280×720 screen.
                m_NB_back.Draw(p_spriteBatch, new Vector2(0.674f * m_SM_ScreenManager.ScreenWidth, 0.85f * m_SM_ScreenManager.ScreenHeight));

                p_spriteBatch.DrawString(Game1.s_SF_vellavexFontBig, "Highscores", new Vector2(340, 20), m_C_color, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);

                // The same arrow texture is centred on its origin and scaled to 0.8. It is flipped
                // vertically for the top arrow and drawn as is for the bottom one.
                p_spriteBatch.Draw(m_T_scroll, new Vector2(140, 105), null, Color.White, 0, new Vector2(m_T_scroll.Width * 0.5f, m_T_scroll.Height * 0.5f), 0.8f, SpriteEffects.FlipVertically, 0);
                p_spriteBatch.Draw(m_T_scroll, new Vector2(140, 615), null, Color.White, 0, new Vector2(m_T_scroll.Width * 0.5f, m_T_scroll.Height * 0.5f), 0.8f, SpriteEffects.None, 0);
            }
            else
            {
                p_spriteBatch.DrawString(Game1.s_SF_vellavexFontBig, "Highscores", new Vector2(20, 20), m_C_color, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
            }

            Vector2 v2_titlePosition = new Vector2(383, 98);
            // Story, Survival and Endless lead with score and show name, combo and time.
            // Time-attack tables lead with score and omit the time column. Point-rush tables lead
            // with time. The score flag is false in every case, so the score appears only as the
            // first column.
            switch (m_S_state)
            {
                case State.Story:
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Storymode", v2_titlePosition, m_C_color);
                    DrawTable(HighscoreTables.s_T_tables.m_D_tableStory, Score, true, false, true, true, p_spriteBatch);
                    break;
                case State.Survival:
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Survival", v2_titlePosition, m_C_color);
                    DrawTable(HighscoreTables.s_T_tables.m_D_tableSurvival, Score, true, false, true, true, p_spriteBatch);
                    break;
                case State.Endless:
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Endless", v2_titlePosition, m_C_color);
                    DrawTable(HighscoreTables.s_T_tables.m_D_tableEndless, Score, true, false, true, true, p_spriteBatch);
                    break;
                case State.Time5:
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Timeattack  5min", v2_titlePosition, m_C_color);
                    DrawTable(HighscoreTables.s_T_tables.m_D_tableTime5, Score, true, false, true, false, p_spriteBatch);
                    break;
                case State.Time10:
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Timeattack 10min", v2_titlePosition, m_C_color);
                    DrawTable(HighscoreTables.s_T_tables.m_D_tableTime10, Score, true, false, true, false, p_spriteBatch);
                    break;
                case State.Points1:
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Pointrush  250000", v2_titlePosition, m_C_color);
                    DrawTable(HighscoreTables.s_T_tables.m_D_tablePoints1, Time, true, false, true, false, p_spriteBatch);
                    break;
                case State.Points2:
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Pointrush  500000", v2_titlePosition, m_C_color);
                    DrawTable(HighscoreTables.s_T_tables.m_D_tablePoints2, Time, true, false, true, false, p_spriteBatch);
                    break;
                case State.Points3:
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Pointrush 1000000", v2_titlePosition, m_C_color);
                    DrawTable(HighscoreTables.s_T_tables.m_D_tablePoints3, Time, true, false, true, false, p_spriteBatch);
                    break;
                default:
                    break;
            }

            if (!m_SM_ScreenManager.SavingEnabled)
            {
                VellavexMainMenuScreen.DrawSavingDisabled(p_spriteBatch);
            }
        }

        /// <summary>
        /// Draws a header row (i = -1) and then rows for entries 0 to 9, so p_table needs at least
        /// ten entries; the first column's header comes from p_table[0]. Every column but the first
        /// is optional. x resets for each row while y steps 40 px, so the last row sits 400 px
        /// below the header.
        /// </summary>
        private void DrawTable(HighScoreData[] p_table, PrimaryKeyDelegate p_primaryKeyDelegate, bool p_drawName, bool p_drawScore, bool p_drawCombo, bool p_drawTime, SpriteBatch p_spriteBatch)
        {
            Vector2 v2_drawPosition = m_v2_startPosition;
            // The scroll offset shifts the whole table vertically during the animation.
            v2_drawPosition.Y += m_f_scrollOffset;
            for (int i = -1; i < 10; i++)
            {
                if (i < 0) //title
                {
                    string s_primaryTitle = p_primaryKeyDelegate(p_table[0], true);
                    // Right-aligned: the text is moved left by its measured width so that it ends
                    // at the anchor x.
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, s_primaryTitle, v2_drawPosition - new Vector2(Game1.s_SF_vellavexFont25.MeasureString(s_primaryTitle).X, 0), m_C_color);
                }
                else
                {
                    string s_primaryScore = p_primaryKeyDelegate(p_table[i], false);
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, s_primaryScore, v2_drawPosition - new Vector2(Game1.s_SF_vellavexFont20.MeasureString(s_primaryScore).X, 0), m_C_color);
                }
                
                v2_drawPosition.X += m_f_spacingX;

                if(p_drawName)
                {
                    if(i < 0) //title
                    {
                        p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Name", v2_drawPosition, m_C_color);
                    }
                    else
                    {
                        // Entries without a name show a dash.
                        if (p_table[i].name != null)
                        {
                            p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, p_table[i].name, v2_drawPosition, m_C_color);
                        }
                        else
                        {
                            p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, "-", v2_drawPosition, m_C_color);
                        }
                    }

                    v2_drawPosition.X += m_f_spacingX + c_f_nameSpace;
                }

                if(p_drawScore)
                {
                    if(i < 0) //title
                    {
                        p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Score", v2_drawPosition, m_C_color);   
                    }
                    else
                    {
                        p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, p_table[i].score.ToString(), v2_drawPosition, m_C_color);
                    }
                    v2_drawPosition.X += m_f_spacingX + c_f_scoreSpace;
                    
                }

                if(p_drawCombo)
                {
                    if (i < 0) //title
                    {
                        p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Combo", v2_drawPosition, m_C_color);
                    }
                    else
                    {
                        p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, p_table[i].combo.ToString(), v2_drawPosition, m_C_color);
                    }
                    v2_drawPosition.X += m_f_spacingX + c_f_comboSpace;
                }

                if(p_drawTime)
                {
                    if (i < 0) //title
                    {
                        p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Time", v2_drawPosition, m_C_color);
                    }
                    else
                    {
                        p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, FormattedTime(p_table[i].time), v2_drawPosition, m_C_color);
                    }
                    v2_drawPosition.X += m_f_spacingX + c_f_timeSpace;
                }

                // Resetting x starts each row at the anchor again.
                v2_drawPosition.X = m_v2_startPosition.X;
                v2_drawPosition.Y += m_f_spacingY;
            }

        }

        /// <summary>
        /// First-column delegates return the header text when p_title is true, and the entry's
        /// value as text otherwise.
        /// </summary>
        private string Score(HighScoreData p_data, bool p_title)
        {
            if (p_title)
            {
                return "Score";
            }
            return p_data.score.ToString();
        }

        private string Height(HighScoreData p_data, bool p_title)
        {
            if (p_title)
            {
                return "Echt?";
            }
            return p_data.height.ToString();
        }

        private string Combo(HighScoreData p_data, bool p_title)
        {
            if (p_title)
            {
                return "Combo";
            }
            return p_data.combo.ToString();
        }

        /// <summary>
        /// Point-rush tables lead with this column, which formats the stored seconds the same way
        /// as the Time column.
        /// </summary>
        private string Time(HighScoreData p_data, bool p_title)
        {
            if (p_title)
            {
                return "Time";
            }
            return FormattedTime(p_data.time);
        }

        /// <summary>
        /// Casting to int drops the fractional seconds before formatting, so 125.9 becomes 2
        /// minutes 5 seconds.
        /// </summary>
        private string FormattedTime(double p_seconds)
        {
            TimeSpan time = new TimeSpan(0, 0, 0, (int)p_seconds, 0);
            return string.Format("{0:T}", time);
        }
    }

    
}
