/*
 * Drives the single-player flow one frame at a time through GameHarness. Each helper builds on the
 * one before it: ToMenu reaches the menu with the first option selected, ToModeChoice enters that
 * option and skips the scroll to the mode screen, and StartGame starts a mode and waits out the
 * countdown. Tests read and set private fields by their names through GameHarness.Get and Set, so
 * they are bound to those names. Static state that a test changes, such as the skip flag, the
 * title-safe-area setting, the Story table and the simulated trial, is put back in a finally
 * block.
 */
using System;
using Heartblood.Source.Audio;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Vellavex.Source;
using Vellavex.Source.Screens;
using Xunit;

namespace Vellavex.Tests
{
    /// <summary>
    /// Single player through the screens as Game1 joins them: mode choice, intro, gameplay, pause,
    /// game over, the trial's end of Story and (full game) Endless, Survival and the outro.
    /// </summary>
    public class SinglePlayerTests
    {
        #region Helpers

        /// <summary>
        /// Returns the field's value as a string, so a test can compare a private state with text
        /// such as "CountDown" without naming its type.
        /// </summary>
        private static string Name(object p_object, string p_name) { return GameHarness.Get<object>(p_object, p_name).ToString(); }

        private static WinningCondition.Condition Mode(GameConfigurationScreen p_config) { return GameHarness.Get<WinningCondition.Condition>(p_config, "m_WC_winningCondition"); }

        /// <summary>From the title (Enter, past the "no profile or storage" panel) or the menu: the menu with Single Player chosen.</summary>
        private static VellavexMainMenuScreen ToMenu(ScreenManager p_manager)
        {
            // Goes through TitleToMenu only while the logo screen is current. Otherwise the
            // current screen is cast to the menu, and the cast throws if it is any other screen.
            VellavexMainMenuScreen t_menu = p_manager.CurrentScreen is VellavexLogoScreen ? GameHarness.TitleToMenu(p_manager) : (VellavexMainMenuScreen)p_manager.CurrentScreen;
            GameHarness.Frame(p_manager, 600);
            // If the menu is not in its Continue state, it gets one more frame, and Down followed
            // by Enter answers its panel.
            if (t_menu.m_PS_pausedState != VellavexMainMenuScreen.PausedState.Continue)
            {
                GameHarness.Frame(p_manager, 600);
                GameHarness.Press(p_manager, Keys.Down);
                GameHarness.Press(p_manager, Keys.Enter);
            }
            // Eight 600 ms frames let the menu's animations finish before the selection is read.
            for (int i = 0; i < 8; i++)
                GameHarness.Frame(p_manager, 600);
            // Up is pressed until the selected index is 0.
            while (GameHarness.Get<int>(t_menu, "m_i_selectedOption") != 0)
                GameHarness.Press(p_manager, Keys.Up);
            return t_menu;
        }

        /// <summary>Menu, Enter on Single Player, Space skips the scroll: the mode choice.</summary>
        private static GameConfigurationScreen ToModeChoice(ScreenManager p_manager, WinningCondition.Condition p_mode)
        {
            ToMenu(p_manager);
            // Enter opens the first entry, and after one frame Space skips the scroll, which
            // should leave the mode choice current.
            GameHarness.Press(p_manager, Keys.Enter);
            GameHarness.Frame(p_manager, 600);
            GameHarness.Press(p_manager, Keys.Space);
            GameConfigurationScreen t_config = Assert.IsType<GameConfigurationScreen>(p_manager.CurrentScreen);
            // Up cycles the modes. In the first test the order is Story, Endless, Survival and
            // back to Story.
            while (Mode(t_config) != p_mode)
                GameHarness.Press(p_manager, Keys.Up);
            return t_config;
        }

