using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace InterpolationTest
{
    /// <summary>
    /// Client side of the demo. It buffers received snapshots and draws the remote body (pos2) at
    /// renderTime. renderTime trails clientTime so that a pair of snapshots usually surrounds it.
    /// </summary>
    public class ClientSim
    {
        public bool isExtrapolating = false;
        public double renderTime = 0;
        public double renderTimeLast = 0;
        public double clientTime = 0;
        public bool firstSnapshot = true;

        public List <Snapshot> snapshots = new List <Snapshot>();


        public int measuredLatencyIndex;
        public double[] measuredLatency = new double[Settings.latencySampleAmmount];
        public double targetTime;
        public DateTime targetSetTime;

        public bool smoothTimerState = true;

        public Vector2D localPos1 = new Vector2D(0, 0);
        public Vector2D localVel1 = Settings.defaultVelocity;

        public Vector2D localPos2 = new Vector2D(0, 0);
        public Vector2D localVel2 = Settings.defaultVelocity;

        /// <summary>
        /// Returns i so that snapshots[i] and [i+1] bracket t. Returns -1 when there are fewer than
        /// two snapshots or t is outside their span. Assumes the list is sorted by time.
        /// </summary>
        private int findSnapshot(double t)
        {
            for (int i = 0; i < snapshots.Count - 1; i++)
            {
                Snapshot s0 = snapshots[i];
                Snapshot s1 = snapshots[i + 1];
                if (t >= s0.m_time && t <= s1.m_time)
                {
                    return i;
                }
            }
            return -1;
        }

        public void addSnapshot(double snapTime, Vector2D pos, Vector2D vel)
        {
            // The first snapshot seeds the clock: renderTime starts one timeOffset behind it and
            // the remote body jumps to it.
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
            // The snapshot is appended, not inserted, so sorted order relies on snapshots arriving
            // in creation order.
            snapshots.Add(s);

            setTargetTime(snapTime);
        }

        private void setTargetTime(double snapTime)
        {
            // Ring buffer of latencySampleAmmount samples (40 with the default settings).
            measuredLatency[measuredLatencyIndex] = clientTime - snapTime;//measure of how old is latest reseived snapshot
            if (measuredLatencyIndex == Settings.latencySampleAmmount - 1)
            {
                measuredLatencyIndex = 0;
            }
            else
            {
                measuredLatencyIndex++;
            }
            // Because max starts at zero, negative samples never push the target past clientTime -
            // timeOffset.
            double max = 0;//our 'max' observed latency
            for (int i = 0; i < Settings.latencySampleAmmount; i++)
            {
                max = Math.Max(max, measuredLatency[i]);
            }
            // Example: clientTime 5.00, worst age 0.03 and timeOffset 0.1 give a target of 4.87.
            targetTime = clientTime - max - Settings.timeOffset;
        }

        public double lerpDT(double a, double b, double f, double dt)
        {
            // lerp that smooths between 0 and f to avoid discontinous jumps
            // and adjusts f for different frame rates
            double r = 1 - Math.Pow(f, dt);
            // r = 1 - f^dt: f 0 gives r 1 (jump to b), f 0.8 at dt 0.016 gives r about 0.0036, and
            // dt 0 gives r 0.
            return a * (1 - r) + b * r;
        }

        public void update(double elapsed)
        {

            clientTime += elapsed;
            renderTime += elapsed; //we walk the margin by the same amount every time
            targetTime += elapsed;

            //test case of local velocity (phisics and realloc)
            if (Keyboard.IsKeyDown(Key.W))
            {
                localVel1.Y += elapsed;
            }
            if (Keyboard.IsKeyDown(Key.S))
            {
                localVel1.Y -= elapsed;
            }
            if (Keyboard.IsKeyDown(Key.A))
            {
                localVel1.X -= elapsed;
            }
            if (Keyboard.IsKeyDown(Key.D))
            {
                localVel1.X += elapsed;
            }

            //Instead of simulating the server we have the synch, trying to keep one value synced with other one
            if (smoothTimerState)
            {
                // The gap between the actual and the wanted render time is the blend factor,
                // capped at 0.8.
                double f = Math.Abs(renderTime - targetTime);
                f = Math.Max(f, 0.0);
                f = Math.Min(f, 0.8);
                double newTime = lerpDT(renderTime, targetTime, f, elapsed);
                //f is how intensive resync will be
                //We want the margin is never negative AKA not overtake the lag
                if (newTime < renderTime - elapsed)
                {
                    // renderTime was already advanced by elapsed, so undoing just that step
                    // freezes it for this frame instead of moving it backwards.
                    renderTime -= elapsed;
                }
                else
                {
                    renderTime = newTime;
                }
            }

            //velocity simulation on client with control of position
            double dt = renderTime - renderTimeLast;

            // Local bodies integrate over render time, not wall time, so they slow down or speed
            // up together with the resync.
            localPos1 = localPos1 + localVel1 * dt;
            localPos2 = localPos2 + localVel2 * dt;

            //1. We eliminating outdated snapshots (to save the memory by using some 1 sec of store)
            while (snapshots.Count > 0)
            {
                Snapshot s = snapshots[0];
                // Pruning only from the front works because the list is sorted. It keeps about
                // snapStoreTime (1 s) of history behind renderTime.
                if (s.m_time < renderTime - Settings.snapStoreTime)
                {
                    snapshots.RemoveAt(0);
                }
                else break;
            }

            //2. We searching in sorted list the snaps between which t is
            int i = findSnapshot(renderTime);

           //3. We lerp from local pos to the next snap
            if (i == -1)
            {
                //fallback
                isExtrapolating = true;
                if (snapshots.Count > 0)
                {
                    // Projects from the newest snapshot using its velocity. With no snapshots at
                    // all, pos2 keeps its last value.
                    Snapshot s1 = snapshots[snapshots.Count - 1];
                    //Extrapolate
                    double diff = renderTime - s1.m_time;  //how long since we changes pos
                    localPos2 = s1.m_pos + s1.m_vel * diff;
                }
            }
            else
            {
                isExtrapolating = false;

                Snapshot s0 = snapshots[i];
                Snapshot s1 = snapshots[i + 1];
                double diff = renderTime - s0.m_time;
                // Assumes neighbouring snapshots are exactly snapStep apart. Example: s0 at 2.0,
                // renderTime 2.03 and snapStep 0.1 give f 0.3.
                double f = diff / Settings.snapStep;
                f = Math.Max(f, 0.0);
                f = Math.Min(f, 1.0);
                localPos2 = s0.m_pos + (s1.m_pos - s0.m_pos) * f;
                localVel2 = s0.m_vel + (s1.m_vel - s0.m_vel) * f;
            }
            // The next update measures its dt from here.
            renderTimeLast = renderTime;
        }

    }
}
