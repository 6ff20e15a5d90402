/*
 * Runs the pre-match setup: the first player's gamepad or the keyboard picks a winning condition,
 * multiplayer then picks its lives, points or time value, and players join and ready up in four
 * slots before the match starts. A private State value drives all three methods: HandleInput moves
 * it from GameMode to Adjust and on to the slot states. Update polls the slots and, each frame,
 * works out NoOne, InBetween or EveryOneReady from their slot states. Draw picks what to render
 * from the same value. In single player, Update starts the game as soon as the state reaches
 * Adjust. While Guide.IsTrialMode holds, only slots 0 and 1 take players and some conditions
 * cannot be confirmed.
 */
using Heartblood;
using Heartblood.Source;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;

namespace Vellavex.Source.Screens
{
    class GameConfigurationScreen : Screen
    {
        #region Variables
        /// <summary>
        /// GameMode and Adjust are set by HandleInput. NoOne, InBetween and EveryOneReady are
        /// rewritten by Update from the slot states every frame the screen is in one of them.
        /// </summary>
        private enum State
        {
            GameMode,
            Adjust,
            NoOne,
            InBetween,
            EveryOneReady
        }

        /// <summary>
        /// Always four slots, one per screen column. In trial mode, slots may swap array positions
        /// while keeping their on-screen X positions.
        /// </summary>
        PlayerConfigurationSlot[] m_PS_playerSlots;

        /// <summary>
        /// Input from the previous poll, compared with the current input so a held button or key is
        /// not read as a new press every frame.
        /// </summary>
        GamePadState m_G_oldGamePad;
        KeyboardState m_K_oldKeyboard;

        Texture2D m_T_texture2;
        Texture2D m_T_textureScroll;
        Texture2D m_T_lockedIcon;

        /// <summary>
        /// The offset is half the scroll texture's size and is used as the draw origin, so the
        /// scroll is centred on the screen centre.
        /// </summary>
        Vector2 m_v2_scrollPosition, m_v2_offsetScroll;

        State m_S_state;
        GraphicsDevice m_GD_graphics;

        /// <summary>
        /// Its integer value directly indexes m_T_gameModeTextures and m_T_gameModeExplanation, and
        /// minus 3 it indexes m_i_arrays. Enum order therefore has to match both texture arrays and
        /// the lives, points, time order.
        /// </summary>
        WinningCondition.Condition m_WC_winningCondition;

        /// <summary>
        /// m_i_indexY selects the row of m_i_arrays and m_i_indexX the value within that row. Both
        /// are set when a condition is confirmed in GameMode.
        /// </summary>
        int m_i_indexX, m_i_indexY;
        /// <summary>
        /// Public statics reassigned by every constructor, so each new instance replaces the arrays
        /// other code reads.
        /// </summary>
        public static int[] m_i_time;
        public static int[] m_i_lives;
        public static int[] m_i_points;
        /// <summary>
        /// Rows are lives, points and time (seconds), in that order. They hold the same array
        /// references as the statics.
        /// </summary>
        int[][] m_i_arrays;

        public bool m_b_singlePlayer, m_b_skipIntro;
        /// <summary>
        /// True while slots 2 and 3 are closed because of trial mode. Set in Initialize and cleared
        /// by Update once the trial ends.
        /// </summary>
        bool m_b_slotsLocked;

        /// <summary>
        /// Entries 0 to 5 are mode images indexed by condition value. Entry 6 is a vertical arrow
        /// and entry 7 a horizontal arrow.
        /// </summary>
        Texture2D[] m_T_gameModeTextures;
        /// <summary>
        /// Entries 0 to 5 are indexed by condition value. Entry 6 is the image cross-faded over a
        /// locked mode's explanation in trial mode.
        /// </summary>
        Texture2D[] m_T_gameModeExplanation;

