/*
 * Tests saving: how the screen manager chooses a storage device, and that a signed-in full game
 * writes a save file at game over or after a time-attack win, which the next run loads. The trial
 * must write nothing. WithStorage wraps each test: it points XDG_DATA_HOME at a fresh temporary
 * directory, signs "Tag" in, sets the trial, then restores all of it and deletes the directory.
 * UpdateUntil advances the game without drawing, in 500 ms steps, so an idle game reaches its end
 * in few real frames.
 */
using System;
using System.IO;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Vellavex.Source;
using Vellavex.Source.Screens;
using Xunit;

namespace Vellavex.Tests
{
    public class StorageTests
    {

        /// <summary>Signs "Tag" in, sets the trial as asked and keeps the storage in a temporary $XDG_DATA_HOME; puts all back.</summary>
        private static void WithStorage(bool p_trial, Action<string> p_test)
        {
            string t_oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string t_dir = Directory.CreateTempSubdirectory("vellavex-storage-").FullName;
            // A run can replace the static tables, so the old reference is saved and put back.
            HighscoreTables t_oldTables = HighscoreTables.s_T_tables;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", t_dir);
            Gamer.SignedInGamers.SignIn(PlayerIndex.One, "Tag");
            Guide.SimulateTrialMode = p_trial;
            try
            {
                p_test(t_dir);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                Gamer.SignedInGamers.SignIn(PlayerIndex.One, null);
                // The old value is restored even when it was null, and setting null removes the
                // variable.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", t_oldDataHome);
                HighscoreTables.s_T_tables = t_oldTables;
                // Deleting recursively also removes the save file and its folders.
                Directory.Delete(t_dir, true);
            }
        }

        /// <summary>Main menu: the menu entry p_option, Enter and Space to skip the scroll; on the screen it opens.</summary>
        private static Screen OpenMenuEntry(ScreenManager p_manager, int p_option)
        {
            Screen t_menu = p_manager.CurrentScreen;
            // Two 6000 ms frames let the menu settle. The loop then presses Down or Up once per
            // step until the selection reaches p_option.
            GameHarness.Frame(p_manager, 6000);
            GameHarness.Frame(p_manager, 6000);
            for (int i = GameHarness.Get<int>(t_menu, "m_i_selectedOption"); i != p_option; i += i < p_option ? 1 : -1)
                GameHarness.Press(p_manager, i < p_option ? Keys.Down : Keys.Up);
            GameHarness.Press(p_manager, Keys.Enter);
            // Space skips the menu scroll, so the mode screen is current right after Enter.
            GameHarness.Press(p_manager, Keys.Space);
            return Assert.IsType<GameConfigurationScreen>(p_manager.CurrentScreen);
        }

        /// <summary>Runs the game without drawing it (a drawn game frame costs ~0.3 s here) until p_done holds.</summary>
        private static bool UpdateUntil(ScreenManager p_manager, Func<bool> p_done, int p_maxFrames)
        {
            // Each step adds 500 ms to the manager's total game time, updates the dispatcher, the
            // manager and the engine, and checks p_done again.
            TimeSpan t_elapsed = TimeSpan.FromMilliseconds(500);
            for (int i = 0; i < p_maxFrames && !p_done(); i++)
            {
                FrameworkDispatcher.Update();
                p_manager.Update(new GameTime(p_manager.GameTime.TotalGameTime + t_elapsed, t_elapsed));
                Game1.engine.Update();
            }
            // Checked once more so that a condition reached on the last step still counts.
            return p_done();
        }

        /// <summary>From the main menu: a single-player game in the first mode the game lets start, played (idle) to game over.</summary>
        private static void PlayUntilGameOver(ScreenManager p_manager)
        {
            OpenMenuEntry(p_manager, 0);
            // Tries Enter up to three times and moves Up after each failed start, so it ends on
            // any mode the game accepts; in the trial only Story starts.
            for (int i = 0; i < 3 && !(p_manager.CurrentScreen is GameScreen02); i++)
            {
                GameHarness.Press(p_manager, Keys.Enter);
                if (!(p_manager.CurrentScreen is GameScreen02))
                    GameHarness.Press(p_manager, Keys.Up);
            }
            GameScreen02 t_game = Assert.IsType<GameScreen02>(p_manager.CurrentScreen);
            // Up to 1000 steps of 500 ms each, waiting until every player is game over.
            Assert.True(UpdateUntil(p_manager, () => t_game.Players.TrueForAll(p => p.IsGameOver()), 1000));
        }

        private static string SaveFile(string p_dataHome)
        {
            return Path.Combine(p_dataHome, "Vellavex-Storage", "Vellavex", "savegame.sav");
        }

