using System;
using System.Drawing;
using System.Windows.Forms;
using MELVILIA.Common;

namespace update
{
    /// <summary>
    /// A combo box whose drop-down list can open aligned to its right edge, so a list wider than
    /// the box grows to the left.
    /// </summary>
    public class ComboBoxEx : ComboBox
    {
        public enum DropDownAlignments
        {
            Left,
            Right
        }

        private const int WM_CTLCOLORLISTBOX = 0x0134;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;

        public DropDownAlignments DropDownAlignment { get; set; }

        protected override void WndProc(ref Message m)
        {
            // The list box asks its combo box for colours before it is drawn; lParam is its handle.
            if (m.Msg == WM_CTLCOLORLISTBOX && DropDownAlignment == DropDownAlignments.Right)
            {
                Point pos = PointToScreen(new Point(Width - Math.Max(Width, DropDownWidth), Height));
                WinApi.SetWindowPos(m.LParam, IntPtr.Zero, pos.X, pos.Y, 0, 0, SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
            }
            base.WndProc(ref m);
        }
    }
}