        VellavexPictureButton m_PB_join, m_PB_back, m_PB_buyGame, m_PB_ready, m_PB_start, m_PB_oneMorePlayer;
        #endregion
        #region Constructor
        public GameConfigurationScreen(ScreenManager p_screenManager, GraphicsDevice p_graphics, string p_name, bool p_singleplayer)
            : base(p_screenManager, p_name)
        {
            // Slots sit 256 pixels apart at the same height. Only slot 0 is created with true as
            // its second argument.
            m_PS_playerSlots = new PlayerConfigurationSlot[4];

            m_PS_playerSlots[0] = new PlayerConfigurationSlot(new Vector2(256, 342), true);
            m_PS_playerSlots[1] = new PlayerConfigurationSlot(new Vector2(512, 342), false);
            m_PS_playerSlots[2] = new PlayerConfigurationSlot(new Vector2(768, 342), false);
            m_PS_playerSlots[3] = new PlayerConfigurationSlot(new Vector2(1024, 342), false);

            m_GD_graphics = p_graphics;

            m_T_texture2 = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\MainMenuBackground_02");
            m_T_textureScroll = p_screenManager.Content.Load<Texture2D>("Textures\\Scroll\\ScrollRotate_00");
            m_T_lockedIcon = p_screenManager.Content.Load<Texture2D>("Textures\\Menu\\LockeIcon");
            m_v2_offsetScroll = new Vector2(m_T_textureScroll.Width * .5f, m_T_textureScroll.Height * .5f);
            m_v2_scrollPosition = new Vector2((int)m_SM_ScreenManager.ScreenWidthOver2, (int)m_SM_ScreenManager.ScreenHeightOver2);

            m_b_singlePlayer = p_singleplayer;
            m_b_skipIntro = false;
            m_b_slotsLocked = false;

            // Single player starts on Story and multiplayer on LastFishSwimming. These match the
            // wrap ranges HandleInput keeps for each mode.
            if (p_singleplayer)
            {
                m_WC_winningCondition = WinningCondition.Condition.Story;
            }
            else
            {
                m_WC_winningCondition = WinningCondition.Condition.LastFishSwimming;
            }

            m_S_state = State.GameMode;

            // Lives choices in order. For example, m_i_indexX = 2 in this row gives 10 lives.
            m_i_lives = new int[] { 3, 5, 10, 15, 1 };
            m_i_points = new int[] { 250000, 500000, 1000000 };
            // Stored in seconds: 5 * 60 = 300 and 10 * 60 = 600. The Adjust view divides by 60 to
            // show minutes.
            m_i_time = new int[] { 5 * 60, 10 * 60 };
            m_i_arrays = new int[3][] { m_i_lives, m_i_points, m_i_time };

            m_T_gameModeTextures = new Texture2D[8];
            m_T_gameModeTextures[0] = p_screenManager.Content.Load<Texture2D>("Textures\\GameModes\\gameMode_00");
            m_T_gameModeTextures[1] = p_screenManager.Content.Load<Texture2D>("Textures\\GameModes\\gameMode_01");
            m_T_gameModeTextures[2] = p_screenManager.Content.Load<Texture2D>("Textures\\GameModes\\gameMode_02");
            m_T_gameModeTextures[3] = p_screenManager.Content.Load<Texture2D>("Textures\\GameModes\\gameMode_03");
            m_T_gameModeTextures[4] = p_screenManager.Content.Load<Texture2D>("Textures\\GameModes\\gameMode_04");
            m_T_gameModeTextures[5] = p_screenManager.Content.Load<Texture2D>("Textures\\GameModes\\gameMode_05");
            m_T_gameModeTextures[6] = p_screenManager.Content.Load<Texture2D>("Textures\\GameModes\\arrowVertical");
            m_T_gameModeTextures[7] = p_screenManager.Content.Load<Texture2D>("Textures\\GameModes\\arrowHorizontal");

            m_T_gameModeExplanation = new Texture2D[7];
            m_T_gameModeExplanation[0] = p_screenManager.Content.Load<Texture2D>("Textures\\InfoBoxes\\ModeExplanation_Story");
            m_T_gameModeExplanation[1] = p_screenManager.Content.Load<Texture2D>("Textures\\InfoBoxes\\ModeExplanation_Endless");
            m_T_gameModeExplanation[2] = p_screenManager.Content.Load<Texture2D>("Textures\\InfoBoxes\\ModeExplanation_Survival");
            m_T_gameModeExplanation[3] = p_screenManager.Content.Load<Texture2D>("Textures\\InfoBoxes\\ModeExplanation_Lastfishswimming");
            m_T_gameModeExplanation[4] = p_screenManager.Content.Load<Texture2D>("Textures\\InfoBoxes\\ModeExplanation_Pointrush");
            m_T_gameModeExplanation[5] = p_screenManager.Content.Load<Texture2D>("Textures\\InfoBoxes\\ModeExplanation_Timeattack");
            m_T_gameModeExplanation[6] = p_screenManager.Content.Load<Texture2D>("Textures\\InfoBoxes\\notInTrial");

            m_PB_join = new VellavexPictureButton(Game1.s_SF_buttonImages, "7", Color.White, "Join");
            m_PB_back = new VellavexPictureButton(Game1.s_SF_buttonImages, "9", Color.White, "Back");
            m_PB_ready = new VellavexPictureButton(Game1.s_SF_buttonImages, "7", Color.White, "Ready");
            m_PB_buyGame = new VellavexPictureButton(Game1.s_SF_buttonImages, "6", Color.White, "Buy Game");
            m_PB_start = new VellavexPictureButton(Game1.s_SF_buttonImages, "7", Color.White, "Start Game");
            m_PB_oneMorePlayer = new VellavexPictureButton(Game1.s_SF_buttonImages, "9", Color.White, "Needs Another Player - Back");
        }
        #endregion
        /// <summary>
        /// Resets every slot to the manager's player index for its position, releases its colour
        /// and sets it to NotPlaying, so slot swaps from an earlier visit are undone.
        /// </summary>
        public override void Initialize()
        {
            for (int i = 0; i < 4; i++)
            {
                m_PS_playerSlots[i].PlayerIndex = m_SM_ScreenManager.PlayerIndices[i];
                m_PS_playerSlots[i].UnuseColor();
                m_PS_playerSlots[i].Initialize(PlayerConfigurationSlot.State.NotPlaying);
            }

            // Only sets the lock. Unlocking happens in Update when trial mode ends while the
            // screen is running.
            if (Guide.IsTrialMode)
            {
                m_b_slotsLocked = true;
            }

            // Both previous states go back to default, so the first comparison starts from an
            // empty previous state instead of input from an earlier visit.
            m_G_oldGamePad = default(GamePadState);
            m_K_oldKeyboard = default(KeyboardState);
        }

