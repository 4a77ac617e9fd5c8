/*
 * Runs a WinForms window that drives a simulated server and client from a timer and draws both on
 * a grid the user can zoom and drag. Each tick measures the real elapsed seconds with the
 * stopwatch and advances serverSim and then clientSim by that amount. It then moves server
 * snapshots into the client, oldest first, stopping at the first one whose latency timer has not
 * yet run out. The camera follows the client's locally driven position plus a mouse-drag offset,
 * and OnPaint maps every world position to pixels through worldToScreen. Key presses toggle the
 * client's time smoothing or set velocities, and the title bar shows lag, smoothing state and how
 * fast renderTime moves per real second.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace InterpolationTest
{
    public class InterpolationForm : Form
    {
        private Stopwatch sw = new Stopwatch();
        private Random rnd = new Random();

        private Vector2D cameraPos = new Vector2D(0, 0);
        private double cameraScale = 100;
        private bool mouseMove = false;
        private Vector2D cameraOffset = new Vector2D(0, 0);
        private Vector2D clickPos = new Vector2D(0, 0);

        private Timer timer1;

        //left up box
        private ServerSim serverSim = new ServerSim();
        //right bottom box
        private ClientSim clientSim = new ClientSim();

        private IContainer components = null;

        public InterpolationForm()
        {
            InitializeComponent();
            // Double buffering keeps the full repaint that runs on every tick from flickering.
            DoubleBuffered = true;

            components = new System.ComponentModel.Container();
            timer1 = new System.Windows.Forms.Timer(components);
            timer1.Enabled = true;
            // A 1 ms interval just asks for ticks as often as the timer can give them, so the
            // update uses the stopwatch's measured time and not this interval.
            timer1.Interval = 1;
            //Win form structure - handler is delegate that often used for event switch
            timer1.Tick += new EventHandler(update_Tick);
            sw.Start();
        }
        //handler (aka controller) that will handle the update events
        private void update_Tick(object sender, EventArgs e)
        {
            // Refresh repaints at once, before the simulation step, so each frame shows the state
            // left by the previous tick.
            Refresh(); //cls

            //ms to s
            double elapsed = sw.Elapsed.TotalMilliseconds / 1000.0;
            // Restarting right after the read makes the next tick's elapsed cover exactly the time
            // since this read.
            sw.Restart();
            // Read before clientSim.update so the difference afterwards shows how far renderTime
            // moved during this tick.
            double oldClientRenderTime = clientSim.renderTime;

            // The server steps first, so snapshots whose delay runs out in this tick can be handed
            // to the client in the same tick.
            serverSim.update(elapsed);

            clientSim.update(elapsed);

            //renderTime difference
            double newClientRenderTime = clientSim.renderTime;

            //send
            while (serverSim.snapshots.Count > 0)
            {
                Snapshot s = serverSim.snapshots[0];
                // Snapshots are in creation order, and stopping at the first one still in flight
                // keeps delivery in that order, even when a later snapshot's random delay has
                // already run out.
                if (s.m_latencyTimer > 0.0)
                {
                    break;
                }
                serverSim.snapshots.RemoveAt(0);
                // addSnapshot appends the snapshot and records how old it is on arrival, which
                // moves the client's targetTime.
                clientSim.addSnapshot(s.m_time, s.m_pos, s.m_vel);
            }

            // https://developer.valvesoftware.com/wiki/Source_Multiplayer_Networking
            //Render = Render_Prev + Framedelta
            cameraPos = clientSim.localPos1 + cameraOffset;
            // Render seconds moved per real second, so 1.0 means renderTime keeps pace with the
            // clock; for example 0.0152 s moved in a 0.016 s tick gives 0.95.
            double renderSpeed = 1.0 / elapsed * (newClientRenderTime - oldClientRenderTime);
            // Zero is kept as it is, because the rounding below takes Log10 of the value, which
            // for zero ends in a NaN result.
            if (renderSpeed == 0)
            {
                renderSpeed = 0;
            }
            else
            {
                // sf is the power of ten just above the value, so value / sf falls in [0.1, 1) and
                // rounding it to two places keeps two significant digits: 0.9537 gives sf 1 and
                // 0.95, and 1.0234 gives sf 10 and 1.0.
                double sf = Math.Pow(
                            10, Math.Floor(Math.Log10(Math.Abs(renderSpeed))) + 1);

                renderSpeed = sf * (Math.Round(renderSpeed / sf, 2));
            }

            // currentLag is in seconds and is shown as whole milliseconds by truncation, so 0.0127
            // shows as 12.
            Text = "Interpolation latency = " + ((int)(serverSim.currentLag * 1000.0)) + " ms | Time smoothing: "
                + (clientSim.smoothTimerState ? "yes" : "no") + " | Speed of renderTime: " + renderSpeed + " s/s";
        }

        //Vector2 with Y format
        private Vector2D worldToScreen(Vector2D pos)
        {
            // The form's outer size less 16 pixels is taken as the drawing area, and the camera
            // position maps to its centre.
            double width = Width - 16;
            double height = Height - 16;
            double halfWidth = width * 0.5;
            double halfHeight = height * 0.5;

            // cameraScale is pixels per world unit; Y is negated so that world Y grows upward on
            // screen, and at scale 100 a point one unit right of the camera lands 100 pixels right
            // of centre.
            double xSc = (pos.X - cameraPos.X) * cameraScale + halfWidth;
            double ySc = -(pos.Y - cameraPos.Y) * cameraScale + halfHeight;

            return new Vector2D(xSc, ySc);
        }

        /// <summary>
        /// another one handler (controller) that handle the events 
        /// </summary>
        /// <param name="e">paint event data</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics gr = e.Graphics;
            gr.Clear(BackColor);


            // draw
            double meters = 100.0;
            // Draws 201 lines each way, one unit apart from -100 to +100; the 0.001 margin keeps
            // the +100 line inside the loop.
            for (double i = -meters; i <= meters + 0.001; i++)
            {
                Vector2D p0 = worldToScreen(new Vector2D(i, -meters));
                Vector2D p1 = worldToScreen(new Vector2D(i, +meters));
                gr.DrawLine(Pens.Blue, (float)p0.X, (float)p0.Y, (float)p1.X, (float)p1.Y);

                p0 = worldToScreen(new Vector2D(-meters, i));
                p1 = worldToScreen(new Vector2D(+meters, i));
                gr.DrawLine(Pens.Blue, (float)p0.X, (float)p0.Y, (float)p1.X, (float)p1.Y);
            }

            //render 0 0 
            Vector2D screenPos = worldToScreen(new Vector2D(0, 0));
            // A 16-pixel circle marks the world origin.
            Rectangle r = new Rectangle(
                            (int)screenPos.X - 8,
                            (int)screenPos.Y - 8, 16, 16);
            gr.DrawEllipse(Pens.Blue, r);

            //render snaps on client
            for (int i = 0; i < clientSim.snapshots.Count - 1; i++)
            {
                // Violet squares are snapshots already delivered to the client.
                Snapshot s = clientSim.snapshots[i];
                screenPos = worldToScreen(s.m_pos);
                r = new Rectangle((int)screenPos.X - 2, (int)screenPos.Y - 2, 4, 4);
                gr.DrawRectangle(Pens.Violet, r);
            }

            //render snaps on server
            for (int i = 0; i < serverSim.snapshots.Count - 1; i++)
            {
                // Orange squares are snapshots still waiting out their delay on the server.
                Snapshot s = serverSim.snapshots[i];
                screenPos = worldToScreen(s.m_pos);
                r = new Rectangle((int)screenPos.X - 2, (int)screenPos.Y - 2, 4, 4);
                gr.DrawRectangle(Pens.Orange, r);
            }

            // local pos
            screenPos = worldToScreen(clientSim.localPos1);
            r = new Rectangle((int)screenPos.X - 4, (int)screenPos.Y - 4, 8, 8);
            gr.DrawEllipse(Pens.Red, r);

            // server
            screenPos = worldToScreen(serverSim.serverPos2);
            r = new Rectangle((int)screenPos.X - 4, (int)screenPos.Y - 4, 8, 8);
            gr.DrawEllipse(Pens.Purple, r);

            // interpolation pos
            screenPos = worldToScreen(clientSim.localPos2);
            r = new Rectangle((int)screenPos.X - 4, (int)screenPos.Y - 4, 8, 8);

            //handle the extrapilation fallback
            if (clientSim.isExtrapolating)
            {
                gr.FillEllipse(Brushes.Green, r);
            }
            else
            {
                gr.DrawEllipse(Pens.Green, r);
            }
        }

        private void InterpolationForm_MouseWheel(object sender, MouseEventArgs e)
        {
            // Delta comes in steps of 120 per notch and is scaled by the system scroll-lines
            // setting; each line changes zoom by 10%, so one notch at 3 lines multiplies the scale
            // by 1.3.
            double wheel = e.Delta * SystemInformation.MouseWheelScrollLines / 120.0;

            cameraScale *= (1.0 + wheel * 0.1);
        }

        private void InterpolationForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 'T' || e.KeyChar == 't')
            {
                // T switches the client between smoothing renderTime toward targetTime and letting
                // it run at the plain clock rate.
                clientSim.smoothTimerState = !clientSim.smoothTimerState;
            }
            else if (e.KeyChar == 'R' || e.KeyChar == 'r')//make current vel to server instead of local
            {
                Console.WriteLine("Resetting server velocity");
                serverSim.serverVel2 = clientSim.localVel1;
            }
            else if (e.KeyChar == '1')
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
                // The pixel change is divided by cameraScale to give world units; X is subtracted
                // and Y added so the scene follows the cursor, and a 50 px drag right at scale 100
                // moves the camera 0.5 units left.
                cameraOffset.X -= (e.X - clickPos.X) / cameraScale;
                cameraOffset.Y += (e.Y - clickPos.Y) / cameraScale;

                // Resetting the reference point makes each move event apply only the movement
                // since the last one.
                clickPos = new Vector2D(e.X, e.Y);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The timer belongs to components, so disposing it also stops the ticks.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Minimum and maximum size are the same, which fixes the window at 512 by 512 and keeps
        /// the pixel math in worldToScreen stable; the input handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(496, 473);
            MaximizeBox = false;
            MaximumSize = new Size(512, 512);
            MinimizeBox = false;
            MinimumSize = new Size(512, 512);
            Name = "InterpolationForm";
            Text = "Interpolation Test App";
            KeyPress += new KeyPressEventHandler(InterpolationForm_KeyPress);
            MouseDown += new MouseEventHandler(InterpolationForm_MouseDown);
            MouseMove += new MouseEventHandler(InterpolationForm_MouseMove);
            MouseUp += new MouseEventHandler(InterpolationForm_MouseUp);
            MouseWheel += new MouseEventHandler(InterpolationForm_MouseWheel);
            ResumeLayout(false);
        }
    }
}
