/*
 * Rebuilds a remote object's motion from delayed server snapshots. addSnapshot stores each arrival
 * and re-estimates a target render time from recent snapshot ages. update advances the clocks,
 * eases renderTime toward that target and drops old snapshots. It then interpolates between the
 * pair that brackets renderTime, or extrapolates from the newest snapshot when no pair does.
 * localPos1/localVel1 is a local dead-reckoned copy that snapshots never touch, and
 * localPos2/localVel2 is the rebuilt result. The swex stopwatch runs while extrapolating and makes
 * setTargetTime accept a new target more readily.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace InterpolationTest
{
    public class ClientSim
    {
        /// <summary>
        /// Read by the form to draw the rebuilt marker filled while extrapolating.
        /// </summary>
        public bool isExtrapolating = false;

        public double renderTime = 0;
        public double clientTime = 0;
        public bool firstSnapshot = true;
        public bool smoothTimerState = true;
        public Vector2D localPos1 = new Vector2D(0, 0);
        public Vector2D localVel1 = Settings.defaultVelocity;
        public Vector2D localPos2 = new Vector2D(0, 0);
        public Vector2D localVel2 = Settings.defaultVelocity;
        public List<Snapshot> snapshots = new List<Snapshot>();
        /// <summary>
        /// Ring buffer of snapshot ages, indexed by measuredLatencyIndex. It starts as all zeros,
        /// so early averages come out low until it fills.
        /// </summary>
        public double[] measuredLatency = new double[Settings.latencySampleAmmount];
        public int measuredLatencyIndex;
        public double targetTime;
        public DateTime targetSetTime;

        private Stopwatch swex = new Stopwatch();
        private Stopwatch swup = new Stopwatch();

        /// <summary>
        /// Linear scan for the first adjacent pair with a.m_time &lt;= t &lt;= b.m_time. It returns
        /// -1 when there are fewer than two snapshots or t lies outside their span. The list
        /// arrives in ascending stamp order, which this scan relies on.
        /// </summary>
        private int findSnapshot(double t)
        {
            for (int i = 0; i < snapshots.Count - 1; i++)
            {
                Snapshot a = snapshots[i];
                Snapshot b = snapshots[i + 1];
                if (t >= a.m_time && t <= b.m_time)
                {
                    return i;
                }
            }

            return -1;
        }

        public void addSnapshot(double snapTime, Vector2D pos, Vector2D vel)
        {
            // The first snapshot anchors renderTime and targetTime just behind its stamp (0.01 s
            // with the defaults) and seeds the rebuilt position, so the clocks do not start from
            // zero.
            if (firstSnapshot)
            {
                firstSnapshot = false;
                renderTime = snapTime - Settings.timeOffset;
                targetTime = renderTime;
                localPos2 = pos;
                localVel2 = vel;
            }


            Snapshot s = new Snapshot();
            s.m_time = snapTime;
            s.m_pos = pos;
            s.m_vel = vel;

            snapshots.Add(s);
            setTargetTime(snapTime);
        }

        private void setTargetTime(double snapTime)
        {

            // A sample is the local clock minus the server stamp, i.e. how old the snapshot is by
            // local time.
            measuredLatency[measuredLatencyIndex] = clientTime - snapTime;
            if (measuredLatencyIndex == Settings.latencySampleAmmount - 1)
            {

                measuredLatencyIndex = 0;
            }
            else
            {
                measuredLatencyIndex++;
            }

            //Calculams medias (y sus desviaciones)
            double maxMeasuredLatency = 0;
            double minMeasuredLatency = double.MaxValue;
            double totalMeasuredLatency = 0;
            for (int i = 0; i < Settings.latencySampleAmmount; i++)
            {
                maxMeasuredLatency = Math.Max(maxMeasuredLatency, measuredLatency[i]);
                minMeasuredLatency = Math.Min(minMeasuredLatency, measuredLatency[i]);
                totalMeasuredLatency += measuredLatency[i];
            }

            double averageMeasuredLatency = totalMeasuredLatency / Settings.latencySampleAmmount;
            double deltaMeasuredLatency = Math.Abs(maxMeasuredLatency - minMeasuredLatency);
            // Example: clientTime 5.0 with a mean of 0.10, a max of 0.11 and a min of 0.09 gives
            // 5.0 - 0.10 - 0.01 - 0.01 = 4.88. This keeps rendering behind the newest sample by
            // its typical age plus half the jitter.
            double newTargetTime = clientTime - averageMeasuredLatency - (deltaMeasuredLatency / 2) - Settings.timeOffset;
            double newTargetDelta = Math.Abs(renderTime - newTargetTime);
            // The target moves only after extrapolation has run for at least 1 ms, or when it is
            // more than 0.01 s from renderTime, so small jitter does not keep shifting it.
            if (swex.Elapsed.TotalSeconds >= Settings.reactExtrapoTime || newTargetDelta > Settings.reactDifference)
            {
                targetTime = newTargetTime;
                System.Diagnostics.Debug.WriteLine("setTargetTime: SET at clientTIme: " + clientTime);
            }
        }

        /// <summary>
        /// Frame-rate independent blend where f is the share of the gap left after one time unit.
        /// For example, f 0.5 and dt 2 give ff 0.75.
        /// </summary>
        public double lerpDT(double a, double b, double f, double dt)
        {
            double ff = 1 - Math.Pow(f, dt);
            return a * (1 - ff) + b * ff;
        }

        /// <summary>
        /// maxDelta is a rate per second, so maxDelta 0.1 and dt 0.02 move at most 0.002, snapping
        /// exactly onto target when within that.
        /// </summary>
        public double moveTowardsDT(double current, double target, double maxDelta, double dt)
        {
            maxDelta *= dt;

            if (Math.Abs(target - current) <= maxDelta)
            {
                return target;
            }

            return current + Math.Sign(target - current) * maxDelta;
        }

        public void update(double elapsed)
        {
            // All three clocks advance together, so the smoothing below only corrects the gap
            // between renderTime and targetTime.
            clientTime += elapsed;
            renderTime += elapsed;
            targetTime += elapsed;

            localPos1 += localVel1 * elapsed;
            localPos2 += localVel2 * elapsed;

            //Update renderTime
            if (smoothTimerState)
            {
                // renderTime closes the gap at 0.1 s per second, so a 0.05 s correction spreads
                // over about half a second instead of jumping.
                renderTime = moveTowardsDT(renderTime, targetTime, Settings.smoothTimerSpeed, elapsed);
            }

            while (snapshots.Count > 0)
            {
                Snapshot s = snapshots[0];
                // Drops snapshots more than snapStoreTime older than renderTime and stops at the
                // first newer one, since the list is in time order.
                if (s.m_time < renderTime - Settings.snapStoreTime)
                {
                    snapshots.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }

            //Find your snapshot
            int snapshotIndex = findSnapshot(renderTime);
            if (snapshotIndex == -1)
            {
                isExtrapolating = true;
                // Start on a running stopwatch keeps counting, so swex measures the whole
                // extrapolation stretch. Reset below zeroes it once interpolation resumes.
                swex.Start();
                //Extrapolating
                if (snapshots.Count > 0)
                {
                    Snapshot s = snapshots[snapshots.Count - 1];
                    double deltaTime = renderTime - s.m_time;
                    // Dead reckoning from the newest snapshot's position and velocity. localVel2
                    // keeps its previous value.
                    localPos2 = s.m_pos + s.m_vel * deltaTime;
                }
            }
            else
            {
                isExtrapolating = false;
                swex.Reset();
                //Intepolating
                Snapshot a = snapshots[snapshotIndex];
                Snapshot b = snapshots[snapshotIndex + 1];
                double deltaTime = renderTime - a.m_time;
                // The fraction assumes stamps are snapStep apart: renderTime 0.13 between stamps
                // 0.1 and 0.2 gives 0.03 / 0.1 = 0.3. The clamp keeps it within [0,1].
                double ff = deltaTime / Settings.snapStep;
                ff = Math.Max(ff, 0);
                ff = Math.Min(ff, 1);
                localPos2 = a.m_pos + (b.m_pos - a.m_pos) * ff;
                localVel2 = a.m_vel + (b.m_vel - a.m_vel) * ff;
            }
        }
    }
}
