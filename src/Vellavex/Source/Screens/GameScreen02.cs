/*
 * Runs one play session as a screen: a 3-2-1 countdown, then vertical play where up to four
 * players climb through a rolling set of three pattern segments, with a camera and paper scroll
 * following them. Update picks its branch from flags in a fixed order: the forced-purchase dialog,
 * then the optional purchase offer, then the pause or game-over menu, and otherwise gameplay. Each
 * overlay steps through the PausedState values, starting with a slide-in and input handling and
 * ending in a slide-out or an exit. GetUnassignedID chooses each new pattern and, in story mode,
 * counts down to the end boss. Draw renders the world into off-screen targets through
 * DrawGameplay, multiplies that over the sky, then draws the interface and overlays. PlayerCount
 * or AddPlayer must fill the player list before Initialize runs.
 */
using System;
using System.Collections.Generic;
using Heartblood.Source;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Vellavex.Source.Particles;

namespace Vellavex.Source.Screens
{

	class GameScreen02 : Screen
	{
		/// <summary>
		/// Length in milliseconds of every overlay slide-in and slide-out. Elapsed time divided by
		/// this is the Lerp factor. MathHelper.Lerp does not clamp, so the last frame of a fade can
		/// overshoot slightly before the state changes.
		/// </summary>
		public const double c_d_pauseFadeTime = 500;
		/// <summary>
		/// Number of patterns GetUnassignedID hands out in story mode before the boss sequence
		/// starts. Because the counter only decreases in story mode, it also marks the first pick
		/// in other modes.
		/// </summary>
		public const int c_i_patternTillEndGegnerInit = 100;
		/// <summary>
		/// Each row is a difficulty level and each column a cumulative threshold on a roll from 0
		/// to 100: below column 0 picks easy, below column 1 picks medium, anything else picks
		/// hard. Row 2 gives 25 % easy, 37.5 % medium and 37.5 % hard. Thresholds above 100 leave a
		/// tier almost unreachable, so row 1 is about half easy, half medium and almost never hard.
		/// </summary>
		private static float[,] s_f_patternWeights = new float[,]
		{
			{ 100, 101, 102 },
			{ 50, 100, 101 },
			{ 25, 62.5f, 100 },
			{ 12.5f, 50, 100 }
		};

		/// <summary>
		/// CountDown spawns the 3-2-1-GO particles. GamePlay runs the climb itself.
		/// </summary>
		private enum GameState
		{
			CountDown,
			GamePlay
		}

		GameState		m_GS_state;

		/// <summary>
		/// PositionY scrolls the world. SpriteBatchMatrix transforms every world-space batch.
		/// </summary>
		Camera2D		m_C_camera;

		/// <summary>
		/// PrepareScreen stacks these with pattern1 lowest, pattern2 above it and pattern0 on top.
		/// Each shift in Update moves the segment that scrolled out below into pattern0 and adds a
		/// new pattern2 on top. Position is the top edge and the height extends downward, so
		/// smaller Y is higher.
		/// </summary>
		PatternPreset	m_P_pattern0;
		PatternPreset	m_P_pattern1;
		PatternPreset	m_P_pattern2;

		Random			m_R_random;

		/// <summary>
		/// Loops over players mostly use this count rather than the list size, so the two must be
		/// kept in step (see AddPlayer).
		/// </summary>
		int				m_i_numberOfPlayers;
		List<Player>	m_P_player;

		/// <summary>
		/// Both targets are 640 by 720. The gameplay target holds the finished world column that
		/// Draw composites at x = 320. The alpha target holds the patterns' shader pass, which is
		/// blended into the gameplay target.
		/// </summary>
		RenderTarget2D	m_RT_renderTargetGameplay;
		RenderTarget2D	m_RT_renderTargetAlpha;

		PaperScroll		m_PS_paperScroll;
		PaperBackground m_PB_paperBackground;

		GraphicsDevice	m_GD_graphics;

		/// <summary>
		/// Last frame's input, compared with the current state by the Util flag helpers to detect
		/// presses and releases. Initialize resets these and Update stores them at its end.
		/// </summary>
		KeyboardState	m_K_oldKeyboard;
		GamePadState	m_G_oldGamePad;

		/// <summary>
		/// Seconds of gameplay, counted only in the GamePlay state, so the countdown is excluded.
		/// Drives the timer shown in point-limit and time modes.
		/// </summary>
		double			m_d_totalGameTime;

		BlendState		m_BS_multiply;
		BlendState		m_BS_alphaBlend;
		BlendState		m_BS_nonPremultiplied;

		Texture2D		m_T_textureBackgroundSky;


		/// <summary>
		/// Story-mode boss counter. It is positive while ordinary patterns are picked, reaching
		/// zero initialises the boss, and negative values mean boss segments are in play. A restart
		/// sets it to int.MaxValue so it stays far from zero.
		/// </summary>
		int				m_i_PatternsTillEndgegner;
		/// <summary>
		/// Last pattern drawn at random from the final three IDs during the boss cycle. It is
		/// excluded from the next pick so the same one does not appear twice in a row; -1 means
		/// there is none yet.
		/// </summary>
		int				m_i_lastEndbossPattern;
		EndGegner		m_EG_endgegner;

		/// <summary>
		/// Update tests hasToBuy, then wannaBuy, then paused or gameOver, so an earlier flag hides
		/// the overlays of the later ones. m_b_showScores replaces the menu panel with the
		/// highscore overlay.
		/// </summary>
		bool			m_b_paused;
		bool			m_b_gameOver;
		bool			m_b_showScores;
		bool			m_b_wannaBuyGame;
		bool			m_b_hasToBuyGame;

		/// <summary>
		/// Set when any player's score enters a highscore table at game over or win. It decides
		/// whether button 2 or button 3 is shown and reachable in the game-over menu. Initialize
		/// clears it.
		/// </summary>
		public static bool s_b_newHighscore;

		Texture2D		m_T_overlayBackgroundTexture;
		Texture2D		m_T_pauseTexture;
		Texture2D		m_T_gameOverTexture;
		Texture2D		m_T_hasToBuyGameTexture;
		Texture2D		m_T_wannaBuyGameTexture;

		/// <summary>
		/// Only this controller's gamepad is read while an overlay is up, and its purchase rights
		/// decide whether Buy options appear.
		/// </summary>
		PlayerIndex		m_PI_pauseController;

		/// <summary>
		/// Only the alpha channel animates, from 0 to 255 * 0.8 = 204, darkening the screen behind
		/// the overlay panel.
		/// </summary>
		Color			m_C_colorPause;
		/// <summary>
		/// The panel slides vertically between m_f_pauseStartY, fully above the screen, and
		/// m_f_pauseEndY = -1.
		/// </summary>
		Vector2			m_v2_pausePosition;
		Vector2			m_v2_titlePosition;
		float			m_f_pauseStartY;
		float			m_f_pauseEndY;
		/// <summary>
		/// Milliseconds into the current fade or the countdown. The countdown and every overlay
		/// transition share it, so each resets it to 0 before starting.
		/// </summary>
		double			m_d_currentTime;

		enum PausedState
		{
			FadingIn,
			HandleInput,
			Resume,
			Restart,
			BuyGame,
			BackToMain
		}
		/// <summary>
		/// Sub-state of whichever overlay is active. Each overlay branch of Update switches on this
		/// value.
		/// </summary>
		PausedState		m_PS_pausedState;

		/// <summary>
		/// Indices are 0 Resume, 1 Restart, 2 Show Highscores, 3 the new-highscore variant, 4 Buy
		/// and 5 Back To Main. Button 3 is reachable only in the game-over menu after a new
		/// highscore. Button 4 is reachable only in trial mode when the controller can buy. The
		/// navigation code and DrawOptions skip the same indices.
		/// </summary>
		VellavexButton[]	m_NB_pauseOptions;
		/// <summary>
		/// X stays at the screen centre. Each draw routine rewrites Y for every button it places.
		/// </summary>
		Vector2			m_v2_pauseOptionPosition;

		VellavexButton		m_NB_continue;
		VellavexButton		m_NB_buyGame;
		VellavexButton		m_NB_dontBuy;

		/// <summary>
		/// In the pause and game-over menus this indexes m_NB_pauseOptions. In the two buy dialogs
		/// 0 means Don't Buy or Continue and 1 means Buy.
		/// </summary>
		int				m_i_selectedPauseOption;

		/// <summary>
		/// When set before Initialize, play resumes at the first player's position without a
		/// countdown. Initialize clears it.
		/// </summary>
		public bool m_b_restart;

		/// <summary>
		/// Ambience started once in Initialize, while the field is still null, and stopped and
		/// nulled in Unload. The cloud and lightning cues take a Distance variable that gameplay
		/// updates every frame.
		/// </summary>
		private Heartblood.Source.Audio.SoundContainer m_SC_waterfall;
		private Heartblood.Source.Audio.SoundContainer m_SC_gameStart;
		private Heartblood.Source.Audio.SoundContainer m_SC_cloudSad;
		private Heartblood.Source.Audio.SoundContainer m_SC_lighteningIdle;

		StringParticleSystem m_P_startParticleSystem;

		/// <summary>
		/// Countdown timing. Both start at 0, so the first countdown frame already satisfies the
		/// spawn test and shows "3".
		/// </summary>
		double m_d_lastNumberSpawnTime;
		double m_d_timeTillNextNumber;
		int m_i_currentNumber = 0;

		HighscoresScreen m_HSc_highscores;

		/// <summary>
		/// Milliseconds left before overlay input is read. Each fade-in sets it to 250, and
		/// HandleInput frames count it down.
		/// </summary>
		double m_d_inputDelay;

