/*
 * Integration tests for the multiplayer path. They cover choosing a mode and its setting on the
 * multiplayer GameConfigurationScreen, player slots joining and picking colours, versus games in
 * GameScreen02 ending under each winning condition, and MultiplayerWonScreen with its rematch and
 * exit. All run on the shared Game1 through GameHarness. Run saves the winning condition and the
 * highscore tables and restores them afterwards, clears the taken colours, and turns trial mode
 * back on, even when a test fails. Some helpers drive the screens with keys from the title. Others
 * take GameScreen02 from the menus' m_LSc_forward lists and set up players and mode directly,
 * skipping the configuration screen.
 */
using System.Collections.Generic;
using System.Reflection;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Vellavex.Source;
using Vellavex.Source.Screens;
using Xunit;

namespace Vellavex.Tests
{
    public class MultiplayerTests
    {
        #region Helpers

        /// <summary>Runs the test on the game, then puts back the statics these screens change; the colours the test's
        /// slots took are freed (each slot frees only the colour it holds, so an old copy would leave one taken for good).</summary>
        private static void Run(System.Action<ScreenManager> p_test)
        {
            GameHarness.Run(p_manager =>
            {
                // The mode, its value and the table object are captured before the test changes
                // them.
                WinningCondition.Condition t_mode = WinningCondition.GetWinningCondition();
                int t_value = WinningCondition.GetValue();
                HighscoreTables t_tables = HighscoreTables.s_T_tables;
                try
                {
                    p_test(p_manager);
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                    WinningCondition.SetWinningCondition(t_mode, t_value);
                    // Putting the saved reference back undoes any replacement of the tables,
                    // including one made by the test's HighscoreTables.Initialize call.
                    HighscoreTables.s_T_tables = t_tables;
                    System.Array.Clear(PlayerConfigurationSlot.s_b_colorTaken, 0, PlayerConfigurationSlot.s_b_colorTaken.Length);
                }
            });
        }

        /// <summary>
        /// Each key gets its own down frame and up frame, so Down, Enter means Down fully released
        /// before Enter is pressed.
        /// </summary>
        private static void Press(ScreenManager p_manager, params Keys[] p_keys)
        {
            foreach (Keys t_key in p_keys)
                GameHarness.Press(p_manager, t_key);
        }

        /// <summary>Holds a key over two frames (the start of a versus game waits for a held A/Enter), then lets go.</summary>
        private static void Hold(ScreenManager p_manager, Keys p_key)
        {
            GameHarness.Frame(p_manager, 16, p_key);
            GameHarness.Frame(p_manager, 16, p_key);
            // The third frame lets go, so the next press starts from the key being up.
            GameHarness.Frame(p_manager, 16);
        }

        /// <summary>Title, Enter, "Continue without Saving", Multiplayer: the multiplayer GameConfigurationScreen.</summary>
        private static GameConfigurationScreen ToMultiplayer(ScreenManager p_manager)
        {
            // Two 600 ms frames let the no-profile panel open; Down, Enter picks "Continue without
            // Saving". After another 600 ms frame, Down, Enter picks Multiplayer and Space skips
            // the scroll, as in the single-player menu test.
            GameHarness.TitleToMenu(p_manager);
            GameHarness.Frame(p_manager, 600);
            GameHarness.Frame(p_manager, 600);
            Press(p_manager, Keys.Down, Keys.Enter);
            GameHarness.Frame(p_manager, 600);
            Press(p_manager, Keys.Down, Keys.Enter, Keys.Space);
            GameConfigurationScreen t_config = Assert.IsType<GameConfigurationScreen>(p_manager.CurrentScreen);
            Assert.False(t_config.m_b_singlePlayer);
            // The screen keeps its mode and step between visits: back to the mode choice, on Last Fish Swimming.
            for (int i = 0; i < 2 && State(t_config) != "GameMode"; i++)
                Press(p_manager, Keys.Back);
            // Up steps back through the three modes (Last Fish → Point Limit → Time → Last Fish),
            // so at most two presses reach Last Fish from any of them.
            for (int i = 0; i < 2 && Mode(t_config) != WinningCondition.Condition.LastFishSwimming; i++)
                Press(p_manager, Keys.Up);
            return t_config;
        }

