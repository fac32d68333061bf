namespace update
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Lists the .upd packages of a folder; the ticked ones are written, joined by '|', to
    /// UnpackFileList.txt, which the Unpack operation reads back.
    /// </summary>
    public class FormUnpackList : Form
    {
        private IContainer components = null;
        private Label label1;
        private Label label2;
        private ListView lvPackages;
        private ColumnHeader colName;
        private Panel panel1;
        private Button btnNext;
        private Button btnCancel;
        private readonly string patchDir;

        /// <summary>The written list file, or empty when nothing is to be installed.</summary>
        public string UnpackFile = string.Empty;

        /// <summary>
        /// zvitVersion must not be null. A missing patchDir leaves the list empty.
        /// </summary>
        public FormUnpackList(string patchDir, string zvitDir, Version zvitVersion)
        {
            this.InitializeComponent();
            this.patchDir = patchDir;
            this.label1.Text = string.Format(this.label1.Text, zvitDir,
                Utils.VersionToString(zvitVersion.Major, zvitVersion.Minor, zvitVersion.Build));
            if (Directory.Exists(patchDir))
            {
                // Ordinal, case-insensitive order keeps the listing, and therefore the order
                // written to the list file, stable.
                string[] names = Directory.GetFiles(patchDir)
                    .Where(f => string.Equals(Path.GetExtension(f), ".upd", StringComparison.OrdinalIgnoreCase))
                    .Select(Path.GetFileName)
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                    .ToArray();
                foreach (string name in names)
                {
                    lvPackages.Items.Add(name);
                }
            }
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // With nothing ticked, the result is still OK; callers recognise "nothing chosen" by
            // the empty UnpackFile.
            WriteUnpackFileList();
            this.DialogResult = DialogResult.OK;
            // The form runs as the application's main form, where DialogResult alone does not
            // close it.
            this.Close();
        }

        /// <summary>
        /// Writes the full paths of the ticked packages in code page 1251, as GetUnpackForm reads
        /// them, and sets UnpackFile; with nothing ticked UnpackFile stays empty.
        /// </summary>
        private void WriteUnpackFileList()
        {
            string[] paths = lvPackages.Items.Cast<ListViewItem>().Where(i => i.Checked).Select(i => Path.Combine(patchDir, i.Text)).ToArray();
            if (paths.Length == 0)
                return;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Utils.UNPACKFILELIST_NM);
            // Any existing list file is overwritten. Paths keep the list's order and are separated
            // by '|'.
            File.WriteAllText(path, string.Join("|", paths), Encoding.GetEncoding(1251));
            UnpackFile = path;
        }

        /// <summary>
        /// The designer gives this button no DialogResult, so it is set here. UnpackFile stays
        /// empty.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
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
            this.label2 = new Label();
            this.lvPackages = new ListView();
            this.colName = new ColumnHeader();
            this.panel1 = new Panel();
            this.btnNext = new Button();
            this.btnCancel = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // label1
            this.label1.Dock = DockStyle.Top;
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(8, 0, 8, 0);
            this.label1.Size = new Size(480, 48);
            this.label1.TabIndex = 2;
            this.label1.Text = "Програма: {0}\nВстановлена версія: {1}";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // label2
            this.label2.Dock = DockStyle.Top;
            this.label2.Location = new Point(0, 48);
            this.label2.Name = "label2";
            this.label2.Padding = new Padding(8, 0, 8, 0);
            this.label2.Size = new Size(480, 24);
            this.label2.TabIndex = 3;
            this.label2.Text = "Позначте пакети оновлення, які потрібно встановити:";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            // lvPackages
            this.lvPackages.CheckBoxes = true;
            this.lvPackages.Columns.AddRange(new ColumnHeader[] { this.colName });
            this.lvPackages.Dock = DockStyle.Fill;
            this.lvPackages.FullRowSelect = true;
            this.lvPackages.HeaderStyle = ColumnHeaderStyle.None;
            this.lvPackages.Location = new Point(0, 72);
            this.lvPackages.Name = "lvPackages";
            this.lvPackages.Size = new Size(480, 206);
            this.lvPackages.TabIndex = 4;
            this.lvPackages.UseCompatibleStateImageBehavior = false;
            this.lvPackages.View = View.Details;
            // colName
            this.colName.Width = 450;
            // panel1
            this.panel1.Controls.Add(this.btnNext);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 278);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(480, 42);
            this.panel1.TabIndex = 0;
            // btnNext
            this.btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnNext.Location = new Point(300, 9);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(80, 23);
            this.btnNext.TabIndex = 0;
            this.btnNext.Text = "Далі >>";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // btnCancel
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.Location = new Point(388, 9);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Скасувати";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // FormUnpackList
            this.AcceptButton = this.btnNext;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(480, 320);
            this.Controls.Add(this.lvPackages);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormUnpackList";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Вибір пакетів оновлення";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
