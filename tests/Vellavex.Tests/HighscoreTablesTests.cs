using Vellavex.Source;
using Xunit;

namespace Vellavex.Tests
{
    public class HighscoreTablesTests
    {
        private static HighScoreData Entry(string p_name, int p_score, double p_time)
        {
            HighScoreData t_data = new HighScoreData();
            t_data.name = p_name;
            t_data.score = p_score;
            t_data.time = p_time;
            return t_data;
        }

        [Fact]
        public void Story_InsertsScoreInOrder_AndDropsTheLast()
        {
            // The tables are static, so they are reset to their defaults first; otherwise an
            // earlier test's entries would shift these positions.
            HighscoreTables.Initialize();
            WinningCondition.SetWinningCondition(WinningCondition.Condition.Story, 0);

            // 150000 goes in at index 3 and the rest move down. The table stays at ten entries, so
            // the old last entry drops out.
            Assert.True(HighscoreTables.CheckForHighScores(Entry("New", 150000, 0)));
            HighScoreData[] t_table = HighscoreTables.s_T_tables.m_D_tableStory;
            Assert.Equal(new[] { "Vellavex", "Masu", "Masu", "New", "Masu", "Happy Cloud", "Happy Cloud", "Happy Cloud", "Evil Boss", "Evil Boss" },
                System.Array.ConvertAll(t_table, t => t.name));
            Assert.Equal(150000, t_table[3].score);
            Assert.Equal(10000, t_table[9].score);

            Assert.True(HighscoreTables.CheckForHighScores(Entry("Top", 2000000, 0)));
            Assert.Equal("Top", t_table[0].name);
            Assert.Equal("Vellavex", t_table[1].name);

            // A score below the last entry returns false and leaves the table as it was.
            Assert.False(HighscoreTables.CheckForHighScores(Entry("Low", 100, 0)));
            Assert.Equal("Evil Boss", t_table[9].name);
        }

        [Fact]
        public void PointRush_RanksByTime_OnlyPastItsPoints_AndVersusHasNoTable()
        {
            HighscoreTables.Initialize();
            // A 1000000 point limit uses the Points3 table. An entry counts only if it reaches the
            // points, and a lower time ranks higher.
            WinningCondition.SetWinningCondition(WinningCondition.Condition.PointLimit, 1000000);

            Assert.False(HighscoreTables.CheckForHighScores(Entry("Short", 999999, 1)));
            Assert.True(HighscoreTables.CheckForHighScores(Entry("Fast", 1000000, 50)));
            HighScoreData[] t_table = HighscoreTables.s_T_tables.m_D_tablePoints3;
            Assert.Equal("Vellavex", t_table[0].name);
            Assert.Equal("Fast", t_table[1].name);
            Assert.Equal(50, t_table[1].time);
            Assert.False(HighscoreTables.CheckForHighScores(Entry("Slow", 1000000, 1000)));

            // A 600 time limit uses the Time10 table.
            WinningCondition.SetWinningCondition(WinningCondition.Condition.Time, 600);
            Assert.True(HighscoreTables.CheckForHighScores(Entry("Timed", 20000000, 0)));
            Assert.Equal("Timed", HighscoreTables.s_T_tables.m_D_tableTime10[0].name);

            // This condition has no table, so even the highest score is refused.
            WinningCondition.SetWinningCondition(WinningCondition.Condition.LastFishSwimming, 3);
            Assert.False(HighscoreTables.CheckForHighScores(Entry("Fish", int.MaxValue, 0)));
        }
    }
}
