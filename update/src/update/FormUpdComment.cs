namespace update
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Release notes of the package the user chose. OK goes on with the install; Cancel drops the
    /// package.
    /// </summary>
    public class FormUpdComment : Form
    {
        private IContainer components = null;
        private Label label1;
        private RTFScrolledBottom tBoxComment;
        private Panel panel1;
        private Button btnNext;
        private Button btnCancel;

        public FormUpdComment(string unpackedDir)
        {
            // InitializeComponent must run first, because it creates tBoxComment, which receives
            // the notes below.
            this.InitializeComponent();
            string comment;
            Utils.GetComment(unpackedDir, out comment);
            try
            {
                // The Rtf setter throws on text that is not valid RTF; such notes are shown as
                // plain text.
                tBoxComment.Rtf = comment;
            }
            catch
            {
                tBoxComment.Text = comment;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.tBoxComment = new RTFScrolledBottom();
            this.panel1 = new Panel();
            this.btnNext = new Button();
            this.btnCancel = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // label1
            this.label1.Dock = DockStyle.Top;
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(8, 0, 0, 0);
            this.label1.Size = new Size(748, 32);
            this.label1.TabIndex = 2;
            this.label1.Text = "Коментар до оновлення:";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // tBoxComment
            this.tBoxComment.BackColor = Color.White;
            this.tBoxComment.Dock = DockStyle.Fill;
            this.tBoxComment.Location = new Point(0, 32);
            this.tBoxComment.Name = "tBoxComment";
            this.tBoxComment.ReadOnly = true;
            this.tBoxComment.Size = new Size(748, 324);
            this.tBoxComment.TabIndex = 3;
            this.tBoxComment.Text = "";
            // panel1
            this.panel1.Controls.Add(this.btnNext);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 356);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(748, 42);
            this.panel1.TabIndex = 0;
            // btnNext
            this.btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnNext.DialogResult = DialogResult.OK;
            this.btnNext.Location = new Point(568, 9);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(80, 23);
            this.btnNext.TabIndex = 0;
            this.btnNext.Text = "Далі >>";
            this.btnNext.UseVisualStyleBackColor = true;
            // btnCancel
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(656, 9);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Скасувати";
            this.btnCancel.UseVisualStyleBackColor = true;
            // FormUpdComment
            this.AcceptButton = this.btnNext;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(748, 398);
            this.Controls.Add(this.tBoxComment);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormUpdComment";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Встановлення оновлення";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
