/*
 * Runs a button's look as a four-state machine. The IsSelected setter starts a fade and restarts
 * the timer, Update adds each frame's milliseconds and ends the fade once its duration is reached,
 * and Draw hands off to one protected hook per state. The base hooks draw nothing, so a subclass
 * overrides the ones it needs and sets the two fade durations.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Heartblood.Source.Menu
{
    /// <summary>
    /// A menu button: unselected, fading to selected, selected or fading to unselected; the fades last
    /// m_d_durationFadeToSelected / m_d_durationFadeToUnselected milliseconds, and Draw calls the matching Draw method.
    /// </summary>
    public abstract class ButtonHeartblood
    {
        #region Fields

        private enum State
        {
            Unselected,
            FadeToSelected,
            Selected,
            FadeToUnselected
        }

        protected Vector2 m_v2_offset;
        protected double m_d_durationFadeToSelected;
        protected double m_d_durationFadeToUnselected;

        private State m_S_state = State.Unselected;
        private double m_d_currentTime;

        #endregion

        #region Properties

        public bool IsSelected
        {
            set
            {
                // A value that matches the current direction falls through both branches, so the
                // setter may be called every frame without restarting a fade. Selecting while
                // fading out starts the fade-in again from zero rather than from the point
                // reached.
                if (value && (m_S_state == State.Unselected || m_S_state == State.FadeToUnselected))
                {
                    // A duration of zero or less skips the fade and goes straight to the end
                    // state.
                    m_S_state = m_d_durationFadeToSelected > 0 ? State.FadeToSelected : State.Selected;
                    m_d_currentTime = 0;
                }
                else if (!value && (m_S_state == State.Selected || m_S_state == State.FadeToSelected))
                {
                    m_S_state = m_d_durationFadeToUnselected > 0 ? State.FadeToUnselected : State.Unselected;
                    m_d_currentTime = 0;
                }
            }
        }

        #endregion

        #region Methods

        public void Update(GameTime p_gameTime)
        {
            // The timer keeps running in the steady states too; it only matters during a fade, and
            // the setter zeroes it whenever a fade begins.
            m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
            // With a 200 ms fade and 16.67 ms frames, the twelfth Update reaches 200.04 ms and
            // switches to Selected, so the Draw after it already uses DrawSelected.
            if (m_S_state == State.FadeToSelected && m_d_currentTime >= m_d_durationFadeToSelected)
            {
                m_S_state = State.Selected;
            }
            else if (m_S_state == State.FadeToUnselected && m_d_currentTime >= m_d_durationFadeToUnselected)
            {
                m_S_state = State.Unselected;
            }
        }

        public void Draw(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
            switch (m_S_state)
            {
                case State.Unselected:
                    DrawUnselected(p_spriteBatch, p_position);
                    break;
                case State.FadeToSelected:
                    DrawFadeToSelected(p_spriteBatch, p_position);
                    break;
                case State.Selected:
                    DrawSelected(p_spriteBatch, p_position);
                    break;
                case State.FadeToUnselected:
                    DrawFadeToUnselected(p_spriteBatch, p_position);
                    break;
            }
        }

        protected virtual void DrawUnselected(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
        }

        protected virtual void DrawFadeToSelected(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
        }

        protected virtual void DrawSelected(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
        }

        protected virtual void DrawFadeToUnselected(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
        }

        protected virtual void DrawInactive(SpriteBatch p_spriteBatch, Vector2 p_position)
        {
        }

        #endregion
    }
}