        /// <summary>Starts the mode (the skip goes straight to the game) and runs the countdown.</summary>
        private static GameScreen02 StartGame(ScreenManager p_manager, WinningCondition.Condition p_mode)
        {
            ToModeChoice(p_manager, p_mode);
            // The scroll skip also sets the skip flag, so Enter goes straight to GameScreen02
            // without the intro.
            GameHarness.Press(p_manager, Keys.Enter);
            GameScreen02 t_game = Assert.IsType<GameScreen02>(p_manager.CurrentScreen);
            // Three 1100 ms frames cover the countdown: the gameplay test still sees CountDown
            // after two of them and GamePlay after the third.
            for (int i = 0; i < 3; i++)
                GameHarness.Frame(p_manager, 1100);
            return t_game;
        }

        private static void Hold(ScreenManager p_manager, int p_frames, double p_milliseconds, params Keys[] p_keys)
        {
            // Each frame lasts p_milliseconds and holds all of p_keys.
            for (int i = 0; i < p_frames; i++)
                GameHarness.Frame(p_manager, p_milliseconds, p_keys);
        }

        /// <summary>Waits without a key until the player has sunk below the scroll and lost a life.</summary>
        private static void FallOff(ScreenManager p_manager, GameScreen02 p_game)
        {
            Player t_player = p_game.Players[0];
            int t_lives = GameHarness.Get<int>(t_player, "m_i_lives");
            // Records the lives before waiting, then passes as soon as the count drops below that
            // number.
            Assert.True(GameHarness.FramesUntil(p_manager, () => GameHarness.Get<int>(t_player, "m_i_lives") < t_lives, 100, 250));
        }

        /// <summary>Pause (or game-over) panel: press a key once its fade and input delay have passed.</summary>
        private static void PanelPress(ScreenManager p_manager, Keys p_key)
        {
            // The two frames, 600 ms and 300 ms, let the panel's fade and its input delay run out
            // before the key is pressed.
            GameHarness.Frame(p_manager, 600);
            GameHarness.Frame(p_manager, 300);
            GameHarness.Press(p_manager, p_key);
        }

        private static void Pause(ScreenManager p_manager, GameScreen02 p_game)
        {
            // Space pauses, and one frame later the game's paused flag must be set.
            GameHarness.Press(p_manager, Keys.Space);
            GameHarness.Frame(p_manager);
            Assert.True(GameHarness.Get<bool>(p_game, "m_b_paused"));
        }

        #endregion

        [Fact]
        public void ModeChoice_UpDownCycles_TrialEntersOnlyStory_BackReturnsToMenu()
        {
            GameHarness.Run(p_manager =>
            {
                // ToModeChoice leaves the skip flag set.
                GameConfigurationScreen t_config = ToModeChoice(p_manager, WinningCondition.Condition.Story);
                try
                {
                    // In the trial, Enter on Endless or Survival does nothing, so the mode screen
                    // stays current.
                    GameHarness.Press(p_manager, Keys.Up);
                    Assert.Equal(WinningCondition.Condition.Endless, Mode(t_config));
                    GameHarness.Press(p_manager, Keys.Enter);
                    Assert.Same(t_config, p_manager.CurrentScreen);
                    GameHarness.Press(p_manager, Keys.Up);
                    Assert.Equal(WinningCondition.Condition.Survival, Mode(t_config));
                    GameHarness.Press(p_manager, Keys.Enter);
                    Assert.Same(t_config, p_manager.CurrentScreen);
                    GameHarness.Press(p_manager, Keys.Up);
                    Assert.Equal(WinningCondition.Condition.Story, Mode(t_config));
                    // Down steps back through the same cycle, from Story to Survival.
                    GameHarness.Press(p_manager, Keys.Down);
                    Assert.Equal(WinningCondition.Condition.Survival, Mode(t_config));
                    GameHarness.Press(p_manager, Keys.Back);
                    Assert.IsType<VellavexMainMenuScreen>(p_manager.CurrentScreen);
                }
                finally
                {
                    // Enter was never accepted, so the flag that the scroll skip set would
                    // otherwise stay set on this screen.
                    t_config.m_b_skipIntro = false;
                }
            });
        }

