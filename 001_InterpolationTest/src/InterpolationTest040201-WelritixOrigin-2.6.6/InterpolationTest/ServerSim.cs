/*
 * Simulates the server side. Arrow keys, read from the keyboard state, change velocity at 1
 * unit/s². A fixed 0.01 s physics loop moves the position, and each snapStep of simulated time
 * queues a snapshot with a randomized delivery delay that counts down each step. PageUp and
 * PageDown set the base lag within 0 to 1 s.
 */
using System;
using System.Collections.Generic;

namespace InterpolationTest
{
    public class ServerSim
    {
        const double physicsStep = 0.01;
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
            //aceleraciones
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Up))
            {
                serverVel2.Y += elapsed;
            }

            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Down))
            {
                serverVel2.Y -= elapsed;
            }
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Left))
            {
                serverVel2.X -= elapsed;
            }
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Right))
            {
                serverVel2.X += elapsed;
            }
            physicsAcc += elapsed;
            // Fixed-step accumulator: elapsed 0.025 runs two steps and carries about 0.005 to the
            // next call, so motion does not depend on frame rate.
            while(physicsAcc >= physicsStep)
            {
                physicsAcc -= physicsStep;

                serverPos2 += serverVel2 * physicsStep;

                snapAcc += physicsStep;
                if(snapAcc >= Settings.snapStep)
                {
                    snapAcc -= Settings.snapStep;

                    Snapshot s = new Snapshot();
                    // The stamp comes from the tick counter, so stamps are multiples of snapStep:
                    // 0, 0.1, 0.2 and so on.
                    s.m_time = snapTickID * Settings.snapStep;
                    s.m_pos = serverPos2;
                    s.m_vel = serverVel2;
                    // The delay is currentLag times a factor in [0.95, 1.0526), so 0.1 s of lag
                    // gives between 95 and about 105 ms.
                    s.m_latencyTimer = currentLag * (0.95 + 0.1026 * rnd.NextDouble());

                    snapshots.Add(s);
                    snapTickID++;
                }

                for (int i = 0; i < snapshots.Count; i++)
                {
                    // The countdown runs in physics time and is clamped at zero. The form hands a
                    // snapshot to the client only once it reaches zero.
                    snapshots[i].m_latencyTimer = Math.Max(snapshots[i].m_latencyTimer - physicsStep, 0);
                }
            }


            //Controles varios
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.PageUp))
            {
                currentLag = Math.Min(currentLag + elapsed, 1);
            }
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.PageDown))
            {
                currentLag = Math.Max(currentLag - elapsed, 0);
            }
        }
    }
}
