/*
 * Plays the intro sequence and then hands control to the first forward screen, which is cast to
 * GameScreen02. In Update, a state machine runs Opening, then Story, then StartingGame, then
 * PlayerBounce, driven by a scroll position and three Camera2D objects; the blocks after the
 * switch animate story pictures according to how far the main camera has travelled. Draw branches
 * on the same state. It renders the pictures into a 640x720 render target, paints the sky and
 * paper, then multiplies the target over them at x=320. Initialize resets every animated value and
 * prepares the gameplay screen, so it must run before each showing.
 */
using System;
using SpriteSheetRuntime;
using Heartblood.Source.Menu;
using Heartblood.Source;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Vellavex.Source.Screens
{
    /// <summary>
    /// Screen whose Draw is entered with a SpriteBatch already begun and always returns with one
    /// begun. Story and the gameplay states end and restart it several times in between.
    /// </summary>
    class IntroScreen : Screen
    {
        /// <summary>
        /// Pixels per second for scroll unrolling, story camera travel and gameplay camera travel;
        /// at 100, moving 720 pixels takes 7.2 seconds.
        /// </summary>
        public const float c_f_scrollSpeed = 100;
        /// <summary>
        /// Distance the story camera travels before StartingGame begins. It is also the gameplay
        /// camera's starting Y and part of the player's landing line, 4822 + 720 + 600 = 6142.
        /// </summary>
        private const float c_f_initialCameraGameplayOffset = 720;

        /// <summary>
        /// Update moves forward through Opening, Story, StartingGame and PlayerBounce in that
        /// order; Draw shares one branch for the last two.
        /// </summary>
        private enum State
        {
            Opening,
            Story,
            ScrollingFast,
            StartingGame,
            PlayerBounce,
        }

        private Texture2D m_T_textureBackgroundSky;
        /// <summary>
        /// Only Y changes; it grows at c_f_scrollSpeed in every state except PlayerBounce and is
        /// passed to the scroll animation as the unrolled edge.
        /// </summary>
        private Vector2 m_v2_scrollPosition;
        private float m_f_scrollStart;
        private float m_f_scrollDestination;
        /// <summary>
        /// Previous frame's input states, kept so HandleInput can compare against them for skip
        /// detection.
        /// </summary>
        private GamePadState m_G_oldGamePad;
        private KeyboardState m_K_oldKeyboard;
        private Texture2D[] m_T_paperBackgrounds;
        private Texture2D[] m_T_textures;
        /// <summary>
        /// World positions in render-target camera space; besides placing textures they serve as
        /// thresholds for camera distance in Update.
        /// </summary>
        private Vector2[] m_v2_picturePositions;
        /// <summary>
        /// Destination and source rectangles are given the same height so the paper texture is
        /// cropped while it unrolls rather than stretched.
        /// </summary>
        private Rectangle m_R_paperBackground;
        private Rectangle m_R_paperBackgroundSource;

        /// <summary>
        /// m_BS_multiply gives result = destination × source colour, so white pixels in the render
        /// target leave the background untouched and darker pixels tint it.
        /// </summary>
        private BlendState m_BS_multiply;        private BlendState m_BS_nonPremultiplied;
        private State m_S_state;
        private PaperBackground m_PB_paperBackground;
        /// <summary>
        /// m_C_camera moves the scroll and paper, m_C_cameraRendertarget follows it for pictures
        /// drawn into the render target, and m_C_cameraGameplay is handed to the gameplay screen.
        /// </summary>
        private Camera2D m_C_camera;
        private Camera2D m_C_cameraRendertarget;
        private Camera2D m_C_cameraGameplay;
        /// <summary>
        /// Receives all story pictures and the gameplay image, then is multiplied onto the screen.
        /// </summary>
        private RenderTarget2D m_RT_multiplyTarget;
        /// <summary>
        /// Grows at scroll speed while the gameplay camera moves, so the gameplay image drawn at
        /// 4822 + offset keeps pace with the camera.
        /// </summary>
        private float m_f_gameplayOffset;
        /// <summary>
        /// When set before Initialize, the intro is skipped straight to the forward screen and the
        /// flag is cleared.
        /// </summary>
        public bool m_b_skipIntro;

        private PaperScrollAnimation m_PSA_scroll;

        private float m_f_fadeValuePicture2;
        private float m_f_offsetPicture3;

        /// <summary>
        /// Accumulated offsets for the lightning and suction animations, added to base picture
        /// positions in Draw; all are reset to zero in Initialize.
        /// </summary>
        private Vector2 m_v2_lighteningOffset;
        private Vector2 m_v2_vellavexLighteningOffset;
        private Vector2 m_v2_masuLighteningOffset;
        private Vector2 m_v2_vellavexSuckOffset;
        private Vector2 m_v2_masuSuckOffset;
        private float m_f_vellavexSuckScale;
        /// <summary>
        /// Alpha used to crossfade textures 8 and 10 at the same spot; see the sine in Update.
        /// </summary>
        private float m_f_lighteningFadeValue;
        private double m_d_lighteningTime;
        private double m_d_suckTime;
        
        /// <summary>
        /// Crossfade amount between textures 2 and 11 drawn at picturePositions[3]; it rises from 0
        /// with camera distance.
        /// </summary>
        private float m_f_spuckFade;

        /// <summary>
        /// Rotation in radians of texture 12, which is drawn centred on its own middle.
        /// </summary>
        private float m_f_strudelRotation;

        // Player
        private bool m_b_drawRealVellavex;
        /// <summary>
        /// Player sprite sheet, drawn into the render target once the gameplay reveal begins.
        /// </summary>
        private SpriteSheet m_SS_player;
        private Vector2 m_v2_playerPosition;
        private Vector2 m_v2_playerVelocity;
        /// <summary>
        /// Frame index looked up by name from m_SS_player.
        /// </summary>
        private int m_i_currentAnimationFrame;

        private VellavexPictureButton m_PB_buttonSkip;

        public IntroScreen(ScreenManager p_screenManager, GraphicsDevice p_graphics)
            : base(p_screenManager)
        {
            m_T_textureBackgroundSky = p_screenManager.Content.Load<Texture2D>(@"Textures\Menu\MainMenuBackground_02");
            m_PSA_scroll = new PaperScrollAnimation(); 
            // The scroll starts at screen centre; Initialize restores Y from m_f_scrollStart.
            m_v2_scrollPosition = new Vector2(m_SM_ScreenManager.ScreenWidthOver2, m_SM_ScreenManager.ScreenHeightOver2);
            m_f_scrollStart = m_v2_scrollPosition.Y;
            // Opening ends when the scroll Y reaches this value.
            m_f_scrollDestination = PaperScroll.c_f_desiredDistanceToScreenTop;
            m_T_paperBackgrounds = new Texture2D[2]
            {
                p_screenManager.Content.Load<Texture2D>(@"Textures\paperBackground_start"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\paperBackground_01"),
            };
            m_R_paperBackground = new Rectangle(0, (int)m_SM_ScreenManager.ScreenWidthOver2, (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight);
            m_R_paperBackgroundSource = new Rectangle(0, 0, (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight);
            m_PB_paperBackground = new PaperBackground();
            m_C_camera = new Camera2D();
            m_C_cameraGameplay = new Camera2D();
            m_C_cameraRendertarget = new Camera2D();
            // Zero source factor plus SourceColor destination factor makes the output destination
            // × source, a multiply blend.
            m_BS_multiply = new BlendState();
            m_BS_multiply.ColorSourceBlend  = Blend.Zero;
            m_BS_multiply.AlphaSourceBlend = Blend.Zero;
            m_BS_multiply.ColorDestinationBlend = Blend.SourceColor;
            m_BS_multiply.AlphaDestinationBlend = Blend.SourceColor;
            m_BS_nonPremultiplied = BlendState.NonPremultiplied;
            // Fixed 640x720 target; the composite later crops it to 720 - 105 + 14 = 629 rows.
            m_RT_multiplyTarget = new RenderTarget2D(p_graphics, 640, 720);
            m_T_textures = new Texture2D[13]
            {
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_01"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_02"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_05"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\Intro_verlauf"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_03"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_04"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_04_01"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_04_02"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_03_01"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_02_01"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_03_02"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_05_01"),
                p_screenManager.Content.Load<Texture2D>(@"Textures\introOutro\frame_04_swirl"),
            };
            // Index pairs used together in Draw: [7] and [11] feed the lightning pictures, [8],
            // [9] and [10] the suction pictures, and [12] is added to [8] for the swirl.
            m_v2_picturePositions = new Vector2[13]
            {
                new Vector2(0, 900), // Backgroundpicture of the first 900 pixel
                new Vector2(-30, 1600), // Backgroundpicture of the second 900 pixel
                new Vector2(200, 2000), // traffic light
                new Vector2(144, 3900), // Backgroundpixel of the last 900 pixel
                new Vector2(265, 4450), // Masu
                new Vector2(0, 4822), // Vellavex
                new Vector2(0, 4620), // Snow cloud
                new Vector2(270, 2500), // masu height
                new Vector2(150, 3250), // vellavex extraction cloud
                new Vector2(300, 3400), // Masu extraction
                new Vector2(-80, 3600), // Vellavex extraction
                new Vector2(70, 2525), //Vellavex extraction height
                new Vector2(172, 172), // Vellavex extraction spuck
            };
            m_SS_player = p_screenManager.Content.Load<SpriteSheet>(@"SpriteSheets\Player");
            // The player starts at x=320 at the height of picturePositions[5].
            m_v2_playerPosition = new Vector2(320, m_v2_picturePositions[5].Y);
            m_v2_playerVelocity = new Vector2(0, 0);
            m_PB_buttonSkip = new VellavexPictureButton(Game1.s_SF_buttonImages, "3", "Skip");
            m_b_skipIntro = false;
        }
        
        /// <summary>
        /// Resets state, cameras, the player and every animation accumulator. It also calls
        /// PrepareScreen on the forward screen, which therefore must be a GameScreen02. If
        /// m_b_skipIntro is set, it switches to that screen at once instead of playing the scroll
        /// sound.
        /// </summary>
        override public void Initialize()
        {
            m_b_drawRealVellavex = false;
            // The paper rectangle is put back at the scroll start so the Opening crop begins with
            // zero height.
            m_v2_scrollPosition.Y = m_f_scrollStart;
            m_R_paperBackground.Y = (int)m_f_scrollStart;
            m_S_state = State.Opening;
            m_f_fadeValuePicture2 = 0.0f;
            m_f_offsetPicture3 = 0.0f;
            m_v2_playerVelocity.Y = 0;
            m_C_camera.PositionY = 0.0f;
            m_C_cameraRendertarget.PositionY = 0.0f;
            // Player height is restored because Update moves it during the gameplay reveal.
            m_v2_playerPosition.Y = m_v2_picturePositions[5].Y;
            ((GameScreen02)m_LSc_forward[0]).PrepareScreen();
            m_f_gameplayOffset = 0.0f;
            if (m_b_skipIntro == false)
            {
                Game1.PlaySound("OpenScroll");
            }
            else
            {
                // The flag is cleared after switching so the next Initialize plays the intro
                // normally.
                m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[0]);
                m_b_skipIntro = false;
            }
            // Chained assignment sets all five offset vectors to zero.
            m_v2_masuSuckOffset = m_v2_vellavexSuckOffset = m_v2_masuLighteningOffset = m_v2_vellavexLighteningOffset = m_v2_lighteningOffset = Vector2.Zero;
            m_f_vellavexSuckScale = 1.0f;
            m_d_suckTime = 0.0f;
            m_f_lighteningFadeValue = 0.0f;
            m_d_lighteningTime = 0.0f;
            m_f_spuckFade = 0.0f;
            m_f_strudelRotation = 0.0f;
        }
        
        override public void Unload()
        {
        }
        
        /// <summary>
        /// Advances the current state, then runs distance-triggered animations that look at
        /// -m_C_camera.PositionY, which is the distance travelled down the story. Both cameras are
        /// updated last.
        /// </summary>
        override public void Update(GameTime p_gameTime)
        {
            switch(m_S_state)
            {                
                case State.Opening:
                    {
                        m_v2_scrollPosition.Y += c_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                        // Keeps the paper's top edge mirrored against the scroll edge. For
                        // example, with a screen height of 720 and scroll Y 400, the rectangle Y
                        // is 320, and Draw makes it 400 - 320 = 80 pixels tall.
                        m_R_paperBackground.Y = (int)(m_SM_ScreenManager.ScreenHeight - m_v2_scrollPosition.Y);
                        if (m_v2_scrollPosition.Y >= m_f_scrollDestination)
                        {
                            m_v2_scrollPosition.Y = m_f_scrollDestination;
                            // At the hand-off the render-target camera takes the main camera's
                            // position so both start the story in step.
                            m_C_cameraRendertarget.PositionY = m_C_camera.PositionY;
                            m_S_state = State.Story;
                        }
                    }
                    break;
                case State.Story:
                    {
                        m_v2_scrollPosition.Y += c_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;

                        // The camera goes negative as the scroll passes its destination, so
                        // -PositionY counts pixels travelled; 1 second in Story gives -100.
                        m_C_camera.PositionY = -m_v2_scrollPosition.Y + m_f_scrollDestination;
                        m_C_cameraRendertarget.PositionY = m_C_camera.PositionY;
                        // After 720 pixels, StartingGame begins with the gameplay camera 720
                        // pixels away from its resting position of 0.
                        if (m_C_camera.PositionY < -c_f_initialCameraGameplayOffset)
                        {
                            m_S_state = State.StartingGame;
                            m_C_cameraGameplay.PositionY = c_f_initialCameraGameplayOffset;
                        }
                        
                    }
                    break;
                case State.StartingGame:
                {
                    // The main camera keeps moving directly rather than through the scroll, at the
                    // same rate.
                    m_C_camera.PositionY -= c_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                    m_v2_scrollPosition.Y += c_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                    double dt = p_gameTime.ElapsedGameTime.TotalSeconds;
                    // Waterfall is advanced with the gameplay camera so the gameplay image
                    // animates while it is revealed.
                    Waterfall.Update(p_gameTime, (float)dt, m_C_cameraGameplay.PositionY);
                    m_C_cameraRendertarget.PositionY = m_C_camera.PositionY;
                    
                    // Once the story has travelled past Vellavex's height (4822), the gameplay
                    // camera starts closing in and the real player sprite replaces the picture.
                    if ((-m_C_cameraRendertarget.PositionY) > m_v2_picturePositions[5].Y)
                    {
                        m_C_cameraGameplay.PositionY -= c_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                        m_f_gameplayOffset += c_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                        m_b_drawRealVellavex = true;
                        m_i_currentAnimationFrame = m_SS_player.GetIndex("swim_04");
                        
                    }
                    // The gameplay camera takes 7.2 seconds to go from 720 to below 0; then the
                    // player is launched with Player.c_f_startAcceleration as its vertical
                    // velocity.
                    if (m_C_cameraGameplay.PositionY < 0)
                    {
                        m_S_state = State.PlayerBounce;
                        m_v2_playerVelocity.Y = Player.c_f_startAcceleration;
                    }
                }
                    break;
                case State.PlayerBounce:
                {
                    double dt = p_gameTime.ElapsedGameTime.TotalSeconds;
                    // Waterfall is still updated here with the gameplay camera, which no longer
                    // moves in this state.
                    Waterfall.Update(p_gameTime, (float)dt, m_C_cameraGameplay.PositionY);
                    
                    // Gravity is added once per update, while position uses elapsed time and
                    // velocity is then damped by Player.c_f_velocityDumpY.
                    m_v2_playerVelocity.Y += Player.c_f_gravity;
                    m_v2_playerPosition.Y += m_v2_playerVelocity.Y * (float)dt;
                    m_v2_playerVelocity.Y *= Player.c_f_velocityDumpY;
                    // Ends the intro when the sprite's lower edge (Y + 35) passes 6142 while the
                    // player is moving down, so the upward part of the bounce cannot trigger it.
                    if (m_v2_playerPosition.Y + 35 > (m_v2_picturePositions[5].Y + c_f_initialCameraGameplayOffset + 600) && m_v2_playerVelocity.Y > 0)
                    {
                        m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[0]);
                        m_i_currentAnimationFrame = m_SS_player.GetIndex("onCloud");
                    }
                    
                }
                    break;
            }
            
            // Starts once the view is within 700 pixels of picturePositions[2] (2000). The offset
            // moves 40 px/s down and 5 px/s left, so reaching 400 takes 10 seconds.
            if (((-m_C_camera.PositionY + 700) > m_v2_picturePositions[2].Y) && m_v2_lighteningOffset.Y < 400.0f)
            {
                m_v2_lighteningOffset.Y += 40 * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                m_v2_lighteningOffset.X -= 5 * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
            }
            else if (m_v2_lighteningOffset.Y > 400.0f)
            {
                m_d_lighteningTime += p_gameTime.ElapsedGameTime.TotalSeconds;
                // sin(t·π/0.5) has a one-second period; doubling and clamping holds it at 1 for
                // much of the first half and at 0 for the second. For example, t=0.25 gives 1,
                // t=0.05 gives about 0.62, and t=0.75 gives 0.
                m_f_lighteningFadeValue = MathHelper.Clamp((float)(Math.Sin((float)m_d_lighteningTime * MathHelper.Pi / 0.5f) * 2.0), 0.0f, 1.0f);

                m_v2_vellavexLighteningOffset.Y += 12 * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                m_v2_vellavexLighteningOffset.X -= 10 * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                m_v2_masuLighteningOffset.X += 5 * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
            }

            // Suction starts when the view is within 500 pixels of picturePositions[8] (3250).
            if ((-m_C_camera.PositionY + 500) > m_v2_picturePositions[8].Y)
            {
                m_d_suckTime += p_gameTime.ElapsedGameTime.TotalSeconds;
                // The horizontal sway is a sine with a 12-second period, added per update; the
                // vertical rise uses elapsed time at 25 px/s.
                m_v2_vellavexSuckOffset.X += (float)Math.Sin(m_d_suckTime * MathHelper.Pi / 6.0f) * 1.4f;
                m_v2_vellavexSuckOffset.Y -= 25f * (float)p_gameTime.ElapsedGameTime.TotalSeconds;

                // Masu's sway is phase-shifted by 0.9 seconds and also drifts left at 12 px/s.
                m_v2_masuSuckOffset.X += (float)Math.Sin((m_d_suckTime + 0.9f) * MathHelper.Pi / 6.0f) * 0.75f - 12f * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
                m_v2_masuSuckOffset.Y -= (float)Math.Sin(m_d_suckTime * MathHelper.Pi / 6.0f) * 0.3f;

                // The scale shrinks by 0.1 per second, so it falls from 1 to 0.5 after 5 seconds;
                // it applies to both textures 6 and 7.
                m_f_vellavexSuckScale -= 0.1f * (float)p_gameTime.ElapsedGameTime.TotalSeconds;

                m_f_strudelRotation -= 0.4f * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
            }
            // Within 360 pixels of picturePositions[3] (3900), the offset used for texture 7 at
            // picturePositions[4] grows at 100 × 0.33 = 33 px/s.
            if ((-m_C_camera.PositionY + 360) > m_v2_picturePositions[3].Y)
            {
                m_f_offsetPicture3 += c_f_scrollSpeed * (float)p_gameTime.ElapsedGameTime.TotalSeconds * 0.33f;
            
                if ((-m_C_camera.PositionY + 250) > m_v2_picturePositions[3].Y)
                {
                    // Fades in over 300 pixels of travel, so at a distance of 3800 it is (3800 +
                    // 250 - 3900) / 300 = 0.5. MathHelper.Lerp does not clamp, so it keeps rising
                    // past 1.
                    m_f_spuckFade = MathHelper.Lerp(0.0f, 1.0f, (-m_C_camera.PositionY + 250f - m_v2_picturePositions[3].Y) / 300f);
                }
            }
            // Before the bounce, the player's height follows the gameplay camera: a camera of 720
            // gives 4822, 360 gives 5482, and 0 gives 6142. Excluding PlayerBounce leaves the
            // physics in control there.
            if ((-m_C_camera.PositionY + 360) > m_v2_picturePositions[5].Y && m_S_state != State.PlayerBounce)
            {
                m_v2_playerPosition.Y = MathHelper.Lerp(m_v2_picturePositions[5].Y, m_v2_picturePositions[5].Y + c_f_initialCameraGameplayOffset + 600, 1.0f - m_C_cameraGameplay.PositionY/c_f_initialCameraGameplayOffset);
            }
            
            m_C_camera.Update();
            m_C_cameraGameplay.Update();
        }

        /// <summary>
        /// Skips the intro on a B button or Space transition detected by Util against last frame's
        /// states, in every state.
        /// </summary>
        override public void HandleInput()
        {
            GamePadState gamepadState = GamePad.GetState(m_SM_ScreenManager.PlayerIndices[0]);
            KeyboardState keyboardState = Keyboard.GetState();
            if (Util.ButtonFlagUp(Buttons.B, gamepadState, m_G_oldGamePad) || Util.KeyFlagUp(Keys.Space, keyboardState, m_K_oldKeyboard))
            {
                m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[0]);
            }
            
            // Stored after the check so the next frame compares against this one.
            m_G_oldGamePad = gamepadState;
            m_K_oldKeyboard = keyboardState;
        }

        /// <summary>
        /// Opening draws into the caller's batch. The other branches end that batch, render the
        /// pictures to m_RT_multiplyTarget, draw the sky and paper, multiply the target on top, and
        /// reopen a default batch for the caller.
        /// </summary>
        override public void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
        {
            switch (m_S_state)
            {
                case State.Opening:
                {
                    // Height = scroll Y - top, so the paper grows as the scroll edge moves.
                    m_R_paperBackground.Height = (int)(m_v2_scrollPosition.Y - m_R_paperBackground.Y);
                    m_R_paperBackgroundSource.Height = m_R_paperBackground.Height;
                    m_PSA_scroll.Draw(p_spriteBatch, m_v2_scrollPosition.Y, 0, 1f);
                    // Layer depths 0.9 and 1 place the paper in front of the sky in the caller's
                    // batch sort.
                    p_spriteBatch.Draw(m_T_paperBackgrounds[0], m_R_paperBackground, m_R_paperBackgroundSource, Util.ColorWhite, 0f, Vector2.Zero, SpriteEffects.None, 0.9f);
                    p_spriteBatch.Draw(m_T_textureBackgroundSky, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), null, Util.ColorWhite, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                }
                    break;
                case State.Story:
                {
                    // The caller's batch must end before the render target is switched.
                    p_spriteBatch.End();
                    p_graphics.SetRenderTarget(m_RT_multiplyTarget);
                    // Cleared to white so areas with no picture leave the background unchanged
                    // under the multiply blend.
                    p_graphics.Clear(Util.ColorWhite);
                    p_spriteBatch.Begin(SpriteSortMode.Immediate, m_BS_nonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None,RasterizerState.CullNone, null, m_C_cameraRendertarget.SpriteBatchMatrix);
                    p_spriteBatch.Draw(m_T_textures[0], m_v2_picturePositions[0], Util.ColorWhite);
                    p_spriteBatch.End();
                    p_graphics.SetRenderTarget(null);

                    p_spriteBatch.Begin();
                    p_spriteBatch.Draw(m_T_textureBackgroundSky, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), null, Util.ColorWhite, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    p_spriteBatch.End();
                    
                    // BackToFront uses the layer depths; the paper at 0.5 sorts in front of
                    // content at higher depths.
                    p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_nonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, m_C_camera.SpriteBatchMatrix);
                    m_PSA_scroll.Draw(p_spriteBatch, m_v2_scrollPosition.Y, 0, 1f);
                    
                    // The full texture height is used once unrolling is finished.
                    m_R_paperBackgroundSource.Height = m_R_paperBackground.Height = m_T_paperBackgrounds[0].Height;
                    p_spriteBatch.Draw(m_T_paperBackgrounds[0], m_R_paperBackground, m_R_paperBackgroundSource, Util.ColorWhite, 0f, Vector2.Zero, SpriteEffects.None, 0.5f);
                    // The moving PaperBackground appears only after the camera has passed 25
                    // pixels beyond the paper's top.
                    if (m_R_paperBackground.Y + 25 < -m_C_camera.PositionY)
                    {
                        m_PB_paperBackground.Draw(p_spriteBatch, m_C_camera.PositionY, c_f_initialCameraGameplayOffset);
                    }
                    
                    p_spriteBatch.End();
                    p_spriteBatch.Begin(SpriteSortMode.Immediate, m_BS_multiply, SamplerState.LinearClamp, null, null);
                    // Draws the target 320 pixels from the left, cropped to 629 of its 720 rows.
                    p_spriteBatch.Draw(m_RT_multiplyTarget, new Vector2(320.0f, 0.0f), new Rectangle(0, 0, m_RT_multiplyTarget.Width, (int)(m_RT_multiplyTarget.Height - 105.0f + 14.0f)), Util.ColorWhite);                    
                    p_spriteBatch.End();
                    
                    p_spriteBatch.Begin();
                    // The batch is left begun for the caller, with the Skip button drawn at 69% of
                    // the width and 80% of the height.
                    m_PB_buttonSkip.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth*0.69f, m_SM_ScreenManager.ScreenHeight*0.8f));
                }
                    break;
                case State.StartingGame:
                case State.PlayerBounce:
                {
                    // Draw gameplay
                    ((GameScreen02)m_LSc_forward[0]).DrawGameplay(p_spriteBatch, p_graphics, m_C_cameraGameplay);
                    
                    // Draw Screen
                    
                    p_graphics.SetRenderTarget(m_RT_multiplyTarget);
                    p_graphics.Clear(Util.ColorWhite);
                    // Immediate mode draws in call order, so the order of the Draw calls below
                    // sets the layering.
                    p_spriteBatch.Begin(SpriteSortMode.Immediate, m_BS_nonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None,RasterizerState.CullNone, null, m_C_cameraRendertarget.SpriteBatchMatrix);
                    
                    // Upper Flow
                    p_spriteBatch.Draw(m_T_textures[0], m_v2_picturePositions[0], Util.ColorWhite);
                    
                    p_spriteBatch.Draw(m_T_textures[1], m_v2_picturePositions[1], Util.ColorWhite);
                    
                    p_spriteBatch.Draw(m_T_textures[9], m_v2_picturePositions[2] + m_v2_lighteningOffset, Util.ColorWhite);
                    p_spriteBatch.Draw(m_T_textures[4], m_v2_picturePositions[7] + m_v2_masuLighteningOffset, Util.ColorWhite);
                    // Textures 8 and 10 share a position and crossfade with
                    // m_f_lighteningFadeValue.
                    p_spriteBatch.Draw(m_T_textures[8], m_v2_picturePositions[11] + m_v2_vellavexLighteningOffset, new Color(1.0f, 1.0f, 1.0f, 1.0f - m_f_lighteningFadeValue));
                    p_spriteBatch.Draw(m_T_textures[10], m_v2_picturePositions[11] + m_v2_vellavexLighteningOffset, new Color(1.0f, 1.0f, 1.0f, m_f_lighteningFadeValue));
                    
                    // Texture 12 is rotated about its centre, placed at picturePositions[12] plus
                    // picturePositions[8].
                    p_spriteBatch.Draw(m_T_textures[12], m_v2_picturePositions[12] + m_v2_picturePositions[8], null, Util.ColorWhite, m_f_strudelRotation, new Vector2(m_T_textures[12].Width * 0.5f, m_T_textures[12].Height * 0.5f), 1.0f, SpriteEffects.None, 0.1f);
                    
                    p_spriteBatch.Draw(m_T_textures[5], m_v2_picturePositions[8], Util.ColorWhite);
                    // Texture 6 uses Masu's suction offset but the shared m_f_vellavexSuckScale.
                    p_spriteBatch.Draw(m_T_textures[6], m_v2_picturePositions[9] + m_v2_masuSuckOffset, null, Util.ColorWhite, 0.0f, Vector2.Zero, m_f_vellavexSuckScale, SpriteEffects.None, 0.0f);
                    p_spriteBatch.Draw(m_T_textures[7], m_v2_picturePositions[10] + m_v2_vellavexSuckOffset, null, Util.ColorWhite, 0.0f, Vector2.Zero, m_f_vellavexSuckScale, SpriteEffects.None, 0.0f);
                    
                    
                    // Textures 2 and 11 crossfade with m_f_spuckFade; their two alphas always add
                    // up to 1.
                    p_spriteBatch.Draw(m_T_textures[2], m_v2_picturePositions[3], new Color(1.0f, 1.0f, 1.0f, 1.0f - m_f_spuckFade));
                    p_spriteBatch.Draw(m_T_textures[11], m_v2_picturePositions[3], new Color(1.0f, 1.0f, 1.0f, m_f_spuckFade));
                    
                    // Texture 7 is reused here, turned a quarter turn, flipped, scaled to 0.4 and
                    // slid down by m_f_offsetPicture3.
                    p_spriteBatch.Draw(m_T_textures[7], m_v2_picturePositions[4] + new Vector2(0, m_f_offsetPicture3), null, Util.ColorWhite, -MathHelper.PiOver2, new Vector2(0,0), 0.4f, SpriteEffects.FlipHorizontally, 0.1f);
                    
                    // End Upper Flow
                    
                    // Draw Gameplay Render Target
                    
                    Texture2D T_renderTarget = ((GameScreen02)m_LSc_forward[0]).RenderTargetGameplay;
                    // The gameplay screen's render-target image is placed at Vellavex's story
                    // height plus the reveal offset.
                    p_spriteBatch.Draw(T_renderTarget, new Vector2(0, m_v2_picturePositions[5].Y + m_f_gameplayOffset), Util.ColorWhite);
                    if (m_b_drawRealVellavex == true)
                    {
                        Rectangle R_source = m_SS_player.SourceRectangle(m_i_currentAnimationFrame);
                        // The player is drawn rotated by π about the centre of its frame.
                        p_spriteBatch.Draw(m_SS_player.Texture, m_v2_playerPosition, R_source, Util.ColorWhite, MathHelper.Pi, new Vector2(R_source.Width*0.5f, R_source.Height*0.5f), 1.0f, SpriteEffects.None, 0);
                    }
                    
                    // End Gameplay Render Target
                    
                    // Draw Lower Flow
                    p_spriteBatch.End();
                    // The batch is restarted with AlphaBlend so texture 3 draws over the gameplay
                    // image.
                    p_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None,RasterizerState.CullNone, null, m_C_cameraRendertarget.SpriteBatchMatrix);
                    p_spriteBatch.Draw(m_T_textures[3], m_v2_picturePositions[6], Util.ColorWhite);
                    p_spriteBatch.End();
                    // The backbuffer is restored before the sky, paper and composite are drawn, as
                    // in Story.
                    p_graphics.SetRenderTarget(null);
                    p_spriteBatch.Begin();
                    p_spriteBatch.Draw(m_T_textureBackgroundSky, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), null, Util.ColorWhite, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    p_spriteBatch.End();
                    
                    p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_nonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, m_C_camera.SpriteBatchMatrix);
                    m_PSA_scroll.Draw(p_spriteBatch, m_v2_scrollPosition.Y, 0, 1f);
                    
                    // PaperBackground is drawn unconditionally here, unlike in Story.
                    m_PB_paperBackground.Draw(p_spriteBatch, m_C_camera.PositionY, c_f_initialCameraGameplayOffset);
                    
                    p_spriteBatch.End();
                    p_spriteBatch.Begin(SpriteSortMode.Immediate, m_BS_multiply, SamplerState.LinearClamp, null, null);
                    // Same 629-row multiply composite as in Story.
                    p_spriteBatch.Draw(m_RT_multiplyTarget, new Vector2(320.0f, 0.0f), new Rectangle(0, 0, m_RT_multiplyTarget.Width, (int)(m_RT_multiplyTarget.Height - 105.0f + 14.0f)), Util.ColorWhite);
                    p_spriteBatch.End();
                    
                    p_spriteBatch.Begin();
                    // The batch is left begun for the caller, as the Story branch does.
                    m_PB_buttonSkip.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth*0.69f, m_SM_ScreenManager.ScreenHeight*0.8f));
                    // End Lower Flow
                }
                    break;
            }
        }
    }
}