        [Fact]
        public void StoryStart_IntroRunsIntoTheGame_OrSpaceSkipsIt()
        {
            GameHarness.Run(p_manager =>
            {
                // the menu's scroll animation counts frames: reach the mode choice through its skip and take the skip back
                GameConfigurationScreen t_config = ToModeChoice(p_manager, WinningCondition.Condition.Story);
                // With the flag cleared, Enter opens the intro instead of the game.
                t_config.m_b_skipIntro = false;
                GameHarness.Press(p_manager, Keys.Enter);
                IntroScreen t_intro = Assert.IsType<IntroScreen>(p_manager.CurrentScreen);
                // The intro reaches its PlayerBounce state and then hands over to GameScreen02 by
                // itself.
                Assert.True(GameHarness.FramesUntil(p_manager, () => Name(t_intro, "m_S_state") == "PlayerBounce", 40, 2500));
                Assert.True(GameHarness.FramesUntil(p_manager, () => p_manager.CurrentScreen is GameScreen02, 100, 100));

                // After the countdown the lightning idle sound plays. Pausing and taking Back on
                // the panel must stop it when the game leaves for the menu.
                Hold(p_manager, 3, 1100);
                SoundContainer t_lightning = GameHarness.Get<SoundContainer>(p_manager.CurrentScreen, "m_SC_lighteningIdle");
                Assert.True(t_lightning.IsPlaying());
                Pause(p_manager, (GameScreen02)p_manager.CurrentScreen);
                PanelPress(p_manager, Keys.Back);
                GameHarness.Frame(p_manager);
                Assert.IsType<VellavexMainMenuScreen>(p_manager.CurrentScreen);
                Assert.False(t_lightning.IsPlaying());

                // Second round: skip cleared again, and this time Space skips the intro 500 ms in,
                // straight into the game.
                ToModeChoice(p_manager, WinningCondition.Condition.Story).m_b_skipIntro = false;
                GameHarness.Press(p_manager, Keys.Enter);
                Assert.IsType<IntroScreen>(p_manager.CurrentScreen);
                GameHarness.Frame(p_manager, 500);
                GameHarness.Press(p_manager, Keys.Space);
                Assert.IsType<GameScreen02>(p_manager.CurrentScreen);
            });
        }

        [Fact]
        public void MenuScrollSkip_IsHandedToTheIntro_AndGoesStraightToTheGame()
        {
            GameHarness.Run(p_manager =>
            {
                GameConfigurationScreen t_config = ToModeChoice(p_manager, WinningCondition.Condition.Story);
                // The scroll skip on the menu set this flag.
                Assert.True(t_config.m_b_skipIntro);

                GameHarness.Press(p_manager, Keys.Enter);

                Assert.IsType<GameScreen02>(p_manager.CurrentScreen);
                // Starting the game uses up the flag, so a later start is not skipped.
                Assert.False(t_config.m_b_skipIntro);
            });
        }

