/*
 * Wraps one XACT Cue, fixed at construction, so callers can stop it, immediately or as authored,
 * and ask whether it still plays.
 */
using Microsoft.Xna.Framework.Audio;

namespace Heartblood.Source.Audio
{
    /// <summary>A played XACT cue.</summary>
    public class SoundContainer
    {
        #region Fields

        private Cue m_C_cue;

        #endregion

        #region Properties

        public Cue Cue
        {
            get { return m_C_cue; }
        }

        #endregion

        #region Methods

        public SoundContainer(Cue p_cue)
        {
            m_C_cue = p_cue;
        }

        /// <summary>Stops the cue at once (true) or as authored (false).</summary>
        public void Stop(bool p_immediate)
        {
            // AsAuthored lets the cue's own release, as set up in the XACT project, play out
            // instead of cutting the sound off.
            m_C_cue.Stop(p_immediate ? AudioStopOptions.Immediate : AudioStopOptions.AsAuthored);
        }

        public bool IsPlaying()
        {
            return m_C_cue.IsPlaying;
        }

        #endregion
    }
}
