using System.Windows.Forms;

namespace PelviRio
{
    /// <summary>
    /// Panel painted through a back buffer, so the panels redrawn by timers do not flicker.
    /// </summary>
    class BufferedPanel : Panel
    {
        public BufferedPanel()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            UpdateStyles();
        }
    }
}
