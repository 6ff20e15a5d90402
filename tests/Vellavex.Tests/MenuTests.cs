/*
 * Integration tests that drive the title screen, the main menu and the screens it opens on the
 * shared Game1 through GameHarness, pressing keys frame by frame and reading private fields by
 * reflection. RunInMenu reaches the menu, forces its profile panel into a chosen state with the
 * first option selected, runs the test, and in a finally block puts back what it changed, so the
 * next test finds the same menu whatever happened. Screen states are compared by their enum names
 * as strings, so the tests need no access to each screen's state type.
 */
using System;
using System.Collections.Generic;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Vellavex.Source;
using Vellavex.Source.Screens;
using Xunit;

namespace Vellavex.Tests
{
    /// <summary>The title screen, the main menu and the screens the menu opens, driven with keys as Game1 joins them.</summary>
    public class MenuTests
    {
        #region Helpers

        /// <summary>
        /// Returns the screen's m_S_state value as its enum member name.
        /// </summary>
        private static string State(object p_screen)
        {
            return GameHarness.Get<object>(p_screen, "m_S_state").ToString();
        }

        /// <summary>
        /// Returns the button captions in list order; the order gives the option indices that
        /// Select and m_i_selectedOption use.
        /// </summary>
        private static string[] Options(VellavexMainMenuScreen p_menu)
        {
            return GameHarness.Get<List<ButtonHeartblood>>(p_menu, "m_LB_options").ConvertAll(b => GameHarness.Get<string>(b, "m_s_text")).ToArray();
        }

        /// <summary>
        /// Moves the selection without input. It marks only the chosen button as selected and
        /// writes the same index, keeping the button flags and the index in step as key input would
        /// leave them.
        /// </summary>
        private static void Select(VellavexMainMenuScreen p_menu, int p_option)
        {
            List<ButtonHeartblood> t_options = GameHarness.Get<List<ButtonHeartblood>>(p_menu, "m_LB_options");
            for (int i = 0; i < t_options.Count; i++)
                t_options[i].IsSelected = i == p_option;
            GameHarness.Set(p_menu, "m_i_selectedOption", p_option);
        }

        /// <summary>Opens the menu with its panel in p_state and the first option selected; puts the menu back as it was.</summary>
        private static void RunInMenu(VellavexMainMenuScreen.PausedState p_state, Action<ScreenManager, VellavexMainMenuScreen> p_test)
        {
            GameHarness.Run(p_manager =>
            {
                VellavexMainMenuScreen t_menu = GameHarness.TitleToMenu(p_manager);
                // These three values are read before the test overwrites them, so the finally
                // block can restore them.
                bool t_paused = GameHarness.Get<bool>(t_menu, "m_b_paused");
                VellavexMainMenuScreen.PausedState t_state = t_menu.m_PS_pausedState;
                int t_selected = GameHarness.Get<int>(t_menu, "m_i_selectedOption");
                try
                {
                    // NotDecided lets the menu open its no-profile panel. Continue, as these tests
                    // use it, goes straight on to the menu.
                    GameHarness.Set(t_menu, "m_b_paused", false);
                    t_menu.m_PS_pausedState = p_state;
                    Select(t_menu, 0);
                    p_test(p_manager, t_menu);
                }
                finally
                {
                    // Runs even when an assertion fails. Trial mode is turned back on because a
                    // test may switch it off. The menu is made current again because a test can
                    // end on another screen.
                    Guide.SimulateTrialMode = true;
                    p_manager.SetCurrentScreen(t_menu);
                    GameHarness.Set(t_menu, "m_b_paused", t_paused);
                    t_menu.m_PS_pausedState = t_state;
                    Select(t_menu, t_selected);
                }
            });
        }

        #endregion

        [Fact]
        public void NoProfilePanel_BackToSignIn_ReturnsToTitle_ContinueWithoutSaving_ClosesIt()
        {
            RunInMenu(VellavexMainMenuScreen.PausedState.NotDecided, (p_manager, p_menu) =>
            {
                // A short frame and then a 500 ms frame are expected to leave the panel up and
                // waiting for input.
                GameHarness.Frame(p_manager);
                GameHarness.Frame(p_manager, 500);
                Assert.True(GameHarness.Get<bool>(p_menu, "m_b_paused"));
                Assert.Equal(VellavexMainMenuScreen.PausedState.HandleInput, p_menu.m_PS_pausedState);

                // Enter on the panel's first option leaves the menu for the logo screen.
                GameHarness.Press(p_manager, Keys.Enter);
                Assert.IsType<VellavexLogoScreen>(p_manager.CurrentScreen);

                // TitleToMenu comes back to the same menu instance, so screens are reused and
                // their fields carry over between visits.
                Assert.Same(p_menu, GameHarness.TitleToMenu(p_manager));
                p_menu.m_PS_pausedState = VellavexMainMenuScreen.PausedState.NotDecided; // as the logo screen does for a signed-in gamer
                GameHarness.Frame(p_manager);
                GameHarness.Frame(p_manager, 500);
                // Down then Enter picks the panel's second option. One more 500 ms frame closes
                // the panel and unpauses the menu.
                GameHarness.Press(p_manager, Keys.Down);
                GameHarness.Press(p_manager, Keys.Enter);
                Assert.Equal(VellavexMainMenuScreen.PausedState.Continue, p_menu.m_PS_pausedState);
                GameHarness.Frame(p_manager, 500);
                Assert.False(GameHarness.Get<bool>(p_menu, "m_b_paused"));
                Assert.Same(p_menu, p_manager.CurrentScreen);
            });
        }