        [Fact]
        public void Gameplay_CountdownThenSteerSwimFallAndToggleSafeArea()
        {
            GameHarness.Run(p_manager =>
            {
                ToModeChoice(p_manager, WinningCondition.Condition.Story);
                GameHarness.Press(p_manager, Keys.Enter);
                GameScreen02 t_game = Assert.IsType<GameScreen02>(p_manager.CurrentScreen);
                // The game is still counting down after two 1100 ms frames and plays after the
                // third.
                GameHarness.Frame(p_manager, 1100);
                GameHarness.Frame(p_manager, 1100);
                Assert.Equal("CountDown", Name(t_game, "m_GS_state"));
                GameHarness.Frame(p_manager, 1100);
                Assert.Equal("GamePlay", Name(t_game, "m_GS_state"));

                Player t_player = t_game.Players[0];
                // Back toggles this static setting during play, so its value is saved here and
                // restored in finally.
                bool t_safeArea = HighscoreTables.s_T_tables.s_b_useTitleSafeArea;
                try
                {
                    float t_y = t_player.PositionY;
                    // Enter is pressed and then held for 24 frames of 50 ms. The player must rise
                    // more than 300 px (y shrinks) and bank at least 200 temporary points, then
                    // reach the InAir state.
                    GameHarness.Press(p_manager, Keys.Enter);
                    Hold(p_manager, 24, 50, Keys.Enter);
                    Assert.True(t_player.PositionY < t_y - 300);
                    Assert.True(t_player.TemporaryPoints >= 200);
                    Assert.True(GameHarness.FramesUntil(p_manager, () => Name(t_player, "m_S_state") == "InAir", 100, 50));
                    float t_x = t_player.Position.X;
                    // Holding D with RightShift in the middle frame starts a trick, and D moves
                    // the player right.
                    GameHarness.Frame(p_manager, 50, Keys.D);
                    GameHarness.Frame(p_manager, 50, Keys.D, Keys.RightShift);
                    GameHarness.Frame(p_manager, 50, Keys.D);
                    Assert.True(GameHarness.Get<bool>(t_player, "m_b_doingTrick"));
                    Assert.True(t_player.Position.X > t_x);

                    // Falling off costs one of five lives. The player must then leave the Dead
                    // state.
                    FallOff(p_manager, t_game);
                    Assert.Equal(4, GameHarness.Get<int>(t_player, "m_i_lives"));
                    Assert.True(GameHarness.FramesUntil(p_manager, () => Name(t_player, "m_S_state") != "Dead", 100, 100));

                    // Back during play flips the title-safe-area setting.
                    GameHarness.Press(p_manager, Keys.Back);
                    GameHarness.Frame(p_manager);
                    Assert.NotEqual(t_safeArea, HighscoreTables.s_T_tables.s_b_useTitleSafeArea);

                    // A swimmer clears the water it covers in a waterfall's tiles (45 px each): per tile, where its water
                    // starts and how long it is. It starts above the water, inside it, and covers a whole tile into the next.
                    WaterfallStandard t_fall = new WaterfallStandard(Vector2.Zero, 2, 0);
                    // This is the waterfall's own array, indexed as [tile, 0 start or 1 length] in
                    // fractions of a tile, so writing to it sets the waterfall's water directly.
                    float[,] t_water = GameHarness.Get<float[,]>(t_fall, "m_f_startAmount");
                    // Each call resets the waterfall, sets tile 0's water and places a 20 px wide
                    // player at x 0 with the given y and height. It runs one collision and returns
                    // both tiles' start and length, rounded to three places.
                    Func<float, float, int, int, float[]> t_swim = (p_start, p_length, p_y, p_height) =>
                    {
                        t_fall.Initialize();
                        t_water[0, 0] = p_start;
                        t_water[0, 1] = p_length;
                        GameHarness.Set(t_player, "m_R_rectangle", new Rectangle(0, p_y, 20, p_height));
                        t_fall.OnCollision(t_player);
                        return Array.ConvertAll(new[] { t_water[0, 0], t_water[0, 1], t_water[1, 0], t_water[1, 1] }, p_value => (float)Math.Round(p_value, 3));
                    };
                    // Water runs from 18 px to 45 px and the player covers 9 to 27, so tile 0
                    // keeps water from 27 px (0.6) with length 0.4. Tile 1 stays at start 0,
                    // length 1.
                    Assert.Equal(new[] { 0.6f, 0.4f, 0f, 1f }, t_swim(0.4f, 0.6f, 9, 18));
                    // Water runs from 9 px and the player starts at 27 px inside it, so tile 0
                    // keeps start 0.2 and length 0.4, ending at 27 px.
                    Assert.Equal(new[] { 0.2f, 0.4f, 0f, 1f }, t_swim(0.2f, 0.8f, 27, 9));
                    // The player covers 9 to 63 px. Tile 0 is cleared to 0 and 0, and tile 1 loses
                    // its top 18 px, leaving start 0.4 and length 0.6.
                    Assert.Equal(new[] { 0f, 0f, 0.4f, 0.6f }, t_swim(0.4f, 0.6f, 9, 54));
                }
                finally
                {
                    HighscoreTables.s_T_tables.s_b_useTitleSafeArea = t_safeArea;
                }
            });
        }

