/*
 * Fades the time factor from 1 to 0 with cubic-out easing and checks it is part way after one
 * frame, falls further three frames later, and ends at exactly zero along with the delta time.
 */
using aldetor;
using aldetor.util;
using StandIn;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class TimeTests
    {
        [Fact]
        public void FadeTimeFactorReachesItsTargetOverFrames()
        {
            Engine.Reset();
            TimeManager.Instance.SetTimeFactor(1f);
            TimeManager.Instance.FadeTimeFactor(0f, 0.3f, SplineEasing.CubicOut);

            Engine.Step(1);
            float first = TimeManager.Instance.TimeFactor;
            Assert.InRange(first, 0.01f, 0.99f);
            Engine.Step(3);
            // The upper bound of first minus 0.01 demands a real drop, not merely no rise.
            Assert.InRange(TimeManager.Instance.TimeFactor, 0f, first - 0.01f);

            Engine.Step(10);
            Assert.Equal(0f, TimeManager.Instance.TimeFactor);
            Assert.Equal(0f, TimeManager.DeltaTime);
        }
    }
}
