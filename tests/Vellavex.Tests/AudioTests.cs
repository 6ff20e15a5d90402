/*
 * Runs inside a game started by GameHarness and checks that Game1.PlaySound starts named cues,
 * that pausing the FX category pauses only the cues in it, and that stopping ends both cues.
 */
using Heartblood.Source.Audio;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Vellavex.Tests
{
    public class AudioTests
    {
        [Fact]
        public void PlaySound_PlaysTheCue_FxCategoryPausesIt_AndStopEndsIt()
        {
            GameHarness.Run(p_manager =>
            {
                SoundContainer t_trick = Game1.PlaySound("Trick");
                SoundContainer t_loop = Game1.PlaySound("GameplayLoop");
                Assert.True(t_trick.IsPlaying());
                Assert.True(t_loop.IsPlaying());

                // In the XactBuild cue table, Trick is in the FX category and GameplayLoop is in
                // the Game category, so only Trick should report paused.
                AudioCategory t_fx = Game1.engine.GetCategory("FX");
                t_fx.Pause();
                Game1.engine.Update();
                Assert.True(t_trick.Cue.IsPaused);
                Assert.False(t_loop.Cue.IsPaused);
                t_fx.Resume();
                Assert.False(t_trick.Cue.IsPaused);

                t_loop.Cue.SetVariable("Distance", 720);
                t_trick.Stop(true);
                t_loop.Stop(false);
                Game1.engine.Update();
                Assert.False(t_trick.IsPlaying());
                Assert.False(t_loop.IsPlaying());
            });
        }
    }
}
