// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in and marketplace), which
// MonoGame does not have. Nobody is signed in, the guide never shows, the marketplace sells nothing and the
// game is a trial: only a test's own call (Guide.SimulateTrialMode, SignedInGamerCollection.SignIn) changes that.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        #region Properties

        /// <summary>Set by tests only; the game never sets it.</summary>
        internal static bool SimulateTrialMode = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        #endregion

        #region Methods

        /// <summary>There is no sign-in service: nobody signs in.</summary>
        public static void ShowSignIn(int p_paneCount, bool p_onlineOnly)
        {
        }

        /// <summary>There is no marketplace: nothing is bought.</summary>
        public static void ShowMarketplace(PlayerIndex p_playerIndex)
        {
        }

        #endregion
    }

    public abstract class Gamer
    {
        #region Fields

        private static SignedInGamerCollection s_SGC_signedInGamers = new SignedInGamerCollection();
        private string m_s_gamertag;

        #endregion

        #region Properties

        public static SignedInGamerCollection SignedInGamers
        {
            get { return s_SGC_signedInGamers; }
        }

        public string Gamertag
        {
            get { return m_s_gamertag; }
        }

        #endregion

        protected Gamer(string p_gamertag)
        {
            m_s_gamertag = p_gamertag;
        }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string p_gamertag)
            : base(p_gamertag)
        {
        }
    }

    public class SignedInGamerCollection
    {
        #region Fields

        private Dictionary<PlayerIndex, SignedInGamer> m_D_gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        #endregion

        #region Properties

        /// <summary>The gamer signed in on that pad, or null.</summary>
        public SignedInGamer this[PlayerIndex p_playerIndex]
        {
            get
            {
                SignedInGamer t_gamer;
                return m_D_gamers.TryGetValue(p_playerIndex, out t_gamer) ? t_gamer : null;
            }
        }

        public int Count
        {
            get { return m_D_gamers.Count; }
        }

        #endregion

        #region Methods

        /// <summary>For tests only: signs a gamer in on a pad (null signs it out).</summary>
        internal void SignIn(PlayerIndex p_playerIndex, string p_gamertag)
        {
            if (p_gamertag == null)
                m_D_gamers.Remove(p_playerIndex);
            else
                m_D_gamers[p_playerIndex] = new SignedInGamer(p_gamertag);
        }

        #endregion
    }
}
