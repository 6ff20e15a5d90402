/*
 * Runs the animated main menu: the screen fades in over a background, a chest lid opens through
 * five frames, and then a list of options appears. Choosing one of the first two options makes a
 * scroll rise out of the chest while the camera follows, and any other choice switches screen at
 * once. Update advances a State machine, HandleInput moves the selection, and both share
 * m_d_currentTime, m_i_selectedOption and the option list. When saving is disabled, an overlay
 * slides in first and blocks the menu until the player goes back to sign-in or continues. Draw
 * renders into an off-screen target in several sprite batches, then draws that target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using Heartblood;
using Heartblood.Source;
using Heartblood.Source.Menu;

namespace Vellavex.Source.Screens
{
	/// <summary>
	/// The option list is built by AddForwardScreen and SetBackward. When SetBackward ran last,
	/// Exit is the final entry, and Initialize relies on that to put the trial buy button just
	/// before it.
	/// </summary>
	class VellavexMainMenuScreen : Screen
	{
		/// <summary>
		/// NotDecided lets Update open the overlay once. After Continue fades out the state stays
		/// Continue, so the overlay is not shown again, and Initialize does not reset it.
		/// </summary>
		public enum PausedState
		{
			NotDecided = 0,
			FadingIn = 1,
			HandleInput = 2,
			Continue = 3,
			BackToSignIn = 4
		}
		/// <summary>
		/// The constructor does not load these. DrawSavingDisabled, DrawNoSavingInDemo and
		/// DrawCantBuy read them, so they must be set before any of those helpers run.
		/// </summary>
		public static Texture2D s_T_savingDisabled;
		public static Texture2D s_T_noSavingInDemo;
		public static Texture2D s_T_cantBuy;
		/// <summary>
		/// Top-centre anchor shared by the three notice textures. Each helper subtracts half the
		/// texture width so the notice is centred on x = 640.
		/// </summary>
		static Vector2 s_v2_savingDisabledPosition = new Vector2(640, 520);

		/// <summary>
		/// Sized to the full screen. RenderToRendertarget draws the whole menu here, and Draw then
		/// copies it to the current target.
		/// </summary>
		private RenderTarget2D m_RT_renderTarget;

		/// <summary>
		/// In milliseconds. This is the length of the opening fade, and it is also reused as the
		/// time the can't-buy notice stays visible.
		/// </summary>
		const double c_d_fadeTime = 3000;
		/// <summary>
		/// The lid animation lasts this long. With five lid frames, each frame shows for about 80
		/// ms.
		/// </summary>
		const double c_d_openTime = 400;
		/// <summary>
		/// Duration of the eased scroll rise in StartingGame.
		/// </summary>
		const double c_d_startingTime = 5000;
		const double c_d_endingTime = 3500;
		/// <summary>
		/// The states run in order FadeFromBlack, OpenBox, Menu, StartingGame, Ending. Only
		/// HandleInput moves the screen out of Menu.
		/// </summary>
		enum State
		{
			FadeFromBlack,
			OpenBox,
			Menu,
			StartingGame,
			Ending
		}

		public Texture2D m_T_textureBackground;
		Texture2D m_T_texture2;
		Texture2D m_T_textureBoxBottom;
		Texture2D[] m_T_textureBoxTop;
		/// <summary>
		/// Glow frames shown over the open chest. The draw code only ever reads indices 0 to 60.
		/// </summary>
		Texture2D[] m_T_glowAnimationTextures;
		Texture2D m_T_textureScroll;
		Texture2D m_T_black;

		Vector2 m_v2_scrollPosition;
		Vector2 m_v2_offsetScroll;
		float m_f_scrollStart;
		/// <summary>
		/// Set to minus half the screen height, so the scroll finishes above the top edge.
		/// </summary>
		float m_f_scrollDestination;
		float m_f_scrollScaleStart;
		/// <summary>
		/// Grows from m_f_scrollScaleStart (0.07) to 1 while the game is starting.
		/// </summary>
		float m_f_scrollScale;

		Vector2 m_v2_boxCenter;
		Vector2 m_v2_boxBottomOffset;
		Vector2 m_v2_boxTopOffset;

		/// <summary>
		/// Indexes m_LB_options and, for the first entries, m_LSc_forward too, because
		/// AddForwardScreen adds one button per forward screen in the same order.
		/// </summary>
		int m_i_selectedOption = 0;
		Vector2 m_v2_optionPosition;
		float m_f_optionPositionInitialY;
		float m_f_optionSpacing;

		/// <summary>
		/// Previous-frame input, stored at the end of HandleInput so that presses are detected only
		/// on the frame they change.
		/// </summary>
		GamePadState m_G_oldGamePad;
		KeyboardState m_K_oldKeyboard;

		List<ButtonHeartblood> m_LB_options;

		Glowworm[] m_G_glowworms;

		State m_S_state;
		double m_d_currentTime;
		Color m_C_color;

		/// <summary>
		/// Current lid frame, from 0 to m_T_textureBoxTop.Length - 1.
		/// </summary>
		int m_i_currentFrame;

		Camera2D m_C_camera;

		/// <summary>
		/// Makes sure the buy button is inserted only once and lets Update remove it when trial
		/// mode ends.
		/// </summary>
		bool m_b_buyButtonAdded = false;

		BlendState m_BS_nonPremultiplied;
		BlendState m_BS_alphaBlend;
		BlendState m_BS_blend;

		Texture2D[] m_T_grass;
		Vector2 m_v2_grassPosition;
		Vector2 m_v2_grassOffset;
		int m_i_grassFrame;
		Texture2D m_T_trees;

		/// <summary>
		/// Set once an option is confirmed. After that the option list is hidden and navigation
		/// stops.
		/// </summary>
		bool m_b_optionSelected;

		bool m_b_paused;
		Texture2D m_T_overlayBackgroundTexture;
		Texture2D m_T_pauseTexture;
		Color m_C_colorPause;
		Vector2 m_v2_pausePosition;
		Vector2 m_v2_titlePosition;
		float m_f_pauseStartY;
		float m_f_pauseEndY;
		/// <summary>
		/// Milliseconds into the current overlay slide, reset to 0 after each phase ends.
		/// </summary>
		double m_d_pauseTime;
		public PausedState m_PS_pausedState;
		VellavexButton[] m_NB_pauseOptions;
		Vector2 m_v2_pauseOptionPosition;
		int m_i_selectedPauseOption;

		/// <summary>
		/// Milliseconds left to show the can't-buy notice. It is only drawn while the value is
		/// above zero.
		/// </summary>
		double m_d_cantBuyTime = 0;

		public VellavexMainMenuScreen(ScreenManager p_screenManager, GraphicsDevice p_graphics) : base(p_screenManager)
		{
			m_C_camera = new Camera2D();
			m_T_black = new Texture2D(p_graphics, 1, 1);
			m_T_black.SetData(new Color[] { new Color(1, 1, 1, 1) });

			// The option column is centred horizontally. DrawOptions moves its Y each frame, so
			// the initial Y is kept separately.
			m_v2_optionPosition = new Vector2(p_screenManager.ScreenWidthOver2, 210);
			m_f_optionPositionInitialY = m_v2_optionPosition.Y;
			m_f_optionSpacing = 40;

			m_T_textureBackground = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\MainMenuBackground_01");
			m_T_texture2 = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\MainMenuBackground_02");

			m_T_textureBoxBottom = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\chest_bottom");

			m_T_textureScroll = p_screenManager.Content.Load<Texture2D>("Textures\\Scroll\\ScrollRotate_00");

			m_T_textureBoxTop = new Texture2D[]
            {
				p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\BoxTop\\chest_0007"),
				p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\BoxTop\\chest_0011"),
				p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\BoxTop\\chest_0015"),
				p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\BoxTop\\chest_0019"),
				p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\BoxTop\\chest_0024"),
            };

			// The loop below fills slots 0 to 61.
			m_T_glowAnimationTextures = new Texture2D[63];

			for (int i = 0; i < m_T_glowAnimationTextures.Length - 1; i++)
			{
				// Zero-pads the number to three digits, so i = 7 loads "glowAnim_007" and i = 42
				// loads "glowAnim_042".
				if(i < 10)
				{
					m_T_glowAnimationTextures[i] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\BoxTop\\glowAnim_00" + i);
				}
				else
				{
					m_T_glowAnimationTextures[i] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\BoxTop\\glowAnim_0" + i);
				}
			}

			// The origin is the scroll's centre, so scaling grows it around its middle.
			m_v2_offsetScroll = new Vector2(m_T_textureScroll.Width * 0.5f, m_T_textureScroll.Height * 0.5f);
			m_v2_scrollPosition = new Vector2(640, 455);
			m_f_scrollStart = m_v2_scrollPosition.Y;
			// For example, a 720-pixel-high screen gives -360.
			m_f_scrollDestination = -m_SM_ScreenManager.ScreenHeightOver2;
			m_f_scrollScaleStart = 0.07f;

			// The chest and the scroll share one centre, so the scroll starts inside the chest.
			m_v2_boxCenter = m_v2_scrollPosition = new Vector2(640,455);
			// The bottom part uses its top-centre as origin and the lid uses its bottom-centre, so
			// the two meet at m_v2_boxCenter.
			m_v2_boxBottomOffset = new Vector2(m_T_textureBoxBottom.Width / 2, 0);
			m_v2_boxTopOffset = new Vector2(m_T_textureBoxTop[0].Width * 0.5f, m_T_textureBoxTop[0].Height);

			m_LB_options = new List<ButtonHeartblood>();
			m_C_color = Color.Black;

			m_b_buyButtonAdded = false;


			m_G_glowworms = new Glowworm[25];
			for (int i = 0; i < m_G_glowworms.Length; i++)
			{
				m_G_glowworms[i] = new Glowworm();
			}

			m_BS_nonPremultiplied = BlendState.NonPremultiplied;
			m_BS_alphaBlend = BlendState.AlphaBlend;
			m_BS_blend = new BlendState();
			m_BS_blend.ColorSourceBlend = Blend.SourceAlpha;
			m_BS_blend.AlphaSourceBlend = Blend.SourceAlpha;
			m_BS_blend.ColorDestinationBlend = Blend.InverseSourceAlpha;
			m_BS_blend.AlphaDestinationBlend = Blend.InverseSourceAlpha;


			// Every second grass file is loaded, giving 13 frames.
			m_T_grass = new Texture2D[13];
			m_T_grass[0] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0000");
			m_T_grass[1] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0002");
			m_T_grass[2] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0004");
			m_T_grass[3] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0006");
			m_T_grass[4] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0008");
			m_T_grass[5] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0010");
			m_T_grass[6] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0012");
			m_T_grass[7] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0014");
			m_T_grass[8] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0016");
			m_T_grass[9] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0018");
			m_T_grass[10] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0020");
			m_T_grass[11] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0022");
			m_T_grass[12] = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\grass_0024");

			// The grass is anchored at its bottom-centre to the bottom-centre of the screen.
			m_v2_grassPosition = new Vector2(p_screenManager.ScreenWidthOver2, p_screenManager.ScreenHeight);
			m_v2_grassOffset = new Vector2(m_T_grass[0].Width * 0.5f, m_T_grass[0].Height);

			m_T_trees = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\Foreground\\trees_0000");

			m_T_overlayBackgroundTexture = m_SM_ScreenManager.Content.Load<Texture2D>("Textures\\Menu\\OverlayBackground");
			m_T_pauseTexture = m_SM_ScreenManager.Content.Load<Texture2D>("Textures\\Menu\\NoProfileOrStorage");
			// The panel starts one pixel above being fully off-screen and slides down to y = -1.
			m_f_pauseEndY = -1;
			m_f_pauseStartY = -m_T_overlayBackgroundTexture.Height - 1;
			m_v2_pausePosition = new Vector2(m_SM_ScreenManager.ScreenWidthOver2 - m_T_overlayBackgroundTexture.Width * 0.5f, m_f_pauseStartY);
            
            m_v2_pauseOptionPosition = new Vector2(m_SM_ScreenManager.ScreenWidthOver2, 0);

			m_v2_titlePosition = new Vector2(75, 60);
			m_b_paused = false;
			// Transparent black. The fade-in raises its alpha to 0.8 × 255, which is 204.
			m_C_colorPause = new Color(0, 0, 0, 0);
			// Order matters, because HandleInput maps index 0 to BackToSignIn and index 1 to
			// Continue.
			m_NB_pauseOptions = new VellavexButton[] { new VellavexButton("Back To SignIn-Screen"), new VellavexButton("Continue without Saving") };
			m_PS_pausedState = PausedState.NotDecided;

			m_RT_renderTarget = new RenderTarget2D(p_graphics, (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight);
		}

		/// <summary>
		/// Adds one menu-styled button named after the screen, so button i matches
		/// m_LSc_forward[i]. The first button is reselected on every call.
		/// </summary>
		public override void AddForwardScreen(Screen p_screen)
		{
			m_LB_options.Add(new VellavexButton(p_screen.Name));
			((VellavexButton)m_LB_options[m_LB_options.Count - 1]).DrawInMenuStyle = true;
			m_LB_options[0].IsSelected = true;
			base.AddForwardScreen(p_screen);
		}

		/// <summary>
		/// Appends Exit at the end of the list. HandleInput treats the last option as Exit.
		/// </summary>
		public override void SetBackward(Screen p_screen)
		{
			m_LB_options.Add(new VellavexButton("Exit"));
			((VellavexButton)m_LB_options[m_LB_options.Count - 1]).DrawInMenuStyle = true;
			base.SetBackward(p_screen);
		}

		/// <summary>
		/// Resets the state of each visit: the fade restarts, the camera returns to the top and the
		/// scroll shrinks back.
		/// </summary>
		public override void Initialize()
		{
			m_d_cantBuyTime = 0;
			m_S_state = State.FadeFromBlack;
			m_d_currentTime = c_d_fadeTime;
			m_f_scrollScale = m_f_scrollScaleStart;
			m_C_camera.PositionY = 0;
			if(Guide.IsTrialMode && !m_b_buyButtonAdded)
			{
				VellavexButton buyButton = new VellavexButton("Buy Full Game!");
				// Inserts before the last entry. For example, three forward buttons plus Exit
				// (count 4) put the buy button at index 3 and move Exit to 4.
				m_LB_options.Insert(m_LB_options.Count - 1, buyButton);
				buyButton.DrawInMenuStyle = true;
				m_b_buyButtonAdded = true;
			}

			m_b_optionSelected = false;
		}

		public override void Unload()
		{

		}

		/// <summary>
		/// The pause overlay takes priority, then the one-time overlay check, and only after that
		/// does the menu state machine run.
		/// </summary>
		public override void Update(GameTime p_gameTime)
		{
			m_C_camera.Update();
			// Counts the notice timer down. It can end slightly below zero, which simply hides the
			// notice.
			if (m_d_cantBuyTime > 0)
			{
				m_d_cantBuyTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds; 
			}
			// Trial mode ended while the buy button was present. The selection is reset before the
			// removal so it cannot point past the shortened list, and the buy button sits second
			// to last.
			if (m_b_buyButtonAdded && !Guide.IsTrialMode)
			{
				m_LB_options[m_i_selectedOption].IsSelected = false;
				m_i_selectedOption = 0;
				m_LB_options[0].IsSelected = true;
				m_LB_options.RemoveAt(m_LB_options.Count - 2);
				m_b_buyButtonAdded = false;
				m_d_pauseTime = 0;
				
			}

			// While paused, only the overlay buttons and slide animation advance. The menu state,
			// buttons, glowworms and grass are frozen.
			if (m_b_paused)
			{
				for (int i = 0; i < m_NB_pauseOptions.Length; i++)
				{
					m_NB_pauseOptions[i].Update(p_gameTime);
				}
				switch(m_PS_pausedState)
				{
					case PausedState.FadingIn:
						m_d_pauseTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
						// Halfway through the fade time, the panel is halfway between its start
						// and end Y, and alpha is 255 × 0.4 = 102.
						m_v2_pausePosition.Y = MathHelper.Lerp(m_f_pauseStartY, m_f_pauseEndY, (float)(m_d_pauseTime / GameScreen02.c_d_pauseFadeTime));
						m_C_colorPause.A = (byte)(255 * MathHelper.Lerp(0, 0.8f, (float)(m_d_pauseTime / GameScreen02.c_d_pauseFadeTime)));
						if(m_d_pauseTime >= GameScreen02.c_d_pauseFadeTime)
						{
							m_PS_pausedState = PausedState.HandleInput;
							m_d_pauseTime = 0;
						}
						break;
					case PausedState.Continue:
						m_d_pauseTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
						// Reverse of the fade-in: the panel slides back up and the dimming clears,
						// then the menu resumes.
						m_v2_pausePosition.Y = MathHelper.Lerp(m_f_pauseEndY, m_f_pauseStartY, (float)(m_d_pauseTime / GameScreen02.c_d_pauseFadeTime));
						m_C_colorPause.A = (byte)(255 * MathHelper.Lerp(0.8f, 0, (float)(m_d_pauseTime / GameScreen02.c_d_pauseFadeTime)));
						if(m_d_pauseTime >= GameScreen02.c_d_pauseFadeTime)
						{
							m_b_paused = false;
							m_d_pauseTime = 0;
						}
						break;
					case PausedState.BackToSignIn:
						m_b_paused = false;
						m_SM_ScreenManager.SetCurrentScreen(m_SC_backward);
						break;
				}
			}
			else if(m_PS_pausedState == PausedState.NotDecided && !m_SM_ScreenManager.SavingEnabled)
			{
				m_b_paused = true;
				m_PS_pausedState = PausedState.FadingIn;
				m_NB_pauseOptions[0].IsSelected = true;
				m_NB_pauseOptions[1].IsSelected = false;
				m_i_selectedPauseOption = 0;
			}
			else
			{

				switch (m_S_state)
				{
					case State.FadeFromBlack:
						// Counts down from c_d_fadeTime. The draw code uses the remaining fraction
						// as the alpha of the covering image.
						m_d_currentTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;

						if (m_d_currentTime <= 0)
						{
							m_S_state = State.OpenBox;
							m_d_currentTime = 0;
							m_i_currentFrame = 0;
						}
						break;

					case State.OpenBox:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

						// For example, at 100 ms the value is 100 / 400 × 5 = 1.25, giving frame
						// 1. At 400 ms it is 5, which is clamped to frame 4.
						m_i_currentFrame = (int)MathHelper.Clamp((float)(m_d_currentTime / c_d_openTime * m_T_textureBoxTop.Length), 0, m_T_textureBoxTop.Length - 1);

						if (m_d_currentTime >= c_d_openTime)
						{
							// The scroll returns to its start, so the rise always begins inside
							// the chest.
							m_S_state = State.Menu;
							m_i_currentFrame = 0;
							m_v2_scrollPosition.Y = m_f_scrollStart;
						}
						break;

					case State.StartingGame:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
						// Cosine easing: the ratio is 0.5 - 0.5·cos(π·t/T). It is 0 at the start,
						// 0.5 at T/2 and 1 at T, so the rise starts and stops smoothly.
						float f_ratio = (float)-Math.Cos((m_d_currentTime / (float)c_d_startingTime) * MathHelper.Pi) * 0.5f + 0.5f;
						m_v2_scrollPosition.Y = MathHelper.Lerp(m_f_scrollStart, m_f_scrollDestination, f_ratio);
						m_f_scrollScale = MathHelper.Lerp(m_f_scrollScaleStart, 1.0f, f_ratio);
						// Moves the camera 1% of the remaining gap per frame toward the distance
						// the scroll has risen, so it trails behind the scroll.
						m_C_camera.PositionY += (-m_v2_scrollPosition.Y - m_C_camera.PositionY + m_f_scrollStart) * 0.01f;

						if (m_d_currentTime >= c_d_startingTime)
						{
							m_S_state = State.Ending;
							m_d_currentTime = 0;
						}
						break;

					case State.Ending:
						m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

						// Same 1% chase, but with at least 1 unit per frame so the camera always
						// reaches 720. At that point the selected forward screen is shown.
						float f = (-m_v2_scrollPosition.Y - m_C_camera.PositionY + m_f_scrollStart) * 0.01f;
						if (f < 1.0f)
							f = 1.0f;
						m_C_camera.PositionY += f;
						if (m_C_camera.PositionY >= 720)
						{
							m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[m_i_selectedOption]);
						}
						break;
				}

				for (int i = 0; i < m_LB_options.Count; i++)
				{
					m_LB_options[i].Update(p_gameTime);
				}
				for (int i = 0; i < m_G_glowworms.Length; i++)
				{
					m_G_glowworms[i].Update(p_gameTime);
				}

				// 150 ms steps taken modulo 40 give a 6-second cycle. Frames 0 to 11 show 150 ms
				// each, and the clamp holds frame 12 for the rest of the cycle.
				m_i_grassFrame = (int)MathHelper.Clamp(((float)(p_gameTime.TotalGameTime.TotalMilliseconds / 150)) % 40, 0, m_T_grass.Length - 1);
			}
		}

		public override void HandleInput()
		{
			GamePadState tGamePad = GamePad.GetState(m_SM_ScreenManager.PlayerIndexOne);
			KeyboardState kKeyboard = Keyboard.GetState();

			// Overlay input is read only once the slide-in has finished and the system guide is
			// not showing.
			if (m_b_paused)
			{
				if(m_PS_pausedState == PausedState.HandleInput && !Guide.IsVisible)
				{
					// Navigation wraps, so with two options Down from index 1 returns to 0.
					if (Down(tGamePad, m_G_oldGamePad) || Util.KeyFlagDown(Keys.Down, kKeyboard, m_K_oldKeyboard))
					{
						m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = false;
						m_i_selectedPauseOption++;
						if (m_i_selectedPauseOption >= m_NB_pauseOptions.Length)
						{
							m_i_selectedPauseOption = 0;
						}
						m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = true;
					}
					if (Up(tGamePad, m_G_oldGamePad) || Util.KeyFlagDown(Keys.Up, kKeyboard, m_K_oldKeyboard))
					{
						m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = false;
						m_i_selectedPauseOption--;
						if (m_i_selectedPauseOption < 0)
						{
							m_i_selectedPauseOption = m_NB_pauseOptions.Length - 1;
						}
						m_NB_pauseOptions[m_i_selectedPauseOption].IsSelected = true;
					}

					if (Util.ButtonFlagUp(Buttons.A, tGamePad, m_G_oldGamePad) || Util.KeyFlagUp(Keys.Enter, kKeyboard, m_K_oldKeyboard))
					{
						switch (m_i_selectedPauseOption)
						{
							case 0:
								m_PS_pausedState = PausedState.BackToSignIn;
								break;
							case 1:
								m_PS_pausedState = PausedState.Continue;
								break;
						}
					}
				}
			}
			else
			{
				// Menu navigation works only until an option is confirmed.
				if (!m_b_optionSelected)
				{
					if (Down(tGamePad, m_G_oldGamePad) || Util.KeyFlagDown(Keys.Down, kKeyboard, m_K_oldKeyboard))
					{
						Game1.PlaySound("MenuScroll");
						m_LB_options[m_i_selectedOption].IsSelected = false;
						m_i_selectedOption++;
						if (m_i_selectedOption >= m_LB_options.Count)
						{
							m_i_selectedOption = 0;
						}
						m_LB_options[m_i_selectedOption].IsSelected = true;
					}
					if (Up(tGamePad, m_G_oldGamePad) || Util.KeyFlagDown(Keys.Up, kKeyboard, m_K_oldKeyboard))
					{
						Game1.PlaySound("MenuScroll");
						m_LB_options[m_i_selectedOption].IsSelected = false;
						m_i_selectedOption--;
						if (m_i_selectedOption < 0)
						{
							m_i_selectedOption = m_LB_options.Count - 1;
						}
						m_LB_options[m_i_selectedOption].IsSelected = true;
					}

					if (Util.ButtonFlagUp(Buttons.A, tGamePad, m_G_oldGamePad) || Util.KeyFlagUp(Keys.Enter, kKeyboard, m_K_oldKeyboard))
					{
						// Indices below the forward-screen count open a forward screen. Indices 0
						// and 1 play the scroll animation first, and higher indices switch
						// immediately.
						if(m_i_selectedOption < m_LSc_forward.Count)
						{
							Game1.PlaySound("MenuStart");
							m_b_optionSelected = true;
							m_d_currentTime = 0;
							if (m_i_selectedOption < 2)
							{
								m_S_state = State.StartingGame;
							}
							else
							{
								m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[m_i_selectedOption]);
							}
						}
						else
						{
							// Past the forward screens, the last entry is Exit and anything else
							// is the buy button.
							if (m_i_selectedOption == m_LB_options.Count - 1)
							{
								Game1.PlaySound("MenuCancelled");
								m_SM_ScreenManager.SetCurrentScreen(m_SC_backward);
							}
							else
							{
								if(Util.CanPlayerBuyGame(m_SM_ScreenManager.PlayerIndices[0]))
								{
									try
									{
										Guide.ShowMarketplace(m_SM_ScreenManager.PlayerIndices[0]);
									}
									catch
									{
										//no internet connection, no marketplace for you
									}
								}
								else
								{
									// The player cannot buy, so the can't-buy notice is shown for
									// c_d_fadeTime milliseconds.
									m_d_cantBuyTime = c_d_fadeTime;
								}
							}
						}
					}
				}
				else
				{
					// During the scroll rise, B or Space skips straight to the chosen screen.
					if (m_S_state == State.StartingGame)
					{
						if (Util.ButtonFlagUp(Buttons.B, tGamePad, m_G_oldGamePad) || Util.KeyFlagUp(Keys.Space, kKeyboard, m_K_oldKeyboard))
						{
							// Always checks the first forward screen, whichever option was chosen.
							if (m_LSc_forward[0] is GameConfigurationScreen)
							{
								((GameConfigurationScreen)m_LSc_forward[0]).m_b_skipIntro = true;
							}
							m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[m_i_selectedOption]);
						}
					}
				}
			}

			// Must run after every branch so the next call compares against this frame.
			m_G_oldGamePad = tGamePad;
			m_K_oldKeyboard = kKeyboard;
		}

		/// <summary>
		/// True only on the frame the d-pad is pressed or the left stick crosses -0.9, so holding
		/// the input does not repeat. Up, Left and Right follow the same pattern.
		/// </summary>
		public static bool Down(GamePadState p_gamePad, GamePadState p_oldGamePad)
		{
			return p_gamePad.DPad.Down == ButtonState.Pressed && p_oldGamePad.DPad.Down == ButtonState.Released ||
				p_gamePad.ThumbSticks.Left.Y <= -0.9f && p_oldGamePad.ThumbSticks.Left.Y > -0.9f;
		}

		public static bool Up(GamePadState p_gamePad, GamePadState p_oldGamePad)
		{
			return p_gamePad.DPad.Up == ButtonState.Pressed && p_oldGamePad.DPad.Up == ButtonState.Released ||
				p_gamePad.ThumbSticks.Left.Y >= 0.9f && p_oldGamePad.ThumbSticks.Left.Y < 0.9f;
		}

		public static bool Left(GamePadState p_gamePad, GamePadState p_oldGamePad)
		{
			return p_gamePad.DPad.Left == ButtonState.Pressed && p_oldGamePad.DPad.Left == ButtonState.Released ||
				p_gamePad.ThumbSticks.Left.X <= -0.9f && p_oldGamePad.ThumbSticks.Left.X > -0.9f;
		}

		public static bool Right(GamePadState p_gamePad, GamePadState p_oldGamePad)
		{
			return p_gamePad.DPad.Right == ButtonState.Pressed && p_oldGamePad.DPad.Right == ButtonState.Released ||
				p_gamePad.ThumbSticks.Left.X >= 0.9f && p_oldGamePad.ThumbSticks.Left.X < 0.9f;
		}

		/// <summary>
		/// Expects a sprite batch to be open on entry. It returns with a new opaque batch still
		/// open, holding the finished frame.
		/// </summary>
		public override void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
		{
			RenderToRendertarget(p_spriteBatch, p_graphics);

			p_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque);
			p_spriteBatch.Draw(m_RT_renderTarget, Vector2.Zero, Util.ColorWhite);
		}

		public RenderTarget2D RenderToRendertarget(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
		{
			// Closes the caller's open batch before switching targets. The target is cleared to
			// white.
			p_spriteBatch.End();
			p_graphics.SetRenderTarget(m_RT_renderTarget);
			p_graphics.Clear(Util.ColorWhite);
			// Each state draws in layers: background, glowworm light, chest, then glowworms, grass
			// and trees. The layers use separate batches because their blend states and effect
			// differ.
			p_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, m_C_camera.SpriteBatchMatrix);
			switch (m_S_state)
			{
				case State.FadeFromBlack:
					// Alpha is the remaining fraction of the fade: 255 at the start, about 127
					// halfway and 0 at the end. The covering image therefore fades out.
					m_C_color.A = (byte)(MathHelper.Clamp((float)(m_d_currentTime / c_d_fadeTime), 0, 1.0f) * 255);
					p_spriteBatch.Draw(m_T_textureBackground, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 1.0f);
					p_spriteBatch.End();

					DrawGlowWormsLight(p_spriteBatch, p_graphics);

					p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_alphaBlend);
					p_spriteBatch.Draw(m_T_textureBoxBottom, m_v2_boxCenter, null, Color.White, 0, m_v2_boxBottomOffset, 1.0f, SpriteEffects.None, 0.8f);
					p_spriteBatch.Draw(m_T_textureBoxTop[0], m_v2_boxCenter, null, Color.White, 0, m_v2_boxTopOffset, 1.0f, SpriteEffects.None, 0.9f);
					p_spriteBatch.End();

					DrawGlowWormsTexture(p_spriteBatch, p_graphics);

					p_spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, m_C_camera.SpriteBatchMatrix);
					// The saving-disabled notice is drawn here during the fade-in, because the
					// later notice block skips FadeFromBlack.
					if (!m_SM_ScreenManager.SavingEnabled)
					{
						DrawSavingDisabled(p_spriteBatch);
					}
					p_spriteBatch.Draw(m_T_texture2, new Rectangle(0, 0, (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight), m_C_color);
					p_spriteBatch.End();
					break;

				case State.OpenBox:
					p_spriteBatch.Draw(m_T_textureBackground, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 1.0f);
					p_spriteBatch.End();

					DrawGlowWormsLight(p_spriteBatch, p_graphics);

					p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_alphaBlend);
					p_spriteBatch.Draw(m_T_textureBoxBottom, m_v2_boxCenter, null, Color.White, 0, m_v2_boxBottomOffset, 1.0f, SpriteEffects.None, 0.8f);
					// The origin is recomputed per frame, so lid frames of different sizes still
					// sit on the chest.
					p_spriteBatch.Draw(m_T_textureBoxTop[m_i_currentFrame], m_v2_boxCenter, null, Color.White, 0, new Vector2(m_T_textureBoxTop[m_i_currentFrame].Width * 0.5f, m_T_textureBoxTop[m_i_currentFrame].Height), 1.0f, SpriteEffects.None, 0.9f);
					p_spriteBatch.End();

					DrawGlowWormsTexture(p_spriteBatch, p_graphics);
					break;

				case State.Menu:
					p_spriteBatch.Draw(m_T_textureBackground, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 1.0f);
					p_spriteBatch.End();

					DrawGlowWormsLight(p_spriteBatch, p_graphics);

					p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_alphaBlend);
					p_spriteBatch.Draw(m_T_textureBoxBottom, m_v2_boxCenter, null, Color.White, 0, m_v2_boxBottomOffset, 1.0f, SpriteEffects.None, 0.8f);
					p_spriteBatch.Draw(m_T_textureScroll, m_v2_boxCenter, null, Color.White, 0, m_v2_offsetScroll, m_f_scrollScaleStart, SpriteEffects.None, 0.85f);
					// Steps one glow frame every 40 ms through 61 frames, so a full loop takes
					// 2.44 seconds.
					int glowAnimTexIndex = (int)((m_SM_ScreenManager.GameTime.TotalGameTime.TotalMilliseconds / 40.0) % 61);
					p_spriteBatch.Draw(m_T_glowAnimationTextures[glowAnimTexIndex], m_v2_boxCenter + new Vector2(5.0f, 11.0f), null, Color.White, 0, new Vector2(m_T_glowAnimationTextures[glowAnimTexIndex].Width * 0.5f, m_T_glowAnimationTextures[glowAnimTexIndex].Height), 1.0f, SpriteEffects.None, 0.1f);
					p_spriteBatch.End();

					DrawGlowWormsTexture(p_spriteBatch, p_graphics);
					break;

				// Both states draw the same scene. The second background sits 720 pixels above the
				// first, so the rising camera reveals it.
				case State.StartingGame:
				case State.Ending:
					p_spriteBatch.Draw(m_T_textureBackground, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 1.0f);
					p_spriteBatch.Draw(m_T_texture2, new Rectangle(0, -720, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 1.0f);
					p_spriteBatch.End();

					DrawGlowWormsLight(p_spriteBatch, p_graphics);

					// Unlike the chest batches in earlier states, this one uses the camera matrix,
					// so the chest scrolls away with the camera.
					p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_alphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, m_C_camera.SpriteBatchMatrix);
					p_spriteBatch.Draw(m_T_textureBoxBottom, m_v2_boxCenter, null, Color.White, 0, m_v2_boxBottomOffset, 1.0f, SpriteEffects.None, 0);
					int glowAnimTexIndex2 = (int)((m_SM_ScreenManager.GameTime.TotalGameTime.TotalMilliseconds / 40.0) % 61);
					p_spriteBatch.Draw(m_T_glowAnimationTextures[glowAnimTexIndex2], m_v2_boxCenter + new Vector2(5.0f, 11.0f), null, Color.White, 0, new Vector2(m_T_glowAnimationTextures[glowAnimTexIndex2].Width * 0.5f, m_T_glowAnimationTextures[glowAnimTexIndex2].Height), 1.0f, SpriteEffects.None, 0.1f);
					p_spriteBatch.End();

					DrawGlowWormsTexture(p_spriteBatch, p_graphics);

					p_spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, m_C_camera.SpriteBatchMatrix);
					// Drawn at the scroll's current eased position and scale.
					p_spriteBatch.Draw(m_T_textureScroll, m_v2_scrollPosition, null, Color.White, 0, m_v2_offsetScroll, m_f_scrollScale, SpriteEffects.None, 0);
					p_spriteBatch.End();
					break;
			}

			// An untransformed batch for the options and overlay, so they stay fixed on screen.
			p_spriteBatch.Begin();

			DrawOptions(p_spriteBatch);
			// Draw order matters in this batch: the dimming layer first, then the panel, the
			// options and the title.
			if(m_b_paused)
			{
				p_spriteBatch.Draw(m_T_texture2, new Rectangle(0, 0, (int)m_SM_ScreenManager.ScreenWidth, (int)m_SM_ScreenManager.ScreenHeight), m_C_colorPause);
				p_spriteBatch.Draw(m_T_overlayBackgroundTexture, m_v2_pausePosition, Util.ColorWhite);
				DrawPauseOptions(p_spriteBatch);
				p_spriteBatch.Draw(m_T_pauseTexture, m_v2_pausePosition + m_v2_titlePosition, Util.ColorWhite);
			}
			else if (m_S_state != State.FadeFromBlack)
			{
				// In trial mode, the can't-buy notice replaces the demo notice while its timer is
				// running and the player still cannot buy.
				if (Guide.IsTrialMode)
				{
					if (m_d_cantBuyTime > 0 && !Util.CanPlayerBuyGame(m_SM_ScreenManager.PlayerIndexOne))
					{
						DrawCantBuy(p_spriteBatch);
					}
					else
					{
						DrawNoSavingInDemo(p_spriteBatch);
					}
				}
				else if (!m_SM_ScreenManager.SavingEnabled)
				{
					DrawSavingDisabled(p_spriteBatch);
				}
			}
			p_spriteBatch.End();

			p_graphics.SetRenderTarget(null);

			return m_RT_renderTarget;
		}

		/// <summary>
		/// Glowworm.PrepareDraw runs first, then the glow light is drawn through
		/// Glowworm.s_E_effect with non-premultiplied blending.
		/// </summary>
		private void DrawGlowWormsLight(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
		{
			Glowworm.PrepareDraw(p_graphics);

			p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_nonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, Glowworm.s_E_effect, m_C_camera.SpriteBatchMatrix);
			for (int i = 0; i < m_G_glowworms.Length; i++)
			{
				m_G_glowworms[i].DrawLight(p_spriteBatch);
			}
			p_spriteBatch.End();
		}

		/// <summary>
		/// Grass and trees share the glowworm batch at depth 0, so they are drawn in front of the
		/// glowworms.
		/// </summary>
		private void DrawGlowWormsTexture(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
		{
			p_spriteBatch.Begin(SpriteSortMode.BackToFront, m_BS_alphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, m_C_camera.SpriteBatchMatrix);
			for (int i = 0; i < m_G_glowworms.Length; i++)
			{
				m_G_glowworms[i].DrawTexture(p_spriteBatch);
			}

			//grass
			p_spriteBatch.Draw(m_T_grass[m_i_grassFrame], m_v2_grassPosition, null, Color.White, 0, m_v2_grassOffset, 1.0f, SpriteEffects.None, 0);
			p_spriteBatch.Draw(m_T_trees, Vector2.Zero, null, Color.White);

			p_spriteBatch.End();
		}

		/// <summary>
		/// Hidden once an option is confirmed. With an initial Y of 210 and spacing of 40, six
		/// options start at 230 and any other count starts at 190.
		/// </summary>
		public void DrawOptions(SpriteBatch p_spriteBatch)
		{
			if (!m_b_optionSelected)
			{
				if (m_LB_options.Count == 6)
				{
					m_v2_optionPosition.Y = m_f_optionPositionInitialY + m_f_optionSpacing * 0.5f;
					for (int i = 0; i < m_LB_options.Count; i++)
					{
						m_LB_options[i].Draw(p_spriteBatch, m_v2_optionPosition);
						m_v2_optionPosition.Y += m_f_optionSpacing;
					}
				}
				else
				{
					m_v2_optionPosition.Y = m_f_optionPositionInitialY - m_f_optionSpacing * 0.5f;
					for (int i = 0; i < m_LB_options.Count; i++)
					{
						m_LB_options[i].Draw(p_spriteBatch, m_v2_optionPosition);
						m_v2_optionPosition.Y += m_f_optionSpacing;
					}
				}
			}
		}

		/// <summary>
		/// Positions are taken relative to the panel, 250 below its top and 50 apart, so the
		/// options slide together with it.
		/// </summary>
		public void DrawPauseOptions(SpriteBatch p_spriteBatch)
		{
			m_v2_pauseOptionPosition.Y = m_v2_pausePosition.Y + 250;
            for (int i = 0; i < m_NB_pauseOptions.Length; i++)
			{
				m_NB_pauseOptions[i].Draw(p_spriteBatch, m_v2_pauseOptionPosition);
                m_v2_pauseOptionPosition.Y += 50;
			}
		}

		/// <summary>
		/// Centred horizontally on x = 640 with its top at y = 520.
		/// </summary>
		public static void DrawSavingDisabled(SpriteBatch p_spriteBatch)
		{
			p_spriteBatch.Draw(s_T_savingDisabled, s_v2_savingDisabledPosition - new Vector2(s_T_savingDisabled.Width * 0.5f, 0), null, Util.ColorWhite);
		}

		public static void DrawNoSavingInDemo(SpriteBatch p_spriteBatch)
		{
			p_spriteBatch.Draw(s_T_noSavingInDemo, s_v2_savingDisabledPosition - new Vector2(s_T_noSavingInDemo.Width * 0.5f, 0), null, Util.ColorWhite);
		}

		public static void DrawCantBuy(SpriteBatch p_spriteBatch)
		{
			p_spriteBatch.Draw(s_T_cantBuy, s_v2_savingDisabledPosition - new Vector2(s_T_cantBuy.Width * 0.5f, 0), null, Util.ColorWhite);
		}
	}
}
