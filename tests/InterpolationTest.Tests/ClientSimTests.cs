/*
 * Checks a ClientSim where renderTime catches up with targetTime at the fixed rate
 * Settings.smoothTimerSpeed and stops on it, and where targetTime takes up new latency samples
 * only in some states; clientTime is held at 1, so each snapshot at 0.9 adds a 0.1 sample.
 */
using System.Threading;
using Xunit;

namespace InterpolationTest
{
    public class ClientSimTests
    {
        [Fact]
        public void RenderTimeMovesTowardsTargetTimeOnlyWhenSmoothing()
        {
            ClientSim clientSim = new ClientSim();
            clientSim.targetTime = 1;
            clientSim.smoothTimerState = false;
            clientSim.update(0.5);
            Assert.Equal(0.5, clientSim.renderTime, 9);

            clientSim.smoothTimerState = true;
            clientSim.update(0.5);
            // 0.5 plus the elapsed 0.5, plus smoothTimerSpeed × 0.5 of catch-up.
            Assert.Equal(1 + Settings.smoothTimerSpeed * 0.5, clientSim.renderTime, 9);

            clientSim.targetTime = clientSim.renderTime + Settings.smoothTimerSpeed * 0.25;
            clientSim.update(0.5);
            // Only a gap of smoothTimerSpeed × 0.25 is left, and renderTime lands exactly on
            // targetTime rather than past it.
            Assert.Equal(clientSim.targetTime, clientSim.renderTime, 9);
        }

        // Each snapshot made at 0.9 reaches the client at clientTime 1: a sample of 0.1 among latencySampleAmmount.
        private static double targetAfter(int samples)
        {
            // The latency term spreads the sum of samples over all latencySampleAmmount slots, so
            // unfilled slots count as zero; with latencySampleAmmount 10, three samples give 0.03.
            return 1 - samples * 0.1 / Settings.latencySampleAmmount - 0.1 / 2 - Settings.timeOffset;
        }

        [Fact]
        public void TargetTimeFollowsLatencyOnlyPastReactDifferenceOrAfterExtrapolating()
        {
            ClientSim clientSim = new ClientSim();
            clientSim.smoothTimerState = false;
            clientSim.clientTime = 1;
            clientSim.addSnapshot(0.9, new Vector2D(0, 0), new Vector2D(0, 0));
            Assert.Equal(targetAfter(1), clientSim.targetTime, 9);

            clientSim.renderTime = targetAfter(1);
            clientSim.addSnapshot(0.9, new Vector2D(0, 0), new Vector2D(0, 0));
            // renderTime already sits on the target, so this second sample leaves targetTime
            // unmoved, though targetAfter(3) below shows it was still counted.
            Assert.Equal(targetAfter(1), clientSim.targetTime, 9);

            clientSim.update(0);
            Assert.True(clientSim.isExtrapolating);
            Thread.Sleep(20);
            clientSim.renderTime = targetAfter(3);
            clientSim.addSnapshot(0.9, new Vector2D(0, 0), new Vector2D(0, 0));
            // Once extrapolating, the next sample moves targetTime again.
            Assert.Equal(targetAfter(3), clientSim.targetTime, 9);

            for (int i = 0; i < Settings.latencySampleAmmount; i++)
            {
                clientSim.addSnapshot(0.9, new Vector2D(0, 0), new Vector2D(0, 0));
            }
            Assert.Equal(1 - 0.1 - Settings.timeOffset, clientSim.targetTime, 9);
        }
    }
}