        [Fact]
        public void Pause_ResumeRestartHighscoresAndBackToMain()
        {
            GameHarness.Run(p_manager =>
            {
                GameScreen02 t_game = StartGame(p_manager, WinningCondition.Condition.Story);
                Pause(p_manager, t_game);
                // Enter on the panel's first entry resumes, and the flag is clear after a 600 ms
                // frame.
                PanelPress(p_manager, Keys.Enter);
                GameHarness.Frame(p_manager, 600);
                Assert.False(GameHarness.Get<bool>(t_game, "m_b_paused"));

                FallOff(p_manager, t_game);
                Assert.Equal(4, GameHarness.Get<int>(t_game.Players[0], "m_i_lives"));
                Pause(p_manager, t_game);
                // Two Downs reach the third entry, which shows the scores. Space closes them, and
                // Up then Enter restarts: CountDown again with five lives.
                PanelPress(p_manager, Keys.Down);
                GameHarness.Press(p_manager, Keys.Down);
                GameHarness.Press(p_manager, Keys.Enter);
                Assert.True(GameHarness.Get<bool>(t_game, "m_b_showScores"));
                GameHarness.Press(p_manager, Keys.Space);
                Assert.False(GameHarness.Get<bool>(t_game, "m_b_showScores"));
                GameHarness.Press(p_manager, Keys.Up);
                GameHarness.Press(p_manager, Keys.Enter);
                GameHarness.Frame(p_manager, 600);
                Assert.False(GameHarness.Get<bool>(t_game, "m_b_paused"));
                Assert.Equal("CountDown", Name(t_game, "m_GS_state"));
                Assert.Equal(5, GameHarness.Get<int>(t_game.Players[0], "m_i_lives"));

                Hold(p_manager, 3, 1100);
                Pause(p_manager, t_game);
                // Three Downs reach the fourth entry, which leaves for the main menu.
                PanelPress(p_manager, Keys.Down);
                GameHarness.Press(p_manager, Keys.Down);
                GameHarness.Press(p_manager, Keys.Down);
                GameHarness.Press(p_manager, Keys.Enter);
                GameHarness.Frame(p_manager);
                Assert.IsType<VellavexMainMenuScreen>(p_manager.CurrentScreen);
            });
        }

        [Fact]
        public void GameOver_ChecksTheStoryTable_ShowsNewHighscore_RestartAndBackToMain()
        {
            GameHarness.Run(p_manager =>
            {
                ToMenu(p_manager);
                // This is the live Story table. A clone of its entries is copied back in finally.
                HighScoreData[] t_table = HighscoreTables.s_T_tables.m_D_tableStory;
                HighScoreData[] t_saved = (HighScoreData[])t_table.Clone();
                try
                {
                    // With the tenth score zeroed, any score from this run takes last place.
                    t_table[9].score = 0;
                    GameScreen02 t_game = StartGame(p_manager, WinningCondition.Condition.Story);
                    // With one life left, the next fall ends the game.
                    GameHarness.Set(t_game.Players[0], "m_i_lives", 1);
                    FallOff(p_manager, t_game);

                    Assert.True(GameHarness.Get<bool>(t_game, "m_b_gameOver"));
                    // The game-over check puts the new score into the tenth place under "Player 1"
                    // and sets the static new-highscore flag.
                    Assert.True(GameScreen02.s_b_newHighscore);
                    Assert.Equal("Player 1", t_table[9].name);
                    PanelPress(p_manager, Keys.Down);
                    // After the panel delay, one Down lands on the scores entry at index 3.
                    Assert.Equal(3, GameHarness.Get<int>(t_game, "m_i_selectedPauseOption"));
                    GameHarness.Press(p_manager, Keys.Enter);
                    Assert.True(GameHarness.Get<bool>(t_game, "m_b_showScores"));
                    // Enter closes the scores, and Up then Enter restarts with five lives.
                    GameHarness.Press(p_manager, Keys.Enter);
                    GameHarness.Press(p_manager, Keys.Up);
                    GameHarness.Press(p_manager, Keys.Enter);
                    GameHarness.Frame(p_manager, 600);
                    Assert.False(GameHarness.Get<bool>(t_game, "m_b_gameOver"));
                    Assert.Equal(5, GameHarness.Get<int>(t_game.Players[0], "m_i_lives"));

                    Hold(p_manager, 3, 1100);
                    GameHarness.Set(t_game.Players[0], "m_i_lives", 1);
                    FallOff(p_manager, t_game);
                    Assert.True(GameHarness.Get<bool>(t_game, "m_b_gameOver"));
                    // A second game over, and Back on the panel returns to the menu.
                    PanelPress(p_manager, Keys.Back);
                    GameHarness.Frame(p_manager);
                    Assert.IsType<VellavexMainMenuScreen>(p_manager.CurrentScreen);
                }
                finally
                {
                    Array.Copy(t_saved, t_table, t_table.Length);
                }
            });
        }