        private static string State(GameConfigurationScreen p_config)
        {
            return GameHarness.Get<object>(p_config, "m_S_state").ToString();
        }

        private static WinningCondition.Condition Mode(GameConfigurationScreen p_config)
        {
            return GameHarness.Get<WinningCondition.Condition>(p_config, "m_WC_winningCondition");
        }

        private static int Setting(GameConfigurationScreen p_config)
        {
            // The value in m_i_arrays at row m_i_indexY and column m_i_indexX, which is the value
            // the Left and Right keys change in the Adjust step.
            return GameHarness.Get<int[][]>(p_config, "m_i_arrays")[GameHarness.Get<int>(p_config, "m_i_indexY")][GameHarness.Get<int>(p_config, "m_i_indexX")];
        }

        private static GameScreen02 VersusGame(GameConfigurationScreen p_config)
        {
            // The configuration screen's first forward screen is the versus game it starts.
            return (GameScreen02)GameHarness.Get<List<Screen>>(p_config, "m_LSc_forward")[0];
        }

        /// <summary>Game1's multiplayer GameScreen02, reached from the main menu along the screen graph.</summary>
        private static GameScreen02 VersusGame(ScreenManager p_manager)
        {
            GameHarness.TitleToMenu(p_manager);
            // Index 1 of the main menu's forward list is the multiplayer configuration screen. The
            // game is taken from it without driving that screen at all.
            return VersusGame((GameConfigurationScreen)GameHarness.Get<List<Screen>>(p_manager.CurrentScreen, "m_LSc_forward")[1]);
        }

        /// <summary>Two players as PlayerCount makes them, the mode set as GameConfigurationScreen sets it, then past the countdown.</summary>
        private static void StartVersus(ScreenManager p_manager, GameScreen02 p_game, WinningCondition.Condition p_mode, int p_value)
        {
            p_game.PlayerCount = 2;
            WinningCondition.SetWinningCondition(p_mode, p_value);
            p_manager.SetCurrentScreen(p_game);
            // Three 1100 ms frames run past the countdown, and a short frame follows. The game
            // must still be current, so nothing ended during the countdown.
            for (int i = 0; i < 3; i++)
                GameHarness.Frame(p_manager, 1100);
            GameHarness.Frame(p_manager);
            Assert.Same(p_game, p_manager.CurrentScreen);
        }

        /// <summary>A key pressed and let go, as the slot reads it over two calls.</summary>
        private static void Tap(PlayerConfigurationSlot p_slot, Keys p_key)
        {
            // No ScreenManager frame runs, so only this slot reads the keys: the first call sees
            // the key down and the second sees it up.
            GameHarness.SetKeys(p_key);
            p_slot.HandleInput();
            GameHarness.SetKeys();
            p_slot.HandleInput();
        }

