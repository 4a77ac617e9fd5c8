/*
 * Runs the demo window. A 1 ms WinForms timer repaints, measures real elapsed time and steps the
 * server, then the client. It then moves snapshots from server to client once their simulated
 * delay has run out. OnPaint draws a world grid, the snapshots on both sides and three markers:
 * red for the client's local dead-reckoned position, purple for the server's true position and
 * green for the rebuilt position, filled while extrapolating. The camera follows the red marker;
 * mouse drag pans it and the wheel zooms. Keys toggle time smoothing and set matching velocities
 * on both simulations.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

namespace InterpolationTest
{
    public class InterpolationForm : Form
    {
        Stopwatch sw = new Stopwatch();
        Random rnd = new Random();
        Vector2D cameraPos = new Vector2D(0, 0);
        /// <summary>
        /// Pixels per world unit.
        /// </summary>
        double cameraScale = 100;
        bool mouseMove = false;
        /// <summary>
        /// Pan offset in world units, added to the followed position.
        /// </summary>
        Vector2D cameraOffset = new Vector2D(0, 0);
        Vector2D clickPos = new Vector2D(0, 0);
        ServerSim serverSim = new ServerSim();
        ClientSim clientSim = new ClientSim();
        private System.Windows.Forms.Timer timer1;
        private IContainer components = null;



        public InterpolationForm()
        {
            InitializeComponent();

            // Every tick repaints the whole form, so double buffering stops visible flicker.
            DoubleBuffered = true;

            components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer1.Enabled = true;
            // A 1 ms interval asks for ticks as often as possible. The real spacing is coarser,
            // which is why update_Tick measures elapsed time instead of trusting the interval.
            this.timer1.Interval = 1;
            this.timer1.Tick += new System.EventHandler(this.update_Tick);

            sw.Start();
        }

        private void update_Tick(object sender, EventArgs e)
        {
            // Refresh paints at once, so each frame shows the state left by the previous tick.
            Refresh();

            // Real seconds since the last tick, e.g. 15.6 ms gives 0.0156. Restarting right after
            // the read starts the next measurement.
            double delta = sw.Elapsed.TotalMilliseconds / 1000;
            sw.Restart();

            // The server steps first, so snapshots whose delay ran out in this step are handed
            // over within the same tick.
            serverSim.update(delta);
            clientSim.update(delta);

            // Delivery takes only from the front and stops at the first snapshot still in transit.
            // The client therefore receives stamps in order even when jitter lets a later one
            // expire first.
            while (serverSim.snapshots.Count > 0)
            {
                Snapshot s = serverSim.snapshots[0];
                if (s.m_latencyTimer > 0)
                {
                    break;
                }
                serverSim.snapshots.RemoveAt(0);
                clientSim.addSnapshot(s.m_time, s.m_pos, s.m_vel);
            }

            cameraPos = clientSim.localPos1 + cameraOffset;

            Text = "Interpolation latency = " + (int)(serverSim.currentLag * 1000) + " ms | " + "Time smoothing: " + (clientSim.smoothTimerState ? "yes" : "no");
        }

        private Vector2D worldToScreen(Vector2D pos)
        {
            // The window is 16 px larger than the drawn area. World y is negated because screen y
            // grows downward. With scale 100, a point one unit right of the camera lands 100 px
            // right of centre.
            double screenWidth = Width - 16;//Without border
            double screenHeight = Height - 16;//Without border
            double screenHalfWidth = screenWidth * 0.5;
            double screenHalfHeight = screenHeight * 0.5;

            double screenPosX = (pos.X - cameraPos.X) * cameraScale + screenHalfWidth;
            double screenPosY = -(pos.Y - cameraPos.Y) * cameraScale + screenHalfHeight;

            return new Vector2D(screenPosX, screenPosY);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            g.Clear(BackColor);

            double min = -100;
            double max = 100 + 0.001;
            // Draws 201 vertical and 201 horizontal grid lines at whole world coordinates from
            // -100 to 100. The 0.001 on max makes sure the line at 100 is included.
            for (double x = min; x <= max; x++)
            {
                Vector2D screenPosA = worldToScreen(new Vector2D(x, -100));
                Vector2D screenPosB = worldToScreen(new Vector2D(x, 100));
                g.DrawLine(Pens.Blue, (float)screenPosA.X, (float)screenPosA.Y, (float)screenPosB.X, (float)screenPosB.Y);

                screenPosA = worldToScreen(new Vector2D(-100, x));
                screenPosB = worldToScreen(new Vector2D(100, x));
                g.DrawLine(Pens.Blue, (float)screenPosA.X, (float)screenPosA.Y, (float)screenPosB.X, (float)screenPosB.Y);
            }


            Vector2D origin = worldToScreen(new Vector2D(0, 0));
            g.DrawEllipse(Pens.Blue, new Rectangle((int)origin.X - 8, (int)origin.Y - 8, 16, 16));

            // Grey squares are snapshots the client has received, and black squares are snapshots
            // still in transit on the server.
            for (int i = 0; i < clientSim.snapshots.Count - 1; i++)
            {
                Snapshot s = clientSim.snapshots[i];

                Vector2D pos = worldToScreen(s.m_pos);
                g.DrawRectangle(Pens.Gray, new Rectangle((int)pos.X - 2, (int)pos.Y - 2, 4, 4));
            }

            for (int i = 0; i < serverSim.snapshots.Count - 1; i++)
            {
                Snapshot s = serverSim.snapshots[i];

                Vector2D pos = worldToScreen(s.m_pos);
                g.DrawRectangle(Pens.Black, new Rectangle((int)pos.X - 2, (int)pos.Y - 2, 4, 4));
            }

            //Client at Client time
            Vector2D pos1 = worldToScreen(clientSim.localPos1);
            g.DrawEllipse(Pens.Red, new Rectangle((int)pos1.X - 4, (int)pos1.Y - 4, 8, 8));

            //Server at Server time
            Vector2D pos2 = worldToScreen(serverSim.serverPos2);
            g.DrawEllipse(Pens.Purple, new Rectangle((int)pos2.X - 4, (int)pos2.Y - 4, 8, 8));

            //Client at interpolated time
            Vector2D pos3 = worldToScreen(clientSim.localPos2);
            // A filled green marker means extrapolation; an outline means interpolation between
            // two snapshots.
            if (clientSim.isExtrapolating)
            {
                g.FillEllipse(Brushes.Green, new Rectangle((int)pos3.X - 4, (int)pos3.Y - 4, 8, 8));
            }
            else
            {
                g.DrawEllipse(Pens.Green, new Rectangle((int)pos3.X - 4, (int)pos3.Y - 4, 8, 8));
            }
        }

        private void InterpolationForm_MouseWheel(object sender, MouseEventArgs e)
        {
            // Wheel delta comes in units of 120 per notch, scaled by the scroll-lines setting. One
            // notch with 3 lines gives wheel 3, so the scale grows by 30%; a notch back shrinks it
            // to 70%.
            double wheel = (double)e.Delta * SystemInformation.MouseWheelScrollLines / 120;
            cameraScale *= (1 + wheel * 0.1);
        }

        private void InterpolationForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            // T toggles time smoothing. A copies the local velocity to the server. Keys 1 to 4 set
            // the same velocity on both sides so the markers move together.
            if (e.KeyChar == 'T' || e.KeyChar == 't')
            {
                clientSim.smoothTimerState = !clientSim.smoothTimerState;
            }
            else if (e.KeyChar == 'A' || e.KeyChar == 'a')
            {
                Console.WriteLine("Resetting server velocity");
                serverSim.serverVel2 = clientSim.localVel1;
            }
            else if(e.KeyChar == '1')
            {
                clientSim.localVel1 = new Vector2D(0, 0);
                serverSim.serverVel2 = new Vector2D(0, 0);
            }
            else if (e.KeyChar == '2')
            {
                clientSim.localVel1 = new Vector2D(0, 0.1);
                serverSim.serverVel2 = new Vector2D(0, 0.1);
            }
            else if (e.KeyChar == '3')
            {
                clientSim.localVel1 = new Vector2D(0, 0.5);
                serverSim.serverVel2 = new Vector2D(0, 0.5);
            }
            else if (e.KeyChar == '4')
            {
                clientSim.localVel1 = new Vector2D(0, 5);
                serverSim.serverVel2 = new Vector2D(0, 5);
            }
        }

        private void InterpolationForm_MouseDown(object sender, MouseEventArgs e)
        {
            mouseMove = true;
            // Stores the press point in pixels as the start of a drag.
            clickPos = new Vector2D(e.X, e.Y);
        }

        private void InterpolationForm_MouseUp(object sender, MouseEventArgs e)
        {
            mouseMove = false;
        }

        private void InterpolationForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseMove)
            {
                // Converts the pixel movement to world units by dividing by the scale. X is
                // subtracted and Y added because screen Y is flipped. Resetting clickPos makes
                // each event apply only its own step.
                cameraOffset.X -= (e.X - clickPos.X) / cameraScale;
                cameraOffset.Y += (e.Y - clickPos.Y) / cameraScale;
                clickPos = new Vector2D(e.X, e.Y);
            }
        }

        /// <summary>
        /// Disposes the container, which owns the timer created in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fixes the window at 512 by 512 by setting equal minimum and maximum sizes, and wires the
        /// mouse and key handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // InterpolationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(496, 473);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(512, 512);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(512, 512);
            this.Name = "InterpolationForm";
            this.Text = "Interpolation Test App";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InterpolationForm_KeyPress);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.InterpolationForm_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.InterpolationForm_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.InterpolationForm_MouseUp);
            this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.InterpolationForm_MouseWheel);
            this.ResumeLayout(false);

        }
    }
}
