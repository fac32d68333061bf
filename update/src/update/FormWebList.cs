/*
 * Runs a two-step update wizard: it loads the patches available for the installed version through
 * methods found by reflection in a server assembly from _ZvitDir, shows them in an owner-drawn
 * combo box with their notes, and then downloads the chain of patches needed to reach the chosen
 * version into an Update folder under Utils.AppDataDir. FormWebList_Shown binds the methods and
 * fills _PatchesTable. The binding source bSPatches drives both the combo box and the notes pane,
 * and btNext is rewired between start, stop, retry and finish handlers as a download runs. Network
 * calls run on worker threads while the UI thread pumps messages until they end. On success a
 * ten-second countdown or a click on Next publishes the '|'-joined file list through
 * UnpackFileList and closes the form; Back deletes the downloaded files and returns to the
 * selection step.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using MELVILIA.Common;
using System.IO;
using System.Net;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;               
using System.Collections.Generic;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Reflection;
using System.Drawing;
using System.Diagnostics;
using System.Timers;
using MELVILIA.Config;

namespace update {
    public partial class FormWebList : Form, IMainForm
    {
        /// <summary>
        /// Set after a fully successful download to the full paths of all saved patch files joined
        /// with '|'; btBack_Click splits it on that character to delete them.
        /// </summary>
        private string _DownloadedUpdFileNameList;   // ім'я збереженого файла з переліком файлів для подальшої роботи
        /// <summary>
        /// Copied from _DownloadedUpdFileNameList only when the user finishes, by button or by
        /// countdown, so UnpackFileList stays empty if the form is closed any other way.
        /// </summary>
        private string _UpdFileNameList;             // ім'я файла з переліком файлів для подальшої роботи
        /// <summary>
        /// Bound in FormWebList_Shown to PatchesList, which returns the table of patches offered
        /// for the installed version.
        /// </summary>
        private MethodInfo _LoadPatchesData;
        /// <summary>
        /// Bound to PatchesListForInstall, which returns the rows to download between the installed
        /// version and a chosen target.
        /// </summary>
        private MethodInfo _LoadMinPatchesData;
        private object _ServerObjectInstance;
        /// <summary>
        /// Drawing and notes code index its rows by cbLastPatch.SelectedIndex, relying on the combo
        /// box being bound to this same table through bSPatches.
        /// </summary>
        private DataTable _PatchesTable;
        /// <summary>
        /// Paths saved so far in the current download chain; kept after a failed run so a retry
        /// skips those rows, and replaced by the run's full list at the end of each run.
        /// </summary>
        private List<string> downloadedPathfiles = new List<string>();
        /// <summary>
        /// True only after a run in which every file downloaded; UnpackFileList checks it.
        /// </summary>
        private Boolean downloadSucceeded;
        private Version _ZvitDirVer;
        private String _ZvitDir;
        /// <summary>
        /// Set for the whole of DownloadPatches so FormWebList_FormClosing can refuse to close
        /// mid-download.
        /// </summary>
        private bool _DownloadPatchesInProgress = false;
        /// <summary>
        /// Created in the constructor and placed inside pnlLastPatch in code rather than by the
        /// designer.
        /// </summary>
        private ComboBoxEx cbLastPatch=null;
        /// <summary>
        /// Created anew after each successful download; stopped by Back and released in
        /// FormWebList_FormClosed.
        /// </summary>
        private System.Timers.Timer cdTimer;
        private Type updaterUtilsType;
        /// <summary>
        /// Seconds left before the form finishes on its own; btBack_Click resets it to 10.
        /// </summary>
        int countDown = 10;

        public FormWebList()
        {
            // The controls must exist before the code below parents the combo box into
            // pnlLastPatch and binds it.
            this.InitializeComponent();

            // Reading Handle forces the window handle to be created so the screen's real DPI can
            // be read.
            var graphics = System.Drawing.Graphics.FromHwnd(this.Handle);
            // Scale factor against 96 DPI; at 144 DPI it is 1.5, so the 200 px drop-down width
            // below becomes 300 px.
            var multFact = graphics.DpiX / 96;

            cbLastPatch = new ComboBoxEx();
            cbLastPatch.Parent = pnlLastPatch;
            cbLastPatch.BackColor = SystemColors.Window;
            cbLastPatch.DropDownStyle = ComboBoxStyle.DropDownList;
            cbLastPatch.DropDownAlignment = ComboBoxEx.DropDownAlignments.Right;
            cbLastPatch.DropDownWidth = Convert.ToInt32(200 * multFact);
            // Owner drawing lets cbLastPatch_DrawItem show version, date and size in columns
            // instead of a default text.
            cbLastPatch.DrawMode = DrawMode.OwnerDrawFixed;
            cbLastPatch.Dock = DockStyle.Fill;
            cbLastPatch.DrawItem += cbLastPatch_DrawItem;
            // Binding to bSPatches keeps the combo box selection and the binding source position
            // in step, and position changes drive bSPatches_PositionChanged.
            cbLastPatch.DataSource = bSPatches;

            this.tBoxComment.ScrolledToBottom += new EventHandler(tBoxComment_ScrolledToBottom);

            // The designer gives pnlDownload a fixed size and location; hiding it and making it
            // fill here lets it later replace pnlSelect in the same space.
            pnlDownload.Hide();
            pnlDownload.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlSelect.Show();
        }

        private void tBoxComment_ScrolledToBottom(object sender, EventArgs e) {
        }

        //оновлення перевіряється за версією папки Zvit
        public FormWebList(string _ZvitDir, Version _ZvitDirVer) : this() {
            // _ZvitDirVer is the installed version passed to both server methods; _ZvitDir is the
            // folder from which FormWebList_Shown loads the server assembly.
            this._ZvitDir = _ZvitDir;
            this._ZvitDirVer = _ZvitDirVer;
            // Only Major, Minor and Build are shown; the Revision part is not displayed.
            cbVerScr.Text = Utils.VersionToString(_ZvitDirVer.Major, _ZvitDirVer.Minor, _ZvitDirVer.Build);
        }

        private void LoadPatches () {
            bool hasError;
            string errorInfo;

            // Repeats the load until it succeeds or the user declines to retry in the
            // connection-error dialog.
            do {
     
                DoLoadPatches(out hasError, out errorInfo);
                if (hasError) {
                    // Any answer other than Retry clears both file lists, so UnpackFileList
                    // returns empty, and closes the form.
                    if (FormConnectionError.ShowForm(errorInfo, this) != DialogResult.Retry) {
                        _DownloadedUpdFileNameList = null;
                        _UpdFileNameList = null;
                        this.Close();
                        return;
                    }
                }

            } while (hasError);

        }

        private void DoLoadPatches(out bool hasError, out string errorInfo) {
            const string MSG_PLEASE_WAIT =  "Зачекайте будь ласка...";
            // _PatchesTable must already exist; FormWebList_Shown creates it before the first
            // LoadPatches call.
            _PatchesTable.Clear();
            errorInfo = String.Empty;
            hasError = false;
            // The wait overlay covers the whole call and is removed in finally even if something
            // throws.
            var _Wait = UCWait.ShowWait(MSG_PLEASE_WAIT, this);
            try {
                // Unbinds the combo box while the table is cleared and possibly replaced; it is
                // rebound below only when rows came back.
                bSPatches.DataSource = null;

                RunInSafeThread(() => {
                    // A missing user id is passed to proxy resolution as -1.
                    int userid = UpdGlobals.UserId.HasValue ? UpdGlobals.UserId.Value : -1;
                    String httpFtpDir = String.Empty;
                    var proxy = ZvitWebProxy.ResolveProxy(userid);
                    // Arguments follow the PatchesList signature bound in FormWebList_Shown:
                    // installed version, the Utils.Is1C result, proxy, a by-ref string and true.
                    // Reflection writes the by-ref string's new value back into this temporary
                    // array, where it is not read.
                    var ret = _LoadPatchesData.Invoke(_ServerObjectInstance, new object[] { _ZvitDirVer, Utils.Is1C(_ZvitDir), proxy, httpFtpDir, true });
                    // When the call returns null the cleared table stays, so the row count check
                    // below disables Next.
                    if (ret != null) {
                        _PatchesTable = (DataTable)ret;
                    }
                }, out hasError, out errorInfo);
            } finally {
                UCWait.HideWait(_Wait, this);
            }
            // Only a non-empty list enables Next; an empty result or a failed call leaves it
            // disabled, and LoadPatches decides whether to retry.
            if (_PatchesTable.Rows.Count > 0) {
                // The handler is detached while the data source is set and the position moved to
                // the last row, then called once by hand, so the notes pane is built once instead
                // of on every intermediate position change.
                bSPatches.PositionChanged -= bSPatches_PositionChanged;
                bSPatches.DataSource = _PatchesTable;

                if (bSPatches.Count > 0)
                    bSPatches.Position = bSPatches.Count - 1;
                bSPatches.PositionChanged += bSPatches_PositionChanged;

                bSPatches_PositionChanged(null, null);
                // Focusing the notes box and scrolling to offset 0 shows the start of the notes;
                // focus then moves on to cbVerScr.
                tBoxComment.Focus();
                tBoxComment.SelectionStart = 0;
                tBoxComment.ScrollToCaret();
                cbVerScr.Focus();
                btNext.Enabled = true;
            } else btNext.Enabled = false;
        }

        /// <summary>
        /// Визначення шляху та файла з переліком файлів для подальшої роботи
        /// </summary>
        public string UnpackFileList {
            get {
                // Returns the '|'-joined list of saved patch paths only after a successful
                // download finished with Next or the countdown; otherwise an empty string, never
                // null.
                if (downloadSucceeded && !String.IsNullOrEmpty(_UpdFileNameList))
                    return _UpdFileNameList;
                return String.Empty;
            }
        }

        // name of download pacches dir
        private string UpdDirName
        {
            get
            {
                // Resolved on every read and created if missing, so callers such as
                // CheckAvailableSize get an existing folder or an exception.
                var updDir = Path.Combine(Utils.AppDataDir(UpdGlobals.ZvitDir), @"Update");
                if (!Directory.Exists(updDir)) Directory.CreateDirectory(updDir);

                return updDir;
            }
        }

        private DataTable DownloadMinPatches()
        {
            // Without a selected row there is no target version; null is returned, which
            // DownloadPatches treats as nothing to download.
            if (bSPatches.Current == null)
                return null;

            var errorInfo = String.Empty;
            const String MSG_PLEASE_WAIT = "Зачекайте будь ласка...";
            bool hasError = false;
            DataTable table = null;
            var _Wait = UCWait.ShowWait(MSG_PLEASE_WAIT, this);

            try {
                RunInSafeThread(() => {
                    var proxy = ZvitWebProxy.ResolveProxy(UpdGlobals.UserId.HasValue ? UpdGlobals.UserId.Value : -1);
                    // The target version is parsed from the selected row's VERNAME, so that text
                    // must be a valid Version string; otherwise the worker's exception is reported
                    // as an error.
                    var ret = _LoadMinPatchesData.Invoke(_ServerObjectInstance, new object[] { _ZvitDirVer,
                                                                 new Version(((DataRowView)bSPatches.Current).Row["VERNAME"].ToString()),
                                                                 Utils.Is1C(_ZvitDir), proxy, errorInfo });
                    // On failure the table stays null.
                    if(ret!=null)
                        table = (DataTable)ret;
                }, out hasError, out errorInfo);
            }finally{
                UCWait.HideWait(_Wait, this);
            }
            // Errors are shown and logged here and null is returned, so DownloadPatches only sees
            // an empty result.
            if(hasError){
                System.Windows.Forms.MessageBox.Show(errorInfo, "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.LogError(errorInfo);
            }

            return table;
        }

        /// <summary>
        /// Створення нового потоку для виконання методу.
        /// Використовується для того, щоб не заморожувати програму під час очікування.
        /// </summary>
        private void RunInSafeThread(System.Windows.Forms.MethodInvoker invoker, out bool hasError, out string errorInfo) {
            // Results go through locals because a lambda cannot capture out parameters; they are
            // copied out after the thread ends.
            bool localhasError = false;
            string localerrorInfo = string.Empty;
            Thread thr = new Thread(() =>
            {
                try {
                    invoker.Invoke();
                }
                catch (TargetInvocationException e)
                {
                    // MethodInfo.Invoke wraps exceptions of the called method, so the inner
                    // message is the meaningful one; with no inner exception hasError is still set
                    // but the text stays empty.
                    if (e.InnerException != null)
                        localerrorInfo = e.InnerException.Message;
                    localhasError = true;
                }
                catch (WebException e)
                {
                    // GetBaseException gives the innermost cause, such as a socket failure inside
                    // a WebException.
                    if (e.GetBaseException() != null)
                        localerrorInfo = e.GetBaseException().Message;
                    else
                        localerrorInfo = e.Message;
                    localhasError = true;
                }
                catch (SocketException e)
                {
                    if (e.GetBaseException() != null)
                        localerrorInfo = e.GetBaseException().Message;
                    else
                        localerrorInfo = e.Message;
                    localhasError = true;
                }
                catch (Exception e)
                {
                    localerrorInfo = e.Message;
                    localhasError = true;
                }
            });
            thr.Start();
            // Polling Join every 10 ms and pumping messages keeps the form painting and lets
            // clicks such as Stop reach their handlers, so other handlers can run during this
            // wait; the caller still does not continue until the worker is done.
            while (!thr.Join(10))
                Application.DoEvents();
            hasError = localhasError;
            errorInfo = localerrorInfo;
        }
        
        #region----------------Загружаем патчи--------------------

        /// <summary>
        /// Disables every bottom-bar button, then turns Next into a Stop button whose only handler
        /// cancels the running download.
        /// </summary>
        private void ConfigButtonsForDownloadStart() {
            foreach (Control c in this.panel5.Controls) {
                c.Enabled = false;
            }
            btNext.Click -= btNext_Finish_Click;
            btNext.Click -= btNext_Click;
            btNext.Click += bt_Next_Click_Cancel;
            btNext.Enabled = true;
            btNext.Text = "Зупинити";
        }

        /// <summary>
        /// Re-enables the bottom bar and removes every Next handler; DownloadPatches attaches the
        /// right one afterwards in its finally block.
        /// </summary>
        private void ConfigButtonsForDownloadEnd() {
            foreach (Control c in this.panel5.Controls) {
                c.Enabled = true;
            }
            btNext.Click -= bt_Next_Click_Continue;
            btNext.Click -= bt_Next_Click_Cancel;
            btNext.Click -= btNext_Finish_Click;
            btNext.Click -= btNext_Click;
            // On success the countdown caption has already replaced the Stop text, so only the
            // Stop caption is reset here.
            if (btNext.Text == "Зупинити")
                btNext.Text = "Далі";
        }

        private void bt_Next_Click_Cancel(object sender, EventArgs ea) {
            // The download worker stores its active client in btNext.Tag; between files it is null
            // and the click does nothing.
            WebClient webClient = btNext.Tag as WebClient;
            if (webClient != null) {
                webClient.CancelAsync();
            }
        }

        private void bt_Next_Click_Continue(object sender, EventArgs e) {
            // Detaches itself first so a later retry does not start the download twice from one
            // click.
            btNext.Click -= bt_Next_Click_Continue;
            // Passing true resumes: rows already saved in downloadedPathfiles are marked done and
            // skipped.
            DownloadPatches(true);
        }


        private void DownloadPatches(bool downloadContinue) {
            List<string> files;
            _DownloadPatchesInProgress = true;
            DataTable optimizedTable = null;
            List<UCDownloadItem> uCDownloadItems = null;
            bool hasError;

            try {
                // Gets the rows to download from the installed version to the selected one; later,
                // item i of uCDownloadItems stands for row i.
                optimizedTable = DownloadMinPatches();
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show("Помилка: " + ex.Message);
                optimizedTable = null;
                Logger.LogException(ex);
            }
            // Nothing to download or an error already reported: the UI stays on the selection step
            // with no button changes.
            if (optimizedTable == null || optimizedTable.Rows.Count == 0) {
                _DownloadPatchesInProgress = false;
                return;
            }
            // Checked before any UI change, so a full disk leaves the selection step intact.
            if (!CheckAvailableSize(optimizedTable)) {
                _DownloadPatchesInProgress = false;
                Utils.SafeShowMessage("Недостатньо місця на диску для завантаження оновлень.");
                return;
            }

            lblDownloadResult.Text = "Зачекайте, будь ласка. Триває завантаження файлів оновлень.";
            toolStrip1.Enabled = false;

            // From here the finally block below restores the buttons and clears the in-progress
            // flag whatever happens.
            ConfigButtonsForDownloadStart();
            pnlSelect.Enabled = false;
            hasError = false;
            bool canceled = false;

            try {
                files = new List<string>();
                string errorinfo = string.Empty;

                // Resume matches saved files to rows by index, so it relies on the server
                // returning the same rows in the same order. Example: five rows with two saved
                // before a failure, so rows 0 and 1 are marked done and downloading restarts at
                // row 2.
                if (downloadContinue) {
                    files.AddRange(downloadedPathfiles);
                } else {
                    downloadedPathfiles.Clear();
                }
                // Rebuilds the status list from scratch, one item per row.
                uCDownloadItems = BuildDownloadControls(optimizedTable);

                pnlSelect.Hide();

                pnlDownload.Show();
                pnlDownload.BringToFront();

                // Rows saved in an earlier run are shown as finished without any network access.
                for (int i = 0; i < downloadedPathfiles.Count; i++) {
                    var di = uCDownloadItems[i];
                    di.Start();
                    di.EndOk();
                    di.Invalidate(true);
                    di.Update();
                    Application.DoEvents();
                }

                for (int i = downloadedPathfiles.Count; i < optimizedTable.Rows.Count; i++) {
                    DataRow row = optimizedTable.Rows[i];
                    var di = uCDownloadItems[i];

                    // Scrolls the status list so the item being downloaded is visible.
                    pnlDownloadStatus.ScrollControlIntoView(di);
                    di.Start();
                    // The lambda runs on a worker thread; any exception it throws becomes hasError
                    // and errorinfo through RunInSafeThread.
                    RunInSafeThread(() => {
                        int userId = UpdGlobals.UserId.HasValue ? UpdGlobals.UserId.Value : -1;
                        using (ZvitWebClient webDownloadClient = new ZvitWebClient()) {
                            string url = row["UPDURL"].ToString();
                            string filename = row["FILENAME"].ToString();
                            ZvitWebProxy.SetProxy(webDownloadClient, userId, url);
                            // Progress arrives off the UI thread, so it is marshalled to the item
                            // with Invoke.
                            webDownloadClient.DownloadProgressChanged += (s, ea) => {
                                di.Invoke(new MethodInvoker(() => {
                                    di.SetCurrent(ea.TotalBytesToReceive, ea.BytesReceived);
                                }));
                            };

                            // Runs on success, error and cancellation alike and sets the event
                            // each time, so the wait loop below is released once the request ends.
                            webDownloadClient.DownloadDataCompleted += (s, ea) => {
                                var state = ea.UserState as DowloadStateObject;
                                state.Canceled = ea.Cancelled;
                                if (ea.Error != null) state.Error = ea.Error; else
                                {
                                    // Result throws when the request was cancelled; Canceled
                                    // already records that, so the buffer just stays null.
                                    try { state.DowloadBuff = ea.Result; } catch { };
                                }
                                state.SyncObject.Set();
                            };
                            DowloadStateObject state = new DowloadStateObject();
                            state.SyncObject = new AutoResetEvent(false);
                            webDownloadClient.DownloadDataAsync(new Uri(url), state);
                            // Publishing the client in btNext.Tag lets the Stop button call
                            // CancelAsync on it from the UI thread.
                            btNext.Tag = webDownloadClient;
                            // цикл в котором мы будем проигрывать файлом, пока загрузка не выполнится
                            while (!state.SyncObject.WaitOne(100)) { }
                            btNext.Tag = null;
                            // The canceled flag is set before throwing so the UI shows the plain
                            // cancellation text rather than the download-error prefix.
                            if (state.Canceled) {
                                canceled = true;
                                throw new Exception("Процес завантаження файлу оновлення перервано.");
                            }
                            if (state.Error != null)
                                throw state.Error;
                            else {
                                byte[] buf;
                                // An exception from Utils.RemovePathSigns fails this row the same
                                // way a network error does.
                                Utils.RemovePathSigns(_ZvitDir, state.DowloadBuff, out buf);

                                // A file of the same name left by an earlier attempt is replaced.
                                string filePath = Path.Combine(UpdDirName, filename);

                                if (File.Exists(filePath))
                                    File.Delete(filePath);
                                File.WriteAllBytes(filePath, state.DowloadBuff);
                                files.Add(filePath);
                            }
                        }
                    }, out hasError, out errorinfo);
                    // Cleared again on the UI thread after the worker ends, so Stop does nothing
                    // between files.
                    btNext.Tag = null;
                    // The first failure stops the loop; files saved before it remain in files and
                    // become the resume list.
                    if (hasError) {
                        if (canceled) {
                            lblDownloadResult.Text = errorinfo;
                        } else {
                            lblDownloadResult.Text = "Помилка завантаження файлу оновлення: " + errorinfo;
                        }
                        di.EndWrong();
                        break;
                    } else {
                        di.EndOk();
                        di.Invalidate(true);
                        di.Update();
                        Application.DoEvents();
                    }
                }

                // Whatever succeeded becomes the resume list, whether the run ended in success or
                // failure.
                downloadedPathfiles.Clear();
                downloadedPathfiles.AddRange(files);

                if (hasError == false) {
                    lblDownloadResult.Text = "Оновлення завантажено успішно. Цілісність файлів оновлень перевірено." + Environment.NewLine +
                                             "Для встановлення оновлень натисніть кнопку \"Далі\"." + Environment.NewLine +
                                             "Щоб повернутись до списку доступних оновлень натисніть кнопку \"Назад\".";
                    // The '|' separator is what btBack_Click and callers of UnpackFileList split
                    // on.
                    _DownloadedUpdFileNameList = String.Join("|", files.ToArray());

                    // Starts the countdown at one tick per second from 10, so without a click the
                    // form finishes about ten seconds later.
                    this.cdTimer = new System.Timers.Timer(1000);
                    // Ticks run on the form's thread, which changes the button and closes the form.
                    this.cdTimer.SynchronizingObject = this;
                    this.cdTimer.Elapsed += new ElapsedEventHandler(cdTimer_Tick);
                    this.btNext.Text = string.Format("Далі ({0})", countDown);
                    this.cdTimer.Start();
                    
                    downloadSucceeded = true;
                } else {
                    // Retry resumes with the files already saved; its handler is attached in
                    // finally.
                    btNext.Text = "Повторити";
                    lblDownloadResult.Text += Environment.NewLine +
                                             "Для того, щоб спробувати знову натисність кнопку \"Повторити\"." + Environment.NewLine +
                                             "Щоб повернутись до списку доступних оновлень натисніть кнопку \"Назад\".";
                    downloadSucceeded = false;

                }
            } finally {
                // Removes every Next handler first, so exactly one of Finish or Continue is
                // attached below and handlers do not stack across runs.
                ConfigButtonsForDownloadEnd();
                // Proxy settings stay locked until Back is pressed.
                btConfigureProxy.Enabled = false;
                if (hasError == false) {
                    btNext.Click -= btNext_Click;
                    btNext.Click += btNext_Finish_Click;
                } else {
                    btNext.Click += bt_Next_Click_Continue;
                }
                _DownloadPatchesInProgress = false;
                btBack.Enabled = true;
            }
        }

        private void btNext_Finish_Click(object sender, EventArgs ea) {
            // The only place the file list is published to UnpackFileList; the countdown also
            // calls this method when it reaches zero.
            _UpdFileNameList = _DownloadedUpdFileNameList;
            this.Close();
        }

        private List<UCDownloadItem> BuildDownloadControls(DataTable patchesTable) {
            List<UCDownloadItem> list = new List<UCDownloadItem>();
            // Clearing removes everything in the panel, including controls placed there by the
            // designer, before the new items are added.
            pnlDownloadStatus.Controls.Clear();

            // Each item docks to the top and is brought to front; WinForms docks controls from the
            // back of the z-order first, so items appear top to bottom in row order.
            foreach (DataRow row in patchesTable.Rows) {
                // Each item gets the row's source version, target version, date and size in bytes.
                UCDownloadItem di = new UCDownloadItem(row["FROMVERNAME"].ToString(),
                                                       row["VERNAME"].ToString(),
                                                       Convert.ToDateTime(row["DATE"]),
                                                       Convert.ToInt32(row["UPDSIZE"]));
                pnlDownloadStatus.Controls.Add(di);
                di.Parent = pnlDownloadStatus;
                di.Dock = DockStyle.Top;
                di.BringToFront();

                list.Add(di);
            }
            return list;
        }

        #endregion

        #region ----------Загружается все патчи------------

        /// <summary>
        /// A fresh start: the resume list is cleared before downloading.
        /// </summary>
        private void btNext_Click(object sender, EventArgs e) {
            DownloadPatches(false);
        }

        /// <summary>
        /// Sums UPDSIZE over all rows to download and compares it with the space free to the caller
        /// on the Update folder's drive. Example: sizes of 3,000,000 and 2,000,000 bytes need more
        /// than 5,000,000 free bytes; exactly equal space is rejected, and a failed disk query also
        /// returns false.
        /// </summary>
        private bool CheckAvailableSize(DataTable optimizedTable) {
            ulong updSize = 0;
            foreach (DataRow r in optimizedTable.Rows) {
                updSize += Convert.ToUInt64(r["UPDSIZE"]);
            }

            ulong freeBytesAvailable, totalFreeBytes, totalBytes;
            return (WinApi.GetDiskFreeSpaceEx(UpdDirName, out freeBytesAvailable, out totalBytes, out totalFreeBytes)) ? freeBytesAvailable > updSize : false;
        }

        /// <summary>
        /// Downloads one URL while keeping the UI alive: a worker runs DowloadDataAsync while this
        /// method pumps messages, then returns the bytes, or null on cancellation or after an error
        /// has been shown and logged. A client created here is handed back through webClient so the
        /// caller can dispose it.
        /// </summary>
        private byte[] DownloadData(ref WebClient webClient, UCWait wait, string url) {
            byte[] ret = null;
            try {
                Cursor = Cursors.WaitCursor;

                if (webClient == null) {
                    int userId = UpdGlobals.UserId.HasValue ? UpdGlobals.UserId.Value : -1;
                    webClient = new ZvitWebClient();
                    ZvitWebProxy.SetProxy(webClient, userId, url);
                }

                DowloadStateObject dowloadStateObject = new DowloadStateObject();
                dowloadStateObject.WaitPrgs = wait;
                dowloadStateObject.Url = new Uri(url);
                dowloadStateObject.WebDownloadClient = webClient;

                Thread th = new Thread(new ParameterizedThreadStart(DowloadDataAsync));
                th.Start(dowloadStateObject);

                // Join(0) returns at once, so this loop spins pumping messages until the worker
                // finishes.
                while (!th.Join(0))
                    Application.DoEvents();

                // A cancelled download returns null without any message.
                if (!dowloadStateObject.Canceled) {
                    if (dowloadStateObject.Error == null)
                        ret = dowloadStateObject.DowloadBuff;
                    else
                        throw dowloadStateObject.Error;
                }
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show("Під час завантаження оновлень виникла помилка. Перевірте налаштування з'єднання.");

                Logger.LogException(ex);
            } finally {
                Cursor = Cursors.Default;
            }

            return ret;
        }

        /// <summary>
        /// Runs on the worker started by DownloadData: attaches the completion and progress
        /// handlers, starts the request with the state object as user state, and blocks until
        /// webClient_DownloadDataCompleted sets the event.
        /// </summary>
        private void DowloadDataAsync(object state) {
            DowloadStateObject dowloadStateObject = state as DowloadStateObject;
            if (dowloadStateObject != null) {
                AutoResetEvent asyncCompleted = new AutoResetEvent(false);
                dowloadStateObject.SyncObject = asyncCompleted;
                dowloadStateObject.WebDownloadClient.DownloadDataCompleted += webClient_DownloadDataCompleted;
                dowloadStateObject.WebDownloadClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
                try {
                    dowloadStateObject.WebDownloadClient.DownloadDataAsync(dowloadStateObject.Url, dowloadStateObject);
                    asyncCompleted.WaitOne();
                } catch (Exception ex) {
                    // A failure to start the request ends the program: the user is told,
                    // ServiceControl.StartBoundApplications is called, the form is closed on its
                    // own thread via Invoke and the process is killed.
                    System.Windows.Forms.MessageBox.Show("Під час завантаження оновлень виникла помилка. Перевірте налаштування з'єднання.");

                    Logger.LogException(ex);
                    ServiceControl.StartBoundApplications();
                    this.Invoke(new MethodInvoker(Close));
                    Process.GetCurrentProcess().Kill();
                    return;
                } finally {
                    // Handlers are detached once the wait ends so a client passed in again does
                    // not receive them twice.
                    dowloadStateObject.WebDownloadClient.DownloadDataCompleted -= webClient_DownloadDataCompleted;
                    dowloadStateObject.WebDownloadClient.DownloadProgressChanged -= webClient_DownloadProgressChanged;
                }
            }
        }

        /// <summary>
        /// Forwards percent progress to the wait control, using Invoke when called off its thread;
        /// with no wait control, as in DownloadCurrentComment, it does nothing.
        /// </summary>
        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            var state = e.UserState as DowloadStateObject;
            if (state != null && state.WaitPrgs != null)
                if (state.WaitPrgs.InvokeRequired)
                    state.WaitPrgs.Invoke(state.WaitPrgs.ProgressHandler, new object[] { 100, e.ProgressPercentage });
                else
                    state.WaitPrgs.SetProgress(100, e.ProgressPercentage);
        }

        /// <summary>
        /// Records the outcome in the state object and releases the waiting worker; the event is
        /// set whenever the state has a SyncObject, even if reading Result throws.
        /// </summary>
        private void webClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e) {
            var state = e.UserState as DowloadStateObject;
            if (state != null) {
                if (e.Error != null)
                    state.Error = e.Error;
                else {
                    try {
                        state.DowloadBuff = e.Result;
                        state.Canceled = e.Cancelled;
                        state.Error = e.Error;
                    } catch { }

                }
                if (state.SyncObject != null)
                    state.SyncObject.Set();
            }
        }
        #endregion

        #region -----------------Комментирование патчей--------------------

        /// <summary>
        /// Rebuilds the notes pane from the selected row down to row 0, so a chosen target shows
        /// its own notes followed by those of every earlier row. Example: with index 2 selected,
        /// rows 2, 1 and 0 are appended in that order, each after the first preceded by blank
        /// lines.
        /// </summary>
        private void bSPatches_PositionChanged(object sender, EventArgs e) {
            if(bSPatches.Current == null) return;
            tBoxComment.Clear();

            if (_PatchesTable == null) return;
            // Guards the row indexing below against an empty or out-of-range selection.
            if (cbLastPatch.SelectedIndex < 0 || cbLastPatch.SelectedIndex >= _PatchesTable.Rows.Count) return;

            for (int i = cbLastPatch.SelectedIndex; i >= 0; i--) {
                // Each pass wraps the same box and appends at its end, so the pane accumulates
                // text.
                var rtfC = new RtfConvert(tBoxComment);

                var row = _PatchesTable.Rows[i];

                // названия версии фиксированный стиль
                rtfC.AddText((i != cbLastPatch.SelectedIndex ? "\r\n\r\n\r\n" : "") + row["VERNAME"].ToString() + "\r\n", RtfConvert.position.end, new Font("Tahoma", 10, FontStyle.Bold), Color.Black);
         
                // Fetches and caches the row's notes on first view; later passes read the cached
                // stream.
                DownloadCurrentComment(row);
                // A row whose notes could not be fetched shows only its version heading.
                if (row["TXTBUFF"] != DBNull.Value) {
                    try {
                        FileStream txtFile = row["TXTBUFF"] as FileStream;
                        byte[] arr = new byte[txtFile.Length];
                        // 1. Change the position of the file read pointer to start
                        txtFile.Seek(0, SeekOrigin.Begin);
                        // 2. Read data (arr variable stores the position of the buffer from offset 0, the read length, the return value is the actual read length)
                        txtFile.Read(arr, 0, arr.Length);
                        // The bytes are decoded as Windows-1251 text and inserted as RTF; any read
                        // or parse error is ignored so one bad entry does not stop the rest.
                        rtfC.AddRTF(Encoding.GetEncoding(1251).GetString(arr), RtfConvert.position.end);
                    } catch {
                    }
                }
            }
            // The read-only target box shows the selected version.
            cbVerDst.Text = _PatchesTable.Rows[cbLastPatch.SelectedIndex]["VERNAME"].ToString();
        }

        /// <summary>
        /// Acts only when the row has a notes URL and nothing cached. The downloaded bytes go
        /// through Utils.RemovePathSigns and Utils.UnpackComment, with failures reported and
        /// logged. The result is cached in the row as a temp-file stream opened with DeleteOnClose,
        /// so the file goes away when the stream closes; its position is left at the end, which is
        /// why the reader seeks to 0.
        /// </summary>
        private void DownloadCurrentComment(DataRow row) {
            if (row["TXTBUFF"] == DBNull.Value && row["TXTURL"] != DBNull.Value) {
                byte[] data;
                WebClient webClient = null;

                try {
                    data = DownloadData(ref webClient, null, row["TXTURL"].ToString());
                } finally {
                    // Disposes a client that DownloadData created and handed back through the ref
                    // argument.
                    if (webClient != null)
                        webClient.Dispose();
                }

                // A failed download leaves TXTBUFF empty, so the download is tried again the next
                // time the row is shown.
                if (data != null) {
                    byte[] buf;

                    try {
                        Utils.RemovePathSigns(_ZvitDir, data, out buf);

                        data = Utils.UnpackComment(buf);
                    } catch (Exception e) {
                        System.Windows.Forms.MessageBox.Show("Під час перевірки вмісту оновлень виникла помилка." + Environment.NewLine + e.Message);
                        Logger.LogException(e);
                    }
                    try {
                        var tmp = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 8 * 1024, FileOptions.DeleteOnClose);
                        tmp.Write(data, 0, data.Length);
                        row["TXTBUFF"] = tmp;
                    } catch { }
                }
            }
        }
        #endregion

        #region IMainForm Members

        /// <summary>
        /// Disables every top-level control except UCWait instances, so a wait control hosted on
        /// the form keeps working while the rest is locked.
        /// </summary>
        public void DisableMenu() {
            foreach (Control c in this.Controls) {
                if (c is UCWait)
                    continue;
                c.Enabled = false;
            }
        }

        /// <summary>
        /// Enables every top-level control other than UCWait instances; child controls such as
        /// btNext keep their own Enabled values.
        /// </summary>
        public void EnableMenu() {
            foreach (Control c in this.Controls) {
                if (c is UCWait)
                    continue;
                c.Enabled = true;
            }
        }
        #endregion

        #region IMainForm Members


        public Form MainForm {
            get { return this; }
        }

        #endregion

        /// <summary>
        /// Removes the wait control only if this form still contains it.
        /// </summary>
        public void RemoveWaitControl(UCWait uc) {
            if (Controls.Contains(uc))
                Controls.Remove(uc);
        }

        private void btConfigureProxy_Click(object sender, EventArgs e) {
            var userId = UpdGlobals.UserId.HasValue ? UpdGlobals.UserId.Value : -1;
            // When the proxy dialog reports a change, the patch list is reloaded with the new
            // settings.
            if (FormProxyConfig.ShowFormProxyConfig(userId)) {
                LoadPatches();
            }
        }

        private void tBoxComment_LinkClicked(object sender, LinkClickedEventArgs e) {
            var link = e.LinkText;
            Uri cUri;
            // Links with an http or https scheme are opened with the shell's default handler;
            // other schemes and text that does not parse do nothing.
            if (Uri.TryCreate(link, UriKind.RelativeOrAbsolute, out cUri)) {
                if (cUri.IsFile) return; // Ссылки на файлы в локальной файловой системе запрещены политикой безопасности
                if (cUri.Scheme == "http" || cUri.Scheme == "https") {
                    Process.Start(link);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs the first load after the form is visible: the message pump lets it paint,
        /// Utils.InitUnicrypt is attempted with errors ignored, then the server assembly is loaded,
        /// the two list methods are bound and the patch list is fetched.
        /// </summary>
        private void FormWebList_Shown(object sender, EventArgs e) {
            Cursor = Cursors.WaitCursor;
            try
            {
                Application.DoEvents();
                try
                {
                    // Paired with Utils.TermUnicrypt in FormWebList_FormClosed.
                    Utils.InitUnicrypt(_ZvitDir);
                }
                catch { };
                try
                {
                    Assembly asmb = Assembly.LoadFile(Path.Combine(_ZvitDir, "ZVITPUBLISHEDOBJECTS.DLL"));
                    // Loading again by name resolves the assembly through the normal load context
                    // rather than the file-path context.
                    asmb = Assembly.Load(asmb.GetName());
                    updaterUtilsType = asmb.GetType("ZvitPublishedObjects.Server.UpdaterUtils");
                    // If the type is absent nothing is loaded and Next stays disabled.
                    if (updaterUtilsType != null)
                    {
                        // Methods are matched by exact parameter types, and MakeByRefType is
                        // needed to match the ref or out string. A mismatch leaves the MethodInfo
                        // null, and the later Invoke then fails inside RunInSafeThread and is
                        // reported as a load error.
                        _LoadPatchesData = updaterUtilsType.GetMethod("PatchesList", new Type[] {  typeof(Version),
                                                                                        typeof(Boolean),
                                                                                        typeof(IWebProxy),
                                                                                        typeof(String).MakeByRefType(),
                                                                                        typeof(bool)});

                        _LoadMinPatchesData = updaterUtilsType.GetMethod("PatchesListForInstall", new Type[] { typeof(Version),
                                                                                                    typeof(Version),
                                                                                                    typeof(Boolean),
                                                                                                    typeof(IWebProxy),
                                                                                                    typeof(String).MakeByRefType()});
                        // The table must exist before LoadPatches because DoLoadPatches clears it
                        // first.
                        _PatchesTable = new DataTable();
                        LoadPatches();
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Помилка завантаження переліку оновлень: " + ex.Message);
                    Logger.LogException(ex);
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void tBoxComment_VScroll(object sender, EventArgs e) {
        }

        private void dGViewPatches_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e) {
            Application.DoEvents();   // want - to send a message down the line of execution
        }

        private void tBoxComment_MouseClick(object sender, MouseEventArgs e) {
            // A click that selects an embedded object collapses the selection to a caret.
            if (tBoxComment.SelectionType == RichTextBoxSelectionTypes.Object) {
                tBoxComment.SelectionLength = 0;
            }
        }

        private void tsPrint_Click(object sender, EventArgs e) {
            tBoxComment.Print();
        }

        private void tsSave_Click(object sender, EventArgs e) {
            // Saves the notes pane as an RTF file named after the selected version.
            DataRowView rowC = bSPatches.Current as DataRowView;
            if (rowC == null)
                return;
            using (SaveFileDialog saveFileDialog = new SaveFileDialog()) {
                string verName = rowC.Row["VERNAME"].ToString();
                saveFileDialog.Filter = "Документ Word (*.rtf)|*.rtf";
                saveFileDialog.FileName = verName + ".rtf";
                if (saveFileDialog.ShowDialog(this) == DialogResult.OK) {
                    this.tBoxComment.SaveFile(saveFileDialog.FileName, RichTextBoxStreamType.RichText);
                }
            }
        }

        /// <summary>
        /// Stops and releases the countdown and calls Utils.TermUnicrypt; errors during shutdown
        /// are ignored.
        /// </summary>
        private void FormWebList_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e) {
            try
            {
                if (this.cdTimer != null) this.cdTimer.Stop();
                if (this.cdTimer != null) this.cdTimer.Dispose();
                Utils.TermUnicrypt(_ZvitDir);
            }
            catch { };
        }

        private void FormWebList_FormClosing(object sender, FormClosingEventArgs e) {
            // Closing is refused while DownloadPatches runs; Stop ends the run, and its finally
            // block clears the flag.
            if (_DownloadPatchesInProgress) {
                e.Cancel = true;
                System.Windows.Forms.MessageBox.Show("Дочекайтесь завершення завантаження оновлень");
            }
        }

        private void btBack_Click(object sender, EventArgs e) {
            try {
                // Deletes files from both the published list and the resume list, since after a
                // failure only downloadedPathfiles holds the saved paths. Errors on each file are
                // ignored so one locked file does not stop the rest.
                if (!String.IsNullOrEmpty(_DownloadedUpdFileNameList)) {
                    string[] downloadedPathfilespaths = _DownloadedUpdFileNameList.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (downloadedPathfilespaths != null) {
                        foreach (string p in downloadedPathfilespaths) {
                            try {
                                File.Delete(p);
                            } catch { }
                        }
                    }
                }
                foreach (var filepath in downloadedPathfiles) {
                    try {
                        if (File.Exists(filepath)) {
                            File.Delete(filepath);
                        }
                    } catch { }
                }
            } catch { }

            _DownloadedUpdFileNameList = null;
            _UpdFileNameList = null;

            // Every Next variant is removed before btNext_Click is attached once, so the button
            // again starts a fresh download.
            btNext.Text = "Далі";
            btNext.Click -= bt_Next_Click_Continue;
            btNext.Click -= bt_Next_Click_Cancel;
            btNext.Click -= btNext_Finish_Click;
            btNext.Click -= btNext_Click;
            btNext.Click += btNext_Click;

            toolStrip1.Enabled = true;
            panel5.Enabled = true;
            pnlSelect.Enabled = true;
            lblDownloadResult.Text = "Зачекайте, будь ласка. Триває завантаження файлів оновлень.";
            pnlDownload.Hide();
            pnlSelect.Show();
            pnlSelect.BringToFront();

            // Stopping the timer and detaching its tick keeps the countdown from finishing the
            // form after Back.
            if (this.cdTimer != null) {
                this.cdTimer.Stop();
                this.cdTimer.Elapsed -= new ElapsedEventHandler(cdTimer_Tick);
            }
            countDown = 10;
            btBack.Enabled = false;
            btConfigureProxy.Enabled = true;
        }

        private void bSPatches_DataSourceChanged(object sender, EventArgs e) {
        }

        /// <summary>
        /// Draws the closed box with the selected version only, and each drop-down entry as three
        /// columns: bold version at the left, date centred in the remaining space and size against
        /// the right edge.
        /// </summary>
        private void cbLastPatch_DrawItem(object sender, DrawItemEventArgs e) {
            e.DrawBackground();

            using(Brush brush = new SolidBrush(e.ForeColor)){

            if ((e.State & DrawItemState.ComboBoxEdit) != 0) {
                var displayString = cbLastPatch.SelectedIndex >= 0 && _PatchesTable!=null && cbLastPatch.SelectedIndex < _PatchesTable.Rows.Count ? _PatchesTable.Rows[cbLastPatch.SelectedIndex]["VERNAME"].ToString() : string.Empty;
                e.Graphics.DrawString(displayString, e.Font, brush, e.Bounds.Left, e.Bounds.Top);
            } else {
                string verName, updDate, updSize;
                if (e.Index >= 0 && _PatchesTable != null && e.Index < _PatchesTable.Rows.Count) {
                    var row = _PatchesTable.Rows[e.Index];
                    verName = row["VERNAME"].ToString();
                    // Escaped dots keep the separator literal regardless of culture, giving day,
                    // month and four-digit year.
                    updDate = ((DateTime)row["DATE"]).ToString("dd\\.MM\\.yyyy");
                    // Example: 3.456 shows as 3,46 or 3.46 depending on the current culture's
                    // decimal separator.
                    updSize = Convert.ToDouble((row["UPDMSIZE"])).ToString("#0.00 Мб"); //дробная часть с точностью до 2ух знаков
                } else {
                    verName = string.Empty;
                    updDate = string.Empty;
                    updSize = string.Empty;
                }
                // Example for the date position: bounds 200 wide with version 50, date 70 and size
                // 60 wide leave 20 spare, so the date starts 10 + 50 = 60 px from the left edge.
                float verNameWidth = e.Graphics.MeasureString(verName, e.Font).Width;
                float dateWidth = e.Graphics.MeasureString(updDate, e.Font).Width;
                float sizeWidth = e.Graphics.MeasureString(updSize, e.Font).Width;

                //версия - в фиксированной позиции
                using(Font bold = new Font(e.Font, FontStyle.Bold)){
                    e.Graphics.DrawString(verName, bold, brush, e.Bounds.Left, e.Bounds.Top);
                }

                //дата - центровка
                e.Graphics.DrawString(updDate, e.Font, brush,
                    e.Bounds.Left + ((e.Bounds.Width - verNameWidth - sizeWidth - dateWidth) / 2) + verNameWidth, e.Bounds.Top);
                //размер - до правого поля
                e.Graphics.DrawString(updSize, e.Font, brush, e.Bounds.Right - sizeWidth, e.Bounds.Top);
            }
            }

            // The focus rectangle is drawn after the text so the text does not cover it.
            if ((e.State & DrawItemState.Focus) != 0) {
                e.DrawFocusRectangle();
            }
        }



        /// <summary>
        /// Runs on the form's thread once a second. Example: the caption counts down from 10; at
        /// zero the timer stops and btNext_Finish_Click publishes the list and closes the form,
        /// after which the caption is still set to 0.
        /// </summary>
        void cdTimer_Tick(object source, ElapsedEventArgs e) {
            countDown--;
            if (countDown == 0) {
                cdTimer.Stop();
                btNext_Finish_Click(this.btNext, null);
            }
            this.btNext.Text = string.Format("Далі ({0})", countDown);
        }
    }
}