        [Fact]
        public void MainMenu_OpensChest_ListsOptions_UpDownWrap_SpaceSkipsTheScrollIntoSinglePlayer()
        {
            RunInMenu(VellavexMainMenuScreen.PausedState.Continue, (p_manager, p_menu) =>
            {
                // The seven options shown in trial mode: index 2 is Highscores, 5 is Buy Full
                // Game!, 6 is Exit.
                Assert.Equal(new[] { "Single Player", "Multiplayer", "Highscores", "How To Play", "Credits", "Buy Full Game!", "Exit" }, Options(p_menu));
                // 3000 ms are expected to reach the chest-opening state, and 500 ms more to reach
                // the option list.
                GameHarness.Frame(p_manager, 3000);
                Assert.Equal("OpenBox", State(p_menu));
                GameHarness.Frame(p_manager, 500);
                Assert.Equal("Menu", State(p_menu));

                // Up from index 0 wraps to the last index, 6. Down twice goes 6 → 0 → 1, and the
                // following Up returns to Single Player.
                GameHarness.Press(p_manager, Keys.Up);
                Assert.Equal(6, GameHarness.Get<int>(p_menu, "m_i_selectedOption"));
                GameHarness.Press(p_manager, Keys.Down);
                GameHarness.Press(p_manager, Keys.Down);
                Assert.Equal(1, GameHarness.Get<int>(p_menu, "m_i_selectedOption"));
                GameHarness.Press(p_manager, Keys.Up);

                GameHarness.Press(p_manager, Keys.Enter);
                // 2500 ms after Enter the menu is still current, in its StartingGame scroll. Space
                // then cuts it short and opens the single-player configuration screen with its
                // skip flag set.
                GameHarness.Frame(p_manager, 2500);
                Assert.Equal("StartingGame", State(p_menu));
                Assert.Same(p_menu, p_manager.CurrentScreen);
                GameHarness.Press(p_manager, Keys.Space);
                GameConfigurationScreen t_single = Assert.IsType<GameConfigurationScreen>(p_manager.CurrentScreen);
                bool t_skip = t_single.m_b_skipIntro;
                // The flag is cleared before asserting, so a failed assertion cannot leave it set
                // on the shared screen for later tests.
                t_single.m_b_skipIntro = false;
                Assert.True(t_single.m_b_singlePlayer && t_skip);
            });
        }

        [Fact]
        public void BuyFullGame_NobodyCanBuy_ShowsCantBuyForItsTime_AndABoughtGameDropsTheOption()
        {
            RunInMenu(VellavexMainMenuScreen.PausedState.Continue, (p_manager, p_menu) =>
            {
                // Buy Full Game! at index 5. With nobody able to buy, the menu stays current and
                // starts a countdown of between 2000 and 3000 ms; one 3000 ms frame runs it down
                // to zero or below.
                Select(p_menu, 5);
                GameHarness.Press(p_manager, Keys.Enter);
                Assert.Same(p_menu, p_manager.CurrentScreen);
                Assert.InRange(GameHarness.Get<double>(p_menu, "m_d_cantBuyTime"), 2000, 3000);
                GameHarness.Frame(p_manager, 3000);
                Assert.True(GameHarness.Get<double>(p_menu, "m_d_cantBuyTime") <= 0);
                Assert.True(Guide.IsTrialMode);

                // Once trial mode is off, the next frame drops Buy Full Game! from the list (seven
                // options become six) and sets the selection back to 0. RunInMenu turns trial mode
                // on again afterwards.
                Guide.SimulateTrialMode = false;
                GameHarness.Frame(p_manager);
                Assert.Equal(new[] { "Single Player", "Multiplayer", "Highscores", "How To Play", "Credits", "Exit" }, Options(p_menu));
                Assert.Equal(0, GameHarness.Get<int>(p_menu, "m_i_selectedOption"));
            });
        }