		/// <summary>
		/// Builds everything that lasts across sessions: camera, render targets, blend states,
		/// textures, buttons and the countdown particle system. Per-session values are set later by
		/// PrepareScreen and Initialize.
		/// </summary>
		public GameScreen02( ScreenManager p_screenManager, GraphicsDevice p_graphics, String p_title, HighscoresScreen p_screenOverlayScores )
			: base( p_screenManager, p_title ) {

			m_C_camera = new Camera2D();

			m_R_random	= new Random();
			m_GD_graphics = p_graphics;

			m_HSc_highscores = p_screenOverlayScores;

			m_P_player = new List<Player>( 4 );

			m_PS_paperScroll = new PaperScroll(0, p_screenManager.Content);
			m_PB_paperBackground = new PaperBackground();

			// These sizes match the 320-pixel offsets used in DrawGameplay and Draw.
			m_RT_renderTargetGameplay = new RenderTarget2D(p_graphics, 640, 720);
			m_RT_renderTargetAlpha = new RenderTarget2D(p_graphics, 640, 720);

			// A source factor of Zero and a destination factor of SourceColor give output =
			// destination * source. White areas of the gameplay target leave the sky untouched and
			// darker pixels darken it.
			m_BS_multiply = new BlendState();
			m_BS_multiply.ColorSourceBlend = Blend.Zero;
			m_BS_multiply.AlphaSourceBlend = Blend.Zero;
			m_BS_multiply.ColorDestinationBlend = Blend.SourceColor;
			m_BS_multiply.AlphaDestinationBlend = Blend.SourceColor;

			m_BS_alphaBlend = BlendState.AlphaBlend;
			m_BS_nonPremultiplied = BlendState.AlphaBlend;

			m_T_textureBackgroundSky = p_screenManager.Content.Load<Texture2D>( "Textures\\Menu\\MainMenuBackground_02" );

			m_EG_endgegner = new EndGegner( m_SM_ScreenManager.Content );

			m_T_overlayBackgroundTexture	= m_SM_ScreenManager.Content.Load<Texture2D>( "Textures\\Menu\\OverlayBackground" );
			m_T_pauseTexture				= m_SM_ScreenManager.Content.Load<Texture2D>( "Textures\\Menu\\Paused" );
			m_T_gameOverTexture				= m_SM_ScreenManager.Content.Load<Texture2D>( "Textures\\Menu\\GameOver" );
			m_T_hasToBuyGameTexture			= m_SM_ScreenManager.Content.Load<Texture2D>( "Textures\\Menu\\HasToBuyGame" );
			m_T_wannaBuyGameTexture			= m_SM_ScreenManager.Content.Load<Texture2D>( "Textures\\Menu\\WantToBuyGame" );

			m_f_pauseEndY	= -1;
			// Places the panel's bottom edge one pixel above the screen. For a 400-pixel texture
			// the start Y is -401.
			m_f_pauseStartY	= -m_T_overlayBackgroundTexture.Height - 1;
			// Centres the panel horizontally.
			m_v2_pausePosition = new Vector2( m_SM_ScreenManager.ScreenWidthOver2 - m_T_overlayBackgroundTexture.Width * 0.5f,
											  m_f_pauseStartY );
			m_v2_pauseOptionPosition = new Vector2( m_SM_ScreenManager.ScreenWidthOver2, 0 );
			m_v2_titlePosition = new Vector2( 85, 60 );
			m_b_paused = false;

			m_C_colorPause = new Color( 0, 0, 0, 0 );

			m_NB_pauseOptions = new VellavexButton[] {
				new VellavexButton( "Resume" ),
				new VellavexButton( "Restart" ),
				new VellavexButton( "Show Highscores" ),
				new VellavexButton( "!!!New Highscore!!!" ),
				new VellavexButton( "Buy Full Game" ),
				new VellavexButton( "Back To Main" ) };

			m_NB_buyGame = new VellavexButton( "Buy Full Game" );
			m_NB_continue = new VellavexButton( "Continue Demo" );
			m_NB_dontBuy = new VellavexButton( "Don't Buy and Quit" );

			m_P_startParticleSystem = new StringParticleSystem(Game1.s_SF_vellavexFontBig, Color.Black);
			m_P_startParticleSystem.Initialize();

			m_b_restart = false;
		}

		/// <summary>
		/// Rebuilds the player list from scratch, assigning each player the screen manager's player
		/// index for its slot and a colour by slot. A lone player gets fully transparent black
		/// instead of red.
		/// </summary>
		public int PlayerCount
		{
			set
			{
				m_i_numberOfPlayers = value;
				// Clamps the count to 0..4, so for example a value of 6 creates four players and
				// -1 creates none.
				m_i_numberOfPlayers = (int)(MathHelper.Clamp(value, 0, 4));

				m_P_player.Clear();

				//2P
				//	0 Rot
				//	1 Blau
				//3P
				//	0 Rot
				//	1 Blau
				//	2 Türkis
				//4P
				//	0 Rot
				//	1 Blau
				//	2 Türkis
				//	3 Gelb

				for(int i = 0; i < m_i_numberOfPlayers; i++)
				{
					Color color = Color.White;
					switch(i)
					{
						case 0:
							if(m_i_numberOfPlayers == 1)
							{
								color = new Color(0, 0, 0, 0);
							}
							else
							{
								color = new Color(255, 0, 0, 255);
							}
							break;
						case 1:
							color = new Color(0, 0, 255, 255);
							break;
						case 2:
							color = new Color(0, 255, 255, 255);
							break;
						case 3:
							color = new Color(255, 255, 0, 255);
							break;
						default:
							break;
					}

					m_P_player.Add(new Player(m_SM_ScreenManager.PlayerIndices[i], i,
											  m_SM_ScreenManager.Content, m_GD_graphics, 
											  color, 0, 7));
				}
			}
		}

		public List<Player> Players { get { return m_P_player; } }

		/// <summary>
		/// Resets per-run state: the buy flags, rainbows, the first three patterns, the boss
		/// counter and the overlay's position and alpha. Pattern1 is placed at -75 with the others
		/// stacked above it. With heights of 1000, pattern2 sits at -1075 and pattern0 at -2075.
		/// </summary>
		public void PrepareScreen()
		{
			m_b_wannaBuyGame = false;
			m_b_hasToBuyGame = false;

			Rainbow.Initialize();

			m_P_pattern1 = new PatternPreset(0);
			m_P_pattern2 = new PatternPreset(1);
			m_P_pattern0 = new PatternPreset(PatternPreset.c_i_firstEasyPattern);

			m_P_pattern1.Position = -75;
			m_P_pattern2.Position = m_P_pattern1.Position - m_P_pattern1.Height;
			m_P_pattern0.Position = m_P_pattern2.Position - m_P_pattern0.Height;

			// With no players configured, one default transparent player is added. The player
			// count itself is left unchanged.
			if(m_i_numberOfPlayers == 0)
			{
				m_P_player.Add(new Player(m_SM_ScreenManager.PlayerIndices[0], 0,
										  m_SM_ScreenManager.Content, m_GD_graphics,
										  new Color(0, 0, 0, 0), 0, 7));
			}

			m_i_PatternsTillEndgegner = c_i_patternTillEndGegnerInit;
			m_i_lastEndbossPattern = -1;

			m_d_currentTime = 0;
			m_v2_pausePosition.Y = m_f_pauseStartY;
			m_C_colorPause.A = 0;
			m_b_paused = false;
			m_b_gameOver = false;
		}

		/// <summary>
		/// Per-entry setup. It resets the highscore overlay, audio volumes and the boss, then
		/// either starts fresh (PrepareScreen, spreading the players, countdown, start sound) or
		/// resumes from the restart branch. The Restart menu action calls this after m_b_restart
		/// has been cleared, so it takes the fresh branch.
		/// </summary>
		public override void Initialize()
		{
			m_HSc_highscores.Initialize();
			m_HSc_highscores.SetDrawAsOverlay( true );
			m_b_showScores = false;
			s_b_newHighscore = false;

			Game1.engine.GetCategory("FX").SetVolume(1.0f);
			Game1.engine.GetCategory("Game").SetVolume(1.0f);

			// The boss is reset with float.MinValue. GetUnassignedID re-initialises it at a
			// pattern position when the story counter reaches zero.
			m_EG_endgegner.Initialize( float.MinValue );

			if( !m_b_restart )
			{
				PrepareScreen();

				m_C_camera.PositionY = 0;
				m_C_camera.Zoom = 1.0f;
				m_C_camera.Update();

				for(int i = 0; i < m_i_numberOfPlayers; i++)
				{
					// Spreads the players evenly over a 440-pixel band centred on screen: x =
					// centre - 220 + (i + 0.5) * 440 / n. Two players land at centre - 110 and
					// centre + 110, and one player at the centre.
					m_P_player[i].Initialize(WinningCondition.s_i_initialLives,
											 (float)m_SM_ScreenManager.ScreenWidthOver2 - 220.0f + (i + 0.5f) * (440.0f / m_i_numberOfPlayers));
				}

				m_PS_paperScroll.Initialize();
				m_d_totalGameTime = 0.0f;

				m_GS_state = GameState.CountDown;
				m_SC_gameStart = Game1.PlaySound("GameStart");
				m_i_currentNumber = 1;
				m_d_lastNumberSpawnTime = 0;
				m_d_timeTillNextNumber = 0;
			}
			else
			{
				// The restart path skips the countdown, restarts the gameplay loop music and sets
				// the boss counter to int.MaxValue. It then places the scroll half a screen below
				// player 0 and the camera so the scroll sits at the bottom of the screen. Player 0
				// must exist here.
				m_GS_state = GameState.GamePlay;
				if(Game1.s_SC_gameSound != null)
				{
					Game1.s_SC_gameSound.Stop(true);
				}
				Game1.s_SC_gameSound = Game1.PlaySound("GameplayLoop");

				m_i_PatternsTillEndgegner = int.MaxValue;
				m_PS_paperScroll.PositionY = m_P_player[0].Position.Y + m_SM_ScreenManager.ScreenHeightOver2;
				m_C_camera.PositionY = -m_PS_paperScroll.Position.Y + m_SM_ScreenManager.ScreenHeight;

				m_P_player[0].m_b_doubleJumpEnabled = true;
			}

			// Empty states clear edge detection carried over from before this entry.
			m_G_oldGamePad	= new GamePadState();
			m_K_oldKeyboard	= new KeyboardState();

			m_b_restart		= false;

			if(Game1.s_SC_menuSound != null)
			{
				Game1.s_SC_menuSound.Stop(true);
				Game1.s_SC_menuSound = null;
			}

			// Ambience starts only when Unload has nulled it, so re-entering via Restart does not
			// layer a second copy. The distance variables start at 720 until gameplay updates
			// them.
			if(m_SC_waterfall == null)
			{
				m_SC_waterfall = Game1.PlaySound("Waterfall");
				m_SC_cloudSad = Game1.PlaySound("CloudSad");
				m_SC_cloudSad.Cue.SetVariable("Distance", 720);
				m_SC_lighteningIdle = Game1.PlaySound("Lightening_Idle");
				m_SC_lighteningIdle.Cue.SetVariable("Distance", 720);
			}
		}

