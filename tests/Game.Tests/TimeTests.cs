/*
 * Checks that the time controls drive the game clock of the shared running level: normal speed,
 * pause, a faster multiplier and a capping constraint are tried in turn. Each step measures the
 * clock across 60 frames, and the test ends back at normal speed with no constraint so later tests
 * start from there.
 */
using System;
using Game.Context;
using Game.Time;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class TimeTests
    {
        private readonly GameFixture game;

        public TimeTests(GameFixture game)
        {
            this.game = game;
        }

        // The time buttons: normal speed runs the clock with the frames, pause holds it, a faster speed runs it
        // that many times faster, and a speed constraint caps it.
        [Fact]
        public void TimeControlDrivesTheGameClock()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                ITimeController time = Ctx.Deps.GameControllers.TimeController;
                TimeSpan start = time.CurrentTime;
                GameFixture.Frames(60);
                // 60 frames are expected to advance the clock by about one second, checked to one
                // decimal place.
                Assert.Equal(1.0, (time.CurrentTime - start).TotalSeconds, 1);

                time.PauseTime();
                Assert.False(time.IsTimeRunning());
                start = time.CurrentTime;
                GameFixture.Frames(60);
                Assert.Equal(start, time.CurrentTime);

                time.ResumeTime();
                // Time25 is expected to set the multiplier to Time4Multiplier, so 60 frames should
                // advance the clock by that many seconds, checked to whole seconds.
                time.Time25();
                Assert.Equal(TimeController.Time4Multiplier, time.TimeMultiplier);
                start = time.CurrentTime;
                GameFixture.Frames(60);
                Assert.Equal(TimeController.Time4Multiplier, (time.CurrentTime - start).TotalSeconds, 0);

                // A constraint of 1 caps the multiplier at 1 while the faster speed is still
                // selected.
                time.TimeSpeedConstraint = 1;
                Assert.Equal(1f, time.TimeMultiplier);
                time.TimeSpeedConstraint = null;
                time.TimeNormal();
            });
        }
    }
}
