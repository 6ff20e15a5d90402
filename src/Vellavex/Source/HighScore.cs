/*
 * Holds one high-score entry's name, score, combo, height and time as public fields.
 */
namespace Vellavex.Source
{
    public struct HighScoreData
    {
        public string name;
        public int score;
        public int combo,height;
        public double time;
    }
}
