namespace update
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.Win32;

    /// <summary>
    /// Lets the user choose the registered install that the package is applied to. Only installs
    /// whose version lies in the package's window (start inclusive, end exclusive) can be chosen.
    /// </summary>
    public class FormSelZvit : Form
    {
        private IContainer components = null;
        private Label label1;
        private ListView lvZvit;
        private ColumnHeader colPath;
        private ColumnHeader colVersion;
        private Panel panel1;
        private Button btnNext;
        private Button btnCancel;

        public string ZvitDir = string.Empty;

        /// <summary>
        /// Rows outside the version window are greyed and carry a null Tag. Elsewhere in the form,
        /// a non-null Tag is what marks a row as choosable.
        /// </summary>
        public FormSelZvit(int startVer, int startRel, int startBld, int endVer, int endRel, int endBld)
        {
            this.InitializeComponent();
            this.label1.Text = string.Format(this.label1.Text,
                Utils.VersionToString(startVer, startRel, startBld), Utils.VersionToString(endVer, endRel, endBld));
            var installs = ReadInstalls(new Version(startVer, startRel, startBld), new Version(endVer, endRel, endBld));
            foreach (var inst in installs)
            {
                string ver = inst.Version == null ? "?" : Utils.VersionToString(inst.Version.Major, inst.Version.Minor, inst.Version.Build);
                ListViewItem item = new ListViewItem(new[] { inst.Path, ver });
                item.Tag = inst.Choosable ? inst.Path : null;
                if (!inst.Choosable)
                {
                    item.ForeColor = SystemColors.GrayText;
                }
                lvZvit.Items.Add(item);
            }
            // Preselects the first choosable row; when none exists, nothing is selected.
            ListViewItem first = lvZvit.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Tag != null);
            if (first != null)
            {
                first.Selected = true;
            }
            // Called directly so Next starts enabled or disabled to match the preselection,
            // including when nothing is choosable.
            lvZvit_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// The installs registered under HKLM software\RenroDor (and its Wow6432Node twin): every
        /// BUSINESSDOC… subkey's PATH, its version (null when unreadable), and whether the
        /// package's window start &lt;= version &lt; end takes it.
        /// </summary>
        internal static List<(string Path, Version Version, bool Choosable)> ReadInstalls(Version start, Version end)
        {
            var res = new List<(string Path, Version Version, bool Choosable)>();
            // A 64-bit process sees the 32-bit registrations only under Wow6432Node, so both views
            // are read.
            foreach (string keyName in new[] { @"software\RenroDor", @"software\Wow6432Node\RenroDor" })
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName, false))
                {
                    if (key == null)
                        continue;
                    foreach (string subName in key.GetSubKeyNames())
                    {
                        if (!subName.StartsWith("BUSINESSDOC", StringComparison.OrdinalIgnoreCase))
                            continue;
                        using (RegistryKey sub = key.OpenSubKey(subName, false))
                        {
                            // The value name is matched ignoring case and surrounding spaces.
                            string valueName = sub?.GetValueNames().FirstOrDefault(n => n.Trim().ToUpper() == "PATH");
                            // Trailing slashes are trimmed so "C:\X\" and "C:\X" count as one
                            // install. The first occurrence wins, with the native view read before
                            // Wow6432Node.
                            string path = valueName == null ? null : Convert.ToString(sub.GetValue(valueName)).TrimEnd('\\', '/');
                            if (string.IsNullOrEmpty(path) || res.Exists(i => string.Equals(i.Path, path, StringComparison.OrdinalIgnoreCase)))
                                continue;
                            int v, r, b;
                            // An unreadable version gives null, shown as "?" and never choosable.
                            Version version = Utils.GetDirVersion(path, out v, out r, out b) ? new Version(v, r, b) : null;
                            // With the window 5.1.0 to 5.2.0, both 5.1.0 and 5.1.9 are taken, but
                            // 5.2.0 is not.
                            res.Add((path, version, version != null && version >= start && version < end));
                        }
                    }
                }
            }
            return res;
        }

        private void lvZvit_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnNext.Enabled = lvZvit.SelectedItems.Count == 1 && lvZvit.SelectedItems[0].Tag != null;
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // Safe to index because Next is enabled only while exactly one choosable row is
            // selected.
            ZvitDir = (string)lvZvit.SelectedItems[0].Tag;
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
            this.lvZvit = new ListView();
            this.colPath = new ColumnHeader();
            this.colVersion = new ColumnHeader();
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
            this.label1.Size = new Size(560, 48);
            this.label1.TabIndex = 2;
            this.label1.Text = "Оберіть програму, яку потрібно оновити.\nОновлення встановлюється на версії від {0} до {1} (не включно).";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // lvZvit
            this.lvZvit.Columns.AddRange(new ColumnHeader[] { this.colPath, this.colVersion });
            this.lvZvit.Dock = DockStyle.Fill;
            this.lvZvit.FullRowSelect = true;
            this.lvZvit.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lvZvit.HideSelection = false;
            this.lvZvit.Location = new Point(0, 48);
            this.lvZvit.MultiSelect = false;
            this.lvZvit.Name = "lvZvit";
            this.lvZvit.Size = new Size(560, 190);
            this.lvZvit.TabIndex = 3;
            this.lvZvit.UseCompatibleStateImageBehavior = false;
            this.lvZvit.View = View.Details;
            this.lvZvit.SelectedIndexChanged += new EventHandler(this.lvZvit_SelectedIndexChanged);
            // colPath
            this.colPath.Text = "Каталог програми";
            this.colPath.Width = 440;
            // colVersion
            this.colVersion.Text = "Версія";
            this.colVersion.Width = 90;
            // panel1
            this.panel1.Controls.Add(this.btnNext);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 238);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(560, 42);
            this.panel1.TabIndex = 0;
            // btnNext
            this.btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnNext.DialogResult = DialogResult.OK;
            this.btnNext.Location = new Point(380, 9);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(80, 23);
            this.btnNext.TabIndex = 0;
            this.btnNext.Text = "Далі >>";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // btnCancel
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(468, 9);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Скасувати";
            this.btnCancel.UseVisualStyleBackColor = true;
            // FormSelZvit
            this.AcceptButton = this.btnNext;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(560, 280);
            this.Controls.Add(this.lvZvit);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSelZvit";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Вибір програми для оновлення";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
