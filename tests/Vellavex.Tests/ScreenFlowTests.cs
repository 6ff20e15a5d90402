/*
 * Runs the screen manager through GameHarness to check the order in which a screen's lifecycle
 * calls happen across a switch, and the start state of a fresh game. RecordingScreen writes each
 * of its calls into one list that all its instances share. Its Update switches to its first
 * forward screen. The second test starts on the logo screen with saving on, then goes to the menu
 * with nobody signed in and checks that saving is off with no storage device.
 */
using System.Collections.Generic;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vellavex.Source.Screens;
using Xunit;

namespace Vellavex.Tests
{
    public class ScreenFlowTests
    {
        /// <summary>
        /// Each entry is written as "Name.Method", so one shared list shows how the calls of
        /// several screens interleave.
        /// </summary>
        private class RecordingScreen : Screen
        {
            public readonly List<string> m_L_calls;

            public RecordingScreen(ScreenManager p_manager, List<string> p_calls, string p_name)
                : base(p_manager, p_name)
            {
                m_L_calls = p_calls;
            }

            public override void Initialize() { m_L_calls.Add(Name + ".Initialize"); }
            public override void Unload() { m_L_calls.Add(Name + ".Unload"); }
            public override void HandleInput() { m_L_calls.Add(Name + ".HandleInput"); }
            public override void Update(GameTime p_gameTime)
            {
                m_L_calls.Add(Name + ".Update");
                // When a forward screen was added, every Update asks the manager to switch to the
                // first one.
                if (m_LSc_forward.Count > 0)
                    m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[0]);
            }

            public override void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics)
            {
                // The batch is ended and begun again around the record, so it is left begun as the
                // caller handed it over.
                p_spriteBatch.End();
                m_L_calls.Add(Name + ".Draw");
                p_spriteBatch.Begin();
            }
        }

        [Fact]
        public void ScreenManager_RunsTheCurrentScreensLifecycle()
        {
            GameHarness.Run(p_manager =>
            {
                List<string> t_calls = new List<string>();
                RecordingScreen t_first = new RecordingScreen(p_manager, t_calls, "A");
                RecordingScreen t_second = new RecordingScreen(p_manager, t_calls, "B");
                t_first.AddForwardScreen(t_second);

                p_manager.SetCurrentScreen(t_first);
                GameHarness.Frame(p_manager);
                GameHarness.Frame(p_manager);

                Assert.Same(t_second, p_manager.CurrentScreen);
                // A.Initialize comes from SetCurrentScreen before any frame. The switch inside
                // A.Update unloads A and initializes B before that frame draws, so the first
                // frame's Draw already goes to B. The second frame runs B in full.
                Assert.Equal(new[] { "A.Initialize", "A.HandleInput", "A.Update", "A.Unload", "B.Initialize", "B.Draw", "B.HandleInput", "B.Update", "B.Draw" }, t_calls.ToArray());
            });
        }

        [Fact]
        public void Start_EnterOnTitle_WithNobodySignedIn_OpensMenuWithSavingOff()
        {
            GameHarness.Run(p_manager =>
            {
                Assert.IsType<VellavexLogoScreen>(p_manager.CurrentScreen);
                Assert.True(p_manager.SavingEnabled);

                GameHarness.TitleToMenu(p_manager);

                Assert.False(p_manager.SavingEnabled);
                Assert.Null(p_manager.GetStorageDevice());
                Assert.Equal(PlayerIndex.One, p_manager.PlayerIndexOne);
            });
        }
    }
}
