using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Vellavex.Tests
{
    /// <summary>
    /// Runs a test against a real Game1 (window, content, sound) on one thread, which owns the GL context,
    /// and drives its ScreenManager frame by frame with keyboard states.
    /// </summary>
    internal static class GameHarness
    {
        private static readonly BlockingCollection<Action> s_queue = new BlockingCollection<Action>();
        private static readonly MethodInfo s_setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
        private static TimeSpan s_total;
        private static Game1 s_G_game;
        private static Screen s_SC_title;

        static GameHarness()
        {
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
                        if (s_G_game == null)
                        {
                            s_G_game = new Game1();
                            s_G_game.RunOneFrame();
                            s_SC_title = ScreenManager.s_SM_screenManager.CurrentScreen;
                        }
                        SetKeys();
                        ScreenManager.s_SM_screenManager.SetCurrentScreen(s_SC_title);
                        p_test(ScreenManager.s_SM_screenManager);
                    }
                    catch (Exception e)
                    {
                        t_error = e;
                    }
                    finally
                    {
                        SetKeys();
                        t_done.Set();
                    }
                });
                t_done.Wait();
            }
            if (t_error != null)
                ExceptionDispatchInfo.Capture(t_error).Throw();
        }

        public static void SetKeys(params Keys[] p_keys)
        {
            s_setKeys.Invoke(null, new object[] { new List<Keys>(p_keys) });
        }

        /// <summary>One frame of p_milliseconds with these keys held: input, update, audio and draw.</summary>
        public static void Frame(ScreenManager p_manager, double p_milliseconds = 16, params Keys[] p_keys)
        {
            SetKeys(p_keys);
            TimeSpan t_elapsed = TimeSpan.FromMilliseconds(p_milliseconds);
            s_total += t_elapsed;
            p_manager.Update(new GameTime(s_total, t_elapsed));
            Game1.engine.Update();
            p_manager.Draw();
        }

        /// <summary>Presses and releases a key: one frame down, one frame up.</summary>
        public static void Press(ScreenManager p_manager, Keys p_key)
        {
            Frame(p_manager, 16, p_key);
            Frame(p_manager, 16);
        }

        /// <summary>Runs frames until the condition holds or p_maxFrames frames have passed.</summary>
        public static bool FramesUntil(ScreenManager p_manager, Func<bool> p_condition, int p_maxFrames = 2000, double p_milliseconds = 16)
        {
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
