/*
 * Shows the final step of an update: the new version number, the release notes and an OK button
 * that can start the bound applications. The constructor fills the header and the notes, and for a
 * net version it starts the bound applications at once and hides the start checkbox. btnNext_Click
 * uses that visibility as the signal that nothing is left to start. In auto-install mode, Load
 * closes the form straight away and may launch ezvit.exe with this process's id. The link handler
 * opens only web links found in the notes, and the print and save handlers work on the same notes
 * box.
 */
namespace update
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using MELVILIA.Config;

    /// <summary>
    /// Final update dialog: shows the installed version and release notes and can start the bound
    /// applications on close.
    /// </summary>
    public class FormFinal : Form
    {
        /// <summary>
        /// Holds designer-created components; Dispose releases them when it is not null.
        /// </summary>
        private IContainer components = null;
        private bool autoIns;
        private Label label2;
        private Panel panel1;
        private Button btnNext;
        private Label label3;
        private CheckBox chBoxStartApplication;
        /// <summary>
        /// Version text from Utils.VersionToString; it is reused as the default file name when the
        /// notes are saved.
        /// </summary>
        private string verUp = string.Empty;
        /// <summary>
        /// Install folder; it is checked by Utils.IsNetVersion and used to build the ezvit.exe
        /// path.
        /// </summary>
        private string zvitDir = string.Empty;
        private RTFScrolledBottom tBoxCommentar;
        private bool runEzvit = false;
       
        /// <summary>
        /// With autoInstall the form closes itself in Load, once its window exists.
        /// </summary>
        public FormFinal(string dstDir, int ver, int rel, int bld, string comment, bool autoInstall, bool runEzvit) : this(dstDir, ver, rel, bld, comment)
        {
            // These are set only after the chained constructor has run, so a net version has
            // already started its applications before auto-install applies.
            this.autoIns = autoInstall;
            this.runEzvit = runEzvit;
        }

        public FormFinal(string dstDir, int ver, int rel, int bld, string comment)
        {
            this.InitializeComponent();
            this.verUp = Utils.VersionToString(ver, rel, bld);
            // The version is appended to the designer text of the header label.
            this.label2.Text+= (" " + Utils.VersionToString(ver, rel, bld));
            try
            {                
                // The Rtf setter throws on text that is not valid RTF, so such notes are shown as
                // plain text instead.
                tBoxCommentar.Rtf = comment;
            }
            catch
            {
                tBoxCommentar.Text = comment;
            }
            this.zvitDir = dstDir;
            // For a net version the bound applications start at once, and the checkbox is hidden.
            // OK then only closes the form.
            if (Utils.IsNetVersion(this.zvitDir))
            {
                ServiceControl.StartBoundApplications();
                chBoxStartApplication.Visible = false;
            }
        }

        /// <summary>
        /// btnNext is both AcceptButton and CancelButton, so Enter and Esc both run this handler.
        /// Closing through the title bar does not run it, and then nothing is started.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            // The checkbox is hidden only for a net version, whose applications were already
            // started in the constructor.
            if (!chBoxStartApplication.Visible)
            {
                this.Close();
                return;
            }
            if (!chBoxStartApplication.Checked) { Close(); return; }
            // The applications start before the form closes, and only when the visible checkbox is
            // still checked.
            ServiceControl.StartBoundApplications();
            Close();
        }

        private void FormFinal_Load(object sender, EventArgs e)
        {
            // In auto-install mode the form closes as soon as it loads. Unchecking first means
            // nothing else starts the bound applications.
            if (autoIns)
            {
                chBoxStartApplication.Checked = false;
                this.Close();
                // ezvit.exe is started only in an interactive session. This process's id is passed
                // as WAITFOREXIT.
                if (runEzvit && Environment.UserInteractive)
                {
                    System.Diagnostics.Process currP = System.Diagnostics.Process.GetCurrentProcess();
                    Utils.StartProcess(System.IO.Path.Combine(zvitDir, "ezvit.exe"), $"WAITFOREXIT={currP.Id}");
                }
            }
        }

        /// <summary>
        /// TryCreate fails on text that is not a URI, and then the click is ignored.
        /// </summary>
        private void tBoxCommentar_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            string foundStr = e.LinkText;
            Uri uri;
            if (Uri.TryCreate(foundStr, UriKind.RelativeOrAbsolute, out uri))
            {
                // Only absolute http and https links are opened. Relative links, file links and
                // other schemes are ignored.
                if (uri.IsAbsoluteUri && !uri.IsFile)
                {
                    if (uri.Scheme == "http" || uri.Scheme == "https")
                    {
                        // The original link text is passed to Process.Start, which opens it
                        // through the shell.
                        System.Diagnostics.Process.Start(foundStr);
                    }
                }
            }
        }

        private void tBoxCommentar_MouseClick(object sender, MouseEventArgs e)
        {
            // A click that selects an embedded object collapses the selection to zero length.
            if (tBoxCommentar.SelectionType == RichTextBoxSelectionTypes.Object)
            {
                tBoxCommentar.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Prints the notes box as it currently reads.
        /// </summary>
        private void tsPrint_Click(object sender, EventArgs e)
        {
            tBoxCommentar.Print();
        }

        private void tsSave_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sd = new SaveFileDialog())
            {
                sd.Filter = "Документ Word (*.rtf)|*.rtf";
                // The default file name is the version string, for example "<version>.rtf".
                sd.FileName = verUp + ".rtf";
                if (sd.ShowDialog() == DialogResult.OK)
                {
                    // Writes the box contents as RTF, so notes that were loaded as plain text are
                    // saved wrapped in RTF.
                    tBoxCommentar.SaveFile(sd.FileName, RichTextBoxStreamType.RichText);
                }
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

        /// <summary>
        /// Docking works in reverse order of adding, so panel1 takes the bottom 42 pixels, then
        /// label2 and label3 stack at the top, and the notes box fills the rest. In a 748×398
        /// client this gives a box 398−43−32−42 = 281 pixels high, starting at y 75.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new Label();
            this.panel1 = new Panel();
            this.chBoxStartApplication = new CheckBox();
            this.btnNext = new Button();
            this.label3 = new Label();
            this.tBoxCommentar = new RTFScrolledBottom();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // label2
            this.label2.Dock = DockStyle.Top;
            this.label2.Location = new Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Padding = new Padding(8, 0, 0, 0);
            this.label2.Size = new Size(748, 43);
            this.label2.TabIndex = 5;
            this.label2.Text = "Програма оновлена до версії";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            // panel1
            this.panel1.Controls.Add(this.chBoxStartApplication);
            this.panel1.Controls.Add(this.btnNext);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 356);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(748, 42);
            this.panel1.TabIndex = 6;
            // chBoxStartApplication
            this.chBoxStartApplication.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.chBoxStartApplication.AutoSize = true;
            this.chBoxStartApplication.Checked = true;
            this.chBoxStartApplication.CheckState = CheckState.Checked;
            this.chBoxStartApplication.Location = new Point(12, 13);
            this.chBoxStartApplication.Name = "chBoxStartApplication";
            this.chBoxStartApplication.Size = new Size(129, 17);
            this.chBoxStartApplication.TabIndex = 1;
            this.chBoxStartApplication.Text = "Запустити програму";
            this.chBoxStartApplication.UseVisualStyleBackColor = true;
            // btnNext
            this.btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnNext.DialogResult = DialogResult.OK;
            this.btnNext.Location = new Point(656, 9);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(75, 23);
            this.btnNext.TabIndex = 0;
            this.btnNext.Text = "OK";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // label3
            this.label3.Dock = DockStyle.Top;
            this.label3.Location = new Point(0, 43);
            this.label3.Name = "label3";
            this.label3.Padding = new Padding(8, 0, 0, 0);
            this.label3.Size = new Size(748, 32);
            this.label3.TabIndex = 8;
            this.label3.Text = "Коментар до оновлення:";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            // tBoxCommentar
            this.tBoxCommentar.BackColor = Color.White;
            this.tBoxCommentar.Dock = DockStyle.Fill;
            this.tBoxCommentar.Location = new Point(0, 75);
            this.tBoxCommentar.Name = "tBoxCommentar";
            this.tBoxCommentar.ReadOnly = true;
            this.tBoxCommentar.Size = new Size(748, 281);
            this.tBoxCommentar.TabIndex = 32;
            this.tBoxCommentar.Text = "";
            this.tBoxCommentar.LinkClicked += new LinkClickedEventHandler(this.tBoxCommentar_LinkClicked);
            this.tBoxCommentar.MouseClick += new MouseEventHandler(this.tBoxCommentar_MouseClick);
            // FormFinal
            this.AcceptButton = this.btnNext;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnNext;
            this.ClientSize = new Size(748, 398);
            this.Controls.Add(this.tBoxCommentar);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormFinal";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Оновлення програми";
            this.Load += new EventHandler(this.FormFinal_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
