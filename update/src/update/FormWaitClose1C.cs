/*
 * Finds running processes that have loaded the install's shared component and can wait in a dialog
 * until they are gone. Shutdown1C checks once and shows the dialog only when something is still
 * running. The dialog's timer rechecks every 500 ms, refreshes the list of names and ids, and ends
 * with OK when none remain, while Cancel ends the wait. FindProcesses returns Process objects that
 * the caller owns; the timer disposes them after each check.
 */
namespace update
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Waits until the 1C applications that have loaded the install's component
    /// (Utils.Common1CDll) are closed, so that the upgrade can replace it.
    /// </summary>
    public class FormWaitClose1C : Form
    {
        private IContainer components = null;
        private Label label1;
        private ListView lvProcesses;
        private ColumnHeader colName;
        private ColumnHeader colId;
        private Panel panel1;
        private Button btnCancel;
        private Timer timer1;
        /// <summary>
        /// The second folder that FindProcesses accepts, next to the common DLL folder.
        /// </summary>
        private readonly string zvitDir;

        private FormWaitClose1C(string zvitDir)
        {
            this.InitializeComponent();
            this.zvitDir = zvitDir;
        }

        /// <summary>
        /// True when no application uses the component, at once or, with showWaitForm, after the
        /// user has closed them all; false when they still run (without showWaitForm) or the user
        /// cancelled the wait.
        /// </summary>
        public static bool Shutdown1C(string zvitDir, bool showWaitForm)
        {
            if (FindProcesses(zvitDir).Count == 0)
                return true;
            if (!showWaitForm)
                return false;
            using (FormWaitClose1C form = new FormWaitClose1C(zvitDir))
            {
                // The result is OK only when a timer check found no process; Cancel or closing the
                // window gives Cancel.
                return form.ShowDialog() == DialogResult.OK;
            }
        }

        /// <summary>
        /// The running processes with a module named Utils.Common1CDll from the common DLL folder
        /// or from zvitDir. Processes whose modules cannot be read are skipped.
        /// </summary>
        internal static List<Process> FindProcesses(string zvitDir)
        {
            // A module counts as the install's component when it sits in either of these folders.
            string[] folders = { Utils.GetCommonDllFolder(), zvitDir };
            var res = new List<Process>();
            foreach (Process p in Process.GetProcesses())
            {
                bool found = false;
                try
                {
                    foreach (ProcessModule m in p.Modules)
                    {
                        if (!string.Equals(m.ModuleName, Utils.Common1CDll, StringComparison.OrdinalIgnoreCase))
                            continue;
                        // Mono on Linux gives every module the main program's path as FileName, so
                        // the folder is checked only where FileName names the module itself.
                        string dir = Path.GetDirectoryName(m.FileName).TrimEnd('\\', '/');
                        // When FileName is "C:\Common\X.dll" and ModuleName is "X.dll", the folder
                        // decides. When FileName is the main program's path, the names differ and
                        // the module matches by name alone.
                        if (!string.Equals(Path.GetFileName(m.FileName), m.ModuleName, StringComparison.OrdinalIgnoreCase)
                            || folders.Any(f => string.Equals(f.TrimEnd('\\', '/'), dir, StringComparison.OrdinalIgnoreCase)))
                        {
                            found = true;
                            break;
                        }
                    }
                }
                catch
                {
                }
                // A matching process is returned undisposed; one that fails or does not match,
                // including after an exception, is disposed here.
                if (found)
                    res.Add(p);
                else
                    p.Dispose();
            }
            return res;
        }

        private void FormWaitClose1C_Load(object sender, EventArgs e)
        {
            timer1.Start();
            // The first check runs at once instead of after 500 ms, so the list is filled before
            // the dialog appears.
            timer1_Tick(null, null);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            List<Process> running = FindProcesses(zvitDir);
            if (running.Count == 0)
            {
                timer1.Stop();
                // Setting DialogResult on the modal form ends ShowDialog with OK.
                this.DialogResult = DialogResult.OK;
                return;
            }
            string[] ids = running.Select(p => p.Id.ToString()).ToArray();
            // The list is rebuilt only when the ids, in order, differ from the second column, so
            // an unchanged list stays as it is between ticks.
            if (!ids.SequenceEqual(lvProcesses.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text)))
            {
                lvProcesses.Items.Clear();
                foreach (Process p in running)
                {
                    lvProcesses.Items.Add(new ListViewItem(new[] { p.ProcessName, p.Id.ToString() }));
                }
            }
            running.ForEach(p => p.Dispose());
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
            this.components = new Container();
            this.label1 = new Label();
            this.lvProcesses = new ListView();
            this.colName = new ColumnHeader();
            this.colId = new ColumnHeader();
            this.panel1 = new Panel();
            this.btnCancel = new Button();
            this.timer1 = new Timer(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // label1
            this.label1.Dock = DockStyle.Top;
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(8, 0, 8, 0);
            this.label1.Size = new Size(420, 48);
            this.label1.TabIndex = 1;
            this.label1.Text = "Для продовження оновлення закрийте програми 1С, які використовують компонент програми:";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // lvProcesses
            this.lvProcesses.Columns.AddRange(new ColumnHeader[] { this.colName, this.colId });
            this.lvProcesses.Dock = DockStyle.Fill;
            this.lvProcesses.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lvProcesses.Location = new Point(0, 48);
            this.lvProcesses.Name = "lvProcesses";
            this.lvProcesses.Size = new Size(420, 110);
            this.lvProcesses.TabIndex = 2;
            this.lvProcesses.UseCompatibleStateImageBehavior = false;
            this.lvProcesses.View = View.Details;
            // colName
            this.colName.Text = "Програма";
            this.colName.Width = 300;
            // colId
            this.colId.Text = "Ідентифікатор";
            this.colId.Width = 100;
            // panel1
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 158);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(420, 42);
            this.panel1.TabIndex = 0;
            // btnCancel
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(328, 9);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Скасувати";
            this.btnCancel.UseVisualStyleBackColor = true;
            // timer1
            this.timer1.Interval = 500;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // FormWaitClose1C
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(420, 200);
            this.Controls.Add(this.lvProcesses);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormWaitClose1C";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Очікування закриття 1С";
            this.Load += new EventHandler(this.FormWaitClose1C_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
