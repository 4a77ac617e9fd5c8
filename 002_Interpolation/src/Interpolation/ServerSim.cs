/*
 * Simulates the authoritative side: arrow keys change velocity, and position advances in fixed
 * 0.01 s steps taken from the accumulated real time. Every Settings.snapStep of simulated time it
 * queues a snapshot with a delivery delay near currentLag, and each physics step counts that delay
 * down; the form takes snapshots from the front once their delay reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace InterpolationTest
{
    public class ServerSim
    {
        private const double physicsStep = 0.01;

        public Vector2D serverPos2 = new Vector2D(0.5, 0);

        public Vector2D serverVel2 = Settings.defaultVelocity;

        private Random rnd = new Random();

        private double snapAcc = 0;
        private uint snapTickID = 0;
        public double currentLag = Settings.lag;
        private double physicsAcc = 0;

        public List<Snapshot> snapshots = new List<Snapshot>();

        public void update(double elapsed)
        {
            if (Keyboard.IsKeyDown(Key.Up))
            {
                serverVel2.Y += elapsed;
            }
            if (Keyboard.IsKeyDown(Key.Down))
            {
                serverVel2.Y -= elapsed;
            }
            if (Keyboard.IsKeyDown(Key.Left))
            {
                serverVel2.X -= elapsed;
            }
            if (Keyboard.IsKeyDown(Key.Right))
            {
                serverVel2.X += elapsed;
            }

            physicsAcc += elapsed;
            // Time under one step carries over to the next update, so 0.025 s gives two steps and
            // leaves 0.005.
            while (physicsAcc >= physicsStep)
            {
                physicsAcc -= physicsStep;
                serverPos2 += serverVel2 * physicsStep;

                snapAcc += physicsStep;
                if (snapAcc >= Settings.snapStep)
                {
                    snapAcc -= Settings.snapStep;

                    Snapshot s = new Snapshot();
                    // The timestamp comes from the tick count times snapStep, so it stays an exact
                    // multiple and does not build up error from summing steps.
                    s.m_time = snapTickID * Settings.snapStep;
                    s.m_pos = serverPos2;
                    s.m_vel = serverVel2;
                    // The multiplier lies in [0.95, 1.0526), adding a jitter of about -5% to +5%
                    // around currentLag.
                    s.m_latencyTimer = currentLag * (0.95 + 0.1026 * rnd.NextDouble());
                    snapshots.Add(s);
                    snapTickID++;
                }

                for (int i = 0; i < snapshots.Count; i++)
                {
                    // Clamped at zero, because the form treats zero as ready to deliver.
                    snapshots[i].m_latencyTimer = Math.Max(snapshots[i].m_latencyTimer - physicsStep, 0.0);
                }
            }

            if (Keyboard.IsKeyDown(Key.PageUp))
            {
                // PageUp and PageDown change the lag by one second per second held, kept within 0
                // to 1 s.
                currentLag = Math.Min(currentLag + elapsed, 1.0);
            }
            if (Keyboard.IsKeyDown(Key.PageDown))
            {
                currentLag = Math.Max(currentLag - elapsed, 0.0);
            }
        }
    }
}