        private static HighScoreData[] PlayedTable()
        {
            // Picks the table of the mode that was played. Any mode other than Story or Endless
            // maps to the Survival table.
            switch (WinningCondition.GetWinningCondition())
            {
                case WinningCondition.Condition.Story: return HighscoreTables.s_T_tables.m_D_tableStory;
                case WinningCondition.Condition.Endless: return HighscoreTables.s_T_tables.m_D_tableEndless;
                default: return HighscoreTables.s_T_tables.m_D_tableSurvival;
            }
        }

        [Fact]
        public void ScreenManager_ChoosesTheDeviceOnALaterCall_ResetStartsOver_DisabledChoosesNone()
        {
            GameHarness.Run(p_manager =>
            {
                Assert.True(p_manager.SavingEnabled);
                // The first call returns null and the next one returns a device, which later calls
                // keep returning.
                Assert.Null(p_manager.GetStorageDevice());
                StorageDevice t_device = p_manager.GetStorageDevice();
                Assert.NotNull(t_device);
                Assert.Same(t_device, p_manager.GetStorageDevice());

                p_manager.ResetStorageSelection();
                // Once saving is disabled, calls keep returning null.
                p_manager.DisableSaving();
                Assert.False(p_manager.SavingEnabled);
                Assert.Null(p_manager.GetStorageDevice());
                Assert.Null(p_manager.GetStorageDevice());

                // A reset starts the choice over, null first and then a device, and another reset
                // turns saving back on.
                p_manager.ResetStorageSelection();
                Assert.Null(p_manager.GetStorageDevice());
                Assert.NotNull(p_manager.GetStorageDevice());
                p_manager.ResetStorageSelection();
                Assert.True(p_manager.SavingEnabled);
            });
        }

        [Fact]
        public void SignedIn_FullGame_ScoreSavedAtGameOver_IsLoadedByTheNextStart()
        {
            WithStorage(false, p_dir =>
            {
                string t_file = SaveFile(p_dir);
                GameHarness.Run(p_manager =>
                {
                    GameHarness.TitleToMenu(p_manager);
                    Assert.True(p_manager.SavingEnabled);
                    Assert.NotNull(p_manager.GetStorageDevice());
                    // No save file exists before the game.
                    Assert.False(File.Exists(t_file));
                    // an idle run scores next to nothing: let any score take the last place of the single-player tables
                    HighscoreTables.s_T_tables.m_D_tableStory[9].score = 0;
                    HighscoreTables.s_T_tables.m_D_tableEndless[9].score = 0;
                    HighscoreTables.s_T_tables.m_D_tableSurvival[9].score = 0;

                    // At game over the file is written, and "Tag" holds last place in the played
                    // table.
                    PlayUntilGameOver(p_manager);
                    Assert.True(File.Exists(t_file));
                    Assert.Equal("Tag", PlayedTable()[9].name);
                });
                // A second run loads the file at startup, so the name is still there.
                GameHarness.Run(p_manager =>
                {
                    GameHarness.TitleToMenu(p_manager);
                    Assert.Equal("Tag", PlayedTable()[9].name);
                });
            });
        }

        [Fact]
        public void SignedIn_FullGame_WinInTimeAttackSaves()
        {
            WithStorage(false, p_dir => GameHarness.Run(p_manager =>
            {
                GameHarness.TitleToMenu(p_manager);
                Screen t_config = OpenMenuEntry(p_manager, 1);
                // Back at most twice returns to the GameMode step, and Up at most three times
                // reaches Time.
                for (int i = 0; i < 2 && GameHarness.Get<object>(t_config, "m_S_state").ToString() != "GameMode"; i++)
                    GameHarness.Press(p_manager, Keys.Back); // the screen keeps its step between visits
                for (int i = 0; i < 3 && GameHarness.Get<WinningCondition.Condition>(t_config, "m_WC_winningCondition") != WinningCondition.Condition.Time; i++)
                    GameHarness.Press(p_manager, Keys.Up);
                for (int i = 0; i < 4; i++)
                    GameHarness.Press(p_manager, Keys.Enter); // time attack, five minutes, join, ready
                // Two short frames with Enter held start the game.
                GameHarness.Frame(p_manager, 16, Keys.Enter);
                GameHarness.Frame(p_manager, 16, Keys.Enter);
                Assert.IsType<GameScreen02>(p_manager.CurrentScreen);

                // The timed game runs until the win screen, and by then the save file must exist.
                Assert.True(UpdateUntil(p_manager, () => p_manager.CurrentScreen is MultiplayerWonScreen, 1000));
                Assert.True(File.Exists(SaveFile(p_dir)));
            }));
        }

        [Fact]
        public void SignedIn_Trial_GameOverWritesNothing()
        {
            WithStorage(true, p_dir => GameHarness.Run(p_manager =>
            {
                GameHarness.TitleToMenu(p_manager);
                Assert.True(p_manager.SavingEnabled);
                PlayUntilGameOver(p_manager);
                // The temporary directory stays empty after a trial game over.
                Assert.Empty(Directory.GetFileSystemEntries(p_dir));
            }));
        }
    }
}
