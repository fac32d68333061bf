/*
 * A list row that tracks one release's download through a small state machine. Start resets the
 * bar and sets Wait. Either SetCurrent overload then maps byte counts onto the bar's 0 to 10000
 * range. EndOk or EndWrong finally pins the bar to one end and records the outcome. _State is the
 * state shared between these calls and pbIcon_Paint, so each change is followed by Invalidate on
 * the icon to get the dot redrawn. The control's own Paint handler draws the divider lines around
 * the labels.
 */
namespace update
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// One row per release: caption, size, status dot and a progress bar shown only after Start.
    /// </summary>
    public class UCDownloadItem : UserControl
    {
        /// <summary>
        /// Starts at Wait, the enum's first member, until Start, EndOk or EndWrong changes it.
        /// </summary>
        private State _State;
        /// <summary>
        /// Fixed in the constructor from releaseSize and read only by SetCurrent(int).
        /// </summary>
        private double _Step;
        private double _Current;
        private IContainer components = null;
        private Label lbCaption;
        private Label lbUpdSize;
        private PictureBox pbIcon;
        private CustomProgress pbProgress;

        public UCDownloadItem(string verFrom, string verTo, DateTime releaseDate, int releaseSize)
        {
            this.InitializeComponent();
            this._Current = 0.0;
            // Bar units per byte. With Maximum 10000 and releaseSize 5,000,000, each byte adds
            // 0.002.
            this._Step = ((double)this.pbProgress.Maximum) / ((double)releaseSize);
            // The escaped dots keep '.' as separator whatever the culture's date separator is.
            this.lbCaption.Text = (verFrom + " - " + verTo + "  від ") + releaseDate.ToString(@"dd\.MM\.yyyy");
            // Bytes to MB by 1024*1024, so 5,242,880 shows as 5.00 МБ. The decimal mark follows
            // the current culture.
            this.lbUpdSize.Text = string.Format("{0:0.00} МБ", releaseSize / 1024.0 / 1024.0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fills the bar and marks the row Ok. The dot turns green only on repaint, hence the
        /// Invalidate.
        /// </summary>
        public void EndOk()
        {
            this.pbProgress.Value = this.pbProgress.Maximum;
            this._State = State.Ok;
            this.pbIcon.Invalidate();
        }

        /// <summary>
        /// Resets the bar to empty and marks the row Wrong, so the dot repaints red.
        /// </summary>
        public void EndWrong()
        {
            this.pbProgress.Value = this.pbProgress.Minimum;
            this._State = State.Wrong;
            this.pbIcon.Invalidate();
        }

        /// <summary>
        /// Docked controls are laid out starting from the last one added. This puts pbIcon
        /// leftmost, then the caption, then the size, with the bar docked right.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbIcon = new PictureBox();
            this.lbCaption = new Label();
            this.pbProgress = new CustomProgress();
            this.lbUpdSize = new Label();
            ((ISupportInitialize)this.pbIcon).BeginInit();
            base.SuspendLayout();
            this.pbIcon.Dock = DockStyle.Left;
            this.pbIcon.Location = new Point(8, 8);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new Size(0x1a, 0x1a);
            this.pbIcon.TabIndex = 0;
            this.pbIcon.TabStop = false;
            this.pbIcon.Paint += new PaintEventHandler(this.pbIcon_Paint);
            this.lbCaption.BackColor = Color.Transparent;
            this.lbCaption.Dock = DockStyle.Left;
            this.lbCaption.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
            this.lbCaption.Location = new Point(0x22, 8);
            this.lbCaption.Name = "lbCaption";
            this.lbCaption.Padding = new Padding(8, 0, 8, 0);
            this.lbCaption.Size = new Size(0xff, 0x1a);
            this.lbCaption.TabIndex = 1;
            this.lbCaption.Text = "10.01.001 - 10.01.002 від 28.08.2017";
            this.lbCaption.TextAlign = ContentAlignment.MiddleLeft;
            this.pbProgress.Dock = DockStyle.Right;
            this.pbProgress.ForeColor = Color.Black;
            this.pbProgress.Location = new Point(0x1b9, 8);
            this.pbProgress.Maximum = 0x2710;
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new Size(0x144, 0x1a);
            this.pbProgress.TabIndex = 2;
            this.pbProgress.Visible = false;
            this.lbUpdSize.BackColor = Color.Transparent;
            this.lbUpdSize.Dock = DockStyle.Left;
            this.lbUpdSize.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
            this.lbUpdSize.Location = new Point(0x121, 8);
            this.lbUpdSize.Name = "lbUpdSize";
            this.lbUpdSize.Padding = new Padding(8, 0, 8, 0);
            this.lbUpdSize.Size = new Size(150, 0x1a);
            this.lbUpdSize.TabIndex = 3;
            this.lbUpdSize.Text = "1 Мб";
            this.lbUpdSize.TextAlign = ContentAlignment.MiddleCenter;
            base.AutoScaleDimensions = new SizeF(6F, 13F);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.pbProgress);
            base.Controls.Add(this.lbUpdSize);
            base.Controls.Add(this.lbCaption);
            base.Controls.Add(this.pbIcon);
            base.Name = "UCDownloadItem";
            base.Padding = new Padding(8);
            base.Size = new Size(0x30d, 0x2a);
            base.Paint += new PaintEventHandler(this.UCDownloadItem_Paint);
            ((ISupportInitialize)this.pbIcon).EndInit();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Wait is the default before Start and draws white. Ok draws green and Wrong red.
        /// </summary>
        private void pbIcon_Paint(object sender, PaintEventArgs e)
        {
            Brush brush;
            switch (this._State)
            {
                case State.Ok:
                    brush = Brushes.Green;
                    break;

                case State.Wrong:
                    brush = Brushes.Red;
                    break;

                default:
                    brush = Brushes.White;
                    break;
            }
            Rectangle clientRectangle = this.pbIcon.ClientRectangle;
            // A 26x26 icon area shrinks to a 10x10 dot at (8,8), then shifts to (10,8).
            clientRectangle.Inflate(-8, -8);
            clientRectangle.Offset(2, 0);
            e.Graphics.FillEllipse(brush, clientRectangle);
        }

        public void SetCurrent(int downloaded)
        {
            // Clamped because downloaded may exceed releaseSize, and Value must not pass Maximum.
            this._Current = _Step * downloaded;

            if (this._Current >= this.pbProgress.Maximum)
            {
                this.pbProgress.Value = this.pbProgress.Maximum;
            }
            else
            {
                this.pbProgress.Value = (int)this._Current;
            }
        }

        /// <summary>
        /// Works on long counts, so totals larger than int can be shown. The _Step computed from
        /// the constructor size is ignored here.
        /// </summary>
        public void SetCurrent(long total, long downloaded)
        {
            // Uses the caller's total instead of _Step. Total 2,000,000 with 500,000 downloaded
            // gives 2500.
            this._Current = ((double)this.pbProgress.Maximum / total) * downloaded;
            if (this._Current >= this.pbProgress.Maximum)
            {
                this.pbProgress.Value = this.pbProgress.Maximum;
            }
            else
            {
                this.pbProgress.Value = (int)this._Current;
            }
        }

        /// <summary>
        /// Resets both the bar and _Current and returns to Wait. A row reused after EndOk or
        /// EndWrong therefore shows white again.
        /// </summary>
        public void Start()
        {
            this.pbProgress.Value = 0;
            this._Current = 0.0;
            this.pbProgress.Show();
            this.pbProgress.BringToFront();

            this._State = State.Wait;
            this.pbIcon.Invalidate();
        }

        private void UCDownloadItem_Paint(object sender, PaintEventArgs e)
        {
            // A bottom rule inside the padding, plus dividers 3 px right of the caption and size
            // labels.
            e.Graphics.DrawLine(Pens.DarkGray, this.ClientRectangle.Left + this.Padding.Left, this.ClientRectangle.Bottom - 1, this.ClientRectangle.Right - this.Padding.Right, this.ClientRectangle.Bottom - 1);
            e.Graphics.DrawLine(Pens.DarkGray, this.lbCaption.Right + 3, this.ClientRectangle.Bottom - 1, this.lbCaption.Right + 3, this.ClientRectangle.Top);
            e.Graphics.DrawLine(Pens.DarkGray, this.lbUpdSize.Right + 3, this.ClientRectangle.Bottom - 1, this.lbUpdSize.Right + 3, this.ClientRectangle.Top);
        }

        /// <summary>
        /// Wait is listed first, so it is the value a new control starts with.
        /// </summary>
        public enum State
        {
            Wait,
            Ok,
            Wrong
        }
    }
}