        /// <summary>The slot's Up or Down check for the left stick pushed to p_y from rest.</summary>
        private static bool Stick(PlayerConfigurationSlot p_slot, string p_direction, float p_y)
        {
            // Only the left stick's Y is set, with no buttons or D-pad. The slot's private Up or
            // Down check is called by name, with an empty keyboard, so only the stick can answer.
            GamePadState t_stick = new GamePadState(new GamePadThumbSticks(new Vector2(0, p_y), Vector2.Zero), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
            return (bool)typeof(PlayerConfigurationSlot).GetMethod(p_direction, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(p_slot, new object[] { t_stick, new KeyboardState() });
        }

        /// <summary>The player falls below the scroll: one life lost.</summary>
        private static void Fall(Player p_player)
        {
            // A position of −100000 lies far below anything on screen, so the player is counted as
            // fallen.
            p_player.CheckForPlayerDeath(-100000f, 0f);
        }

        #endregion

        [Fact]
        public void ModeChoice_UpDownCyclesTheThreeModes_TrialEntersOnlyLastFish_SettingsCycle_BackReturns()
        {
            Run(p_manager =>
            {
                GameConfigurationScreen t_config = ToMultiplayer(p_manager);
                // ToMultiplayer leaves the screen on Last Fish, in the mode choice.
                Assert.Equal(WinningCondition.Condition.LastFishSwimming, Mode(t_config));

                Press(p_manager, Keys.Up);
                Assert.Equal(WinningCondition.Condition.PointLimit, Mode(t_config));
                // In trial mode Enter on Point Limit does not open its settings; the screen stays
                // in GameMode.
                Press(p_manager, Keys.Enter);
                Assert.Equal("GameMode", State(t_config));
                Press(p_manager, Keys.Up);
                Assert.Equal(WinningCondition.Condition.Time, Mode(t_config));
                // Enter on Time is refused in the same way, and the Up after it wraps to Last
                // Fish. Down then goes the other way, back to Time.
                Press(p_manager, Keys.Enter, Keys.Up);
                Assert.Equal("GameMode", State(t_config));
                Assert.Equal(WinningCondition.Condition.LastFishSwimming, Mode(t_config));
                Press(p_manager, Keys.Down);
                Assert.Equal(WinningCondition.Condition.Time, Mode(t_config));
                Press(p_manager, Keys.Up, Keys.Enter);

                Assert.Equal("Adjust", State(t_config));
                List<int> t_lives = new List<int> { Setting(t_config) };
                for (int i = 0; i < 5; i++)
                {
                    Press(p_manager, Keys.Right);
                    t_lives.Add(Setting(t_config));
                }
                // Lives start at 3 and Right steps 3 → 5 → 10 → 15 → 1 → 3, wrapping after five
                // values. Left from 3 goes back to 1.
                Assert.Equal(new[] { 3, 5, 10, 15, 1, 3 }, t_lives.ToArray());
                Press(p_manager, Keys.Left);
                Assert.Equal(1, Setting(t_config));
                Press(p_manager, Keys.Back);
                Assert.Equal("GameMode", State(t_config));

                // With trial mode off, Point Limit opens its settings: 250000 → 500000 → 1000000,
                // then back to 250000.
                Guide.SimulateTrialMode = false;
                Press(p_manager, Keys.Up, Keys.Enter);
                Assert.Equal("Adjust", State(t_config));
                List<int> t_points = new List<int> { Setting(t_config) };
                for (int i = 0; i < 3; i++)
                {
                    Press(p_manager, Keys.Right);
                    t_points.Add(Setting(t_config));
                }
                Assert.Equal(new[] { 250000, 500000, 1000000, 250000 }, t_points.ToArray());
                // Back, Up to Time, Enter, Right. Time then has two settings in seconds: one Right
                // shows 600, the next shows 300.
                Press(p_manager, Keys.Back, Keys.Up, Keys.Enter, Keys.Right);
                Assert.Equal(WinningCondition.Condition.Time, Mode(t_config));
                Assert.Equal(10 * 60, Setting(t_config));
                Press(p_manager, Keys.Right);
                Assert.Equal(5 * 60, Setting(t_config));

                // Two Backs leave the settings and then the screen, back to the main menu.
                Press(p_manager, Keys.Back, Keys.Back);
                Assert.IsType<VellavexMainMenuScreen>(p_manager.CurrentScreen);
            });
        }

        [Fact]
        public void Joining_SlotOneJoinsWithEnter_SkipsHeldColours_Readies_LastFishStartsOnlyWithTwo()
        {
            Run(p_manager =>
            {
                GameConfigurationScreen t_config = ToMultiplayer(p_manager);
                // Enter opens Last Fish's settings, Left moves 3 lives to 1, and Enter confirms.
                // The screen then waits for players (NoOne) with its slots locked.
                Press(p_manager, Keys.Enter, Keys.Left, Keys.Enter);
                Assert.Equal("NoOne", State(t_config));
                Assert.True(GameHarness.Get<bool>(t_config, "m_b_slotsLocked"));
                PlayerConfigurationSlot[] t_slots = GameHarness.Get<PlayerConfigurationSlot[]>(t_config, "m_PS_playerSlots");

                // Colour 2 is marked taken by hand before slot 0 joins.
                PlayerConfigurationSlot.s_b_colorTaken[2] = true;
                // Enter joins slot 0 on colour 1, and Up moves it to colour 3, passing over the
                // taken colour 2.
                Press(p_manager, Keys.Enter);
                Assert.Equal(PlayerConfigurationSlot.State.Playing, t_slots[0].SlotState);
                Assert.Equal(1, t_slots[0].ColorID);
                Press(p_manager, Keys.Up);
                Assert.Equal(3, t_slots[0].ColorID);
                // Enter readies the slot and Back undoes it, back to Playing. A second Enter
                // readies it again, and with one player everyone is ready.
                Press(p_manager, Keys.Enter, Keys.Back);
                Assert.Equal(PlayerConfigurationSlot.State.Playing, t_slots[0].SlotState);
                Press(p_manager, Keys.Enter);
                Assert.Equal("EveryOneReady", State(t_config));

                // With only one player, Last Fish does not start.
                Hold(p_manager, Keys.Enter);
                Assert.Same(t_config, p_manager.CurrentScreen);

                // Slot 1 is made Ready directly. Holding Enter now starts the game, which is the
                // configuration screen's own forward screen.
                t_slots[1].SlotState = PlayerConfigurationSlot.State.Ready;
                Hold(p_manager, Keys.Enter);
                GameScreen02 t_game = Assert.IsType<GameScreen02>(p_manager.CurrentScreen);
                Assert.Same(VersusGame(t_config), t_game);
                Assert.Equal(2, t_game.Players.Count);
                // Each player takes its slot's colour and player 2 gets PlayerIndex.Two. The 1
                // life chosen earlier is now the initial lives setting.
                Assert.Equal(new Color(24, 255, 0), t_game.Players[0].Color);
                Assert.Equal(t_slots[1].Color, t_game.Players[1].Color);
                Assert.Equal(PlayerIndex.Two, t_game.Players[1].PlayerIndex);
                Assert.Equal(WinningCondition.Condition.LastFishSwimming, WinningCondition.GetWinningCondition());
                Assert.Equal(1, WinningCondition.s_i_initialLives);

                // Slots of their own on the keyboard: the first steps down to colour 0; one that never joined joins after it
                // and leaves that colour taken. The stick steers as the D-pad does: up is Up.
                PlayerConfigurationSlot t_first = new PlayerConfigurationSlot(Vector2.Zero, true);
                // New keyboard slots, separate from the screen's slots but sharing the static
                // taken-colour table.
                PlayerConfigurationSlot t_second = new PlayerConfigurationSlot(Vector2.Zero, true);
                t_first.Initialize(PlayerConfigurationSlot.State.NotPlaying);
                t_second.Initialize(PlayerConfigurationSlot.State.NotPlaying);
                // Joining then Down takes the first slot to colour 0.
                Tap(t_first, Keys.Enter);
                Tap(t_first, Keys.Down);
                Assert.Equal(0, t_first.ColorID);
                // The second slot joins and steps down too. Colour 0 stays taken, so the two
                // colours differ.
                Tap(t_second, Keys.Enter);
                Tap(t_second, Keys.Down);
                Assert.True(PlayerConfigurationSlot.s_b_colorTaken[0]);
                Assert.NotEqual(t_first.ColorID, t_second.ColorID);

                // A stick pushed to +1 Y reads as Up and one pushed to −1 reads as Down.
                Assert.True(Stick(t_second, "Up", 1));
                Assert.True(Stick(t_second, "Down", -1));
            });
        }

        [Fact]
        public void Versus_LastFishEndsAtOneFish_PointRushPastThePoints_TimeAttackWhenTimeIsUp()
        {
            Run(p_manager =>
            {
                GameScreen02 t_game = VersusGame(p_manager);

                // With 1 life, one fall makes player 1 game over, and the next frame opens the
                // winners' screen.
                StartVersus(p_manager, t_game, WinningCondition.Condition.LastFishSwimming, 1);
                Fall(t_game.Players[0]);
                Assert.True(t_game.Players[0].IsGameOver());
                GameHarness.Frame(p_manager);
                Assert.IsType<MultiplayerWonScreen>(p_manager.CurrentScreen);

                // With Point Limit, a fall does not end the game. A score of 250001, past 250000,
                // ends it on the next frame.
                StartVersus(p_manager, t_game, WinningCondition.Condition.PointLimit, 250000);
                Fall(t_game.Players[0]);
                GameHarness.Frame(p_manager);
                Assert.Same(t_game, p_manager.CurrentScreen);
                GameHarness.Set(t_game.Players[1], "m_i_score", 250001);
                GameHarness.Frame(p_manager);
                Assert.IsType<MultiplayerWonScreen>(p_manager.CurrentScreen);

                // The tables are initialised again so that both scores are checked against fresh
                // Time5 entries.
                StartVersus(p_manager, t_game, WinningCondition.Condition.Time, 5 * 60);
                HighscoreTables.Initialize();
                GameHarness.Set(t_game.Players[0], "m_i_score", 9000000);
                GameHarness.Set(t_game.Players[1], "m_i_score", 8000000);
                // Nine frames of 30 s each (270 s) must not end a 300-second game. The tenth frame
                // reaches the limit; the range up to 301 allows for the short frames before it.
                Assert.False(GameHarness.FramesUntil(p_manager, () => p_manager.CurrentScreen != t_game, 9, 30000));
                GameHarness.Frame(p_manager, 30000);
                Assert.IsType<MultiplayerWonScreen>(p_manager.CurrentScreen);
                Assert.InRange(t_game.TotalGameTime, 300, 301);
                // each player's score is checked for the table, not only the first one's
                Assert.Equal("Player 1", HighscoreTables.s_T_tables.m_D_tableTime5[0].name);
                Assert.Equal("Player 2", HighscoreTables.s_T_tables.m_D_tableTime5[1].name);
            });
        }

        [Fact]
        public void WinnersScreen_NamesTheLastFish_ShowsScores_RematchStartsAgain_BackToMain()
        {
            Run(p_manager =>
            {
                GameScreen02 t_game = VersusGame(p_manager);
                StartVersus(p_manager, t_game, WinningCondition.Condition.LastFishSwimming, 1);
                // The condition is never true, so this simply runs two 600 ms frames; the result
                // is ignored.
                GameHarness.FramesUntil(p_manager, () => false, 2, 600);
                Fall(t_game.Players[0]);
                GameHarness.Frame(p_manager);
                MultiplayerWonScreen t_won = Assert.IsType<MultiplayerWonScreen>(p_manager.CurrentScreen);
                // After player 1 falls, the winner index is 1, the second player.
                Assert.Equal(1, GameHarness.Get<int>(t_won, "m_i_winner"));
                // Three 2100 ms frames carry the screen to its End state.
                for (int i = 0; i < 3; i++)
                    GameHarness.Frame(p_manager, 2100);
                Assert.Equal("End", GameHarness.Get<object>(t_won, "m_S_state").ToString());

                // Space shows the scores, and Enter hides them without leaving the screen.
                Press(p_manager, Keys.Space);
                Assert.True(GameHarness.Get<bool>(t_won, "m_b_showScores"));
                Press(p_manager, Keys.Enter);
                Assert.False(GameHarness.Get<bool>(t_won, "m_b_showScores"));
                Assert.Same(t_won, p_manager.CurrentScreen);

                // Back is the rematch: the same game starts again with both players alive and the
                // game time back at 0.
                Press(p_manager, Keys.Back);
                Assert.Same(t_game, p_manager.CurrentScreen);
                Assert.Equal(2, t_game.Players.Count);
                Assert.False(t_game.Players[0].IsGameOver());
                Assert.Equal(0, t_game.TotalGameTime);

                // The countdown and two 600 ms frames run again before player 2 falls. The same
                // winners' screen comes back, naming winner 0.
                for (int i = 0; i < 3; i++)
                    GameHarness.Frame(p_manager, 1100);
                GameHarness.FramesUntil(p_manager, () => false, 2, 600);
                Assert.False(t_game.Players[1].IsGameOver());
                Fall(t_game.Players[1]);
                GameHarness.Frame(p_manager);
                Assert.Same(t_won, p_manager.CurrentScreen);
                Assert.Equal(0, GameHarness.Get<int>(t_won, "m_i_winner"));
                GameHarness.Frame(p_manager, 2100);
                // Enter skips the rising bars, then the message, and only then leaves
                Press(p_manager, Keys.Enter);
                Assert.Same(t_won, p_manager.CurrentScreen);
                Assert.Equal("FadeInMessage", GameHarness.Get<object>(t_won, "m_S_state").ToString());
                Press(p_manager, Keys.Enter);
                Assert.Same(t_won, p_manager.CurrentScreen);
                Assert.Equal("End", GameHarness.Get<object>(t_won, "m_S_state").ToString());
                Press(p_manager, Keys.Enter);
                Assert.IsType<VellavexMainMenuScreen>(p_manager.CurrentScreen);
            });
        }
    }
}
