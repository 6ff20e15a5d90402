/*
 * Waits on a title screen for a released Start or A on any of the four pads, or a released Enter,
 * notes which pad it was, and then calls EndLogoScreen. By default, EndLogoScreen makes the first
 * forward screen current. Initialize must run before the first Update, because it records the
 * previous-frame states against which releases are judged; ScreenManager.SetCurrentScreen does
 * this when the screen is made current.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Heartblood.Source.Menu
{
    /// <summary>
    /// A title screen that waits for Start or A on any pad, or Enter on the keyboard, then goes on to its first forward screen.
    /// </summary>
    public abstract class LogoScreen : Screen
    {
        #region Fields

        /// <summary>
        /// One entry per pad, matched to PlayerIndex One to Four by casting the array index.
        /// </summary>
        private GamePadState[] m_GPS_oldGamePads = new GamePadState[4];
        private KeyboardState m_KS_oldKeyboard;
        private PlayerIndex m_PI_pressed;

        #endregion

        #region Methods

        protected LogoScreen(ScreenManager p_screenManager)
            : base(p_screenManager)
        {
        }

        public override void Initialize()
        {
            for (int i = 0; i < m_GPS_oldGamePads.Length; i++)
            {
                // Snapshots the pads as the screen appears, so releases are judged against them
                // and not against states left from an earlier visit.
                m_GPS_oldGamePads[i] = GamePad.GetState((PlayerIndex)i);
            }
            m_KS_oldKeyboard = Keyboard.GetState();
        }

        public override void Update(GameTime p_gameTime)
        {
            bool t_b_pressed = false;
            for (int i = 0; i < m_GPS_oldGamePads.Length; i++)
            {
                GamePadState t_gamePad = GamePad.GetState((PlayerIndex)i);
                // The first pad in index order that releases wins. The loop still runs on so that
                // every pad's old state is updated for the next frame.
                if (!t_b_pressed && (Util.ButtonFlagUp(Buttons.Start, t_gamePad, m_GPS_oldGamePads[i]) || Util.ButtonFlagUp(Buttons.A, t_gamePad, m_GPS_oldGamePads[i])))
                {
                    t_b_pressed = true;
                    m_PI_pressed = (PlayerIndex)i;
                }
                m_GPS_oldGamePads[i] = t_gamePad;
            }

            KeyboardState t_keyboard = Keyboard.GetState();
            // The keyboard counts only when no pad fired this frame, and it is treated as player
            // one.
            if (!t_b_pressed && Util.KeyFlagUp(Keys.Enter, t_keyboard, m_KS_oldKeyboard))
            {
                t_b_pressed = true;
                m_PI_pressed = PlayerIndex.One;
            }
            m_KS_oldKeyboard = t_keyboard;

            if (t_b_pressed)
            {
                EndLogoScreen();
            }
        }

        /// <summary>
        /// Needs at least one forward screen; with an empty list, the indexer throws.
        /// </summary>
        protected virtual void EndLogoScreen()
        {
            m_SM_ScreenManager.SetCurrentScreen(m_LSc_forward[0]);
        }

        /// <summary>Puts the pad that pressed first in the ScreenManager's player indices, the others after it in order.</summary>
        protected void SubmitPlayerIndices()
        {
            PlayerIndex[] t_indices = m_SM_ScreenManager.PlayerIndices;
            t_indices[0] = m_PI_pressed;
            int t_next = 1;
            // With pad Three pressed, the array becomes Three, One, Two, Four. This writes
            // straight into the manager's PlayerIndices array.
            for (int i = 0; i < t_indices.Length; i++)
            {
                if ((PlayerIndex)i != m_PI_pressed)
                {
                    t_indices[t_next++] = (PlayerIndex)i;
                }
            }
        }

        #endregion
    }
}