		/// <summary>
		/// Callers must set m_b_paused or m_b_gameOver first. Paused pre-selects Resume (0) and
		/// game over pre-selects Restart (1). FX sounds are paused and the Game category is muted
		/// while the menu is up.
		/// </summary>
		private void InitializePauseMenu()
		{
			for( int i = 0; i < m_NB_pauseOptions.Length; i++ )
			{
				if( ( i == 0 ) && m_b_paused ) m_NB_pauseOptions[i].IsSelected = true;
				else if( ( i == 1 ) && m_b_gameOver ) m_NB_pauseOptions[i].IsSelected = true;
				else m_NB_pauseOptions[i].IsSelected = false;
			}

			if( m_b_paused ) m_i_selectedPauseOption = 0;
			else m_i_selectedPauseOption = 1;

			Game1.engine.GetCategory("FX").Pause();
			Game1.engine.GetCategory("Game").SetVolume(0.0f);
		}

		/// <summary>
		/// Keeps m_i_numberOfPlayers equal to the list size, because most loops iterate the count.
		/// </summary>
		public void AddPlayer( Player p_player )
		{
			m_P_player.Add( p_player );
			m_i_numberOfPlayers = m_P_player.Count;
		}

		/// <summary>
		/// Expects Initialize to have started the three ambience sounds, since they are stopped
		/// without null checks. It mutes both categories, ends gameplay music, restores menu music
		/// if none is playing and unloads every player in the list.
		/// </summary>
		public override void Unload()
		{
			m_SC_waterfall.Stop(false);
			m_SC_waterfall = null;

			m_SC_cloudSad.Stop(false);
			m_SC_cloudSad = null;

			m_SC_lighteningIdle.Stop(false);
			m_SC_lighteningIdle = null;

			Game1.engine.GetCategory("FX").SetVolume(0.0f);
			Game1.engine.GetCategory("Game").SetVolume(0.0f);

			if(Game1.s_SC_gameSound != null)
			{
				Game1.s_SC_gameSound.Stop(false);
				Game1.s_SC_gameSound = null;
			}

			if(Game1.s_SC_menuSound == null)
			{
				Game1.s_SC_menuSound = Game1.PlaySound("MenuMusic");
			}

			for(int i = 0; i < m_P_player.Count; i++)
			{
				m_P_player[i].Unload();
			}
		}

