/*
 * Plays the ending sequence over the gameplay screen it came from, casting m_SC_backward to
 * GameScreen02 to read its camera, player and gameplay render target. Update runs a timed state
 * machine that pauses while the Guide is visible: Stopping eases the camera to rest, Waiting
 * pauses, Rumble shakes the camera, PlayingOutro scrolls upward while the pictures drift, and
 * ClosingScroll lifts the scroll edge until ContinueOrRestart. Draw composes the gameplay image
 * and the pictures in a render target, multiplies that over the background and paper, and also
 * makes the switch from PlayingOutro to ClosingScroll. HandleInput is checked in every state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Heartblood.Source;
using Heartblood.Source.Menu;

namespace Vellavex.Source.Screens
{
	class OutroScreen : Screen
	{
        /// <summary>
        /// States advance in declared order. ContinueOrRestart has no Update case, so the sequence
        /// holds there.
        /// </summary>
        enum State
        {
            Stopping,
            Waiting,
            Rumble,
            PlayingOutro,
            ClosingScroll,
            ContinueOrRestart,
        }

        State m_S_state;

        // Constants
        double c_d_stoppingTime = 2000.0;
        /// <summary>
        /// Durations in milliseconds, compared with m_d_currentTime. Stopping, Waiting and Rumble
        /// each reset that timer when they hand over.
        /// </summary>
        double c_d_waitingTime = 200.0;
        double c_d_rumbleTime = 2000.0;
        double c_d_closingTime = 1000.0;

        // Fields
        Texture2D m_T_texture2;
        
        PaperScrollAnimation m_PSA_scroll;
        Vector2 m_v2_scrollPosition;
        Vector2 m_v2_offsetScroll;

        /// <summary>
        /// Input from the previous frame, kept so HandleInput can compare it with the current
        /// state.
        /// </summary>
        GamePadState m_G_oldGamePad;
        KeyboardState m_K_oldKeyboard;

        BlendState m_BS_multiply;
        BlendState m_BS_alphaBlend;

        PaperBackground m_PB_paperBackground;
        
        /// <summary>
        /// m_C_camera drives the background, scroll and paper pass and takes the shake.
        /// m_C_cameraGameplay is passed to the gameplay screen's draw. m_C_cameraRendertarget
        /// places content inside the render target.
        /// </summary>
        Camera2D m_C_camera;
        Camera2D m_C_cameraRendertarget;
        Camera2D m_C_cameraGameplay;
        /// <summary>
        /// Upward distance, accumulated at 120 units per second during PlayingOutro and
        /// ClosingScroll.
        /// </summary>
        float m_f_offset;

        Texture2D[] m_T_textures;
        Vector2[] m_v2_picturePositions;

        RenderTarget2D m_RT_multiplyTarget;
        float m_f_rotation;

        /// <summary>
        /// The player's screen Y when the outro starts: its world Y plus the camera Y, since the
        /// camera matrix adds PositionY.
        /// </summary>
        float m_f_initialDistance;
        float m_f_initialCameraSpeed;

        float m_f_acceleration;
        float m_f_velocity;

        double m_d_currentTime;

        float m_f_cameraOffsetX;

        float m_f_initialCameraY;

        Texture2D[] m_T_paperBackgrounds;
        Rectangle m_R_paperBackground;
        Rectangle m_R_paperBackgroundSource;

        float m_f_closingDistance;

        VellavexPictureButton m_PB_continue;
        VellavexPictureButton m_PB_backToMain;

        Vector2 m_v2_bossLeftOffset;
        Vector2 m_v2_bossRightOffset;

        /// <summary>
        /// Button Y as a fraction of screen height.
        /// </summary>
        float m_f_buttonHeight;

        // Constructor
        public OutroScreen(ScreenManager p_screenManager, GraphicsDevice p_graphics) :
            base(p_screenManager)
        {
            m_T_texture2 = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\MainMenuBackground_02");

            m_PSA_scroll = new PaperScrollAnimation();
            m_v2_scrollPosition = new Vector2(m_SM_ScreenManager.ScreenWidthOver2, m_SM_ScreenManager.ScreenHeightOver2);

            m_PB_paperBackground = new PaperBackground();

            m_C_camera = new Camera2D();
            m_C_cameraGameplay = new Camera2D();
            m_C_cameraRendertarget = new Camera2D();

            m_BS_multiply = new BlendState();
            // Multiply blending computes src * dest + dest * (1 - srcAlpha). For opaque pixels
            // this is src * dest, so white leaves the background unchanged and darker pixels
            // darken it.
            m_BS_multiply.ColorSourceBlend = Blend.DestinationColor;
            m_BS_multiply.AlphaSourceBlend = Blend.DestinationColor;

            m_BS_multiply.ColorDestinationBlend = Blend.InverseSourceAlpha;
            m_BS_multiply.AlphaDestinationBlend = Blend.InverseSourceAlpha;

            m_BS_alphaBlend = BlendState.AlphaBlend;

            // A 640 x 720 target; Draw places it at screen x 320.
            m_RT_multiplyTarget = new RenderTarget2D(p_graphics, 2 * 320, 720);

            m_T_textures = new Texture2D[]{
                p_screenManager.Content.Load<Texture2D>("Textures\\introOutro\\frame_06_left"),
                p_screenManager.Content.Load<Texture2D>("Textures\\introOutro\\frame_06_01"),
                p_screenManager.Content.Load<Texture2D>("Textures\\introOutro\\frame_07"),
                p_screenManager.Content.Load<Texture2D>("Textures\\introOutro\\frame_07_01"),
                p_screenManager.Content.Load<Texture2D>("Textures\\introOutro\\frame_06_right"),
            };

            // Positions are inside the render target. Index 3 is drawn around its centre, which is
            // why its Y has a half-height term. Index 1 moves in PlayingOutro and is reset in
            // Initialize.
            m_v2_picturePositions = new Vector2[]
            {
                new Vector2(100, -1100),
                new Vector2(320 - m_T_textures[1].Width * 0.5f, -1100),
                new Vector2(0, -1200 -910),
                new Vector2(320, -1300 -1000+ m_T_textures[3].Height * 0.5f),
                new Vector2(300, -1100),
            };

            // Index 0 is the start sheet and index 1 is the repeating sheet, both used for the
            // boss section in Draw.
            m_T_paperBackgrounds = new Texture2D[]{
                p_screenManager.Content.Load<Texture2D>("Textures\\paperBackground_start"),
                p_screenManager.Content.Load<Texture2D>("Textures\\paperBackground_01"),
            };

            // Only X and Width matter here; Draw overwrites Y and Height before every use.
            m_R_paperBackground = new Rectangle(0, (int)m_SM_ScreenManager.ScreenWidthOver2,
                (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight);
            m_R_paperBackgroundSource = new Rectangle(0, 0, (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight);

            // The buttons are only drawn; their actions live in HandleInput.
            m_PB_continue = new VellavexPictureButton(Game1.s_SF_buttonImages, "1", "Continue Playing");
            m_PB_backToMain = new VellavexPictureButton(Game1.s_SF_buttonImages, "3", "Back To Main");
        }

        // Methods
        public override void Initialize()
        {
            m_S_state = State.Stopping;
            // Chained assignment: both cameras and the stored start Y take the gameplay camera's
            // Y. The cast throws if the previous screen is not a GameScreen02.
            m_f_initialCameraY = m_C_cameraGameplay.PositionY = m_C_camera.PositionY = ((GameScreen02)m_SC_backward).Camera.PositionY;
            m_f_initialCameraSpeed = ((GameScreen02)m_SC_backward).Camera.LastSpeedY / 16.0f * 1000.0f;

            // Screen Y of the player at the start, which Stopping later moves to mid-screen.
            m_f_initialDistance = ((GameScreen02)m_SC_backward).Players[0].Position.Y + m_C_cameraGameplay.PositionY;
            
            m_f_offset = 0;

            m_C_cameraRendertarget.PositionX = 0.0f;
            m_C_cameraRendertarget.PositionY = 0.0f;

            float stoppingTimeSeconds = (float)c_d_stoppingTime / 1000.0f;
            m_f_acceleration = ((float)m_SM_ScreenManager.ScreenHeightOver2 - m_f_initialDistance - m_f_initialCameraSpeed * stoppingTimeSeconds) / (stoppingTimeSeconds * stoppingTimeSeconds) * 2.0f;

            // Restores values that PlayingOutro changes, so a repeated outro starts from the same
            // picture layout.
            m_v2_picturePositions[1].Y = -1100;

            // setting values to pictures
            m_v2_bossLeftOffset = m_v2_bossRightOffset = Vector2.Zero;
            m_f_rotation = 0.5f;

            m_d_currentTime = 0.0;

            // Starts at 80% of screen height; ClosingScroll then keeps it between 50% and 80%.
            m_f_buttonHeight = 0.8f;
            // Scroll edge in world space, at the same screen offset the gameplay scroll rests at,
            // since screen y = world y + camera Y.
            m_v2_scrollPosition.Y = -m_C_camera.PositionY + PaperScroll.c_f_desiredDistanceToScreenTop;
        }

        public override void Unload()
        {
        }

        public override void Update(GameTime p_gameTime)
        {
            m_C_camera.Update();
            m_C_cameraRendertarget.Update();

            double elapsedSeconds = p_gameTime.ElapsedGameTime.TotalSeconds;

            // Runs even while the Guide is visible.
            Waterfall.Update(p_gameTime, (float)elapsedSeconds, m_C_camera.PositionY);

            // No time accumulates while the Guide is shown, so the timed states resume where they
            // stopped.
            if(!Guide.IsVisible)
            {
                switch(m_S_state)
                {
                    case State.Stopping:
                        {
                            m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                            float normTime = (float)(m_d_currentTime / c_d_stoppingTime);
                            
                            // Ease-out quartic 1 - (1 - t)^4, from the start Y to start +
                            // ScreenHeightOver2 - m_f_initialDistance. That shift moves the
                            // player's starting screen Y to mid-screen. At t = 0.5 the camera has
                            // covered 93.75% of the way. Both cameras are set, so the gameplay
                            // draw follows.
                            m_C_camera.PositionY = m_C_cameraGameplay.PositionY = 
                                MathHelper.Lerp(m_f_initialCameraY, m_f_initialCameraY + (float)m_SM_ScreenManager.ScreenHeightOver2 - m_f_initialDistance, 1.0f - (float)Math.Pow(1.0f - normTime, 4));
                            // Keeps the scroll edge at a fixed screen offset while the camera
                            // moves.
                            m_v2_scrollPosition.Y = -m_C_camera.PositionY + PaperScroll.c_f_desiredDistanceToScreenTop;

                            if(m_d_currentTime >= c_d_stoppingTime)
                            {
                                m_S_state = State.Waiting;
                                m_d_currentTime = 0.0f;
                            }
                        }
                        break;

                    case State.Waiting:
                        {
                            m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

                            if(m_d_currentTime >= c_d_waitingTime)
                            {
                                m_S_state = State.Rumble;
                                m_d_currentTime = 0.0;
                            }
                        }
                        break;

                    case State.Rumble:
                        {
                            m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                            
                            // Ramps linearly from 0 to 1 over c_d_rumbleTime.
                            float rumbleStrength = MathHelper.Lerp(0.0f, 1.0f, (float)(m_d_currentTime / c_d_rumbleTime));

                            // Adds a sine step at 30 and 36 radians per second to the current
                            // position every frame rather than setting it. Only m_C_camera moves;
                            // Draw uses its difference from m_C_cameraGameplay to shift the render
                            // target with the shake.
                            m_C_camera.PositionY += (float)Math.Sin(p_gameTime.TotalGameTime.TotalSeconds * 3 * 10) * 25 * rumbleStrength;
                            m_C_camera.PositionX += (float)Math.Sin(p_gameTime.TotalGameTime.TotalSeconds * 4 * 9) * 30 * rumbleStrength;
                            
                            ((GameScreen02)m_SC_backward).Players[0].PositionY -= 10.0f * rumbleStrength * (float)p_gameTime.ElapsedGameTime.TotalSeconds;

                            if(m_d_currentTime >= c_d_rumbleTime)
                            {
                                m_S_state = State.PlayingOutro;
                                m_d_currentTime = 0.0d;
                                m_f_cameraOffsetX = m_C_camera.PositionX;
                            }
                        }
                        break;

                    case State.PlayingOutro:
                        {
                            m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

                            m_C_camera.PositionX = Util.Interpolate(m_C_camera.PositionX, 0.0f, (float)(m_d_currentTime / 500.0f), 0.5f);

                            // move player up
                            ((GameScreen02)m_SC_backward).Players[0].PositionY -= 1400.0f * (float)p_gameTime.ElapsedGameTime.TotalSeconds;

                            // 120 units per second.
                            float speed = (float)elapsedSeconds * 100 * 1.2f;
                            
                            // The gameplay camera no longer changes, so m_C_camera sits m_f_offset
                            // above it. This state has no timed exit; Draw switches it to
                            // ClosingScroll.
                            m_f_offset += speed;

                            // Moves the render-target content by the same amount as the
                            // background.
                            m_C_cameraRendertarget.PositionY += speed;

                            // move camera up
                            m_C_camera.PositionY = m_C_cameraGameplay.PositionY + m_f_offset;

                            m_v2_scrollPosition.Y = -m_C_camera.PositionY + PaperScroll.c_f_desiredDistanceToScreenTop;
                            // move Oscar up
                            m_v2_picturePositions[1].Y -= (float)elapsedSeconds * 25;

                            // Picture 3 is drawn with -m_f_rotation, so it turns from -0.5 at 0.1
                            // radians per second.
                            m_f_rotation -= (float)elapsedSeconds * 0.1f;

                            // The two side pictures drift apart at 10 units per second each.
                            m_v2_bossLeftOffset.X -= (float)elapsedSeconds * 10.0f;
                            m_v2_bossRightOffset.X += (float)elapsedSeconds * 10.0f;

                            m_v2_bossLeftOffset.Y -= (float)elapsedSeconds * 2.0f;
                            m_v2_bossRightOffset.Y += (float)elapsedSeconds * 4.0f;
                        }
                        break;

                    case State.ClosingScroll:
                        {
                            // m_f_offset keeps growing here, but the camera is moved directly
                            // below.
                            m_f_offset += (float)elapsedSeconds * 100 * 1.2f;
                            m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

                            // Same formula as in Draw, so the two must stay in sync. For example,
                            // m_f_initialCameraY 1000, picture 2 at -2110 and a 720-high texture
                            // give 3610 / 720 = 5.01. That truncates to index -5, and bossBottomY
                            // becomes (-5 - 2) * 720 = -5040.
                            int bossPaperIndex = -(int)((m_f_initialCameraY - m_v2_picturePositions[2].Y + 500) / PaperBackground.s_T_texture.Height);

                            float bossBottomY = (bossPaperIndex - 2) * PaperBackground.s_T_texture.Height;

                            // The camera rises until world y bossBottomY sits at mid-screen, then
                            // stops while the scroll keeps moving.
                            if(-m_C_camera.PositionY > bossBottomY - m_SM_ScreenManager.ScreenHeightOver2)
                            {
                                m_C_camera.PositionY += (float)elapsedSeconds * 100 * 1.2f;
                            }
                            
                            // Moves up at the camera's rate, so the scroll holds still on screen
                            // until the camera stops.
                            m_v2_scrollPosition.Y -= (float)elapsedSeconds * 100 * 1.2f;

                            // The scroll's screen Y as a fraction of 720, clamped to 0.5 through
                            // 0.8, so the buttons follow the scroll edge within that band.
                            m_f_buttonHeight = MathHelper.Clamp((m_C_camera.PositionY + m_v2_scrollPosition.Y) / 720.0f, 0.5f, 0.8f);

                            // ContinueOrRestart is reached once the scroll edge passes
                            // bossBottomY.
                            if(m_v2_scrollPosition.Y < bossBottomY)
                            {
                                m_S_state = State.ContinueOrRestart;
                            }
                        }
                        break;
                }
            }
        }

        public override void HandleInput()
        {            
            // getting the states for last and current frame update
            GamePadState currentGamepad = GamePad.GetState(m_SM_ScreenManager.PlayerIndices[0]);
            KeyboardState currentKeyboard = Keyboard.GetState();
            
            // going back to game
            if(Util.ButtonFlagUp(Buttons.A, currentGamepad, m_G_oldGamePad) ||
                Util.KeyFlagUp(Keys.Space, currentKeyboard, m_K_oldKeyboard))
            {
                ((GameScreen02)m_SC_backward).m_b_restart = true;
                // Returns to the gameplay screen with its m_b_restart flag set.
                m_SM_ScreenManager.SetCurrentScreen(m_SC_backward);
            }

            // going to main menu
            if(Util.ButtonFlagUp(Buttons.B, currentGamepad, m_G_oldGamePad) ||
                Util.KeyFlagUp(Keys.Back, currentKeyboard, m_K_oldKeyboard))
            {
                // Goes to the first forward screen.
                m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[0]);
            }
            
            // saving the new states as the old ones
            m_G_oldGamePad = currentGamepad;
            // Saved after both checks, so both compare against the same previous frame.
            m_K_oldKeyboard = currentKeyboard;
        }

        public override void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
        {
            ((GameScreen02)m_SC_backward).DrawGameplay(p_spriteBatch, p_graphics, m_C_cameraGameplay);

            // Cleared to white so areas the sprites leave empty do not change the background in
            // the multiply pass.
            p_graphics.SetRenderTarget(m_RT_multiplyTarget);
            p_graphics.Clear(Util.ColorWhite);

            RenderTarget2D gameplayImage = ((GameScreen02)m_SC_backward).RenderTargetGameplay;

            // Immediate mode with the render-target camera, which starts at 0,0 and rises during
            // PlayingOutro.
            p_spriteBatch.Begin(SpriteSortMode.Immediate, m_BS_alphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, m_C_cameraRendertarget.SpriteBatchMatrix);

            // The gameplay image goes first so the pictures draw over it.
            p_spriteBatch.Draw(gameplayImage, Vector2.Zero, Util.ColorWhite);

            p_spriteBatch.Draw(m_T_textures[0], m_v2_picturePositions[0] + m_v2_bossLeftOffset, Util.ColorWhite);
            p_spriteBatch.Draw(m_T_textures[1], m_v2_picturePositions[1], Util.ColorWhite);
            p_spriteBatch.Draw(m_T_textures[4], m_v2_picturePositions[4] + m_v2_bossRightOffset, Util.ColorWhite);

            p_spriteBatch.Draw(m_T_textures[2], m_v2_picturePositions[2], Util.ColorWhite);
            // Rotated around its centre; the stored position already holds that centre.
            p_spriteBatch.Draw(m_T_textures[3], m_v2_picturePositions[3], null, Util.ColorWhite, -m_f_rotation,
                new Vector2(m_T_textures[3].Width * 0.5f, m_T_textures[3].Height * 0.5f), 1.0f, SpriteEffects.None, 0.0f);

            p_spriteBatch.End();

            // reset render target
            p_graphics.SetRenderTarget(null);

            // Menu background across the whole screen, drawn before the paper pass.
            p_spriteBatch.Begin();
            p_spriteBatch.Draw(m_T_texture2, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), null, Util.ColorWhite, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
            p_spriteBatch.End();

            // BackToFront with the shaking, rising main camera.
            p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_alphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, m_C_camera.SpriteBatchMatrix);

            m_PSA_scroll.Draw(p_spriteBatch, m_v2_scrollPosition.Y, 0, 1.0f);
            
            // Until the camera Y reaches this threshold the normal paper background is drawn. Past
            // it, fixed sheets around bossPaperIndex replace it.
            if(m_C_camera.PositionY < m_f_initialCameraY - m_v2_picturePositions[2].Y + 500)
            {
                m_PB_paperBackground.Draw(p_spriteBatch, m_C_camera.PositionY, 720.0f);
            }
            else
            {
                m_R_paperBackground.Height = m_T_paperBackgrounds[1].Height;

                // Same computation as in ClosingScroll.
                int bossPaperIndex = -(int)((m_f_initialCameraY - m_v2_picturePositions[2].Y + 500) / PaperBackground.s_T_texture.Height);
                m_R_paperBackground.Y = bossPaperIndex * PaperBackground.s_T_texture.Height;

                p_spriteBatch.Draw(m_T_paperBackgrounds[1], m_R_paperBackground, null, Util.ColorWhite, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);

                m_R_paperBackground.Y = (bossPaperIndex - 1) * PaperBackground.s_T_texture.Height;

                // Clipped to the span from the sheet's top down to the scroll Y and clamped to 0
                // through the start sheet's height, so these sheets shrink as the scroll edge
                // rises.
                m_R_paperBackgroundSource.Height = m_R_paperBackground.Height = 
                    (int)MathHelper.Clamp(m_v2_scrollPosition.Y - m_R_paperBackground.Y, 0, m_T_paperBackgrounds[0].Height);
                
                p_spriteBatch.Draw(m_T_paperBackgrounds[1], m_R_paperBackground, m_R_paperBackgroundSource, Util.ColorWhite, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
                
                // One sheet higher, drawn with the start-sheet texture and clipped the same way.
                m_R_paperBackground.Y -= m_T_paperBackgrounds[1].Height;
                m_R_paperBackgroundSource.Height = m_R_paperBackground.Height =
                    (int)MathHelper.Clamp(m_v2_scrollPosition.Y - m_R_paperBackground.Y, 0, m_T_paperBackgrounds[0].Height);

                p_spriteBatch.Draw(m_T_paperBackgrounds[0], m_R_paperBackground, m_R_paperBackgroundSource, Util.ColorWhite, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);

                // The only switch into ClosingScroll, made once the camera's top edge (world y
                // -PositionY) reaches the top sheet.
                if(m_S_state == State.PlayingOutro && -m_C_camera.PositionY <= m_R_paperBackground.Y)
                {
                    m_S_state = State.ClosingScroll;
                    m_f_closingDistance = m_C_camera.PositionY - m_SM_ScreenManager.ScreenHeightOver2 + m_R_paperBackground.Y;
                }
            }

            p_spriteBatch.End();

            // Multiply pass without a camera matrix, in screen space.
            p_spriteBatch.Begin(SpriteSortMode.Immediate, m_BS_multiply, SamplerState.LinearClamp, null, null);
            
            // During Rumble only m_C_camera moves. The target is shifted by its X, and by its Y
            // minus the gameplay camera's Y, so it follows the shake.
            if(m_S_state == State.Rumble) // rumble offset because camera has moved
            {
                // Only the top 720 - 105 + 14 = 629 rows of the target are drawn, both here and in
                // the other branch.
                p_spriteBatch.Draw(m_RT_multiplyTarget, 
                    new Vector2(320.0f + m_C_camera.PositionX, m_C_camera.PositionY - m_C_cameraGameplay.PositionY), 
                    new Rectangle(0, 0, m_RT_multiplyTarget.Width, (int)(m_RT_multiplyTarget.Height - 105f + 14f)), 
                    Util.ColorWhite);
            }
            else
            {
                p_spriteBatch.Draw(m_RT_multiplyTarget, new Vector2(320.0f, 0.0f), new Rectangle(0, 0, m_RT_multiplyTarget.Width, (int)(m_RT_multiplyTarget.Height - 105f + 14f)), Util.ColorWhite);
            }

            p_spriteBatch.End();

            p_spriteBatch.Begin();
            
            // Buttons sit at 27.4% and 60.7% of screen width, at m_f_buttonHeight of screen
            // height.
            m_PB_continue.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * 0.274f, m_SM_ScreenManager.ScreenHeight * m_f_buttonHeight));
            m_PB_backToMain.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * 0.607f, m_SM_ScreenManager.ScreenHeight * m_f_buttonHeight));
        }
    }
}
