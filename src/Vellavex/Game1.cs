/*
 * Sets up a 1280 by 720 HiDef window and, in LoadContent, loads the fonts, the XACT audio and the
 * static art of many game classes into static fields, so any class can reach them through Game1 or
 * its own statics. It then builds twelve screens and links them with forward lists and backward
 * links, makes the logo screen current and starts the menu music. Each frame, Update ticks the
 * audio engine before the ScreenManager handles input and update of the current screen, and Draw
 * lets the ScreenManager clear to black and draw that screen inside one SpriteBatch.
 */
using Heartblood.Source.Audio;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using Vellavex.Source;
using Vellavex.Source.Screens;

namespace Vellavex
{
    /// <summary>
    /// The game: loads the fonts, the sounds and the shared art, builds the screens and hands every frame to the ScreenManager.
    /// </summary>
    public class Game1 : Game
    {
        #region Fields

        /// <summary>
        /// The XACT engine that owns the banks below; Update calls its Update every frame.
        /// </summary>
        public static AudioEngine engine;
        private static WaveBank s_WB_waveBank;
        /// <summary>
        /// PlaySound reads its cues from this bank, so it can only be called after LoadContent has
        /// created the bank; before that the field is still null.
        /// </summary>
        private static SoundBank s_SB_soundBank;

        public static SoundContainer s_SC_gameSound;
        /// <summary>
        /// Holds the menu music started at the end of LoadContent, so other code can control that
        /// cue later.
        /// </summary>
        public static SoundContainer s_SC_menuSound;

        public static SpriteFont s_SF_vellavexFont18;
        public static SpriteFont s_SF_vellavexFont20;
        public static SpriteFont s_SF_vellavexFont25;
        public static SpriteFont s_SF_vellavexFontBig;
        public static SpriteFont s_SF_buttonImages;
        public static SpriteFont s_SF_brushedOutline;
        public static SpriteFont s_SF_numberFont10;
        public static SpriteFont s_SF_numberFont12;
        public static SpriteFont s_SF_numberFont16;
        public static SpriteFont s_SF_numberFont20;

        private GraphicsDeviceManager m_GDM_graphics;
        private ScreenManager m_SM_screenManager;

        #endregion

        #region Methods