		/// <summary>
		/// Runs one frame of whichever overlay or game state is active. Input states are saved at
		/// the end only when a branch falls through; the returns in the fade and transition states
		/// skip that.
		/// </summary>
		public override void Update( GameTime p_gameTime )
		{
			KeyboardState currentKeyboardState;
			GamePadState currentGamePadState;

			// Forced-purchase dialog for trial story mode. Its HandleInput offers only Buy or
			// leaving to the main menu.
			if( m_b_hasToBuyGame )
			{
				StopRumble();

				m_NB_dontBuy.Update( p_gameTime );
				m_NB_buyGame.Update( p_gameTime );

				switch( m_PS_pausedState )
				{
					case PausedState.FadingIn:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

						m_v2_pausePosition.Y = MathHelper.Lerp( m_f_pauseStartY, m_f_pauseEndY, (float)( m_d_currentTime / c_d_pauseFadeTime ) );
						m_C_colorPause.A = (byte)( 255 * MathHelper.Lerp( 0.0f, 0.8f, (float)( m_d_currentTime / c_d_pauseFadeTime ) ) );

						if( m_d_currentTime >= c_d_pauseFadeTime )
						{
							m_d_inputDelay = 250;
							m_PS_pausedState = PausedState.HandleInput;
							m_d_currentTime = 0;
						}
						return;
					case PausedState.HandleInput:

						currentKeyboardState	= Keyboard.GetState();
						currentGamePadState		= GamePad.GetState( m_PI_pauseController );

						#region Handle input

						// Once the game is no longer in trial mode, for example after a purchase,
						// the dialog slides out through Resume and play continues.
						if( !Guide.IsTrialMode )
						{
							m_PS_pausedState = PausedState.Resume;
							return;
						}

						if( !Guide.IsVisible && m_d_inputDelay <= 0 )
						{
							if( VellavexMainMenuScreen.Down( currentGamePadState, m_G_oldGamePad ) ||
								Heartblood.Source.Util.KeyFlagDown( Keys.Down, currentKeyboardState, m_K_oldKeyboard ) ||
								VellavexMainMenuScreen.Up( currentGamePadState, m_G_oldGamePad ) ||
								Heartblood.Source.Util.KeyFlagDown( Keys.Up, currentKeyboardState, m_K_oldKeyboard ) )
							{
								// Up and down both toggle between the two entries: 0 is Don't Buy
								// and 1 is Buy.
								if( m_i_selectedPauseOption == 0 )
								{
									m_i_selectedPauseOption = 1;
									m_NB_buyGame.IsSelected = true;
									m_NB_dontBuy.IsSelected = false;
								}
								else
								{
									m_i_selectedPauseOption = 0;
									m_NB_buyGame.IsSelected = false;
									m_NB_dontBuy.IsSelected = true;
								}
							}

							if( Heartblood.Source.Util.ButtonFlagUp( Buttons.A, currentGamePadState, m_G_oldGamePad ) ||
								Heartblood.Source.Util.KeyFlagUp( Keys.Enter, currentKeyboardState, m_K_oldKeyboard ) )
							{
								switch( m_i_selectedPauseOption )
								{
									case 0:
										m_PS_pausedState = PausedState.BackToMain;
										break;
									case 1:
										// Buy has an effect only if this controller may purchase.
										// Otherwise the press is ignored.
										if( Guide.IsTrialMode && Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
										{
											m_PS_pausedState = PausedState.BuyGame;
										}
										break;
								}
							}
							else if( Heartblood.Source.Util.ButtonFlagUp( Buttons.B, currentGamePadState, m_G_oldGamePad ) ||
									 Heartblood.Source.Util.KeyFlagUp( Keys.Escape, currentKeyboardState, m_K_oldKeyboard ) ||
									 Heartblood.Source.Util.ButtonFlagUp( Buttons.Back, currentGamePadState, m_G_oldGamePad ) ||
									 Heartblood.Source.Util.KeyFlagUp( Keys.Back, currentKeyboardState, m_K_oldKeyboard ) )
							{
								m_PS_pausedState = PausedState.BackToMain;
							}
							else if( Heartblood.Source.Util.ButtonFlagUp( Buttons.X, currentGamePadState, m_G_oldGamePad ) )
							{
								if( Guide.IsTrialMode && Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
								{
									m_PS_pausedState = PausedState.BuyGame;
								}
							}
						}
						else
						{
							m_d_inputDelay -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
						}

						#endregion Handle input

						break;
					case PausedState.Resume:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

						m_v2_pausePosition.Y = MathHelper.Lerp( m_f_pauseEndY, m_f_pauseStartY, (float)( m_d_currentTime / c_d_pauseFadeTime ) );
						m_C_colorPause.A = (byte)( 255 * MathHelper.Lerp( 0.8f, 0.0f, (float)( m_d_currentTime / c_d_pauseFadeTime ) ) );

						if( m_d_currentTime >= c_d_pauseFadeTime )
						{
							m_d_currentTime = 0;
							m_b_hasToBuyGame = false;
							Game1.engine.GetCategory("FX").Resume();
							Game1.engine.GetCategory("Game").SetVolume( 1.0f );
						}
						return;
					case PausedState.BuyGame:
						// Any exception from the marketplace is swallowed. Returning to
						// HandleInput lets the trial check at its top notice a completed purchase.
						if( Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
						{
							try { Guide.ShowMarketplace( m_PI_pauseController ); }
							catch {}
						}
						m_PS_pausedState = PausedState.HandleInput;
						return;
					case PausedState.BackToMain:
						// Asks the screen manager for the previous screen. This state returns
						// every frame until the switch happens.
						m_SM_ScreenManager.SetCurrentScreen( m_SC_backward );
						return;
					default:
						// Any other state, such as Restart, which this dialog never sets, restarts
						// the fade-in.
						m_PS_pausedState = PausedState.FadingIn;
						return;
				}
			}
			else if( m_b_wannaBuyGame )
			{
				// Optional purchase offer shown after a new highscore in trial mode. Continue, B
				// or Escape and a finished marketplace visit all slide it out through Resume.
				StopRumble();

				m_NB_continue.Update( p_gameTime );
				m_NB_buyGame.Update( p_gameTime );

				switch( m_PS_pausedState )
				{
					case PausedState.FadingIn:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

						m_v2_pausePosition.Y = MathHelper.Lerp( m_f_pauseStartY, m_f_pauseEndY, (float)( m_d_currentTime / c_d_pauseFadeTime ) );
						m_C_colorPause.A = (byte)( 255 * MathHelper.Lerp( 0.0f, 0.8f, (float)( m_d_currentTime / c_d_pauseFadeTime ) ) );

						if( m_d_currentTime >= c_d_pauseFadeTime )
						{
							m_d_inputDelay = 250;
							m_PS_pausedState = PausedState.HandleInput;
							m_d_currentTime = 0;
						}
						return;

					#region PausedState.HandleInput

					case PausedState.HandleInput:
						currentKeyboardState	= Keyboard.GetState();
						currentGamePadState		= GamePad.GetState( m_PI_pauseController );

						if( !Guide.IsVisible && m_d_inputDelay <= 0 )
						{
							if( VellavexMainMenuScreen.Down( currentGamePadState, m_G_oldGamePad ) ||
								Heartblood.Source.Util.KeyFlagDown( Keys.Down, currentKeyboardState, m_K_oldKeyboard ) ||
								VellavexMainMenuScreen.Up( currentGamePadState, m_G_oldGamePad ) ||
								Heartblood.Source.Util.KeyFlagDown( Keys.Up, currentKeyboardState, m_K_oldKeyboard ) )
							{
								if( m_i_selectedPauseOption == 0 )
								{
									m_i_selectedPauseOption = 1;
									m_NB_buyGame.IsSelected = true;
									m_NB_continue.IsSelected = false;
								}
								else
								{
									m_i_selectedPauseOption = 0;
									m_NB_buyGame.IsSelected = false;
									m_NB_continue.IsSelected = true;
								}
							}

							if( Heartblood.Source.Util.ButtonFlagUp( Buttons.A, currentGamePadState, m_G_oldGamePad ) ||
								Heartblood.Source.Util.KeyFlagUp( Keys.Enter, currentKeyboardState, m_K_oldKeyboard ) )
							{
								switch( m_i_selectedPauseOption )
								{
									case 0:
										m_PS_pausedState = PausedState.Resume;
										break;
									case 1:
										if( Guide.IsTrialMode && Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
										{
											m_PS_pausedState = PausedState.BuyGame;
										}
										break;
								}
							}
							else if( Heartblood.Source.Util.ButtonFlagUp( Buttons.B, currentGamePadState, m_G_oldGamePad ) ||
									 Heartblood.Source.Util.KeyFlagUp( Keys.Escape, currentKeyboardState, m_K_oldKeyboard ) ||
									 Heartblood.Source.Util.ButtonFlagUp( Buttons.Back, currentGamePadState, m_G_oldGamePad ) ||
									 Heartblood.Source.Util.KeyFlagUp( Keys.Back, currentKeyboardState, m_K_oldKeyboard ) )
							{
								m_PS_pausedState = PausedState.Resume;
							}
							else if( Heartblood.Source.Util.ButtonFlagUp( Buttons.X, currentGamePadState, m_G_oldGamePad ) )
							{
								if( Guide.IsTrialMode && Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
								{
									m_PS_pausedState = PausedState.BuyGame;
								}
							}
						}
						else
						{
							m_d_inputDelay -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
						}
						break;

					#endregion PausedState.HandleInput

					#region PausedState.Resume

					case PausedState.Resume:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

						m_v2_pausePosition.Y = MathHelper.Lerp( m_f_pauseEndY, m_f_pauseStartY, (float)( m_d_currentTime / c_d_pauseFadeTime ) );
						m_C_colorPause.A = (byte)( 255 * MathHelper.Lerp( 0.8f, 0.0f, (float)( m_d_currentTime / c_d_pauseFadeTime ) ) );

						if( m_d_currentTime >= c_d_pauseFadeTime )
						{
							m_d_currentTime = 0;
							m_b_wannaBuyGame = false;
							
							if( !m_b_gameOver )
							{
								// Without game over the offer came from a won game, so the next
								// screen opens and the pause buttons are reset to Resume.
								m_SM_ScreenManager.SetCurrentScreen( m_LSc_forward[0] );

								m_i_selectedPauseOption = 0;
								for( int i = 0; i < m_NB_pauseOptions.Length; i++ )
								{
									m_NB_pauseOptions[ i ].IsSelected = false;
								}

								m_NB_pauseOptions[ m_i_selectedPauseOption ].IsSelected = true;
							}
							else
							{
								// After game over the game-over menu fades in next, with Restart
								// pre-selected.
								m_PS_pausedState = PausedState.FadingIn;

								m_i_selectedPauseOption = 1;
								for( int i = 0; i < m_NB_pauseOptions.Length; i++ )
								{
									m_NB_pauseOptions[ i ].IsSelected = false;
								}

								m_NB_pauseOptions[ m_i_selectedPauseOption ].IsSelected = true;
							}
						}
						return;

					#endregion PausedState.Resume

					case PausedState.BuyGame:
						if( Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
						{
							try { Guide.ShowMarketplace( m_PI_pauseController ); }
							catch {}
						}
						m_PS_pausedState = PausedState.Resume;
						return;
					default:
						m_PS_pausedState = PausedState.FadingIn;
						return;
				}
			}
			else if( m_b_paused || m_b_gameOver )
			{
				// Pause or game-over menu. Rumble is silenced every frame while it is shown.
				StopRumble();

				// The highscore overlay updates only while it is visible.
				if( m_b_showScores ) m_HSc_highscores.Update( p_gameTime );

				foreach( VellavexButton button in m_NB_pauseOptions ) button.Update( p_gameTime );

				switch( m_PS_pausedState )
				{
					#region PausedState.FadingIn

					case PausedState.FadingIn:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

						m_v2_pausePosition.Y = MathHelper.Lerp( m_f_pauseStartY, m_f_pauseEndY, (float)( m_d_currentTime / c_d_pauseFadeTime ) );
						m_C_colorPause.A = (byte)( 255 * MathHelper.Lerp( 0.0f, 0.8f, (float)( m_d_currentTime / c_d_pauseFadeTime ) ) );

						if( m_d_currentTime >= c_d_pauseFadeTime )
						{
							m_PS_pausedState = PausedState.HandleInput;
							m_d_currentTime = 0;
							m_d_inputDelay = 250;
						}
						return;

					#endregion PausedState.FadingIn

					#region PausedState.HandleInput

					case PausedState.HandleInput:
						currentKeyboardState = Keyboard.GetState();
						currentGamePadState = GamePad.GetState( m_PI_pauseController );

						if( !Guide.IsVisible && m_d_inputDelay <= 0 )
						{
							if( !m_b_showScores )
							{
								if( m_b_paused )
								{
									// Pause menu down-navigation cycles 0, 1, 2, (4), 5 and wraps
									// to 0; index 3 is never reached here. From 2 the index goes
									// to 3, is bumped to 4, and becomes 5 if buying is
									// unavailable. From 5 it wraps to 0.
									if( VellavexMainMenuScreen.Down( currentGamePadState, m_G_oldGamePad )
										|| Heartblood.Source.Util.KeyFlagDown( Keys.Down, currentKeyboardState, m_K_oldKeyboard ) )
									{
										m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = false;
										m_i_selectedPauseOption++;

										if( m_i_selectedPauseOption == 3 )
										{
											m_i_selectedPauseOption = 4;
										}
										if( ( m_i_selectedPauseOption == 4 ) &&
											( !Guide.IsTrialMode || !Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) ) )
										{
											m_i_selectedPauseOption = 5;
										}
										if( m_i_selectedPauseOption >= m_NB_pauseOptions.Length )
										{
											m_i_selectedPauseOption = 0;
										}

										m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = true;
									}

									// Up-navigation mirrors the down case. From 5 it goes to 4,
									// which drops to 3 without buying and then to 2. From 0 it
									// wraps to 5.
									if( VellavexMainMenuScreen.Up( currentGamePadState, m_G_oldGamePad )
										|| Heartblood.Source.Util.KeyFlagDown( Keys.Up, currentKeyboardState, m_K_oldKeyboard ) )
									{
										m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = false;
										m_i_selectedPauseOption--;

										if( ( m_i_selectedPauseOption == 4 ) &&
											( !Guide.IsTrialMode || !Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) ) )
										{
											m_i_selectedPauseOption = 3;
										}
										if( m_i_selectedPauseOption == 3 )
										{
											m_i_selectedPauseOption = 2;
										}

										if( m_i_selectedPauseOption < 0 )
										{
											m_i_selectedPauseOption = m_NB_pauseOptions.Length - 1;
										}

										m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = true;
									}
								}
								else
								{
									// Game-over down-navigation excludes Resume: it cycles 1, then
									// 2 or 3 depending on s_b_newHighscore, then 4 if buying is
									// allowed, then 5, and wraps to 1. With a new highscore, 1
									// goes straight to 3. Without one, 2 goes to 3, which is
									// bumped to 4.
									if( VellavexMainMenuScreen.Down( currentGamePadState, m_G_oldGamePad )
										|| Heartblood.Source.Util.KeyFlagDown( Keys.Down, currentKeyboardState, m_K_oldKeyboard ) )
									{
										m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = false;
										m_i_selectedPauseOption++;

										if( m_i_selectedPauseOption == 2 && s_b_newHighscore )
										{
											m_i_selectedPauseOption = 3;
										}
										else if( m_i_selectedPauseOption == 3 && !s_b_newHighscore )
										{
											m_i_selectedPauseOption = 4;
										}
										if( ( m_i_selectedPauseOption == 4 ) &&
											( !Guide.IsTrialMode || !Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) ) )
										{
											m_i_selectedPauseOption = 5;
										}
										if( m_i_selectedPauseOption >= m_NB_pauseOptions.Length )
										{
											m_i_selectedPauseOption = 1;
										}

										m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = true;
									}

									// Game-over up-navigation. With a new highscore, 3 steps to 2,
									// which is bumped to 1. From 1 the index drops to 0, below the
									// lower bound, and wraps to 5.
									if( VellavexMainMenuScreen.Up( currentGamePadState, m_G_oldGamePad )
										|| Heartblood.Source.Util.KeyFlagDown( Keys.Up, currentKeyboardState, m_K_oldKeyboard ) )
									{
										m_NB_pauseOptions[ m_i_selectedPauseOption ].IsSelected = false;
										m_i_selectedPauseOption--;

										if( (m_i_selectedPauseOption == 4) &&
											( !Guide.IsTrialMode || !Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) ) )
										{
											m_i_selectedPauseOption = 3;
										}
										if( (m_i_selectedPauseOption == 3) &&
											( !s_b_newHighscore ) )
										{
											m_i_selectedPauseOption = 2;
										}
										else if( (m_i_selectedPauseOption == 2) &&
											( s_b_newHighscore ) )
										{
											m_i_selectedPauseOption = 1;
										}
										if( m_i_selectedPauseOption < 1 )
										{
											m_i_selectedPauseOption = m_NB_pauseOptions.Length - 1;
										}

										m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = true;
									}
								}

								if( Heartblood.Source.Util.ButtonFlagUp( Buttons.A, currentGamePadState, m_G_oldGamePad ) ||
									Heartblood.Source.Util.KeyFlagUp( Keys.Enter, currentKeyboardState, m_K_oldKeyboard ) )
								{
									// Both highscore entries, 2 and 3, open the scores overlay.
									switch( m_i_selectedPauseOption )
									{
										case 0:
											m_PS_pausedState = PausedState.Resume;
											break;
										case 1:
											m_PS_pausedState = PausedState.Restart;
											break;
										case 2:
										case 3:
											m_b_showScores = true;
											break;
										case 4:
											if( Guide.IsTrialMode && Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
											{
												m_PS_pausedState = PausedState.BuyGame;
											}
											break;
										case 5:
											m_PS_pausedState = PausedState.BackToMain;
											break;
									}
								}
								else if( Heartblood.Source.Util.ButtonFlagUp( Buttons.B, currentGamePadState, m_G_oldGamePad ) ||
									Heartblood.Source.Util.ButtonFlagUp( Buttons.Start, currentGamePadState, m_G_oldGamePad ) ||
									Heartblood.Source.Util.KeyFlagUp( Keys.Escape, currentKeyboardState, m_K_oldKeyboard ) ||
									Heartblood.Source.Util.KeyFlagUp( Keys.Space, currentKeyboardState, m_K_oldKeyboard ) )
								{
									// B, Start, Escape or Space start the Resume slide-out in both
									// the pause and the game-over menus.
									m_PS_pausedState = PausedState.Resume;
								}
								else if( Heartblood.Source.Util.ButtonFlagUp( Buttons.Back, currentGamePadState, m_G_oldGamePad ) ||
										 Heartblood.Source.Util.KeyFlagUp( Keys.Back, currentKeyboardState, m_K_oldKeyboard ) )
								{
									m_PS_pausedState = PausedState.BackToMain;
								}
								else if( Heartblood.Source.Util.ButtonFlagUp( Buttons.X, currentGamePadState, m_G_oldGamePad ) )
								{
									if( Guide.IsTrialMode && Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
									{
										m_PS_pausedState = PausedState.BuyGame;
									}
								}
								else if( Heartblood.Source.Util.ButtonFlagUp( Buttons.Y, currentGamePadState, m_G_oldGamePad ) )
								{
									m_b_showScores = true;
								}
							}
							else
							{
								// While the scores are shown, navigation is frozen and any of
								// these inputs closes them.
								if( Heartblood.Source.Util.ButtonFlagUp( Buttons.Y, currentGamePadState, m_G_oldGamePad ) ||
									Heartblood.Source.Util.ButtonFlagUp( Buttons.B, currentGamePadState, m_G_oldGamePad ) ||
									Heartblood.Source.Util.ButtonFlagUp( Buttons.Back, currentGamePadState, m_G_oldGamePad ) ||
									Heartblood.Source.Util.KeyFlagUp( Keys.Escape, currentKeyboardState, m_K_oldKeyboard ) ||
									Heartblood.Source.Util.KeyFlagUp( Keys.Back, currentKeyboardState, m_K_oldKeyboard ) ||
									Heartblood.Source.Util.KeyFlagUp( Keys.Enter, currentKeyboardState, m_K_oldKeyboard ) ||
									Heartblood.Source.Util.KeyFlagUp( Keys.Space, currentKeyboardState, m_K_oldKeyboard ) )
								{
									m_b_showScores = false;
								}
							}
						}
						else
						{
							m_d_inputDelay -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
						}
						break;

					#endregion PausedState.HandleInput

					#region PausedState.Resume

					// After the slide-out both menu flags are cleared and audio resumes, so
					// gameplay continues next frame.
					case PausedState.Resume:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

						m_v2_pausePosition.Y = MathHelper.Lerp( m_f_pauseEndY, m_f_pauseStartY, (float)( m_d_currentTime / c_d_pauseFadeTime ) );
						m_C_colorPause.A = (byte)( 255 * MathHelper.Lerp( 0.8f, 0.0f, (float)( m_d_currentTime / c_d_pauseFadeTime ) ) );

						if( m_d_currentTime >= c_d_pauseFadeTime )
						{
							m_b_paused = false;
							m_b_gameOver = false;
							m_d_currentTime = 0;
							Game1.engine.GetCategory("FX").Resume();
							Game1.engine.GetCategory("Game").SetVolume( 1.0f );
						}
						return;

					#endregion PausedState.Resume

					#region PausedState.Restart

					// Restart uses the same slide-out but stops FX sounds immediately and re-runs
					// Initialize. m_b_restart is false at this point, so Initialize performs a
					// full fresh start.
					case PausedState.Restart:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

						m_v2_pausePosition.Y = MathHelper.Lerp( m_f_pauseEndY, m_f_pauseStartY, (float)( m_d_currentTime / c_d_pauseFadeTime ) );
						m_C_colorPause.A = (byte)( 255 * MathHelper.Lerp( 0.8f, 0.0f, (float)( m_d_currentTime / c_d_pauseFadeTime ) ) );

						if( m_d_currentTime >= c_d_pauseFadeTime )
						{
							m_b_paused = false;
							m_b_gameOver = false;
							m_d_currentTime = 0;
							Game1.engine.GetCategory("FX").Stop( AudioStopOptions.Immediate );
							Game1.engine.GetCategory("Game").SetVolume( 1.0f );
							Initialize();
						}
						return;

					#endregion PausedState.Restart

					case PausedState.BuyGame:
						if( Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
						{
							try { Guide.ShowMarketplace( m_PI_pauseController ); }
							catch {}
						}
						m_PS_pausedState = PausedState.HandleInput;
						return;
					case PausedState.BackToMain:
						m_SM_ScreenManager.SetCurrentScreen( m_SC_backward );
						return;
					default:
						return;
				}
			}
			else
			{
				// In trial story mode the forced-purchase dialog opens once the boss has one life
				// left, with Buy pre-selected. The flag is read only from the next frame, so this
				// frame's gameplay still runs.
				if(Guide.IsTrialMode
				&& WinningCondition.GetWinningCondition() == WinningCondition.Condition.Story
				&& m_EG_endgegner.Lives == 1)
				{
					m_b_hasToBuyGame = true;
					m_PS_pausedState = PausedState.FadingIn;
					m_d_currentTime = 0;
					m_NB_buyGame.IsSelected = true;
					m_NB_dontBuy.IsSelected = false;
					m_i_selectedPauseOption = 1;
				}

				currentKeyboardState	= Keyboard.GetState();
				// Only player one's pad is stored for edge detection here.
				currentGamePadState		= GamePad.GetState( m_SM_ScreenManager.PlayerIndexOne );

				double timeInSec	= p_gameTime.ElapsedGameTime.TotalSeconds;

				// The waterfall animates during the countdown as well as gameplay.
				Waterfall.Update( p_gameTime, (float)timeInSec, m_C_camera.PositionY );

				switch( m_GS_state )
				{
					case GameState.CountDown:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

						// The first frame spawns "3" and sets a 1027 ms gap, so "2" follows at
						// about 1027 ms and "1" at about 2054 ms. Counter values above 3 spawn
						// nothing.
						if(m_d_currentTime >= m_d_lastNumberSpawnTime + m_d_timeTillNextNumber)
						{
							m_d_timeTillNextNumber = 1000 + 27;
							m_d_lastNumberSpawnTime = m_d_currentTime;
							switch(m_i_currentNumber)
							{
								case 1:
									m_P_startParticleSystem.AddParticle(new Vector2(m_SM_ScreenManager.ScreenWidthOver2, m_SM_ScreenManager.ScreenHeightOver2), "3");
									break;
								case 2:
									m_P_startParticleSystem.AddParticle(new Vector2(m_SM_ScreenManager.ScreenWidthOver2, m_SM_ScreenManager.ScreenHeightOver2), "2");
									break;
								case 3:
									m_P_startParticleSystem.AddParticle(new Vector2(m_SM_ScreenManager.ScreenWidthOver2, m_SM_ScreenManager.ScreenHeightOver2), "1");
									break;
							}
							m_i_currentNumber++;
						}

						// After 3080 ms "GO!!!" is shown, centred by half its measured width, and
						// gameplay begins. The gameplay loop music starts only if none is already
						// playing.
						if(m_d_currentTime > 3 * 1000 + 80)
						{
							m_P_startParticleSystem.AddParticle(new Vector2(m_SM_ScreenManager.ScreenWidthOver2 - Game1.s_SF_vellavexFontBig.MeasureString("GO!!!").X * 0.5f, m_SM_ScreenManager.ScreenHeightOver2), "GO!!!");
							
							m_GS_state = GameState.GamePlay;

							m_SC_gameStart = null;

							m_d_currentTime = 0;

							if(Game1.s_SC_gameSound == null)
							{
								Game1.s_SC_gameSound = Game1.PlaySound("GameplayLoop");
							}
						}

						break;

					case GameState.GamePlay:

						float highest;
						float lowest;

						GetHighestLowestPlayerPositions(out highest, out lowest);

						// After negation, highest grows as players climb, since the smallest Y is
						// the topmost position.
						highest *= -1;

						//Der Paperscroll folgt den Spielern - möglichst harmonisch
						m_PS_paperScroll.Update(p_gameTime, -highest - 300);

						m_d_totalGameTime += p_gameTime.ElapsedGameTime.TotalSeconds;

						float camBottom = lowest + highest + m_PS_paperScroll.Height + 300;
						m_C_camera.Zoom = 1.0f;
						// Below the tutorial area, the camera eases 5 % per frame toward highest +
						// 625; from 0 toward 1000 it moves 50. It is then clamped so the scroll
						// sits at least the desired distance from the screen top.
						if(m_PS_paperScroll.IsLowerThanTutorial)
						{
							m_C_camera.PositionY += (highest + 625 - m_C_camera.PositionY) * 0.05f;
							if(m_PS_paperScroll.Position.Y + m_C_camera.PositionY < PaperScroll.c_f_desiredDistanceToScreenTop)
							{
								m_C_camera.PositionY = -(m_PS_paperScroll.Position.Y - PaperScroll.c_f_desiredDistanceToScreenTop);
							}
						}
						else
						{
							float y = -m_PS_paperScroll.Position.Y + PaperScroll.c_f_desiredDistanceToScreenTop;
							// In this mode the camera only moves in one direction, jumping when
							// the scroll would otherwise come closer to the top than the desired
							// distance.
							if(y - m_C_camera.PositionY > 0)
							{
								m_C_camera.PositionY = y;
							}
						}

						// Once the bottom of the visible area is above pattern1's top edge,
						// pattern1 is entirely off-screen below, so the segments shift and a new
						// pattern is stacked on top.
						if( m_C_camera.VisibleArea.Y+ m_C_camera.VisibleArea.Height < m_P_pattern1.Position )
						{
							m_P_pattern0 = m_P_pattern1;
							m_P_pattern1 = m_P_pattern2;
							m_P_pattern2 = new PatternPreset( GetUnassignedID() );
							m_P_pattern2.Position = m_P_pattern1.Position - m_P_pattern2.Height;
						}

						// Starts from the player count and subtracts each player who is out. When
						// none remain, the game-over menu opens for player one's controller.
						int deadPlayers = m_i_numberOfPlayers;
						for( int i = 0; i < m_i_numberOfPlayers; i++ )
						{
							m_P_player[i].Update( p_gameTime, m_PS_paperScroll.Position.Y );
							if(m_P_player[i].CheckForPlayerDeath(m_PS_paperScroll.Position.Y, -m_PS_paperScroll.Height * 0.25f))
							{

							}

							if(m_P_player[i].IsGameOver())
							{
								deadPlayers--;
							}
						}
						if(deadPlayers <= 0)
						{
							m_b_gameOver = true;

							m_PI_pauseController = m_SM_ScreenManager.PlayerIndexOne;
							m_PS_pausedState = PausedState.FadingIn;
							m_v2_pausePosition.Y = m_f_pauseStartY;
							m_d_currentTime = 0;
							InitializePauseMenu();

							StopRumble();

							// CheckForHighScores is called before the OR, so every player's score
							// is checked even after one has already qualified.
							for( int i = 0; i < m_i_numberOfPlayers; i++ ) s_b_newHighscore = HighscoreTables.CheckForHighScores( m_P_player[i].HighScoreData ) || s_b_newHighscore;

							if( m_SM_ScreenManager.SavingEnabled ) HighscoreTables.SaveScores( m_SM_ScreenManager.GetStorageDevice() );

							// In trial mode a new highscore shows the purchase offer first.
							// Because wannaBuy takes precedence in Update, the game-over menu
							// fades in only after the offer closes.
							if( Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
							{
								if( Guide.IsTrialMode && s_b_newHighscore )
								{
									m_b_wannaBuyGame = true;
									m_PS_pausedState = PausedState.FadingIn;
									m_i_selectedPauseOption = 1;
									m_NB_buyGame.IsSelected = true;
									m_NB_continue.IsSelected = false;
								}
							}
						}

						#region Update

						m_P_pattern1.Update( p_gameTime );
						m_P_pattern2.Update( p_gameTime );
						m_P_pattern0.Update( p_gameTime );

						// Reset so the collision tests can record this frame's smallest distances.
						// The lightning value is passed through a square root before it reaches
						// its cue.
						Waterfall.s_f_smallestDistanceToCloud = float.MaxValue;
						LightningCloud.s_f_smallestDistance = float.MaxValue;

						for( int i = 0; i < m_i_numberOfPlayers; i++ ) TestCollisions( m_P_player[i] );
						m_SC_cloudSad.Cue.SetVariable("Distance", Waterfall.s_f_smallestDistanceToCloud);
						m_SC_lighteningIdle.Cue.SetVariable("Distance", (float)Math.Sqrt(LightningCloud.s_f_smallestDistance));

						Rainbow.UpdateRainbows(m_PS_paperScroll.Position.Y, (float)timeInSec);

						// The boss updates and collides only while the counter is negative,
						// meaning after GetUnassignedID has initialised it.
						if( m_i_PatternsTillEndgegner < 0 )
						{
							m_EG_endgegner.Update( p_gameTime, m_PS_paperScroll.Position.Y );
							for( int i = 0; i < m_i_numberOfPlayers; i++ )
							{
								m_EG_endgegner.TestCollision( m_P_player[i] );
							}

						}

						// On a win, multipliers are broken before the highscore check and scores
						// are saved if saving is enabled. Trial story mode with a new highscore
						// shows the purchase offer; otherwise the next screen opens at once.
						if( WinningCondition.IsGameWon( this ) )
						{
							StopRumble();

							for(int i = 0; i < m_P_player.Count; i++)
							{
								m_P_player[i].BreakMultiplier();

								s_b_newHighscore = HighscoreTables.CheckForHighScores( m_P_player[i].HighScoreData ) || s_b_newHighscore;
							}

							if( m_SM_ScreenManager.SavingEnabled ) HighscoreTables.SaveScores( m_SM_ScreenManager.GetStorageDevice() );

							if( Guide.IsTrialMode
								&& s_b_newHighscore
								&& WinningCondition.GetWinningCondition() == WinningCondition.Condition.Story
								&& Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
							{
								m_b_wannaBuyGame = true;
								m_PS_pausedState = PausedState.FadingIn;
								m_i_selectedPauseOption = 1;
								m_NB_buyGame.IsSelected = true;
								m_NB_continue.IsSelected = false;
							}
							else
							{
								m_SM_ScreenManager.SetCurrentScreen( m_LSc_forward[0] );
							}
						}
						#endregion Update
						break;
				}
				// The countdown particles advance only on frames without an overlay.
				m_P_startParticleSystem.Update(p_gameTime);
			}
			m_G_oldGamePad	= currentGamePadState;
			m_K_oldKeyboard	= currentKeyboardState;
		}

		/// <summary>
		/// The first player in list order who requests a pause opens the pause menu, and the loop
		/// stops once paused. A safe-area toggle also ends the scan for this frame.
		/// </summary>
		public override void HandleInput()
		{
			for( int i = 0; i < m_P_player.Count && ( !m_b_paused ); i++ )
			{
				if( m_P_player[i].PauseRequested )
				{
					m_PI_pauseController = m_P_player[i].PlayerIndex;

					m_b_paused = true;
					m_PS_pausedState = PausedState.FadingIn;
					m_v2_pausePosition.Y = m_f_pauseStartY;
					m_d_currentTime = 0;
					InitializePauseMenu();
					break;
				}
				else if( m_P_player[i].ToggleSafeAreaRequested )
				{
					HighscoreTables.ToggleTitleSafeArea();
					break;
				}
			}
		}

		/// <summary>
		/// A cheap bounding-rectangle test filters out each pattern before its detailed
		/// TestCollision.
		/// </summary>
		private void TestCollisions( Player p_player )
		{
			if( p_player.Rectangle.Intersects( m_P_pattern1.Rectangle ) )
			{
				m_P_pattern1.TestCollision( p_player );
			}
			if( p_player.Rectangle.Intersects( m_P_pattern2.Rectangle ) )
			{
				m_P_pattern2.TestCollision( p_player );
			}
			if( p_player.Rectangle.Intersects( m_P_pattern0.Rectangle ) )
			{
				m_P_pattern0.TestCollision( p_player );
			}
		}

		/// <summary>
		/// Returns the next pattern ID, retrying recursively until it differs from pattern0,
		/// pattern1 and the last random boss-range pick. A rejected pick does not decrement the
		/// counter. Only an accepted pick in story mode decrements it, initialises the boss at
		/// zero, and records the random pick on the cycle step where the counter mod 3 is -1.
		/// </summary>
		public int GetUnassignedID()
		{
			int id;

			if( m_i_PatternsTillEndgegner > 0 )
			{
				// Non-story, non-endless modes never decrement the counter, so they stay at 100
				// and land here every time, as does any pick after a restart. The ID is drawn
				// uniformly between the first easy pattern and four before the end of the pattern
				// table.
				if((m_i_PatternsTillEndgegner == c_i_patternTillEndGegnerInit
					&& WinningCondition.GetWinningCondition() != WinningCondition.Condition.Story
					&& WinningCondition.GetWinningCondition() != WinningCondition.Condition.Endless)
				|| m_i_PatternsTillEndgegner == int.MaxValue)
				{
					id = m_R_random.Next( PatternPreset.c_i_firstEasyPattern, PatternPreset.s_PP_patterns.Length - 4 );
				}
				else if(WinningCondition.GetWinningCondition() == WinningCondition.Condition.Endless)
				{
					// In endless mode the row comes from player 0's added-lives ratio, truncated,
					// clamped to 0..2 and shifted to rows 1..3. A ratio of 1.7 gives row 2.
					int index = (int)MathHelper.Clamp(Players[0].AddedLivesRatio, 0, 2) + 1;
					float curWeight = (float)m_R_random.NextDouble() * 100;
					if(curWeight < s_f_patternWeights[index, 0])
					{
						id = m_R_random.Next(PatternPreset.c_i_firstEasyPattern, PatternPreset.c_i_firstMediumPattern);
					}
					else if(curWeight < s_f_patternWeights[index, 1])
					{
						id = m_R_random.Next(PatternPreset.c_i_firstMediumPattern, PatternPreset.c_i_firstHardPattern);
					}
					else
					{
						id = m_R_random.Next(PatternPreset.c_i_firstHardPattern, PatternPreset.c_i_firstEndbossPattern);
					}
				}
				else
				{
					// In story mode the row rises as the counter falls: (100 - counter) / 25.
					// Counter 100 down to 76 gives row 0, counter 60 gives row 1, and counter 1
					// gives row 3.
					int index = (int)MathHelper.Clamp((c_i_patternTillEndGegnerInit - m_i_PatternsTillEndgegner) / 25, 0, 3);
					float curWeight = (float)m_R_random.NextDouble() * 100;
					if(curWeight < s_f_patternWeights[index, 0])
					{
						id = m_R_random.Next(PatternPreset.c_i_firstEasyPattern, PatternPreset.c_i_firstMediumPattern);
					}
					else if(curWeight < s_f_patternWeights[index, 1])
					{
						id = m_R_random.Next(PatternPreset.c_i_firstMediumPattern, PatternPreset.c_i_firstHardPattern);
					}
					else
					{
						id = m_R_random.Next(PatternPreset.c_i_firstHardPattern, PatternPreset.c_i_firstEndbossPattern);
					}
				}
			}
			else
			{
				// C# remainders keep the sign of the dividend, so the counter values 0, -1, -2, -3
				// give the cycle 0, -1, -2, 0. That yields the first boss pattern, then one of the
				// last three patterns at random, then the next boss pattern, and repeats.
				if( m_i_PatternsTillEndgegner % 3 == 0 )
				{
					id = PatternPreset.c_i_firstEndbossPattern;
				}
				else if( m_i_PatternsTillEndgegner % 3 == -1 )
				{
					id = m_R_random.Next( PatternPreset.s_PP_patterns.Length - 3, PatternPreset.s_PP_patterns.Length );
				}
				else
				{
					id = PatternPreset.c_i_firstEndbossPattern + 1;
				}
			}

			if( !( m_P_pattern0.ID == id ) &&
				!( m_P_pattern1.ID == id ) &&
				id != m_i_lastEndbossPattern )
			{
				if( WinningCondition.GetWinningCondition() == WinningCondition.Condition.Story )
				{
					if( m_i_PatternsTillEndgegner == 0 )
					{
						m_EG_endgegner.Initialize( m_P_pattern1.Position );
					}
					if( m_i_PatternsTillEndgegner % 3 == -1 )
					{
						m_i_lastEndbossPattern = id;
					}
					m_i_PatternsTillEndgegner--;
				}
				return id;
			}
			else
			{
				return GetUnassignedID();
			}
		}

		/// <summary>
		/// Sets vibration to zero on every listed player's controller. The overlay branches call it
		/// every frame.
		/// </summary>
		private void StopRumble()
		{
			for(int i = 0; i < m_P_player.Count; i++)
			{
				GamePad.SetVibration(m_P_player[i].PlayerIndex, 0, 0);
			}
		}

		/// <summary>
		/// Both values start at the scroll's Y, so the scroll bounds the result. With the scroll at
		/// 500 and players at 300 and 650, highest is 300 and lowest is 650.
		/// </summary>
		public void GetHighestLowestPlayerPositions( out float p_highest, out float p_lowest )
		{
			p_highest = m_PS_paperScroll.Position.Y;
			p_lowest = m_PS_paperScroll.Position.Y;
			for( int i = 0; i < m_i_numberOfPlayers; i++ )
			{
				if( m_P_player[i].Position.Y < p_highest )
				{
					p_highest = m_P_player[i].Position.Y;
				}
				if( m_P_player[i].Position.Y > p_lowest )
				{
					p_lowest = m_P_player[i].Position.Y;
				}
			}
		}

		public double TotalGameTime { get { return m_d_totalGameTime; } }

		public RenderTarget2D RenderTargetGameplay { get { return m_RT_renderTargetGameplay; } }

		/// <summary>
		/// Returns the boss position only while the boss is active, meaning the counter is
		/// negative; otherwise float.MinValue.
		/// </summary>
		public float EndGegnerPosition
		{
			get
			{
				if(m_i_PatternsTillEndgegner < 0)
				{
					return m_EG_endgegner.Position;
				}
				else
				{
					return float.MinValue;
				}
			}
		}

		public EndGegner Endgegner { get { return m_EG_endgegner; } }

		public Camera2D Camera { get { return m_C_camera; } }

		/// <summary>
		/// DrawGameplay ends the batch passed in, so the caller must have one open. It also leaves
		/// the camera X at -320, which is reset here before the screen-space layers are drawn.
		/// </summary>
		public override void Draw( SpriteBatch p_spriteBatch, GraphicsDevice p_graphics )
		{
			DrawGameplay( p_spriteBatch, p_graphics, m_C_camera );

			m_C_camera.PositionX = 0;
			p_graphics.Clear( Color.CornflowerBlue );

			p_spriteBatch.Begin();
			p_spriteBatch.Draw( m_T_textureBackgroundSky,
								new Rectangle( 0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight ),
								Color.White );
			p_spriteBatch.End();

			p_spriteBatch.Begin( SpriteSortMode.BackToFront, m_BS_alphaBlend, SamplerState.LinearClamp,
								 DepthStencilState.Default, RasterizerState.CullNone, null, m_C_camera.SpriteBatchMatrix );
			m_PS_paperScroll.Draw( p_spriteBatch );
			m_PB_paperBackground.Draw( p_spriteBatch, m_C_camera.PositionY, 720 );
			p_spriteBatch.End();

			p_spriteBatch.Begin(	SpriteSortMode.Immediate, m_BS_multiply, SamplerState.LinearClamp, null, null );
			// Counts how many rows of the gameplay target to composite, cutting the world off near
			// the scroll. With the camera at 100, the scroll at 600 and a height of 200, that is
			// 100 + 600 - 100 + 32 = 632 rows, clamped to 0..720.
			float drawHeight = MathHelper.Clamp( m_C_camera.PositionY + m_PS_paperScroll.Position.Y - m_PS_paperScroll.Height * 0.5f + 32, 0,
												 m_RT_renderTargetGameplay.Height);

			// At zoom 1 the full 640-pixel width is drawn at x = 320. At zoom 0.5 equal margins
			// are cropped: the source starts at x = 160 with width 320 and is drawn at x = 480.
			p_spriteBatch.Draw( m_RT_renderTargetGameplay,
								new Vector2( 320 + m_RT_renderTargetGameplay.Width * ( 1.0f - m_C_camera.Zoom ) * 0.5f, 0 ),
								new Rectangle( (int)( ( m_RT_renderTargetGameplay.Width * ( 1.0f - m_C_camera.Zoom ) * 0.5f ) ), 0,
											   (int)( ( m_RT_renderTargetGameplay.Width * m_C_camera.Zoom ) ), (int)(Math.Ceiling( drawHeight ) ) ),
								Color.White );
			p_spriteBatch.End();

			p_spriteBatch.Begin();

			for(int i = 0; i < m_P_player.Count; i++)
			{
				m_P_player[i].DrawInterface(p_spriteBatch, i);
			}

			if(WinningCondition.GetWinningCondition() == WinningCondition.Condition.PointLimit)
			{
				// Shows elapsed time as mm:ss:cc, where milliseconds / 10 gives hundredths, so
				// 75.34 s shows 01:15:34. Time mode below shows the limit minus the elapsed time
				// in the same format.
				TimeSpan gameTimeTimeSpan = new TimeSpan(0, 0, 0, 0, (int)(m_d_totalGameTime * 1000));
				p_spriteBatch.DrawString(	Game1.s_SF_numberFont20,
											(gameTimeTimeSpan.Minutes < 10 ? "0" : "") + gameTimeTimeSpan.Minutes + ":" +
											(gameTimeTimeSpan.Seconds < 10 ? "0" : "") + gameTimeTimeSpan.Seconds + ":" +
											(gameTimeTimeSpan.Milliseconds / 10 < 10 ? "0" : "") + gameTimeTimeSpan.Milliseconds / 10,
											new Vector2(m_SM_ScreenManager.ScreenWidthOver2 - 85, 588),
											Color.Black);
			}
			else if(WinningCondition.GetWinningCondition() == WinningCondition.Condition.Time)
			{
				TimeSpan gameTimeTimeSpan = new TimeSpan(0, 0, 0, 0, (int)((WinningCondition.GetValue() - m_d_totalGameTime) * 1000));
				p_spriteBatch.DrawString(	Game1.s_SF_numberFont20,
											(gameTimeTimeSpan.Minutes < 10 ? "0" : "") + gameTimeTimeSpan.Minutes + ":" +
											(gameTimeTimeSpan.Seconds < 10 ? "0" : "") + gameTimeTimeSpan.Seconds + ":" +
											(gameTimeTimeSpan.Milliseconds / 10 < 10 ? "0" : "") + gameTimeTimeSpan.Milliseconds / 10,
											new Vector2( m_SM_ScreenManager.ScreenWidthOver2 - 85, 588 ),
											Color.Black );
			}
			else if(m_i_PatternsTillEndgegner <= 0)
			{
				// In other modes the boss interface appears once the counter is zero or below.
				m_EG_endgegner.DrawInterface( p_spriteBatch, 0 );
			}

			m_P_startParticleSystem.Draw(p_spriteBatch);

			if( m_b_paused || m_b_gameOver || m_b_wannaBuyGame || m_b_hasToBuyGame )
			{
				// Tinting the sky texture with the black pause colour darkens the whole screen by
				// its animated alpha.
				p_spriteBatch.Draw(	m_T_textureBackgroundSky,
									new Rectangle( 0, 0, (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight ),
									m_C_colorPause );

				if( !m_b_showScores )
				{
					p_spriteBatch.Draw( m_T_overlayBackgroundTexture,
										m_v2_pausePosition,
										Color.White );

					if( m_b_hasToBuyGame )
					{
						// Buttons stack upward from the panel: Don't Buy at panel + 320 and Buy 50
						// pixels above it.
						m_v2_pauseOptionPosition.Y = m_v2_pausePosition.Y + 320;
						m_NB_dontBuy.Draw( p_spriteBatch, m_v2_pauseOptionPosition );
						m_v2_pauseOptionPosition.Y -= 50;
						m_NB_buyGame.Draw( p_spriteBatch, m_v2_pauseOptionPosition );

						p_spriteBatch.Draw( m_T_hasToBuyGameTexture,
											new Vector2( m_SM_ScreenManager.ScreenWidthOver2 - m_T_hasToBuyGameTexture.Width * 0.5f, m_v2_pausePosition.Y + m_v2_titlePosition.Y ),
											Color.White );
					}
					else if( m_b_wannaBuyGame )
					{
						m_v2_pauseOptionPosition.Y = m_v2_pausePosition.Y + 320;
						m_NB_continue.Draw( p_spriteBatch, m_v2_pauseOptionPosition );
						m_v2_pauseOptionPosition.Y -= 50;
						m_NB_buyGame.Draw( p_spriteBatch, m_v2_pauseOptionPosition );

						p_spriteBatch.Draw( m_T_wannaBuyGameTexture,
											new Vector2( m_SM_ScreenManager.ScreenWidthOver2 - m_T_wannaBuyGameTexture.Width * 0.5f, m_v2_pausePosition.Y + m_v2_titlePosition.Y ),
											Color.White );
					}
					else if( m_b_paused )
					{
						DrawOptions( p_spriteBatch );

						p_spriteBatch.Draw( m_T_pauseTexture,
											new Vector2( m_SM_ScreenManager.ScreenWidthOver2 - m_T_pauseTexture.Width * 0.5f, m_v2_pausePosition.Y + m_v2_titlePosition.Y ),
											Color.White );
					}
					else if( m_b_gameOver )
					{
						DrawOptions( p_spriteBatch );

						p_spriteBatch.Draw( m_T_gameOverTexture,
											new Vector2( m_SM_ScreenManager.ScreenWidthOver2 - m_T_gameOverTexture.Width * 0.5f, m_v2_pausePosition.Y + m_v2_titlePosition.Y ),
											Color.White );
					}
				}
				else
				{
					// The highscore overlay replaces the panel and draws in a fresh batch with
					// default settings.
					p_spriteBatch.End();
					p_spriteBatch.Begin();
					m_HSc_highscores.Draw( p_spriteBatch, p_graphics );
				}
			}
		}

		/// <summary>
		/// Requires an open batch, which it ends first. Pass one draws the patterns' shader parts
		/// with technique 0 into the transparent alpha target. Pass two clears the gameplay target
		/// to white, adds the midground and rainbows, then the alpha target at 75 % alpha with
		/// technique 2, then the normal pattern sprites, players, waterfall and boss. It finishes
		/// by restoring the back buffer.
		/// </summary>
		public void DrawGameplay(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics, Camera2D p_camera)
		{
			p_spriteBatch.End();

			//Draw Shader to a RenderTarget
			p_camera.PositionX = -320;
			// Binds the waterfall gradient to texture slot 3 so the effect can sample it during
			// both shader passes.
			p_graphics.Textures[3] = Waterfall.s_SS_verlauf.Texture;
			p_graphics.SetRenderTarget(m_RT_renderTargetAlpha);
			p_graphics.Clear(new Color(0, 0, 0, 0));
			Waterfall.Effect.CurrentTechnique = Waterfall.Effect.Techniques[0];
			PatternPreset.BeginDrawShader(p_spriteBatch, null, p_graphics);
			p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_alphaBlend, SamplerState.LinearClamp,
								DepthStencilState.Default, RasterizerState.CullNone, Waterfall.Effect,
								p_camera.SpriteBatchMatrix);
			m_P_pattern1.DrawShader(p_spriteBatch);
			m_P_pattern2.DrawShader(p_spriteBatch);
			m_P_pattern0.DrawShader(p_spriteBatch);
			p_spriteBatch.End();

			//Draw each color Part to a RenderTarget
			p_graphics.SetRenderTarget(m_RT_renderTargetGameplay);
			p_graphics.Clear(Color.White);

			p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_nonPremultiplied, SamplerState.LinearClamp,
								DepthStencilState.Default, RasterizerState.CullNone, null, p_camera.SpriteBatchMatrix);
			MidgroundPlane.Draw(p_spriteBatch, p_camera.PositionY, p_camera.Zoom);
			p_spriteBatch.End();

			Rainbow.DrawRainbows(p_graphics, p_camera.Zoom, p_camera.PositionY, p_camera.SpriteBatchMatrix);

			Waterfall.Effect.CurrentTechnique = Waterfall.Effect.Techniques[2];
			PatternPreset.BeginDrawShader(p_spriteBatch, null, p_graphics);
			p_spriteBatch.Begin(SpriteSortMode.Deferred, m_BS_alphaBlend, null, null, null,
								Waterfall.Effect, p_camera.SpriteBatchMatrix);
			p_spriteBatch.Draw(m_RT_renderTargetAlpha, new Vector2(320, -p_camera.PositionY), new Color(1, 1, 1, 0.75f));
			p_spriteBatch.End();

			p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_nonPremultiplied, SamplerState.LinearClamp,
								DepthStencilState.Default, RasterizerState.CullNone, null,
								p_camera.SpriteBatchMatrix);
			m_P_pattern1.DrawNormal(p_spriteBatch);
			m_P_pattern2.DrawNormal(p_spriteBatch);
			m_P_pattern0.DrawNormal(p_spriteBatch);

			for(int i = 0; i < m_i_numberOfPlayers; i++)
			{
				m_P_player[i].Draw(p_spriteBatch, m_PS_paperScroll.Position);
			}

			Waterfall.Draw(p_spriteBatch);

			// The boss is drawn once the counter is zero or below, but it only updates once the
			// counter is negative.
			if( m_i_PatternsTillEndgegner <= 0 ) m_EG_endgegner.Draw( p_spriteBatch );
			
			p_spriteBatch.End();

			p_graphics.SetRenderTarget(null);
		}
		
		/// <summary>
		/// Places buttons bottom-up from panel + 365 in 50-pixel steps: Back, then Buy if
		/// available, then highscores, then Restart, and Resume only when paused. The game-over
		/// menu shows button 3 instead of 2 after a new highscore, matching the indices its
		/// navigation allows.
		/// </summary>
		public void DrawOptions( SpriteBatch p_spriteBatch )
		{
			if( m_b_paused )
			{
				m_v2_pauseOptionPosition.Y = m_v2_pausePosition.Y + 365;
				m_NB_pauseOptions[5].Draw( p_spriteBatch, m_v2_pauseOptionPosition );
				m_v2_pauseOptionPosition.Y -= 50;

				if( Guide.IsTrialMode && Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
				{
					m_NB_pauseOptions[4].Draw( p_spriteBatch, m_v2_pauseOptionPosition );
					m_v2_pauseOptionPosition.Y -= 50;
				}

				m_NB_pauseOptions[2].Draw( p_spriteBatch, m_v2_pauseOptionPosition );
				m_v2_pauseOptionPosition.Y -= 50;
				m_NB_pauseOptions[1].Draw( p_spriteBatch, m_v2_pauseOptionPosition );
				m_v2_pauseOptionPosition.Y -= 50;
				m_NB_pauseOptions[0].Draw( p_spriteBatch, m_v2_pauseOptionPosition );
				m_v2_pauseOptionPosition.Y -= 50;
			}
			else
			{
				m_v2_pauseOptionPosition.Y = m_v2_pausePosition.Y + 365;
				m_NB_pauseOptions[5].Draw( p_spriteBatch, m_v2_pauseOptionPosition );
				m_v2_pauseOptionPosition.Y -= 50;

				if( Guide.IsTrialMode && Heartblood.Source.Util.CanPlayerBuyGame( m_PI_pauseController ) )
				{
					m_NB_pauseOptions[4].Draw( p_spriteBatch, m_v2_pauseOptionPosition );
					m_v2_pauseOptionPosition.Y -= 50;
				}

				if( !s_b_newHighscore )
				{
					m_NB_pauseOptions[2].Draw( p_spriteBatch, m_v2_pauseOptionPosition );
					m_v2_pauseOptionPosition.Y -= 50;
				}
				else
				{
					m_NB_pauseOptions[3].Draw( p_spriteBatch, m_v2_pauseOptionPosition );
					m_v2_pauseOptionPosition.Y -= 50;
				}
				m_NB_pauseOptions[1].Draw( p_spriteBatch, m_v2_pauseOptionPosition );
				m_v2_pauseOptionPosition.Y -= 50;
			}
		}
	}
}
