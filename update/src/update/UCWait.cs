/*
 * Shows a full-size overlay on the main form while long work runs, in one of two forms: a centred
 * caption panel or a caption panel with a progress bar. The static Show methods create, dock and
 * raise the overlay and return it as an object, which callers pass back to the Update and Hide
 * methods. UpdGlobals.WaitCount counts the open overlays, so the menu is disabled when the first
 * one appears and enabled again only when the last one is hidden.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace update
{
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    public partial class UCWait : UserControl
    {
        /// <summary>
        /// Set once in the constructor; it picks which panel is shown, centred and used as the
        /// control's region.
        /// </summary>
        private WaitWindowKind _Kind;
        private ProgressHandler _ProgressHandler;

        public UCWait(WaitWindowKind kind)
        {
            _Kind = kind;

            InitializeComponent();

            if (_Kind == WaitWindowKind.Wait)
            {
                pnlWait.Visible = true;
            }
            else
            {
                pnlProgress.Visible = true;
                // Only the Progress kind gets a delegate bound to SetProgress, so for the Wait
                // kind ProgressHandler returns null.
                _ProgressHandler = new ProgressHandler(SetProgress);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (_Kind == WaitWindowKind.Wait)
            {
                // Centres the panel in the client area; for the designer size of 459x256 and a
                // 370x63 panel, Top = (256-63)/2 = 96 and Left = (459-370)/2 = 44.
                pnlWait.Top = (ClientRectangle.Height - pnlWait.Height) / 2;
                pnlWait.Left = (ClientRectangle.Width - pnlWait.Width) / 2;
            }
            else
            {
                pnlProgress.Top = (ClientRectangle.Height - pnlProgress.Height) / 2;
                pnlProgress.Left = (ClientRectangle.Width - pnlProgress.Width) / 2;
            }

            Rectangle rect = _Kind == WaitWindowKind.Wait ? pnlWait.Bounds : pnlProgress.Bounds;
            // Clips the control to the visible panel's rectangle, so only that box is drawn over
            // the main form.
            Region = new Region(rect);
        }

        public string Caption
        {
            set
            {
                lblWait.Text = value;
                lblProgress.Text = value;
                // Both labels get the text because only one panel is visible; DoEvents lets the
                // label repaint while the caller keeps the UI thread busy.
                Application.DoEvents();
            }
        }

        public void SetProgress(int max, int current)
        {
            pbProgress.Minimum = 0;
            pbProgress.Maximum = max;
            // Maximum is set before Value so a larger current is accepted, and current must lie
            // within 0..max or ProgressBar throws; SetProgress(10, 4) fills 40%.
            pbProgress.Value = current;
            Application.DoEvents();
        }

        public static object ShowWait(string text, IMainForm mainFrm)
        {
            UCWait wait = new UCWait(WaitWindowKind.Wait);
            wait.Caption = text;
            wait.Size = mainFrm.MainForm.ClientSize;
            wait.Parent = mainFrm.MainForm;
            wait.Dock = DockStyle.Fill;
            wait.BringToFront();
            wait.Show();
            // The menu is disabled only on the 0-to-1 transition, so nested overlays don't disable
            // it again.
            if (UpdGlobals.WaitCount == 0)
                mainFrm.DisableMenu();
            UpdGlobals.WaitCount++;
            return wait;
        }


        public static void HideWait(object wait, IMainForm mainFrm)
        {
            UCWait ctrl = wait as UCWait;
            if (ctrl != null)
            {
                ctrl.Hide();
                mainFrm.RemoveWaitControl(ctrl);
            }
            // The counter never goes below zero, and a null or foreign object still decrements it;
            // with two overlays open, hiding one leaves a count of 1 and the menu stays disabled.
            if (UpdGlobals.WaitCount > 0)
                UpdGlobals.WaitCount--;
            if (UpdGlobals.WaitCount == 0)
                mainFrm.EnableMenu();
        }


        public static object ShowProgress(string text, int max, IMainForm mainFrm)
        {
            UCWait wait = new UCWait(WaitWindowKind.Progress);
            wait.Caption = text;
            wait.SetProgress(max, 0);
            wait.Size = mainFrm.MainForm.ClientSize;
            wait.Parent = mainFrm.MainForm;
            wait.Dock = DockStyle.Fill;
            wait.BringToFront();
            wait.Show();
            if (UpdGlobals.WaitCount == 0)
                mainFrm.DisableMenu();
            UpdGlobals.WaitCount++;
            return wait;
        }


        public static void HideProgress(object wait, IMainForm mainFrm)
        {
            UCWait.HideWait(wait, mainFrm);
        }

        public static void UpdateWaitCaption(object wait, string text)
        {
            UCWait ctrl = wait as UCWait;
            if (ctrl != null)
            {
                ctrl.Caption = text;
            }
        }

        public static void UpdateProgress(object wait, int max, int current)
        {
            UCWait ctrl = wait as UCWait;
            if (ctrl != null)
            {
                ctrl.SetProgress(max, current);
            }
        }

        public ProgressHandler ProgressHandler { get { return _ProgressHandler; } }
    }
}
