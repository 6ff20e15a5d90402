/*
 * Keeps the current match rules in static fields. SetWinningCondition picks the win test, the
 * starting lives and whether score earns extra lives, and IsGameWon applies them to a game screen.
 * Story is won when the boss is defeated and LastFishSwimming when one player remains. PointLimit
 * is won when a player's total exceeds the limit, and Time when the game time reaches it. Endless
 * and Survival are never won through this check. SetWinningCondition must run before IsGameWon,
 * whose delegate field is null until then.
 */
using Heartblood.Source.Audio;
using Vellavex.Source.Screens;

namespace Vellavex.Source
{
    class WinningCondition
    {
        public enum Condition
        {
            Story = 0,
            Endless = 1,
            Survival = 2,
            LastFishSwimming = 3,
            PointLimit = 4,
            Time = 5,
        }

        private delegate bool WinningFunction(GameScreen02 p_game);
        private static WinningFunction s_D_winningFunction;
        /// <summary>
        /// Read elsewhere as each player's starting lives. PointLimit and Time set it to
        /// int.MaxValue.
        /// </summary>
        public static int s_i_initialLives;

        private static bool s_b_addLives;
        private static int s_i_pointLimit;
        private static int s_i_timeLimit;

        private static int s_i_value;

        private static Condition s_C_winningCondition;

        /// <summary>
        /// p_value sets the lives for LastFishSwimming, the score limit for PointLimit and the time
        /// limit for Time; other modes only store it. A condition with no case keeps the previous
        /// delegate and limits but still stores the new condition and value.
        /// </summary>
        public static void SetWinningCondition(Condition p_condition, int p_value)
        {
            s_i_value = p_value;
            s_C_winningCondition = p_condition;

            switch (p_condition)
            {
                case Condition.Story:
                    s_D_winningFunction = new WinningFunction(Story);
                    s_b_addLives = true;
                    s_i_initialLives = 5;
                    s_i_pointLimit = 0;
                    s_i_timeLimit = 0;
                    break;

                case Condition.Endless:
                    s_D_winningFunction = new WinningFunction(Endless);
                    s_b_addLives = true;
                    s_i_initialLives = 5;
                    s_i_pointLimit = 0;
                    s_i_timeLimit = 0;
                    break;

                case Condition.Survival:
                    // Survival shares Endless's test; it differs only by having one life and no
                    // bonus lives.
                    s_D_winningFunction = new WinningFunction(Endless);
                    s_b_addLives = false;
                    s_i_initialLives = 1;
                    s_i_pointLimit = 0;
                    s_i_timeLimit = 0;
                    break;

                case Condition.LastFishSwimming:
                    s_D_winningFunction = new WinningFunction(LastFishSwimming);
                    s_b_addLives = false;
                    s_i_initialLives = p_value;
                    s_i_pointLimit = 0;
                    s_i_timeLimit = 0;
                    break;

                case Condition.PointLimit:
                    s_D_winningFunction = new WinningFunction(PointLimit);
                    s_b_addLives = false;
                    s_i_initialLives = int.MaxValue;
                    s_i_pointLimit = p_value;
                    s_i_timeLimit = 0;
                    break;

                case Condition.Time:
                    s_D_winningFunction = new WinningFunction(Time);
                    s_b_addLives = false;
                    s_i_initialLives = int.MaxValue;
                    s_i_pointLimit = 0;
                    s_i_timeLimit = p_value;
                    break;

                default:
                    break;
            }
        }

        public static Condition GetWinningCondition()
        {
            return s_C_winningCondition;
        }

        public static int GetValue()
        {
            return s_i_value;
        }

        public static bool IsGameWon(GameScreen02 p_game)
        {
            // Bonus lives are granted before the win test, and only in Story and Endless.
            if (s_b_addLives) AddLives(p_game);
            return s_D_winningFunction(p_game);
        }

        private static bool Story(GameScreen02 p_game)
        {
            return p_game.Endgegner.IsDefeated;
        }

        private static bool Endless(GameScreen02 p_game)
        {
            return false;
        }

        private static bool LastFishSwimming(GameScreen02 p_game)
        {
            int fishCount = 0;
            int lastPlayer = -1;

            for (int i = 0; i < p_game.Players.Count; i++)
            {
                if (!p_game.Players[i].IsGameOver())
                {
                    lastPlayer = i;
                    fishCount++;
                    // Stops at the second living player, because the round goes on.
                    if (fishCount == 2) return false;
                }
            }
            if (fishCount == 1)
            {
                // The sole survivor's HighscoreDataTime grows by 10%, so 200 becomes 220, on each
                // call that reports the win.
                p_game.Players[lastPlayer].HighscoreDataTime = p_game.Players[lastPlayer].HighscoreDataTime + p_game.Players[lastPlayer].HighscoreDataTime * 0.10f;
                return true;
            }
            // A round with no survivors is not won.
            return false;
        }

        private static bool Time(GameScreen02 p_game)
        {
            // Compared in the units of TotalGameTime; the time limit counts as reached at
            // equality.
            return p_game.TotalGameTime >= s_i_timeLimit;
        }

        private static void AddLives(GameScreen02 p_game)
        {
            for (int i = 0; i < p_game.Players.Count; i++)
            {
                // Adds at most one life per player per call. With 25000 points and 1 bonus life so
                // far, 25000 / 10000 exceeds 1, so a life is added.
                if (p_game.Players[i].TemporaryPoints / 10000 > p_game.Players[i].AddedBonusLives)
                {
                    p_game.Players[i].AddLive();
                }
            }
        }

        private static bool PointLimit(GameScreen02 p_game)
        {
            for (int i = 0; i < p_game.Players.Count; i++)
            {
                // Players are checked in list order, and the first whose Score plus
                // TemporaryPoints × Combo exceeds the limit wins. For example, 1000 + 500 × 3 =
                // 2500 beats a 2000 limit.
                if (p_game.Players[i].TemporaryPoints * p_game.Players[i].Combo +
                    p_game.Players[i].Score > s_i_pointLimit)
                {
                    p_game.Players[i].BreakCombo();
                    return true;
                }
            }
            return false;
        }
    }
}
