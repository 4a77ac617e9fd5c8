/*
 * Runs ServerSim and ClientSim with fixed steps to check snapshot timing, delivery after a lag,
 * and how the client interpolates, extrapolates and drops snapshots. The tick helper advances both
 * by the same elapsed time, then hands due snapshots from the server's list to the client's
 * addSnapshot.
 */
using System;
using Xunit;

namespace InterpolationTest
{
    // Compiled into the tests of both programs.
    public class JobTests
    {
        // As InterpolationForm.update_Tick joins them.
        private static void tick(ServerSim serverSim, ClientSim clientSim, double elapsed)
        {
            serverSim.update(elapsed);
            clientSim.update(elapsed);
            // Delivery stops at the first snapshot whose timer is still positive, so snapshots
            // arrive in the order made even if a later one's timer ran out first.
            while (serverSim.snapshots.Count > 0 && serverSim.snapshots[0].m_latencyTimer <= 0)
            {
                Snapshot s = serverSim.snapshots[0];
                serverSim.snapshots.RemoveAt(0);
                clientSim.addSnapshot(s.m_time, s.m_pos, s.m_vel);
            }
        }

        [Fact]
        public void ServerMovesInStepsAndSnapshotsReachTheClientAfterTheirLag()
        {
            double step = Settings.physicsStepServer;
            ServerSim serverSim = new ServerSim();
            Vector2D start = serverSim.serverPos2;
            int lastMade = 0;
            for (int i = 1; i <= 100; i++)
            {
                int count = serverSim.snapshots.Count;
                serverSim.update(step);
                if (serverSim.snapshots.Count > count)
                {
                    // After the first, a new snapshot comes every snapStep / step updates.
                    Assert.True(count == 0 || i - lastMade == (int)Math.Round(Settings.snapStep / step));
                    lastMade = i;
                    Snapshot s = serverSim.snapshots[count];
                    Assert.Equal(count * Settings.snapStep, s.m_time, 9);
                    Assert.Equal(serverSim.serverPos2, s.m_pos);
                    // The bounds allow the lag scaled by 0.95 to 1.0526 (about 1 / 0.95), less the
                    // one step already counted down, with 1e-9 of rounding slack.
                    Assert.InRange(s.m_latencyTimer, Settings.lag * 0.95 - step - 1e-9, Settings.lag * 1.0526 - step + 1e-9);
                }
            }
            Assert.Equal(start.Y + Settings.defaultVelocity.Y, serverSim.serverPos2.Y, 9);
            // Nothing removes snapshots in this loop, so the first one's timer has run down and is
            // held at zero rather than going negative.
            Assert.Equal(0, serverSim.snapshots[0].m_latencyTimer);

            serverSim = new ServerSim();
            ClientSim clientSim = new ClientSim();
            for (int i = 0; i < 100; i++)
            {
                tick(serverSim, clientSim, step);
            }
            Assert.InRange(clientSim.snapshots.Count, 8, 10);
            for (int i = 0; i < clientSim.snapshots.Count; i++)
            {
                Assert.Equal(i * Settings.snapStep, clientSim.snapshots[i].m_time, 9);
            }
            // tick drains every due snapshot each step, so only ones still in flight stay on the
            // server.
            Assert.All(serverSim.snapshots, s => Assert.True(s.m_latencyTimer > 0));
        }

        [Fact]
        public void InterpolatesBetweenTheSnapshotsAroundRenderTime()
        {
            ClientSim clientSim = new ClientSim();
            clientSim.smoothTimerState = false;
            clientSim.addSnapshot(0, new Vector2D(0, 0), new Vector2D(0, 1));
            clientSim.addSnapshot(Settings.snapStep, new Vector2D(0, 1), new Vector2D(0, 1));

            clientSim.update(Settings.timeOffset + Settings.snapStep / 4);

            Assert.False(clientSim.isExtrapolating);
            Assert.Equal(0, clientSim.localPos2.X, 9);
            // renderTime ends at timeOffset + snapStep / 4, and the point sits a quarter of the
            // way from the snapshot at 0 (Y 0) to the one at snapStep (Y 1).
            Assert.Equal(0.25, clientSim.localPos2.Y, 9);
        }

        [Fact]
        public void ExtrapolatesPastTheLastSnapshotByItsVelocity()
        {
            ClientSim clientSim = new ClientSim();
            clientSim.smoothTimerState = false;
            clientSim.addSnapshot(0, new Vector2D(0, 0), new Vector2D(0, 1));
            clientSim.addSnapshot(Settings.snapStep, new Vector2D(0, 1), new Vector2D(2, 0));

            clientSim.update(Settings.timeOffset + Settings.snapStep + 0.5);

            Assert.True(clientSim.isExtrapolating);
            Assert.Equal(1, clientSim.localPos2.X, 9);
            // Half a second past the last snapshot at (0, 1) with velocity (2, 0) gives (0, 1) +
            // (2, 0) × 0.5 = (1, 1).
            Assert.Equal(1, clientSim.localPos2.Y, 9);
        }

        [Fact]
        public void DropsSnapshotsOlderThanStoreTimeBehindRenderTime()
        {
            ClientSim clientSim = new ClientSim();
            clientSim.smoothTimerState = false;
            clientSim.addSnapshot(0, new Vector2D(0, 0), new Vector2D(0, 0));
            clientSim.addSnapshot(0.5, new Vector2D(0, 0), new Vector2D(0, 0));
            clientSim.addSnapshot(2, new Vector2D(0, 0), new Vector2D(0, 0));

            clientSim.update(Settings.timeOffset + Settings.snapStoreTime + 0.25);

            // The sample point lands at snapStoreTime + 0.25, so the cutoff is 0.25: the snapshot
            // at 0 goes while 0.5 and the later 2 stay.
            Assert.Equal(new[] { 0.5, 2 }, clientSim.snapshots.ConvertAll(s => s.m_time));
        }
    }
}
