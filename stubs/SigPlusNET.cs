// Stand-in for the SigPlusNET signature pad control (namespace SigPlusNET): the pad is a device the
// resident signs on, and the control shows the signature as it is written. A plain WinForms Control
// with the members the station calls. No pad is attached here: the pen is the mouse on the control,
// taken while the tablet state is 1.
using System.Drawing;
using System.Windows.Forms;

namespace SigPlusNET
{
    public class SigPlusNET : Control
    {
        private Bitmap sig;
        private Point last;
        private int points;
        private int state;

        public SigPlusNET()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        public void SetTabletState(int tabletState) { state = tabletState; }

        public int GetTabletState() { return state; }

        public int NumberOfTabletPoints() { return points; }

        public void ClearTablet()
        {
            points = 0;
            if (sig != null) sig.Dispose();
            sig = null;
            Invalidate();
        }

        /// <summary>The signature so far: black strokes on white, the size of the control.</summary>
        public Image GetSigImage()
        {
            Bitmap image = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                if (sig != null) g.DrawImage(sig, 0, 0);
            }
            return image;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            last = e.Location;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (state == 1 && e.Button == MouseButtons.Left)
            {
                if (sig == null) sig = new Bitmap(Width, Height);
                using (Graphics g = Graphics.FromImage(sig))
                using (Pen pen = new Pen(Color.Black, 3))
                    g.DrawLine(pen, last, e.Location);
                last = e.Location;
                points++;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (sig != null) e.Graphics.DrawImage(sig, 0, 0);
            base.OnPaint(e);
        }
    }
}
