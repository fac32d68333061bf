/*
 * Runs either an upgrade or a revert on a worker thread behind a progress form. FormUpgrade_Shown
 * starts ThProc, which calls DoUpgrade or DoRevert, and both report to the UI thread through
 * SetStage and SetProgress. An upgrade lists the package folders, may back up the installed files
 * they will overwrite, and copies the packages over the install in order. It then hands the saved
 * package configs to the install's updater, started with -o Final. A failure sets
 * UpdGlobals.NeedToRevert, and a revert copies back the backup named by UpdGlobals.BackupDir. A
 * timer polls the worker and closes the form, which refuses to close while that timer runs.
 */
namespace update
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using MELVILIA.Config;

    /// <summary>
    /// Applies an unpacked package to the install (upgrade mode), or puts a backup back (revert
    /// mode). The work runs on a worker thread; a timer closes the form when it ends.
    /// </summary>
    public class FormUpgrade : Form
    {
        public enum ModifyCommand
        {
            None,
            Run,
            Delete,
            Replace
        }

        // The updater's own files, which UpgradeUpdate has already put in place.
        private static readonly string[] UpdaterFiles = {
            Utils.UPD_EXE, Utils.UPD_DLL, Utils.UPD_EXE_CONFIG, Utils.ICSHARP_DLL, Utils.SEVENZIP_DLL,
            Utils.MODIFYAPCONFIG_EXE, Utils.DEVARTDATA_DLL, Utils.DEVARTDATAORACLE_DLL, Utils.MODIFYLISTFILE_NM,
            Utils.NPGSQL_DLL, Utils.TEXT_JSON_DLL };

        private readonly bool _Revert;
        private readonly string _UnpackedDir;
        private readonly string _ZvitDir;
        private readonly bool _AutoInstall;
        private readonly string _MessText;
        /// <summary>
        /// Set in FormUpgrade_Shown before timer1 is enabled, so timer1_Tick always finds it
        /// assigned.
        /// </summary>
        private Thread _Worker;

        private IContainer components = null;
        private Label label1;
        private UCUpdateStage ucStage;
        private ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer1;

        /// <summary>
        /// Upgrade mode: unpackedDir holds either one package at its root or numbered package
        /// subfolders.
        /// </summary>
        public FormUpgrade(string unpackedDir, string zvitDir, bool autoInstall, string messText)
            : this(false, unpackedDir, zvitDir, autoInstall, messText)
        {
        }

        /// <summary>
        /// Revert mode has no unpacked folder; DoRevert reads the backup folder from
        /// UpdGlobals.BackupDir when it runs.
        /// </summary>
        public FormUpgrade(string zvitDir, bool autoInstall, string messText)
            : this(true, null, zvitDir, autoInstall, messText)
        {
        }

        private FormUpgrade(bool revert, string unpackedDir, string zvitDir, bool autoInstall, string messText)
        {
            _Revert = revert;
            _UnpackedDir = unpackedDir;
            _ZvitDir = zvitDir;
            _AutoInstall = autoInstall;
            _MessText = messText;
            InitializeComponent();
            // DoRevert passes SetStage the numbers 1 and 2, and DoUpgrade passes 1 to 4, one
            // number per caption listed here.
            ucStage = new UCUpdateStage(revert
                ? new[] { "Відновлення файлів з резервної копії", "Завершення" }
                : new[] { "Підготовка до оновлення", "Створення резервної копії", "Копіювання файлів оновлення", "Завершення оновлення" });
            ucStage.Location = new Point(16, 60);
            if (revert)
                label1.Text = "Зачекайте, триває відновлення програми з резервної копії";
            Controls.Add(ucStage);
        }

        /// <summary>
        /// Full path without a trailing separator, in one case, so two spellings of one folder
        /// compare equal.
        /// </summary>
        public static string NormalizePath(string path)
        {
            // For example, on Windows both "C:\Zvit\" and "c:/zvit" give "C:\ZVIT".
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant();
        }

        #region Worker

        /// <summary>
        /// Runs on the worker thread, so it must touch controls only through SetStage and
        /// SetProgress.
        /// </summary>
        private void ThProc()
        {
            if (_Revert)
                DoRevert();
            else
                DoUpgrade();
        }

        private void DoUpgrade()
        {
            // True only after ForceToDirect succeeded, so the catch block calls RevertDirect only
            // when this run switched the connection.
            bool directDone = false;
            try
            {
                SetStage(1);
                // The switch to direct mode happens before any file changes. On failure it sets
                // DirectFailed and throws, so no backup or copy takes place.
                if (Utils.GetConfigParamAttributes(_ZvitDir, "ConnectionType", false) == "ORA")
                {
                    if (!ToDirectUtils.ForceToDirect(_ZvitDir))
                    {
                        ToDirectUtils.DirectFailed = true;
                        throw new UpdateException("Не вдалося перевести підключення до бази даних у прямий режим");
                    }
                    directDone = true;
                }

                // When the updater executable sits in the unpacked folder, the updater files are
                // excluded from copying and the modify list is not applied in stage 4.
                bool ownUpdater = File.Exists(Path.Combine(_UnpackedDir, Utils.UPD_EXE));
                List<string> packages = GetPackageDirs(_UnpackedDir);
                // files[i] holds the relative names for packages[i], and the two lists stay
                // index-aligned through stage 3.
                var files = packages.Select(p => GetPackageFiles(p, ownUpdater)).ToList();

                SetStage(2);
                if (Utils.NeedSaveBackup(_ZvitDir))
                {
                    string backupRoot = Utils.BackupDir(_ZvitDir);
                    if (string.IsNullOrEmpty(backupRoot))
                        backupRoot = Path.Combine(Utils.AppDataDir(_ZvitDir), "BACKUP");
                    // Each run gets its own folder, named UPD plus the local time to the second.
                    string backupDir = Path.Combine(backupRoot, "UPD" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                    Logger.Write(LogLevel.INFO, "Створення резервної копії: " + backupDir);

                    // The set ignores case, so a file shipped by several packages is backed up
                    // once. The global config is added even when no package ships it.
                    var saved = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    saved.Add(Path.Combine(Utils.CFG_DIR, Utils.GBL_CFG_FNAME));
                    foreach (var name in files.SelectMany(f => f))
                        saved.Add(name);
                    foreach (string name in saved)
                    {
                        string installed = TargetPath(name);
                        // Only files that exist now are saved. A file that the upgrade adds has no
                        // backup copy, so a later revert leaves it in place.
                        if (File.Exists(installed))
                            CopyFile(installed, Path.Combine(backupDir, name));
                    }
                    // Set only after every file has been copied; an exception during the backup
                    // skips this line.
                    UpdGlobals.BackupDir = backupDir;
                }

                SetStage(3);
                // The counter spans all packages. For example, packages of 3 and 2 files give a
                // total of 5, and the bar reaches 5 after the last copy.
                int total = files.Sum(f => f.Count), done = 0;
                // Packages are applied in GetPackageDirs order, so a later package's copy of a
                // file overwrites an earlier one.
                for (int i = 0; i < packages.Count; i++)
                {
                    Logger.Write(LogLevel.INFO, "Копіювання файлів оновлення з " + packages[i]);
                    foreach (string name in files[i])
                    {
                        CopyFile(Path.Combine(packages[i], name), TargetPath(name));
                        SetProgress(++done, total);
                    }

                    int ver, rel, bld;
                    // The version is written after each package, so it reflects the last package
                    // whose files were all copied.
                    if (Utils.GetEndVersion(packages[i], out ver, out rel, out bld))
                        Utils.WriteDirVersion(_ZvitDir, ver, rel, bld);
                }

                SetStage(4);
                string modifyList = Path.Combine(_UnpackedDir, Utils.MODIFYLISTFILE_NM);
                if (!ownUpdater && File.Exists(modifyList))
                {
                    // The list is copied into the install folder, which is the folder then passed
                    // to DeleteList.
                    File.Copy(modifyList, Path.Combine(_ZvitDir, Utils.MODIFYLISTFILE_NM), true);
                    UpdateOperations.DeleteList(_ZvitDir);
                }

                // Must run before the Final process starts, because that process is pointed at
                // finalDir through -d.
                string finalDir = SaveUpdateConfigs(packages);
                Logger.Write(LogLevel.INFO, "Оновлення завершено успішно");
                // Starts the Final step as a separate process. DoUpgrade then returns, and the
                // timer closes this form.
                Utils.StartProcessWithDirCheck(Path.Combine(_ZvitDir, Utils.UPD_EXE), " -o " + UpdateOperType.Final.ToString() + " -d \"" + finalDir + "\"" + UpdateOperations.AddWaitForExitSuffixes() + UpdateOperations.AddCmdParams(_ZvitDir), _ZvitDir);
            }
            catch (Exception err)
            {
                Logger.LogError(Properties.Resources.UpdateErrorMsg);
                Logger.LogException(err);
                // In auto-install mode no dialog appears. The error goes to the planner log only
                // when a message text was given.
                if (_AutoInstall)
                {
                    if (!string.IsNullOrEmpty(_MessText))
                        Utils.AddLog("Error" + _MessText, Path.Combine(Utils.AppDataDir(_ZvitDir), Utils.PR_PLANER_LOG));
                }
                else
                {
                    MessageBox.Show(Properties.Resources.UpdateErrorMsg + Environment.NewLine + err.Message, Properties.Resources.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (directDone)
                    ToDirectUtils.RevertDirect(_ZvitDir);
                // Set on any failure, including one raised before any file was copied.
                UpdGlobals.NeedToRevert = true;
            }
        }

        private void DoRevert()
        {
            // Filled in by DoUpgrade when it made a backup.
            string backupDir = UpdGlobals.BackupDir;
            string message;
            try
            {
                SetStage(1);
                Logger.Write(LogLevel.INFO, "Відновлення з резервної копії: " + backupDir);
                // The names are relative to the backup folder. TargetPath maps them exactly as it
                // did when the backup was taken, so each file returns to its original place.
                List<string> files = ListFiles(backupDir);
                for (int i = 0; i < files.Count; i++)
                {
                    CopyFile(Path.Combine(backupDir, files[i]), TargetPath(files[i]));
                    SetProgress(i + 1, files.Count);
                }
                SetStage(2);
                message = string.Format(Properties.Resources.RevertSucMessage, backupDir);
                Logger.Write(LogLevel.INFO, message);
            }
            catch (Exception err)
            {
                Logger.LogException(err);
                // A failure stops the loop at that file; files copied before it stay restored.
                message = string.Format(Properties.Resources.RevertDirMessage, backupDir) + Environment.NewLine + err.Message;
            }
            // Success and failure messages alike use the Information icon and are suppressed in
            // auto-install mode.
            if (!_AutoInstall)
                MessageBox.Show(message, Properties.Resources.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The numbered folders 1, 2, … in order, or the folder itself when it holds one package.
        /// </summary>
        private static List<string> GetPackageDirs(string unpackedDir)
        {
            // A config file at the root means a single package, and any numbered subfolders are
            // then ignored.
            if (File.Exists(Path.Combine(unpackedDir, Utils.UPD_CONFIG_XML)))
                return new List<string> { unpackedDir };

            int n;
            // Non-numeric names are skipped, and sorting by the parsed number gives 1, 2, 10
            // rather than 1, 10, 2. If there are no numbered folders the list is empty and nothing
            // is copied.
            return Directory.GetDirectories(unpackedDir)
                .Where(d => int.TryParse(Path.GetFileName(d), out n))
                .OrderBy(d => int.Parse(Path.GetFileName(d)))
                .ToList();
        }

        /// <summary>
        /// The package's files relative to its folder, without UPDATE.CONFIG.XML and modify.txt, and
        /// without the updater's own files when UpgradeUpdate has placed them.
        /// </summary>
        private static List<string> GetPackageFiles(string packageDir, bool ownUpdater)
        {
            return ListFiles(packageDir)
                .Where(name => !string.Equals(name, Utils.UPD_CONFIG_XML, StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(name, Utils.MODIFYLISTFILE_NM, StringComparison.OrdinalIgnoreCase)
                            && !(ownUpdater && UpdaterFiles.Contains(name, StringComparer.OrdinalIgnoreCase)))
                .ToList();
        }

        private static List<string> ListFiles(string dir)
        {
            // root always ends with one separator, whether or not dir did. For "C:\Pkg" or
            // "C:\Pkg\", the file "C:\Pkg\bin\a.dll" becomes "bin\a.dll".
            string root = dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => f.Substring(root.Length)).ToList();
        }

        /// <summary>
        /// Where a package file goes: APPDATA\… into the install's app data folder, the rest into the
        /// install.
        /// </summary>
        private string TargetPath(string name)
        {
            // The prefix is converted to the platform's separator so it can match names produced
            // by ListFiles. A matching name has the prefix cut off and lands under AppDataDir; the
            // match ignores case.
            string appData = Utils.PATCH_APPDATA_DIR.Replace('\\', Path.DirectorySeparatorChar);
            if (name.StartsWith(appData, StringComparison.OrdinalIgnoreCase))
                return Path.Combine(Utils.AppDataDir(_ZvitDir), name.Substring(appData.Length));
            return Path.Combine(_ZvitDir, name);
        }

        private static void CopyFile(string src, string dst)
        {
            // Missing target folders are created first, and an existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(dst));
            File.Copy(src, dst, true);
        }

        /// <summary>
        /// Keeps the packages' UPDATE.CONFIG.XML, which Final reads, in a folder of its own: the
        /// unpacked folder is deleted when this process ends.
        /// </summary>
        private string SaveUpdateConfigs(List<string> packages)
        {
            // A fresh GUID folder under the app data TEMP folder keeps each run's configs apart.
            string finalDir = Path.Combine(Path.Combine(Utils.AppDataDir(_ZvitDir), "TEMP"), Guid.NewGuid().ToString());
            foreach (string package in packages)
            {
                // A root package puts its config directly in finalDir. Numbered packages keep
                // their number as a subfolder, for example finalDir\1 and finalDir\2, mirroring
                // the unpacked layout.
                string dir = package == _UnpackedDir ? finalDir : Path.Combine(finalDir, Path.GetFileName(package));
                CopyFile(Path.Combine(package, Utils.UPD_CONFIG_XML), Path.Combine(dir, Utils.UPD_CONFIG_XML));
            }
            return finalDir;
        }

        private void SetStage(int stage)
        {
            // Invoke blocks the worker until the UI thread has applied the change.
            Invoke((MethodInvoker)(() => ucStage.SetState(stage)));
        }

        private void SetProgress(int current, int total)
        {
            Invoke((MethodInvoker)(() =>
            {
                // The maximum is at least 1 and the value is clamped to it; SetProgress(0, 0)
                // gives Maximum 1 and Value 0.
                progressBar1.Maximum = Math.Max(total, 1);
                progressBar1.Value = Math.Min(current, progressBar1.Maximum);
            }));
        }

        #endregion

        private void FormUpgrade_Shown(object sender, EventArgs e)
        {
            // The worker starts only once the form is shown, so its window handle exists for the
            // Invoke calls in SetStage and SetProgress.
            _Worker = new Thread(ThProc);
            _Worker.CurrentCulture = Application.CurrentCulture;
            _Worker.CurrentUICulture = Application.CurrentCulture;
            _Worker.Start();
            // Enabling the timer also makes FormUpgrade_FormClosing refuse to close the form until
            // the worker ends.
            timer1.Enabled = true;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The form closes itself once the worker has ended.
            if (_Worker.Join(0))
            {
                // The timer must be disabled before Close, or FormUpgrade_FormClosing would cancel
                // the close.
                timer1.Enabled = false;
                Close();
            }
        }

        private void FormUpgrade_FormClosing(object sender, FormClosingEventArgs e)
        {
            // User attempts to close are refused while the worker runs; closing works only after
            // timer1_Tick disables the timer.
            e.Cancel = timer1.Enabled;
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
        /// timer1 keeps the default interval of 100 ms between polls of the worker.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.label1 = new Label();
            this.progressBar1 = new ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // label1
            this.label1.BackColor = Color.White;
            this.label1.Dock = DockStyle.Top;
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(8, 0, 0, 0);
            this.label1.Size = new Size(748, 43);
            this.label1.TabIndex = 0;
            this.label1.Text = "Зачекайте, триває оновлення програми";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // progressBar1
            this.progressBar1.Location = new Point(16, 320);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(716, 24);
            this.progressBar1.TabIndex = 1;
            // timer1
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // FormUpgrade
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(748, 398);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormUpgrade";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Оновлення програми";
            this.FormClosing += new FormClosingEventHandler(this.FormUpgrade_FormClosing);
            this.Shown += new EventHandler(this.FormUpgrade_Shown);
            this.ResumeLayout(false);
        }
    }
}
