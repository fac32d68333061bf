namespace update
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Tells that the update server could not be reached and why; Retry asks the server again.
    /// </summary>
    public class FormConnectionError : Form
    {
        private IContainer components = null;
        private Label label1;
        private TextBox tBoxError;
        private Panel panel1;
        private Button btnRetry;
        private Button btnCancel;

        /// <summary>
        /// The constructor is private so the form is only shown through ShowForm, which disposes
        /// it.
        /// </summary>
        private FormConnectionError(string errorInfo)
        {
            this.InitializeComponent();
            tBoxError.Text = errorInfo;
        }

        /// <summary>
        /// Returns Retry or Cancel. Enter maps to Retry, and Esc or the title-bar close maps to
        /// Cancel.
        /// </summary>
        public static DialogResult ShowForm(string errorInfo, IWin32Window owner)
        {
            using (FormConnectionError form = new FormConnectionError(errorInfo))
            {
                return form.ShowDialog(owner);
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
            this.tBoxError = new TextBox();
            this.panel1 = new Panel();
            this.btnRetry = new Button();
            this.btnCancel = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // label1
            this.label1.Dock = DockStyle.Top;
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(8, 0, 8, 0);
            this.label1.Size = new Size(460, 40);
            this.label1.TabIndex = 2;
            this.label1.Text = "Не вдалося з'єднатися з сервером оновлень.";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // tBoxError
            this.tBoxError.BackColor = SystemColors.Window;
            this.tBoxError.Dock = DockStyle.Fill;
            this.tBoxError.Location = new Point(0, 40);
            this.tBoxError.Multiline = true;
            this.tBoxError.Name = "tBoxError";
            this.tBoxError.ReadOnly = true;
            this.tBoxError.ScrollBars = ScrollBars.Vertical;
            this.tBoxError.Size = new Size(460, 138);
            this.tBoxError.TabIndex = 3;
            // panel1
            this.panel1.Controls.Add(this.btnRetry);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 178);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(460, 42);
            this.panel1.TabIndex = 0;
            // btnRetry
            this.btnRetry.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnRetry.DialogResult = DialogResult.Retry;
            this.btnRetry.Location = new Point(280, 9);
            this.btnRetry.Name = "btnRetry";
            this.btnRetry.Size = new Size(80, 23);
            this.btnRetry.TabIndex = 0;
            this.btnRetry.Text = "Повторити";
            this.btnRetry.UseVisualStyleBackColor = true;
            // btnCancel
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(368, 9);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Скасувати";
            this.btnCancel.UseVisualStyleBackColor = true;
            // FormConnectionError
            this.AcceptButton = this.btnRetry;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(460, 220);
            this.Controls.Add(this.tBoxError);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConnectionError";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Помилка з'єднання";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
