/*
 * Checks how ClientSim's renderTime advances and eases toward targetTime, and how targetTime is
 * set from clientTime less the largest recent snapshot latency and timeOffset.
 */
using System;
using Xunit;

namespace InterpolationTest
{
    public class ClientSimTests
    {
        [Fact]
        public void RenderTimeLerpsTowardsTargetTimeOnlyWhenSmoothingAndNeverGoesBack()
        {
            ClientSim clientSim = new ClientSim();
            clientSim.targetTime = 0.5;
            clientSim.smoothTimerState = false;
            clientSim.update(0.1);
            Assert.Equal(0.1, clientSim.renderTime, 9);

            clientSim.smoothTimerState = true;
            clientSim.update(0.1);
            // The expected value is 0.2 of plain advance plus a 0.5 gap closed by the share 1 −
            // 0.5^0.1 (about 0.067), so about 0.2335.
            Assert.Equal(0.2 + 0.5 * (1 - Math.Pow(0.5, 0.1)), clientSim.renderTime, 9);

            double renderTime = clientSim.renderTime;
            clientSim.targetTime = renderTime - 100;
            clientSim.update(0.1);
            // A target 100 behind leaves renderTime where it was, neither stepping back nor
            // advancing by the elapsed 0.1.
            Assert.Equal(renderTime, clientSim.renderTime, 9);
        }

        [Fact]
        public void TargetTimeFollowsTheLargestOfTheLastLatencySamples()
        {
            ClientSim clientSim = new ClientSim();
            clientSim.clientTime = 1;
            clientSim.addSnapshot(0.8, new Vector2D(0, 0), new Vector2D(0, 0));
            clientSim.addSnapshot(0.9, new Vector2D(0, 0), new Vector2D(0, 0));
            Assert.Equal(1 - 0.2 - Settings.timeOffset, clientSim.targetTime, 9);

            for (int i = 1; i < Settings.latencySampleAmmount; i++)
            {
                clientSim.addSnapshot(0.95, new Vector2D(0, 0), new Vector2D(0, 0));
            }
            // Of the samples 0.2, 0.1 and latencySampleAmmount − 1 of 0.05, the 0.2 has left the
            // window, while 0.1 is still in it and the largest.
            Assert.Equal(1 - 0.1 - Settings.timeOffset, clientSim.targetTime, 9);
        }
    }
}