        [Fact]
        public void TrialStory_BossDownToOneLife_HasToBuy_DontBuyQuitsToMenu()
        {
            GameHarness.Run(p_manager =>
            {
                GameScreen02 t_game = StartGame(p_manager, WinningCondition.Condition.Story);
                // Setting the boss's hits to 1 makes the next frame require the trial to be
                // bought.
                GameHarness.Set(t_game.Endgegner, "m_i_hits", 1);
                GameHarness.Frame(p_manager);
                Assert.True(GameHarness.Get<bool>(t_game, "m_b_hasToBuyGame"));

                // Down then Enter takes the panel's second entry, which quits to the menu.
                PanelPress(p_manager, Keys.Down);
                GameHarness.Press(p_manager, Keys.Enter);
                GameHarness.Frame(p_manager);
                Assert.IsType<VellavexMainMenuScreen>(p_manager.CurrentScreen);
            });
        }

        [Fact]
        public void FullGame_EndlessAndSurvivalEndByLives_StoryBossLeadsToOutro()
        {
            GameHarness.Run(p_manager =>
            {
                // The full game is simulated here, and finally puts the trial back to true.
                Guide.SimulateTrialMode = false;
                try
                {
                    GameScreen02 t_game = StartGame(p_manager, WinningCondition.Condition.Survival);
                    // Survival starts with a single life, so one fall ends it.
                    Assert.Equal(1, GameHarness.Get<int>(t_game.Players[0], "m_i_lives"));
                    FallOff(p_manager, t_game);
                    Assert.True(GameHarness.Get<bool>(t_game, "m_b_gameOver"));
                    PanelPress(p_manager, Keys.Back);
                    GameHarness.Frame(p_manager);

                    t_game = StartGame(p_manager, WinningCondition.Condition.Endless);
                    // Endless starts with five lives and is cut to one so that one fall ends it.
                    Assert.Equal(5, GameHarness.Get<int>(t_game.Players[0], "m_i_lives"));
                    GameHarness.Set(t_game.Players[0], "m_i_lives", 1);
                    FallOff(p_manager, t_game);
                    Assert.True(GameHarness.Get<bool>(t_game, "m_b_gameOver"));
                    PanelPress(p_manager, Keys.Back);
                    GameHarness.Frame(p_manager);

                    t_game = StartGame(p_manager, WinningCondition.Condition.Story);
                    // With the boss at zero hits, the next frame opens the outro.
                    GameHarness.Set(t_game.Endgegner, "m_i_hits", 0);
                    GameHarness.Frame(p_manager);
                    Assert.IsType<OutroScreen>(p_manager.CurrentScreen);
                    Hold(p_manager, 3, 1000);
                    // After three seconds, Space leaves the outro and returns to the same game
                    // screen, which is still in GamePlay.
                    GameHarness.Press(p_manager, Keys.Space);
                    Assert.Same(t_game, p_manager.CurrentScreen);
                    Assert.Equal("GamePlay", Name(t_game, "m_GS_state"));
                    // Holding Enter plays on for ten frames. A second boss defeat opens the outro
                    // again, and Back there goes to the menu.
                    Hold(p_manager, 10, 50, Keys.Enter);

                    GameHarness.Set(t_game.Endgegner, "m_i_hits", 0);
                    GameHarness.Frame(p_manager);
                    Assert.IsType<OutroScreen>(p_manager.CurrentScreen);
                    GameHarness.Press(p_manager, Keys.Back);
                    Assert.IsType<VellavexMainMenuScreen>(p_manager.CurrentScreen);
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
            });
        }
    }
}