        public override void Unload()
        {
        }

        /// <summary>
        /// Runs the Adjust shortcut for single player, or polls the slots and recomputes the state.
        /// GameMode needs nothing here because HandleInput covers it.
        /// </summary>
        public override void Update(GameTime p_gameTime)
        {
            // When the game leaves trial mode mid-screen, the two locked slots are reset to
            // NotPlaying and the normal four-slot path is used from the next frame.
            if (m_b_slotsLocked && !Guide.IsTrialMode)
            {
                m_PS_playerSlots[2].Initialize(PlayerConfigurationSlot.State.NotPlaying);
                m_PS_playerSlots[3].Initialize(PlayerConfigurationSlot.State.NotPlaying);

                m_b_slotsLocked = false;
            }

            switch (m_S_state)
            {
                case State.Adjust:
                    // Single player skips the slot screens. The state goes back to GameMode so a
                    // return to this screen starts at mode selection.
                    if (m_b_singlePlayer)
                    {
                        StartSingleplayer();
                        m_S_state = State.GameMode;
                    }
                    break;
                case State.NoOne:
                case State.InBetween:
                case State.EveryOneReady:

                    if (!m_b_slotsLocked){

                        for (int i = 0; i < 4; i++)
                        {
                            m_PS_playerSlots[i].HandleInput();
                        }
                    }
                    else
                    {
                        // Slot 0 always polls input. Slots 2 and 3 are only polled while slot 1 is
                        // still empty, so a second controller can join through any of them.
                        m_PS_playerSlots[0].HandleInput();

                        if (m_PS_playerSlots[1].SlotState == PlayerConfigurationSlot.State.NotPlaying)
                        {
                            for (int i = 1; i < 4; i++)
                            {
                                // When slot 2 or 3 reports true from HandleInput, the two slot
                                // objects trade array places but each keeps the other's old X
                                // position. The joined player then appears in the second column
                                // and slots 2 and 3 stay locked.
                                if (m_PS_playerSlots[i].HandleInput())
                                {
                                    if (i != 1)
                                    {
                                        float f_temp = m_PS_playerSlots[1].PositionX;
                                        float f_t2 = m_PS_playerSlots[i].PositionX;
                                        PlayerConfigurationSlot pc_temp = m_PS_playerSlots[1];
                                        m_PS_playerSlots[1] = m_PS_playerSlots[i];
                                        m_PS_playerSlots[i] = pc_temp;

                                        m_PS_playerSlots[1].PositionX = f_temp;
                                        m_PS_playerSlots[i].PositionX = f_t2;

                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            m_PS_playerSlots[1].HandleInput();
                        }
                    }

                    // Starts at NoOne. Any Playing slot makes it InBetween and stops the scan. A
                    // Ready slot sets EveryOneReady, but a later Playing slot still overrides it,
                    // so EveryOneReady means at least one Ready slot and none Playing.
                    m_S_state = State.NoOne;
                    for (int i = 0; i < 4; i++)
                    {
                        if (m_PS_playerSlots[i].SlotState == PlayerConfigurationSlot.State.Playing)
                        {
                            m_S_state = State.InBetween;
                            break;
                        }
                        else if (m_PS_playerSlots[i].SlotState == PlayerConfigurationSlot.State.Ready)
                        {
                            m_S_state = State.EveryOneReady;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a one-player match: it clears the game screen's players, adds slot 0's controller
        /// with a transparent colour, and goes to the intro screen. m_LSc_forward[0] must be a
        /// GameScreen02 and m_LSc_forward[1] an IntroScreen, otherwise the casts throw
        /// InvalidCastException.
        /// </summary>
        private void StartSingleplayer()
        {
            ((GameScreen02)m_LSc_forward[0]).PlayerCount = 0;
            ((GameScreen02)m_LSc_forward[0]).AddPlayer(new Player(m_PS_playerSlots[0].PlayerIndex, 0, m_SM_ScreenManager.Content, m_GD_graphics, new Color(0,0,0,0), 0, 7));

            // Single player passes 0 as the condition value and does not read m_i_arrays.
            WinningCondition.SetWinningCondition(m_WC_winningCondition, 0);

            ((IntroScreen)m_LSc_forward[1]).m_b_skipIntro = m_b_skipIntro;
            // The flag is copied to the intro screen and then cleared, so it only affects the next
            // single-player start.
            m_b_skipIntro = false;
            m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[1]);
        }

        /// <summary>
        /// Reads only the manager's first player index gamepad plus the keyboard. Per-slot joining
        /// input is handled by the slots through Update.
        /// </summary>
        public override void HandleInput()
        {
            GamePadState gps_current = GamePad.GetState(m_SM_ScreenManager.PlayerIndices[0]);
            KeyboardState k_current = Keyboard.GetState();

            // While the Guide is open no action is taken, but the previous states are still
            // updated below, so input held while it was open is not read as a new press
            // afterwards.
            if (Guide.IsVisible)
            {
                
            }
            else
            {
                switch (m_S_state)
                {
                    case State.GameMode:
                        if (m_b_singlePlayer)
                        {
                            // Up moves to the next enum value and Down to the previous one. The
                            // range check below wraps the value.
                            if (VellavexMainMenuScreen.Up(gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Up, k_current, m_K_oldKeyboard))
                                { Game1.PlaySound("MenuScroll"); m_WC_winningCondition++; }
                            else if (VellavexMainMenuScreen.Down(gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Down, k_current, m_K_oldKeyboard))
                                { Game1.PlaySound("MenuScroll"); m_WC_winningCondition--; }

                            // Single player cycles from Story to Survival and back round. For
                            // example, Up on Survival goes one past it and wraps to Story.
                            if (m_WC_winningCondition > WinningCondition.Condition.Survival)
                                m_WC_winningCondition = WinningCondition.Condition.Story;
                            else if (m_WC_winningCondition < WinningCondition.Condition.Story)
                                m_WC_winningCondition = WinningCondition.Condition.Survival;
                        }
                        else
                        {
                            if (VellavexMainMenuScreen.Up(gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Up, k_current, m_K_oldKeyboard))
                            {
                                Game1.PlaySound("MenuScroll");
                                m_WC_winningCondition++;
                            }
                            else if (VellavexMainMenuScreen.Down(gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Down, k_current, m_K_oldKeyboard))
                            {
                                Game1.PlaySound("MenuScroll");
                                m_WC_winningCondition--;
                            }

                            // Multiplayer cycles from LastFishSwimming to Time. Down on
                            // LastFishSwimming wraps to Time.
                            if (m_WC_winningCondition > WinningCondition.Condition.Time)
                                m_WC_winningCondition = WinningCondition.Condition.LastFishSwimming;
                            else if (m_WC_winningCondition < WinningCondition.Condition.LastFishSwimming)
                                m_WC_winningCondition = WinningCondition.Condition.Time;
                        }

                        if (Heartblood.Source.Util.ButtonFlagUp(Buttons.A, gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Enter, k_current, m_K_oldKeyboard))
                        {
                            // In trial mode only the condition with value 0 and LastFishSwimming
                            // can be confirmed. Draw uses the same test to show the lock icon.
                            if (!Guide.IsTrialMode || (int)m_WC_winningCondition == 0 || m_WC_winningCondition == WinningCondition.Condition.LastFishSwimming)
                            {
                                m_S_state = State.Adjust;
                                // Maps the condition onto a row of m_i_arrays and starts at that
                                // row's first value.
                                m_i_indexY = (int)m_WC_winningCondition - 3;
                                m_i_indexX = 0;
                            }
                        }
                        if (Heartblood.Source.Util.ButtonFlagUp(Buttons.B, gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Back, k_current, m_K_oldKeyboard))
                        {
                            Game1.PlaySound("MenuCancelled");
                            m_SM_ScreenManager.SetCurrentScreen(m_SC_backward);
                            return;
                        }
                        
                        break;
                    case State.Adjust:

                        if (VellavexMainMenuScreen.Right(gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Right, k_current, m_K_oldKeyboard))
                        { m_i_indexX++; Game1.PlaySound("MenuScroll"); }
                        else if (VellavexMainMenuScreen.Left(gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Left, k_current, m_K_oldKeyboard))
                        { m_i_indexX--; Game1.PlaySound("MenuScroll"); }
                        // Wraps within the chosen row. In the lives row (length 5), Left from 0
                        // gives 4, and Right from 4 gives 5, which resets to 0.
                        if (m_i_indexX < 0)
                            m_i_indexX = m_i_arrays[m_i_indexY].Length - 1;
                        else if (!(m_i_indexX < m_i_arrays[m_i_indexY].Length))
                            m_i_indexX = 0;

                        if (Heartblood.Source.Util.ButtonFlagUp(Buttons.A, gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Enter, k_current, m_K_oldKeyboard))
                        { m_S_state = State.NoOne; }
                        if (Heartblood.Source.Util.ButtonFlagUp(Buttons.B, gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Back, k_current, m_K_oldKeyboard))
                        { m_S_state = State.GameMode; Game1.PlaySound("MenuCancelled");}

                        break;
                    case State.EveryOneReady:
                        // Unlike the other checks, this needs A or Enter held in both this poll
                        // and the previous one, not a fresh press.
                        if ((gps_current.IsButtonDown(Buttons.A) && m_G_oldGamePad.IsButtonDown(Buttons.A)) || (k_current.IsKeyDown(Keys.Enter) && m_K_oldKeyboard.IsKeyDown(Keys.Enter)))
                        {
                            int p = PlayingCharacters();
                            // LastFishSwimming needs at least two joined slots. Other conditions
                            // can start with one. Draw applies the same test to choose the Start
                            // or Needs Another Player button.
                            if (m_WC_winningCondition != WinningCondition.Condition.LastFishSwimming || p > 1)
                            {
                                ((GameScreen02)m_LSc_forward[0]).PlayerCount = 0;
                                for (int i = 0; i < 4; i++)
                                {
                                    // Only Ready slots are added. Each player gets its slot's
                                    // array position, colour and colour ID.
                                    if (m_PS_playerSlots[i].SlotState == PlayerConfigurationSlot.State.Ready)
                                    {
                                        ((GameScreen02)m_LSc_forward[0]).AddPlayer(new Player(m_PS_playerSlots[i].PlayerIndex, i, m_SM_ScreenManager.Content, m_GD_graphics, m_PS_playerSlots[i].Color, 0, m_PS_playerSlots[i].ColorID));
                                    }
                                }

                                // Passes the chosen value, for example 500000 for the points row
                                // at index 1, or 300 seconds for the time row at index 0.
                                WinningCondition.SetWinningCondition(m_WC_winningCondition, m_i_arrays[m_i_indexY][m_i_indexX]);

                                m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[0]);
                            }
                        }
                        break;
                }

                // Back only leaves the slot screens while slot 0 is empty. It returns to value
                // adjustment and resets all slots and player indices.
                if ((m_S_state == State.NoOne || m_S_state == State.InBetween) && m_PS_playerSlots[0].SlotState == PlayerConfigurationSlot.State.NotPlaying)
                {
                    if (Heartblood.Source.Util.ButtonFlagUp(Buttons.B, gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.Back, k_current, m_K_oldKeyboard))
                    {
                        m_S_state = State.Adjust;

                        for (int i = 0; i < 4; i++)
                        {
                            m_PS_playerSlots[i].PlayerIndex = m_SM_ScreenManager.PlayerIndices[i];
                            m_PS_playerSlots[i].Initialize(PlayerConfigurationSlot.State.NotPlaying);
                        }
                    }
                }

                // The buy option works in every state except Adjust.
                if (m_S_state == State.NoOne || m_S_state == State.InBetween || m_S_state == State.EveryOneReady || m_S_state == State.GameMode)
                {
                    if (Heartblood.Source.Util.ButtonFlagUp(Buttons.X, gps_current, m_G_oldGamePad) || Heartblood.Source.Util.KeyFlagUp(Keys.X, k_current, m_K_oldKeyboard))
                    {
                        if (Heartblood.Source.Util.CanPlayerBuyGame(m_SM_ScreenManager.PlayerIndexOne))
                        {
                            // Any exception from opening the marketplace is discarded, and the
                            // screen carries on.
                            try
                            {
                                Guide.ShowMarketplace(m_SM_ScreenManager.PlayerIndexOne);
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }

            // Saved at the end so the next poll compares against this frame.
            m_K_oldKeyboard = k_current;
            m_G_oldGamePad = gps_current;
        }

        /// <summary>
        /// Counts slots that are Playing or Ready, meaning anything but NotPlaying.
        /// </summary>
        private int PlayingCharacters()
        {
            int i_temp = 0;
            for (int i = 0; i < 4; i++)
                if (!(m_PS_playerSlots[i].SlotState == PlayerConfigurationSlot.State.NotPlaying))
                    i_temp++;
            return i_temp;
        }


        public override void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
        {
            // Restarts the batch sorted front to back with non-premultiplied blending, so the
            // layer depths apply: background at 1, scroll at 0.85, mode art at 0.1 or 0.
            p_spriteBatch.End();
            p_spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied);
            p_spriteBatch.Draw(m_T_texture2, new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight),
                null, Heartblood.Source.Util.ColorWhite, 0f, Vector2.Zero, SpriteEffects.None, 1f);

            p_spriteBatch.Draw(m_T_textureScroll, m_v2_scrollPosition, null, Heartblood.Source.Util.ColorWhite,
                            0f, m_v2_offsetScroll, 1f, SpriteEffects.None, 0.85f);

            switch (m_S_state)
            {
                case State.GameMode:
                    // Conditions that can be confirmed are drawn normally. Locked ones are drawn
                    // dark grey under the lock icon.
                    if (!Guide.IsTrialMode || (int)m_WC_winningCondition == 0 || m_WC_winningCondition == WinningCondition.Condition.LastFishSwimming)
                    {
                        p_spriteBatch.Draw(m_T_gameModeTextures[((int)m_WC_winningCondition)], new Vector2(m_SM_ScreenManager.ScreenWidthOver2, m_SM_ScreenManager.ScreenHeightOver2),
                            null, Color.Black, 0, new Vector2(m_T_gameModeTextures[((int)m_WC_winningCondition)].Width * .5f, m_T_gameModeTextures[((int)m_WC_winningCondition)].Height * .5f), 1, SpriteEffects.None, 0f);
                        p_spriteBatch.Draw(m_T_gameModeExplanation[((int)m_WC_winningCondition)], new Vector2(m_SM_ScreenManager.ScreenWidthOver2, 520),
                            null, Heartblood.Source.Util.ColorWhite, 0, new Vector2(m_T_gameModeExplanation[((int)m_WC_winningCondition)].Width * .5f, 0), 1, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        p_spriteBatch.Draw(m_T_gameModeTextures[((int)m_WC_winningCondition)], new Vector2(m_SM_ScreenManager.ScreenWidthOver2, m_SM_ScreenManager.ScreenHeightOver2),
                            null, new Color(30, 30, 30), 0, new Vector2(m_T_gameModeTextures[((int)m_WC_winningCondition)].Width * .5f, m_T_gameModeTextures[((int)m_WC_winningCondition)].Height * .5f), 1, SpriteEffects.None, 0.1f);

                        p_spriteBatch.Draw(m_T_lockedIcon, new Vector2(m_SM_ScreenManager.ScreenWidthOver2, m_SM_ScreenManager.ScreenHeightOver2),
                            null, Heartblood.Source.Util.ColorWhite, 0, new Vector2(m_T_lockedIcon.Width * .5f, m_T_lockedIcon.Height * .5f), 1, SpriteEffects.None, 0f);

                        TimeSpan totalTime = m_SM_ScreenManager.GameTime.TotalGameTime;
                        // Fades over a 10-second cycle: sin(t·π/5)·2 clamped to 0..1. At t = 0 it
                        // is 0, it reaches 1 at about 0.83 s, holds until about 4.17 s, falls to 0
                        // at 5 s, and stays 0 until 10 s.
                        float ease = MathHelper.Clamp((float)((Math.Sin(totalTime.TotalSeconds * Math.PI / 5) * 2)), 0, 1);
                        // The mode explanation uses alpha ease and the trial image uses 1 − ease,
                        // so the two cross-fade in the same spot.
                        p_spriteBatch.Draw(m_T_gameModeExplanation[((int)m_WC_winningCondition)], new Vector2(m_SM_ScreenManager.ScreenWidthOver2, 520), null, new Color(1f, 1f, 1f, ease), 0, new Vector2(m_T_gameModeExplanation[((int)m_WC_winningCondition)].Width * .5f, 0), 1, SpriteEffects.None, 0f);
                        p_spriteBatch.Draw(m_T_gameModeExplanation[6], new Vector2(m_SM_ScreenManager.ScreenWidthOver2, 520), null, new Color(1f, 1f, 1f, 1 - ease), 0, new Vector2(m_T_gameModeExplanation[6].Width * .5f, 0), 1, SpriteEffects.None, 0f);
                    }

                    p_spriteBatch.Draw(m_T_gameModeTextures[6], new Vector2(m_SM_ScreenManager.ScreenWidthOver2, m_SM_ScreenManager.ScreenHeightOver2 - 150),
                            null, Microsoft.Xna.Framework.Color.White, 0, new Vector2(m_T_gameModeTextures[6].Width * .5f, m_T_gameModeTextures[6].Height * .5f), 1, SpriteEffects.FlipVertically, 0f);

                    p_spriteBatch.Draw(m_T_gameModeTextures[6], new Vector2(m_SM_ScreenManager.ScreenWidthOver2, m_SM_ScreenManager.ScreenHeightOver2 + 140),
                            null, Microsoft.Xna.Framework.Color.White, 0, new Vector2(m_T_gameModeTextures[6].Width * .5f, m_T_gameModeTextures[6].Height * .5f), 1, SpriteEffects.None, 0f);
                        
                    // Buttons are drawn in a fresh batch with default settings, after the
                    // depth-sorted artwork.
                    p_spriteBatch.End();
                    p_spriteBatch.Begin();

                    if (Heartblood.Source.Util.CanPlayerBuyGame(m_SM_ScreenManager.PlayerIndexOne) && Guide.IsTrialMode)
                    {
                        m_PB_buyGame.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * .15f, m_SM_ScreenManager.ScreenHeight * .825f));
                    }

                    break;
                case State.Adjust:

                    // Single player draws nothing extra here, because Update leaves Adjust on its
                    // next run.
                    if (!m_b_singlePlayer)
                    {
                        switch (m_WC_winningCondition)
                        {
                            case WinningCondition.Condition.PointLimit:
                                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Point Rush", new Vector2(130, 80), Color.Red);
                                p_spriteBatch.DrawString(Game1.s_SF_vellavexFontBig, "Points:   " + m_i_arrays[m_i_indexY][m_i_indexX], new Vector2(300, m_SM_ScreenManager.ScreenHeightOver2 - 50), Microsoft.Xna.Framework.Color.Black);
                                p_spriteBatch.Draw(m_T_gameModeTextures[7], new Vector2(555, 325), Microsoft.Xna.Framework.Color.White);
                                p_spriteBatch.Draw(m_T_gameModeTextures[7], new Vector2(830, 325), null, Microsoft.Xna.Framework.Color.White, 0, new Vector2(), 1, SpriteEffects.FlipHorizontally, 0);
                                break;
                            case WinningCondition.Condition.Time:
                                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Time Attack", new Vector2(130, 80), Color.Red);
                                // Time values are in seconds and shown in whole minutes, for
                                // example 600 / 60 gives "Time: 10min".
                                p_spriteBatch.DrawString(Game1.s_SF_vellavexFontBig, "Time:   " + m_i_arrays[m_i_indexY][m_i_indexX] / 60 + "min", new Vector2(300, m_SM_ScreenManager.ScreenHeightOver2 - 50), Microsoft.Xna.Framework.Color.Black);
                                p_spriteBatch.Draw(m_T_gameModeTextures[7], new Vector2(485, 325), Microsoft.Xna.Framework.Color.White);
                                p_spriteBatch.Draw(m_T_gameModeTextures[7], new Vector2(695, 325), null, Microsoft.Xna.Framework.Color.White, 0, new Vector2(), 1, SpriteEffects.FlipHorizontally, 0);
                                break;
                            case WinningCondition.Condition.LastFishSwimming:
                                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Last Fish Swimming", new Vector2(130, 80), Color.Red);
                                p_spriteBatch.DrawString(Game1.s_SF_vellavexFontBig, "Lives:   " + m_i_arrays[m_i_indexY][m_i_indexX], new Vector2(300, m_SM_ScreenManager.ScreenHeightOver2 - 50), Microsoft.Xna.Framework.Color.Black);
                                p_spriteBatch.Draw(m_T_gameModeTextures[7], new Vector2(485, 325), Microsoft.Xna.Framework.Color.White);
                                p_spriteBatch.Draw(m_T_gameModeTextures[7], new Vector2(595, 325), null, Microsoft.Xna.Framework.Color.White, 0, new Vector2(), 1, SpriteEffects.FlipHorizontally, 0);
                                break;
                        }

                        p_spriteBatch.End();
                        p_spriteBatch.Begin();

                        if (Heartblood.Source.Util.CanPlayerBuyGame(m_SM_ScreenManager.PlayerIndexOne) && Guide.IsTrialMode)
                        {
                            m_PB_buyGame.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * .45f, m_SM_ScreenManager.ScreenHeight * .80f));
                        }
                    }
                    break;
                // Covers NoOne, InBetween and EveryOneReady: a header with the chosen value, then
                // the slots and buttons.
                default:
                    switch (m_WC_winningCondition)
                    {
                        case WinningCondition.Condition.PointLimit:
                            p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Point Rush", new Vector2(130, 80 ), Color.Red);
                            p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, "Points: " + m_i_arrays[m_i_indexY][m_i_indexX], new Vector2(130, 110), Color.Red);
                            break;
                        case WinningCondition.Condition.Time:
                            p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Time Attack", new Vector2(130, 80), Color.Red);
                            // This line shows the raw seconds value, for example "Time: 300",
                            // unlike the minutes shown in Adjust.
                            p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, "Time: " + m_i_arrays[m_i_indexY][m_i_indexX], new Vector2(130, 110), Color.Red);
                            break;
                        case WinningCondition.Condition.LastFishSwimming:
                            p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "Last Fish Swimming", new Vector2(130, 80), Color.Red);
                            p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, "Lives: " + m_i_arrays[m_i_indexY][m_i_indexX], new Vector2(130, 110), Color.Red);
                            break;
                    }
                    

                    // While locked, slots 2 and 3 are drawn with true, and slots 0 and 1 are drawn
                    // normally.
                    if (!m_b_slotsLocked)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            m_PS_playerSlots[i].Draw(p_spriteBatch, false);
                        }
                    }
                    else
                    {
                        m_PS_playerSlots[0].Draw(p_spriteBatch, false);
                        m_PS_playerSlots[1].Draw(p_spriteBatch, false);
                        m_PS_playerSlots[2].Draw(p_spriteBatch, true);
                        m_PS_playerSlots[3].Draw(p_spriteBatch, true);
                    }