        /// <summary>
        /// The preferred back buffer size matches the 1280 and 720 that LoadContent passes to the
        /// ScreenManager, whose screen width, height and half values come from those numbers.
        /// </summary>
        public Game1()
        {
            m_GDM_graphics = new GraphicsDeviceManager(this);
            m_GDM_graphics.PreferredBackBufferWidth = 1280;
            m_GDM_graphics.PreferredBackBufferHeight = 720;
            m_GDM_graphics.GraphicsProfile = GraphicsProfile.HiDef;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Asks the sound bank for a new cue on every call, plays it at once and wraps it in a
        /// SoundContainer, so a caller can keep control of that one playing instance.
        /// </summary>
        public static SoundContainer PlaySound(string p_cue)
        {
            Cue t_cue = s_SB_soundBank.GetCue(p_cue);
            t_cue.Play();
            return new SoundContainer(t_cue);
        }

        protected override void LoadContent()
        {
            #region Fonts and sound
            s_SF_vellavexFont18 = Content.Load<SpriteFont>("Fonts\\vellavexFont18");
            s_SF_vellavexFont20 = Content.Load<SpriteFont>("Fonts\\vellavexFont20");
            s_SF_vellavexFont25 = Content.Load<SpriteFont>("Fonts\\vellavexFont25");
            s_SF_vellavexFontBig = Content.Load<SpriteFont>("Fonts\\vellavexFontBig");
            s_SF_buttonImages = Content.Load<SpriteFont>("Fonts\\buttonImages");
            s_SF_brushedOutline = Content.Load<SpriteFont>("Fonts\\brushedOutline");
            s_SF_numberFont10 = Content.Load<SpriteFont>("Fonts\\numberFont10");
            s_SF_numberFont12 = Content.Load<SpriteFont>("Fonts\\numberFont12");
            s_SF_numberFont16 = Content.Load<SpriteFont>("Fonts\\numberFont16");
            s_SF_numberFont20 = Content.Load<SpriteFont>("Fonts\\numberFont20");

            // The banks take the engine in their constructors, so the engine is created first;
            // these paths are opened directly and not through the ContentManager.
            engine = new AudioEngine("Content/Audio/Vellavex.xgs");
            s_WB_waveBank = new WaveBank(engine, "Content/Audio/Vellavex.xwb");
            s_SB_soundBank = new SoundBank(engine, "Content/Audio/Vellavex.xsb");
            #endregion

            #region Shared art
            // Created before any screen, because every screen constructor below takes it; its
            // constructor also stores itself in ScreenManager.s_SM_screenManager.
            m_SM_screenManager = new ScreenManager(Content, GraphicsDevice, 1280, 720);
            PaperBackground.LoadTexture(Content);
            PaperScrollAnimation.LoadTextures(Content);
            MidgroundPlane.LoadTextures(Content);
            LighteningCloudBig.Initialize(Content);
            Player.Initialize(Content);
            RainbowPart.Initialize(GraphicsDevice, Content);
            WaterfallBig.LoadContent(Content);
            Cloud.LoadTextures(Content);
            PlayerConfigurationSlot.LoadTextures(Content, GraphicsDevice);

            LightningCloud.SmallCloud = Content.Load<SpriteSheet>("SpriteSheets\\SmallLightningCloud");
            Waterfall.WaterTop = Content.Load<Texture2D>("Textures\\Waterfall\\waterTop");
            Waterfall.WaterMiddle = Content.Load<Texture2D>("Textures\\Waterfall\\waterMiddle");
            Waterfall.WaterBottomTop = Content.Load<Texture2D>("Textures\\Waterfall\\waterBottomTop");
            Waterfall.WaterfallTextureSheet = Content.Load<SpriteSheet>("SpriteSheets\\WaterfallTextures");
            Waterfall.CloudHappyTextureSheet = Content.Load<SpriteSheet>("SpriteSheets\\WaFaCloudHappy");
            Waterfall.CloudSadTextureSheet = Content.Load<SpriteSheet>("SpriteSheets\\WaFaCloudSad");
            Waterfall.SprayTextureSheet = Content.Load<SpriteSheet>("SpriteSheets\\Spray");
            Waterfall.Effect = Content.Load<Effect>("Shader\\Waterfall");
            Waterfall.WaterDisplacement = Content.Load<Texture2D>("Textures\\Waterfall\\waterDisplacement");
            Waterfall.InitializeParticles(Content);
            // The effect parameters are set once here, so the shared Waterfall effect already has
            // both textures bound wherever it is used later, unless other code changes them.
            Waterfall.Effect.Parameters["DisplacementTexture"].SetValue(Waterfall.WaterDisplacement);
            Waterfall.Effect.Parameters["GradientTexture"].SetValue(Waterfall.s_SS_verlauf.Texture);

            Glowworm.s_T_textureAlpha = Content.Load<Texture2D>("Textures\\Glowworm\\glowwormAlpha");
            Glowworm.s_T_textureGlow = Content.Load<Texture2D>("Textures\\Glowworm\\glowwormGlow");
            Glowworm.s_T_textureLight = Content.Load<Texture2D>("Textures\\Glowworm\\glowwormLight");
            Glowworm.s_E_effect = Content.Load<Effect>("Shader\\GlowwormLight");
            // As with the waterfall, the alpha texture is bound once to the shared Glowworm effect
            // right after both are loaded.
            Glowworm.s_E_effect.Parameters["AlphaTexture"].SetValue(Glowworm.s_T_textureAlpha);
            ComboCloud.s_T_texture = Content.Load<Texture2D>("Textures\\ComboCloud\\comboCloud");
            VellavexMainMenuScreen.s_T_savingDisabled = Content.Load<Texture2D>("Textures\\Menu\\savingDisabled");
            VellavexMainMenuScreen.s_T_noSavingInDemo = Content.Load<Texture2D>("Textures\\Menu\\noSavingInDemo");
            VellavexMainMenuScreen.s_T_cantBuy = Content.Load<Texture2D>("Textures\\Menu\\cantBuy");

            PatternPreset.CreatePatterns();
            #endregion

            #region Screens

            VellavexLogoScreen t_logo = new VellavexLogoScreen(m_SM_screenManager);
            VellavexMainMenuScreen t_mainMenu = new VellavexMainMenuScreen(m_SM_screenManager, GraphicsDevice);
            HighscoresScreen t_highscores = new HighscoresScreen(m_SM_screenManager);
            // Two configuration screens of the same class differ only by name and the last flag;
            // the two game screens below likewise share one class and one highscores screen.
            GameConfigurationScreen t_singlePlayer = new GameConfigurationScreen(m_SM_screenManager, GraphicsDevice, "Single Player", true);
            GameConfigurationScreen t_multiplayer = new GameConfigurationScreen(m_SM_screenManager, GraphicsDevice, "Multiplayer", false);
            GameScreen02 t_singleGame = new GameScreen02(m_SM_screenManager, GraphicsDevice, "Single Player", t_highscores);
            GameScreen02 t_multiGame = new GameScreen02(m_SM_screenManager, GraphicsDevice, "Multiplayer", t_highscores);
            IntroScreen t_intro = new IntroScreen(m_SM_screenManager, GraphicsDevice);
            OutroScreen t_outro = new OutroScreen(m_SM_screenManager, GraphicsDevice);
            MultiplayerWonScreen t_won = new MultiplayerWonScreen(m_SM_screenManager, GraphicsDevice, t_highscores);
            HowToPlayScreen t_howToPlay = new HowToPlayScreen(m_SM_screenManager);
            CreditsScreen t_credits = new CreditsScreen(m_SM_screenManager);

            // AddForwardScreen appends to m_LSc_forward, so the order of these calls fixes each
            // forward index; for the main menu, single player is 0, multiplayer 1, highscores 2,
            // how to play 3 and credits 4.
            t_logo.AddForwardScreen(t_mainMenu);

            t_mainMenu.AddForwardScreen(t_singlePlayer);
            t_mainMenu.AddForwardScreen(t_multiplayer);
            t_mainMenu.AddForwardScreen(t_highscores);
            t_mainMenu.AddForwardScreen(t_howToPlay);
            t_mainMenu.AddForwardScreen(t_credits);
            t_mainMenu.SetBackward(t_logo);

            // The single player setup gets the game at index 0 and the intro at index 1; the intro
            // in turn leads forward to the same game.
            t_singlePlayer.AddForwardScreen(t_singleGame);
            t_singlePlayer.AddForwardScreen(t_intro);
            t_singlePlayer.SetBackward(t_mainMenu);
            t_intro.AddForwardScreen(t_singleGame);
            t_singleGame.AddForwardScreen(t_outro);
            t_singleGame.SetBackward(t_mainMenu);
            // The outro and the multiplayer won screen both lead forward to the main menu, while
            // their backward link points to the game that came before.
            t_outro.AddForwardScreen(t_mainMenu);
            t_outro.SetBackward(t_singleGame);

            t_multiplayer.AddForwardScreen(t_multiGame);
            t_multiplayer.SetBackward(t_mainMenu);
            t_multiGame.AddForwardScreen(t_won);
            t_multiGame.SetBackward(t_mainMenu);
            t_won.AddForwardScreen(t_mainMenu);
            t_won.SetBackward(t_multiGame);

            t_highscores.SetBackward(t_mainMenu);
            t_howToPlay.SetBackward(t_mainMenu);
            t_credits.SetBackward(t_mainMenu);
            #endregion

            // Must come before the first Update, because ScreenManager.Update and Draw call the
            // current screen without a null check; as nothing is current yet, no Unload runs.
            m_SM_screenManager.SetCurrentScreen(t_logo);
            s_SC_menuSound = PlaySound("MenuMusic");
        }

        protected override void Update(GameTime p_gameTime)
        {
            // The XACT engine must be updated regularly for its cues to keep playing and be
            // cleaned up.
            engine.Update();
            // Stores the game time, then calls HandleInput and Update of the current screen, in
            // that order.
            m_SM_screenManager.Update(p_gameTime);
            base.Update(p_gameTime);
        }

        protected override void Draw(GameTime p_gameTime)
        {
            m_SM_screenManager.Draw();
            base.Draw(p_gameTime);
        }

        #endregion
    }
}