        [Fact]
        public void Exit_ReturnsToTitle_AndEnterThereBringsTheMenuBack()
        {
            RunInMenu(VellavexMainMenuScreen.PausedState.Continue, (p_manager, p_menu) =>
            {
                // Exit at index 6 goes back to the logo screen. When the same menu is reached
                // again it starts over from its fade from black.
                Select(p_menu, 6);
                GameHarness.Press(p_manager, Keys.Enter);
                Assert.IsType<VellavexLogoScreen>(p_manager.CurrentScreen);
                Assert.Same(p_menu, GameHarness.TitleToMenu(p_manager));
                Assert.Equal("FadeFromBlack", State(p_menu));
            });
        }

        [Fact]
        public void Highscores_ShowsTheEightTables_RightAndLeftScroll_BackReturnsToMenu()
        {
            RunInMenu(VellavexMainMenuScreen.PausedState.Continue, (p_manager, p_menu) =>
            {
                Select(p_menu, 2);
                GameHarness.Press(p_manager, Keys.Enter);
                HighscoresScreen t_scores = Assert.IsType<HighscoresScreen>(p_manager.CurrentScreen);
                // Reached without choosing a profile, saving is expected to stay off. The first
                // Story entry is expected to be a default entry named "Vellavex".
                Assert.False(p_manager.SavingEnabled);
                Assert.Equal("Vellavex", HighscoreTables.s_T_tables.m_D_tableStory[0].name);

                // Each Right press is followed by an 800 ms frame, so the scroll to the next table
                // can finish and its offset is back to 0. Eight presses pass all eight tables and
                // return to Story. The running total offset must come back to within 0.5 of zero.
                List<string> t_tables = new List<string> { State(t_scores) };
                for (int i = 0; i < 8; i++)
                {
                    GameHarness.Press(p_manager, Keys.Right);
                    GameHarness.Frame(p_manager, 800);
                    t_tables.Add(State(t_scores));
                    Assert.Equal(0f, GameHarness.Get<float>(t_scores, "m_f_scrollOffset"));
                }
                Assert.Equal(new[] { "Story", "Survival", "Endless", "Time5", "Time10", "Points1", "Points2", "Points3", "Story" }, t_tables.ToArray());
                Assert.InRange(GameHarness.Get<float>(t_scores, "m_f_totalScrollOffset"), -0.5f, 0.5f);
                // Left from Story wraps back to the last table, Points3.
                GameHarness.Press(p_manager, Keys.Left);
                GameHarness.Frame(p_manager, 800);
                Assert.Equal("Points3", State(t_scores));

                GameHarness.Press(p_manager, Keys.Back);
                Assert.Same(p_menu, p_manager.CurrentScreen);
            });
        }

        [Fact]
        public void HowToPlayAndCredits_FadeIn_ScrollToTheirEnd_BackReturnsToMenu()
        {
            RunInMenu(VellavexMainMenuScreen.PausedState.Continue, (p_manager, p_menu) =>
            {
                // How To Play at index 3 is expected to be scrolling after 600 ms. Holding Down
                // through a 20000 ms frame and a 1000 ms frame is expected to stop the scroll at
                // exactly 720 − 4320 = −3600.
                Select(p_menu, 3);
                GameHarness.Press(p_manager, Keys.Enter);
                HowToPlayScreen t_howToPlay = Assert.IsType<HowToPlayScreen>(p_manager.CurrentScreen);
                GameHarness.Frame(p_manager, 600);
                Assert.Equal("BeginningToScroll", State(t_howToPlay));
                GameHarness.Frame(p_manager, 20000, Keys.Down);
                GameHarness.Frame(p_manager, 1000, Keys.Down);
                Assert.Equal(720f - 4320f, GameHarness.Get<float>(t_howToPlay, "m_f_height"));
                GameHarness.Press(p_manager, Keys.Back);
                Assert.Same(p_menu, p_manager.CurrentScreen);

                // Credits at index 4 go from FadeIn, through 600 ms and then 2000 ms, to Scrollin.
                // After 31 s more they are Idle. A further second must not move the text, which
                // must end at or past 720 − 3600 = −2880.
                Select(p_menu, 4);
                GameHarness.Press(p_manager, Keys.Enter);
                CreditsScreen t_credits = Assert.IsType<CreditsScreen>(p_manager.CurrentScreen);
                Assert.Equal("FadeIn", State(t_credits));
                GameHarness.Frame(p_manager, 600);
                GameHarness.Frame(p_manager, 2000);
                Assert.Equal("Scrollin", State(t_credits));
                GameHarness.Frame(p_manager, 30000);
                GameHarness.Frame(p_manager, 1000);
                Assert.Equal("Idle", State(t_credits));
                float t_end = GameHarness.Get<float>(t_credits, "m_f_height");
                GameHarness.Frame(p_manager, 1000);
                Assert.True(t_end <= 720 - 3600 && t_end == GameHarness.Get<float>(t_credits, "m_f_height"));
                GameHarness.Press(p_manager, Keys.Back);
                Assert.Same(p_menu, p_manager.CurrentScreen);
            });
        }
    }
}
