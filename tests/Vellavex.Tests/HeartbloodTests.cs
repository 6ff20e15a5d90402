/*
 * Unit tests for Heartblood parts that run without a game window: Util's key and button edge
 * checks, interpolation, HSL colours and vector rotation, a ButtonHeartblood that logs which of
 * its four draw states it used, and a ParticleSystem that counts the particles it draws. The draw
 * overrides only record, so Draw is called with a null SpriteBatch. Time reaches Update only
 * through the elapsed part of the GameTime that Elapsed builds.
 */
using System;
using System.Collections.Generic;
using Heartblood.Source;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Vellavex.Tests
{
    public class HeartbloodTests
    {
        private static GameTime Elapsed(double p_milliseconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(p_milliseconds));
        }

        [Fact]
        public void Util_DetectsKeyAndButtonEdges_AndInterpolatesWithExponent()
        {
            KeyboardState t_up = new KeyboardState();
            KeyboardState t_down = new KeyboardState(Keys.Enter);
            // The argument order is key, current state, previous state: a flag is "down" only when
            // the key is down now and was up before, so holding it over both states gives false.
            Assert.True(Util.KeyFlagDown(Keys.Enter, t_down, t_up));
            Assert.False(Util.KeyFlagDown(Keys.Enter, t_down, t_down));
            Assert.True(Util.KeyFlagUp(Keys.Enter, t_up, t_down));
            Assert.False(Util.KeyFlagUp(Keys.Enter, t_up, t_up));

            GamePadState t_padUp = new GamePadState();
            GamePadState t_padA = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A);
            // ButtonFlagUp is true when A is up now and was held in the previous state; the
            // reverse order gives false.
            Assert.True(Util.ButtonFlagUp(Buttons.A, t_padUp, t_padA));
            Assert.False(Util.ButtonFlagUp(Buttons.A, t_padA, t_padUp));

            // The amount is raised to the exponent: 0.5² = 0.25, so 0 + 100·0.25 = 25. An amount
            // of 2 is expected to give the end value 10, where 2³ unclamped would give 50 − 40·8 =
            // −270.
            Assert.Equal(25f, Util.Interpolate(0, 100, 0.5f, 2), 3);
            Assert.Equal(50f, Util.Interpolate(50, 10, 0, 3), 3);
            Assert.Equal(10f, Util.Interpolate(50, 10, 2, 3), 3);

            Assert.Equal(new Color(255, 0, 0), Util.CalculateHSLColor(0, 1, 0.5f));
            Assert.Equal(new Color(0, 255, 0), Util.CalculateHSLColor(120, 1, 0.5f));
            // A hue of 600 is expected to wrap to 600 − 360 = 240, which is blue.
            Assert.Equal(new Color(0, 0, 255), Util.CalculateHSLColor(600, 1, 0.5f));
            // Rotating the X unit vector by π/2 is expected to give (0, 1); the comparison to four
            // places allows for float rounding in sine and cosine.
            Vector2 t_rotated = VectorMath.vektorDrehen2D(Vector2.UnitX, MathHelper.PiOver2);
            Assert.Equal(0f, t_rotated.X, 4);
            Assert.Equal(1f, t_rotated.Y, 4);
        }

        private class RecordingButton : ButtonHeartblood
        {
            public readonly List<string> m_L_drawn = new List<string>();

            /// <summary>
            /// The fade durations, in milliseconds, go straight into the base class's protected
            /// fields.
            /// </summary>
            public RecordingButton(double p_fadeIn, double p_fadeOut)
            {
                m_d_durationFadeToSelected = p_fadeIn;
                m_d_durationFadeToUnselected = p_fadeOut;
            }

            protected override void DrawUnselected(SpriteBatch p_spriteBatch, Vector2 p_position) { m_L_drawn.Add("Unselected"); }
            protected override void DrawFadeToSelected(SpriteBatch p_spriteBatch, Vector2 p_position) { m_L_drawn.Add("FadeToSelected"); }
            protected override void DrawSelected(SpriteBatch p_spriteBatch, Vector2 p_position) { m_L_drawn.Add("Selected"); }
            protected override void DrawFadeToUnselected(SpriteBatch p_spriteBatch, Vector2 p_position) { m_L_drawn.Add("FadeToUnselected"); }
        }

        [Fact]
        public void Button_FadesBetweenSelectionStates_OverItsDurations()
        {
            // Fade in takes 100 ms and fade out 50 ms. After 60 ms the fade in is still running;
            // after 120 ms it is Selected. Setting IsSelected to true again does not restart it.
            // The fade out ends after exactly 50 ms, so elapsed time equal to the duration
            // finishes a fade.
            RecordingButton t_button = new RecordingButton(100, 50);
            t_button.Draw(null, Vector2.Zero);
            t_button.IsSelected = true;
            t_button.Draw(null, Vector2.Zero);
            t_button.Update(Elapsed(60));
            t_button.Draw(null, Vector2.Zero);
            t_button.Update(Elapsed(60));
            t_button.Draw(null, Vector2.Zero);
            t_button.IsSelected = true;
            t_button.Draw(null, Vector2.Zero);
            t_button.IsSelected = false;
            t_button.Draw(null, Vector2.Zero);
            t_button.Update(Elapsed(50));
            t_button.Draw(null, Vector2.Zero);
            Assert.Equal(new[] { "Unselected", "FadeToSelected", "FadeToSelected", "Selected", "Selected", "FadeToUnselected", "Unselected" }, t_button.m_L_drawn);

            // With zero durations, selecting draws Selected at once, with no fade frame.
            RecordingButton t_instant = new RecordingButton(0, 0);
            t_instant.IsSelected = true;
            t_instant.Draw(null, Vector2.Zero);
            Assert.Equal(new[] { "Selected" }, t_instant.m_L_drawn);
        }

        private class CountingParticleSystem : ParticleSystem
        {
            public readonly List<Particle> m_L_drawn = new List<Particle>();

            /// <summary>
            /// Fixed speed 10, lifetime 1 second and scale 1, with a pool of 3, so positions and
            /// ages can be predicted exactly.
            /// </summary>
            protected override void InitializeConstants()
            {
                minInitialSpeed = maxInitialSpeed = 10;
                minLifetime = maxLifetime = 1;
                minScale = maxScale = 1;
                maxNumParticles = 3;
            }

            protected override Vector2 PickRandomDirection()
            {
                return Vector2.UnitX;
            }

            protected override void DrawParticle(SpriteBatch p_spriteBatch, Particle p_particle)
            {
                m_L_drawn.Add(p_particle);
            }

            /// <summary>
            /// Counts the particles a Draw call reaches, which the test treats as the number still
            /// alive.
            /// </summary>
            public int Alive()
            {
                m_L_drawn.Clear();
                Draw(null);
                return m_L_drawn.Count;
            }
        }

        [Fact]
        public void ParticleSystem_SpawnsUpToPoolSize_MovesAgesAndRetires()
        {
            CountingParticleSystem t_system = new CountingParticleSystem();
            t_system.Initialize();
            // Five particles are asked for, but the pool of 3 is expected to cap them at 3.
            t_system.AddParticles(new Vector2(5, 5), 5);
            Assert.Equal(3, t_system.Alive());

            // After 500 ms, moving +X at speed 10: 5 + 10·0.5 = 10, so (10, 5), aged 0.5 seconds.
            t_system.Update(Elapsed(500));
            Assert.Equal(3, t_system.Alive());
            Assert.Equal(new Vector2(10, 5), t_system.m_L_drawn[0].Position);
            Assert.Equal(0.5f, t_system.m_L_drawn[0].TimeSinceStart, 3);

            // A further 600 ms brings them to 1.1 seconds, past the 1-second lifetime, so all are
            // retired.
            t_system.Update(Elapsed(600));
            Assert.Equal(0, t_system.Alive());

            // The pool is raised after Initialize; ten are asked for and five are expected, the
            // last one new at age 0.
            t_system.maxNumParticles = 5;
            t_system.AddParticles(Vector2.Zero, 10);
            Assert.Equal(5, t_system.Alive());
            Assert.Equal(0f, t_system.m_L_drawn[4].TimeSinceStart);
        }
    }
}
