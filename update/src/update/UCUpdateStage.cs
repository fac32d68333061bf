/*
 * Shows update stages as a vertical list with one row per constructor string, each a small circle
 * beside a text label. Callers advance progress with SetState using 1-based stage numbers. The
 * named stage gets a filled green circle and bold text, and the stage before it returns to regular
 * text.
 */
namespace update
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class UCUpdateStage : UserControl
    {
        /// <summary>
        /// Number of stages, bounding the 1-based numbers accepted by SetState and SetFontStyle.
        /// </summary>
        private readonly int Count;
        private IContainer components = null;
        private Label[] labels;
        private PictureBox[] pictureBoxs;

        public UCUpdateStage(string[] labelText)
        {
            this.InitializeComponent();
            this.Count = labelText.Length;
            this.CreateItems(labelText);
        }

        private void CreateItems(string[] labelText)
        {
            this.pictureBoxs = new PictureBox[labelText.Length];
            this.labels = new Label[labelText.Length];
            const int rowSpacing = 30;
            for (int i = 0; i < labelText.Length; i++)
            {
                this.pictureBoxs[i] = new PictureBox();
                // Rows are 30 pixels apart starting at y = 30, so stage 3 sits at y = 90 with its
                // label at x = 25, beside the 25 by 25 circle box.
                this.pictureBoxs[i].Location = new Point(1, (rowSpacing * (i + 1)));
                this.pictureBoxs[i].Size = new Size(0x19, 0x19);

                // The grey outline is drawn on every repaint, on top of any image set by
                // SetCurrentStage.
                this.pictureBoxs[i].Paint += (ob, e) =>
                {
                    e.Graphics.DrawEllipse(Pens.DimGray, 4, 4, 10, 10);
                };

                this.Controls.Add(this.pictureBoxs[i]);

                this.labels[i] = new Label();
                this.labels[i].Size = new Size(270, 25);
                this.labels[i].Text = labelText[i];
                this.labels[i].Location = new Point(25, (rowSpacing * (i + 1)));
                this.labels[i].Font = new Font(this.Font.FontFamily, 10, FontStyle.Regular);
                this.Controls.Add(this.labels[i]);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // UCUpdateStage
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "UCUpdateStage";
            this.Size = new System.Drawing.Size(272, 188);
            this.ResumeLayout(false);
        }

        public void SetFontStyle(int state, FontStyle fontStyle)
        {
            // Converts to a zero-based index; out-of-range numbers are ignored.
            state--;

            if (state >= Count || state < 0)
                return;
            this.labels[state].Font = new Font(this.labels[state].Font, fontStyle);
        }

        public void SetState(int state)
        {
            state--;
            if (state >= Count || state < 0)
                return;

            this.SetCurrentStage(state);

            // Only the previous stage's text is reset; its green circle remains, so finished
            // stages stay marked.
            if (state > 0)
                this.SetDeafultStage(state - 1);

        }

        public void SetDeafultStage(int index)
        {
            this.labels[index].Font = new Font(this.labels[index].Font.FontFamily, 10, FontStyle.Regular);
        }

        private void SetCurrentStage(int index)
        {
            using (Bitmap temp = new Bitmap(25, 25))
            {
                using (Graphics g = Graphics.FromImage(temp))
                {
                    g.FillEllipse(Brushes.Green, 4, 4, 10, 10);
                }
                Image img = this.pictureBoxs[index].Image;
                // A clone is stored because temp is disposed when its using block ends; the
                // replaced image is disposed afterwards.
                this.pictureBoxs[index].Image = (Image)temp.Clone();
                if (img != null)
                    img.Dispose();
            }
            this.labels[index].Font = new Font(this.labels[index].Font.FontFamily, 10, FontStyle.Bold);
        }
    }
}