                    p_spriteBatch.End();
                    p_spriteBatch.Begin();

                    switch (m_S_state)
                    {
                        case State.NoOne:
                            m_PB_join.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * .2f, m_SM_ScreenManager.ScreenHeight * .8f));
                            m_PB_back.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * .7f, m_SM_ScreenManager.ScreenHeight * .8f));

                            if (Heartblood.Source.Util.CanPlayerBuyGame(m_SM_ScreenManager.PlayerIndexOne) && Guide.IsTrialMode)
                            {
                                m_PB_buyGame.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * .45f, m_SM_ScreenManager.ScreenHeight * .80f));
                            }
                            break;
                        case State.InBetween:
                            m_PB_ready.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * .2f, m_SM_ScreenManager.ScreenHeight * .8f));
                            m_PB_back.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * .7f, m_SM_ScreenManager.ScreenHeight * .8f));

                            if (Heartblood.Source.Util.CanPlayerBuyGame(m_SM_ScreenManager.PlayerIndexOne) && Guide.IsTrialMode)
                            {
                                m_PB_buyGame.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * .45f, m_SM_ScreenManager.ScreenHeight * .80f));
                            }
                            break;
                        case State.EveryOneReady:
                            // Uses the same start rule as HandleInput, so the shown button matches
                            // whether A or Enter will start the match.
                            int p = PlayingCharacters();
                            if (m_WC_winningCondition != WinningCondition.Condition.LastFishSwimming || p > 1)
                            {
                                m_PB_start.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * .45f, m_SM_ScreenManager.ScreenHeight * .8f));
                            }
                            else
                            {
                                m_PB_oneMorePlayer.Draw(p_spriteBatch, new Vector2(m_SM_ScreenManager.ScreenWidth * .35f, m_SM_ScreenManager.ScreenHeight * .8f));
                            }

                            break;
                    }
                    break;
            }
        }
    }
}
