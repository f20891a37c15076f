/*
 * Lets the user draw freehand black lines with the left mouse button on a white 640 by 480 area.
 * Each mouse move with that button held stores one straight segment from the previous point, and
 * every paint redraws all stored segments, so the drawing survives repaints for the window's
 * lifetime.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class WhiteBoardWindow : Form
    {
        private readonly List<Point[]> lines = new List<Point[]>();
        private Point lastPoint;

        public WhiteBoardWindow(string title)
        {
            Text = title;
            BackColor = Color.White;
            ClientSize = new Size(640, 480);
            // Double buffering keeps the full redraw after each move from flickering.
            DoubleBuffered = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Sets the start of the first segment, so a stroke begins where the button went down.
            lastPoint = e.Location;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            lines.Add(new Point[] { lastPoint, e.Location });
            lastPoint = e.Location;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (Point[] line in lines)
            {
                e.Graphics.DrawLine(Pens.Black, line[0], line[1]);
            }
        }
    }
}
