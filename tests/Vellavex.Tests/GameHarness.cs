using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Vellavex.Source.Screens;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Vellavex.Tests
{
    /// <summary>
    /// Runs a test against a real Game1 (window, content, sound) on one thread, which owns the GL context,
    /// and drives its ScreenManager frame by frame with keyboard states.
    /// </summary>
    internal static class GameHarness
    {
        /// <summary>
        /// Every game action runs on the one thread that drains this queue. Run blocks until its
        /// action is done, so calling Run from inside a test deadlocks: the thread is already busy
        /// with the outer test.
        /// </summary>
        private static readonly BlockingCollection<Action> s_queue = new BlockingCollection<Action>();
        /// <summary>
        /// Keyboard.SetKeys is not public, so it is fetched by reflection and invoked with a
        /// List&lt;Keys&gt;. If the framework has no such method this is null and every SetKeys
        /// call throws.
        /// </summary>
        private static readonly MethodInfo s_setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
        /// <summary>
        /// Game time keeps adding up across all tests, because they share one game and it is never
        /// reset.
        /// </summary>
        private static TimeSpan s_total;
        private static Game1 s_G_game;
        private static Screen s_SC_title;

        static GameHarness()
        {
            // The queue is never completed, so this loop never ends. IsBackground keeps it from
            // holding the test process open.
            Thread t_thread = new Thread(() =>
            {
                foreach (Action t_action in s_queue.GetConsumingEnumerable())
                    t_action();
            });
            t_thread.IsBackground = true;
            t_thread.Start();
        }

        /// <summary>Runs the test on the game thread with the one game, which starts again from its title screen.</summary>
        public static void Run(Action<ScreenManager> p_test)
        {
            Exception t_error = null;
            using (ManualResetEventSlim t_done = new ManualResetEventSlim())
            {
                s_queue.Add(() =>
                {
                    try
                    {
                        // The game is built once. One frame creates the ScreenManager and its
                        // first screen, which is kept as the title screen that every later test
                        // starts from.
                        if (s_G_game == null)
                        {
                            s_G_game = new Game1();
                            s_G_game.RunOneFrame();
                            s_SC_title = ScreenManager.s_SM_screenManager.CurrentScreen;
                        }
                        // Release every key, so that a key still held when the last test ended
                        // does not count as a press now.
                        SetKeys();
                        ScreenManager.s_SM_screenManager.SetCurrentScreen(s_SC_title);
                        ResetSharedState();
                        p_test(ScreenManager.s_SM_screenManager);
                    }
                    catch (Exception e)
                    {
                        // The error is kept here and rethrown on the test thread.
                        // ExceptionDispatchInfo keeps its original stack trace.
                        t_error = e;
                    }
                    finally
                    {
                        // This runs in finally so that keys are released even when the test fails.
                        SetKeys();
                        t_done.Set();
                    }
                });
                t_done.Wait();
            }
            if (t_error != null)
                ExceptionDispatchInfo.Capture(t_error).Throw();
        }

        /// <summary>
        /// The one game is shared by all tests: what an earlier test left of the menu (its panel and selection)
        /// is put back as a new player finds it, so that no test depends on the order they run in.
        /// </summary>
        private static void ResetSharedState()
        {
            // The main menu is taken as the first screen in the title screen's forward list. The
            // cast throws if that list ever holds something else there.
            VellavexMainMenuScreen t_menu = (VellavexMainMenuScreen)Get<List<Screen>>(s_SC_title, "m_LSc_forward")[0];
            t_menu.m_PS_pausedState = VellavexMainMenuScreen.PausedState.NotDecided;
            Set(t_menu, "m_b_paused", false);
            List<ButtonHeartblood> t_options = Get<List<ButtonHeartblood>>(t_menu, "m_LB_options");
            // Exactly one button is selected, the one at index 0, matching m_i_selectedOption.
            for (int i = 0; i < t_options.Count; i++)
                t_options[i].IsSelected = i == 0;
            Set(t_menu, "m_i_selectedOption", 0);
        }

        public static void SetKeys(params Keys[] p_keys)
        {
            s_setKeys.Invoke(null, new object[] { new List<Keys>(p_keys) });
        }

        /// <summary>One frame of p_milliseconds with these keys held, as Game.Tick runs it: the framework's dispatcher
        /// (which hands finished sound instances back to their pool), input, update, audio and draw.</summary>
        public static void Frame(ScreenManager p_manager, double p_milliseconds = 16, params Keys[] p_keys)
        {
            // Keys are set before Update so the screens see them in this same frame.
            SetKeys(p_keys);
            TimeSpan t_elapsed = TimeSpan.FromMilliseconds(p_milliseconds);
            s_total += t_elapsed;
            FrameworkDispatcher.Update();
            p_manager.Update(new GameTime(s_total, t_elapsed));
            Game1.engine.Update();
            p_manager.Draw();
        }

        /// <summary>Presses and releases a key: one frame down, one frame up.</summary>
        public static void Press(ScreenManager p_manager, Keys p_key)
        {
            // Two 16 ms frames: the key is down in the first and up in the second, so both the
            // down edge and the up edge occur.
            Frame(p_manager, 16, p_key);
            Frame(p_manager, 16);
        }

        /// <summary>Title screen past its logos, Enter: nobody is signed in, so it hands over to the main menu.</summary>
        public static VellavexMainMenuScreen TitleToMenu(ScreenManager p_manager)
        {
            // Three frames of 6000 ms each, 18 s of game time in all.
            Frame(p_manager, 6000);
            Frame(p_manager, 6000);
            Frame(p_manager, 6000);
            Press(p_manager, Keys.Enter);
            // Fails the test if the menu has not taken over within 10 frames of the Enter press.
            Assert.True(FramesUntil(p_manager, () => p_manager.CurrentScreen is VellavexMainMenuScreen, 10));
            return (VellavexMainMenuScreen)p_manager.CurrentScreen;
        }

        /// <summary>A field of the object or of its base types, private ones included, for state that nothing else shows.</summary>
        public static FieldInfo Field(object p_object, string p_name)
        {
            // GetField with NonPublic does not return private fields declared on a base class, so
            // each base type is searched in turn.
            for (Type t_type = p_object.GetType(); t_type != null; t_type = t_type.BaseType)
            {
                FieldInfo t_field = t_type.GetField(p_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (t_field != null)
                    return t_field;
            }
            // A renamed or removed field fails loudly here instead of reading a default.
            throw new MissingFieldException(p_name);
        }

        public static T Get<T>(object p_object, string p_name)
        {
            return (T)Field(p_object, p_name).GetValue(p_object);
        }

        public static void Set(object p_object, string p_name, object p_value)
        {
            Field(p_object, p_name).SetValue(p_object, p_value);
        }

        /// <summary>Runs frames until the condition holds or p_maxFrames frames have passed.</summary>
        public static bool FramesUntil(ScreenManager p_manager, Func<bool> p_condition, int p_maxFrames = 2000, double p_milliseconds = 16)
        {
            // The condition is checked before each frame, so one that already holds costs no
            // frame. With p_maxFrames = 10 there are at most 10 frames and 11 checks.
            for (int i = 0; i < p_maxFrames; i++)
            {
                if (p_condition())
                    return true;
                Frame(p_manager, p_milliseconds);
            }
            return p_condition();
        }
    }
}
