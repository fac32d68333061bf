/*
 * Drives one run of the updater: MainProc sets culture and error handlers, takes a named mutex so
 * only one instance proceeds at a time, parses arguments and asks the user for a patch file when
 * none is given. It then waits for a parent updater process, checks the registry for an installed
 * copy and rejects an unsupported OS before passing the operation to GetUpdateForm. That method
 * either performs the operation at once and returns no form, or builds a window; RunUpdateForm
 * shows the window and, once it closes, runs the matching follow-up step. A finally block restores
 * the file association, releases the mutex and stops logging on every exit from the main try
 * block.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.DirectoryServices;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using ZvitInterface.Utl;
using MELVILIA.Config;
using MELVILIA.Common;

namespace update
{
    static class UpdateProgram
    {
        /// <summary>
        /// Set true when the patch file came from the file dialog or the operation was Install;
        /// passed on to the form and to the unpack step.
        /// </summary>
        public static bool _UserSelect { get; set; }

        private static void DeleteOldFolders(string fileName)
        {
            // Null or empty input does nothing.
            if (String.IsNullOrEmpty(fileName))
                return;

            // Ці методи обгорткою try catch загорнуті щоб не було помилки
            // коли відкрито програму zVit і каталоги залочені для видалення
            try
            {
                // Takes the grandparent of the patch file: for C:\Data\UPD12345678\patch.upd that
                // is C:\Data, whose UPD folders are scanned. A path with fewer levels gives a null
                // or invalid directory, and the resulting exception is swallowed by the outer
                // catch.
                DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(Path.GetDirectoryName(fileName)));

                foreach (DirectoryInfo subdir in dir.GetDirectories())
                {
                    // Matches names of exactly 11 characters starting with UPD, such as
                    // UPD12345678; UPD1 or UPDATES are kept.
                    if (subdir.Name.StartsWith("UPD") && subdir.Name.Length == 11)
                    {
                        // Only folders created more than a day ago are removed: one created 25
                        // hours ago is deleted, one created 23 hours ago survives until a later
                        // run.
                        if (subdir.CreationTime.AddDays(1) < DateTime.Now)
                        {
                            // Each folder has its own catch, so one locked folder does not stop
                            // deletion of the rest.
                            try
                            {
                                subdir.Delete(true);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
        }
        //---------------------------------------------------------------------------
        private static void SetFileAssociation()
        {
            try
            {
                // Errors here are ignored so a failed association does not stop startup.
                WinApi.SetUPDFileAssociation(false);
            }
            catch { }
        }
        //---------------------------------------------------------------------------
        private static Mutex OpenRunOnce()
        {// Для того щоб заборонити запуск двох екземплярів друг на друга
            Mutex m = null;
            try
            {
                // OpenExisting throws when no instance has created the mutex yet; the catch then
                // creates it without taking ownership.
                m = Mutex.OpenExisting("zvit9update");
            }
            catch
            {
                try
                {
                    // If creation fails too, the user sees the error text and MainProc stops
                    // before any work.
                    m = new Mutex(false, "zvit9update");
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message);
                    return null;
                }
            }
            try
            {
                // Waits until a running instance ends.
                m.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // An instance that ended without releasing it hands it on to this one.
            }
            // The returned mutex is owned by the calling thread and must be released by
            // CloseRunOnce on that same thread, since ReleaseMutex from another thread throws.
            return m;
        }
        //---------------------------------------------------------------------------
        private static void CloseRunOnce(Mutex m)
        {
            // Release errors are swallowed so shutdown still goes on to stop the logger.
            try
            {
                // The main thread took the mutex in OpenRunOnce.
                if (m != null)
                    m.ReleaseMutex();
            }
            catch { }
        }
        //---------------------------------------------------------------------------
        private static bool InitApplication()
        {
            // Culture is set first so every message shown later, including the region check
            // message below, uses uk-UA.
            SetUkUaCulture();
            SetFileAssociation();
            ZvitPathEnv.SetDllLoadPath();
            Application.EnableVisualStyles();
            // Must run before the first window is created, otherwise Windows Forms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            // The AppDomain handler covers exceptions from any thread, ThreadException covers
            // those raised inside the message loop; both only show the exception text.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

            // When the number-format check fails, MainProc returns before the mutex is taken, so
            // nothing needs cleanup.
            if (!Utils.CheckRegionParameters())
            {
                MessageBox.Show(update.Properties.Resources.ErrorNumberFormatInfoMsg);
                return false;
            }
            return true;
        }
        //---------------------------------------------------------------------------
        private static void ClearTrashFolders(string[] args)
        {
            // Only the first argument ending in .upd, compared case-insensitively, drives cleanup;
            // later patch files are ignored.
            foreach (string arg in args)
            {
                if (arg.ToLower().EndsWith(".upd"))
                {
                    DeleteOldFolders(arg);
                    break;
                }
            }
        }
        //---------------------------------------------------------------------------
        private static string[] QueryUpdateFileDialog()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Multiselect = false;
                dlg.CheckFileExists = true;
                dlg.AutoUpgradeEnabled = true;
                dlg.Filter = "Patch files *.upd|*.upd";
                // A chosen file becomes a two-element argument list with the path second, which
                // MainProc re-parses; cancel returns null and ends the run.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    return new string[] { "/UC", dlg.FileName };
                }
            }
            return null;
        }
        //---------------------------------------------------------------------------
        private static Form GetUpdateForm(string[] args, bool userSelect)
        {
            Form form = null;
            // Pack, PackAll, UpgradeUpdate and RevertUpdate run to completion here and leave form
            // null, so RunUpdateForm does nothing for them; the remaining cases build a window.
            // Install never arrives here because MainProc turns it into Unpack, and any other
            // value leaves form null.
            switch (UpdGlobals.Args.Operation)
            {
                case UpdateOperType.Pack:
                    {
                        UpdateOperations.DoPack();
                        // Вихід з Main
                        break;
                    }
                case UpdateOperType.PackAll:
                    {
                        UpdateOperations.DoPackAll();
                        // Вихід з Main
                        break;
                    }
                case UpdateOperType.UpgradeUpdate:
                    {
                        UpdateOperations.KillRunProcessBeforeUpgrade();
                        //Зупинка служби банк-клієнт
                        bool bankClientIsRunning;
                        // The upgrade proceeds only when the dependent applications were shut
                        // down; otherwise the unpacked folder is deleted, with errors ignored.
                        if( ServiceControl.ShutDownBoundApplications( out bankClientIsRunning ) )
                        {
                            UpdateOperations.DoOpUpgradeUpdate(UpdGlobals.UnpackedDir, UpdGlobals.ZvitDir);
                        }
                        else
                        {
                            try
                            {
                                Directory.Delete(UpdGlobals.UnpackedDir, true);
                            }
                            catch { }
                        }
                        // Вихід з Main
                        break;
                    }
                case UpdateOperType.RevertUpdate:
                    {
                        UpdateOperations.DoOpRevertUpdate(UpdGlobals.BackupDir, UpdGlobals.ZvitDir);
                        // Вихід з Main
                        break;
                    }
                case UpdateOperType.Unpack:
                    // If the probe in CheckUpdDirAndIfNeedRestart fails, an elevated copy has been
                    // started and no form is built, so this instance just ends.
                    if (!CheckUpdDirAndIfNeedRestart(args))
                    {
                        form = UpdateOperations.GetUnpackForm(userSelect, UpdGlobals.Args.UnpackFileList);
                    }
                    break;
                case UpdateOperType.Upgrade:
                    form = UpdateOperations.GetUpgradeForm();
                    break;
                case UpdateOperType.UnpackList:
                    form = UpdateOperations.GetUnpackListForm(UpdGlobals.Args.PatchDir);
                    break;
                case UpdateOperType.LoadWebList:
                    if (!CheckUpdDirAndIfNeedRestart(args))
                    {
                        form = UpdateOperations.GetWebListForm();
                    }
                    break;
                case UpdateOperType.Revert:
                    form = UpdateOperations.GetRevertForm();
                    break;
                case UpdateOperType.Final:
                    form = UpdateOperations.GetFinalForm();

                    // Temp copies are deleted after the final form is built. With AutoInstall the
                    // form closes as soon as it loads, and starts the program when asked to.
                    UpdGlobals.DeleteUpdateTmp(UpdGlobals.ZvitDir);
                    break;
            }
            // A null form is logged, which covers both the direct operations and a skipped window.
            if (form == null)
            {
                Logger.Write(LogLevel.INFO, "Візуальна форма для операції не створюється");
            }
            return form;
        }
        //---------------------------------------------------------------------------
        private static void RunUpdateForm(Form form, bool userSelect)
        {
            // A null or already disposed form is skipped, together with every follow-up step.
            if (form != null && !form.IsDisposed)
            {
                // Application.Run blocks until the form closes; the follow-up below then runs on
                // this same thread with values the form collected.
                Application.Run(form);
                switch (UpdGlobals.Args.Operation)
                {
                    case UpdateOperType.Unpack:
                        UpdateOperations.DoOpUnPack(userSelect);
                        break;
                    case UpdateOperType.Upgrade:
                        UpdateOperations.DoOpUpgrade();
                        break;
                    case UpdateOperType.UnpackList:
                        {
                            // Relies on GetUpdateForm having built a FormUnpackList for this
                            // operation; the file chosen in it is unpacked.
                            var frm = form as FormUnpackList;
                            UpdateOperations.DoOpUnPackList(frm.UnpackFile);
                            break;
                        }
                    case UpdateOperType.LoadWebList:
                        {
                            // Relies on the FormWebList built for this operation; the file list it
                            // gathered is processed.
                            var frm = form as FormWebList;
                            UpdateOperations.DoOpLoadWebList(frm.UnpackFileList);
                            break;
                        }
                    case UpdateOperType.Revert:
                        // After a revert only the temporary updater copies are removed; Final
                        // deletes them earlier, in GetUpdateForm, and needs no step here.
                        UpdGlobals.DeleteUpdateTmp(UpdGlobals.ZvitDir);
                        break;
                }
            }
        }
        //---------------------------------------------------------------------------
        public static void MainProc(string[] args)
        {
            Thread.Sleep(200);
            // This exit and the mutex check below happen outside the try block, so the finally
            // cleanup does not run for them.
            if (!InitApplication())
                return;
            Mutex m = OpenRunOnce();
            if (m == null)
                return;
            try
            {
                // Every return inside this try block still runs the finally block, which releases
                // the mutex and stops the logger.
                if (!UpdGlobals.ParseArgs(args))
                    return;

                // Logging is configured and started only after parsing, so nothing before this
                // point is written to the log.
                UpdateLogger.Setup();

                Logger.Start();
                Logger.Write(LogLevel.INFO, "Запуск: " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update.exe"));

                // Cleanup uses the original arguments; a patch file chosen in the dialog below
                // does not trigger it.
                ClearTrashFolders(args);
                if (args.Length < 1)
                {
                    // With no arguments the user picks a patch file; its path is re-parsed into
                    // UpdGlobals.Args and logged below, while cancel ends the run.
                    args = QueryUpdateFileDialog();
                    if (args == null)
                    {
                        Logger.Write(LogLevel.INFO, "Завершення, відмова користувача від вибору файла оновлення");
                        return;
                    }
                    _UserSelect = true;
                    UpdGlobals.ParseArgs(args);
                }
                if (args != null)
                {
                    Logger.Write(LogLevel.INFO, "Параметри: ");
                    foreach(string s in args)
                    {
                        Logger.Write(LogLevel.INFO, "    " + s);
                    }
                }

                if ( Utils.Is1C( UpdGlobals.ZvitDir ) ) {
                    // Sets the Windows Forms private static default icon by reflection so every
                    // form without its own icon shows the chosen resource; if the field does not
                    // exist, ?. skips the assignment. Done before any update form is built.
                    typeof(Form).GetField("defaultIcon", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, update.Properties.Resources._1CZVIT);
                } else {
                    typeof(Form).GetField("defaultIcon", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, update.Properties.Resources.new_soti);
                }

                // Blocks without timeout while the given parent is still running and is named
                // update, compared case-insensitively; no PID, an ended process or another name
                // continues at once.
                WaitForExitParentProcess( UpdGlobals.Args.ParentPid);

                // Exits with an error message when no installation is registered; the wording
                // depends on the same program-directory check used for the icon.
                if (!IsPresentingInRegistry())
                {
                    if (Utils.Is1C(UpdGlobals.ZvitDir))
                    {
                        MessageBox.Show("Не знайдено жодної копії програмного забезпечення FREDO." + Environment.NewLine + "Необхідно перевстановити програму та відновити дані з резервної копії", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Не знайдено жодної копії програмного забезпечення M.E.DOC." + Environment.NewLine + "Необхідно перевстановити програму та відновити дані з резервної копії", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    Logger.Write(LogLevel.INFO, "Завершення, не знайдено жодної копії програмного забезпечення");
                    return;
                }

                Logger.Write(LogLevel.INFO, "Початок роботи, операція \"" + UpdateLogger.UpdateOperToStr(UpdGlobals.Args.Operation) + "\"");

                // Install is handled as an unpack of a user-selected file, so the form, the
                // follow-up step and the final log line all see Unpack.
                if (UpdGlobals.Args.Operation == UpdateOperType.Install)
                {
                    UpdGlobals.Args.Operation = UpdateOperType.Unpack;
                    _UserSelect = true;
                }
                // An unsupported Windows version gets a warning and no update work at all.
                if( WinApi.IsOSDeprecated() )
                {
                    MessageBox.Show(
                        "Ви використовуєте застарілу версію операційної системи. Оновлення програми для таких версій більше не підтримується",
                        "Попередження",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }
                Form form = GetUpdateForm(args, _UserSelect);
                RunUpdateForm(form, _UserSelect);
                Logger.Write(LogLevel.INFO, "Завершення роботи, операція \"" + UpdateLogger.UpdateOperToStr(UpdGlobals.Args.Operation) + "\"");
                return;
            }
            catch (Exception e)
            {
                Logger.LogError("Під час встановлення виникла помилка:");
                // Logs the whole exception chain, outermost first, so an error wrapped by
                // reflection or another layer still shows its root cause.
                while (e != null)
                {
                    Logger.LogException(e);
                    e = e.InnerException;
                }
            }
            finally
            {
                try
                {
                    // The association call from startup is repeated at exit, with errors ignored
                    // so the mutex is still released.
                    WinApi.SetUPDFileAssociation(false);
                }
                catch { }
                CloseRunOnce(m);
                Logger.Stop();
            }
        }
        //---------------------------------------------------------------------------
        /// <summary> Перевіряє наявність папки update в каталозі бек ап
        /// та перезапускає програму з правами адміністратора
        /// </summary>
        /// <param name="args"></param>
        /// <returns>якщо необхідно перезапустити російсти true</returns>
        //---------------------------------------------------------------------------
        private static bool CheckUpdDirAndIfNeedRestart(string[] args)
        {
            // Probes whether the TEMP subfolder of the application-data directory for ZvitDir can
            // be created and written.
            string TempDir = Path.Combine(Utils.AppDataDir(UpdGlobals.ZvitDir), "TEMP");
            if (!String.IsNullOrEmpty(TempDir))
            {
                // A fresh GUID in N format, 32 hex digits without hyphens, names the probe file;
                // it is created, closed and deleted at once.
                string fn = Path.Combine(TempDir, Guid.NewGuid().ToString("N") + ".test");
                try
                {
                    if (!Directory.Exists(TempDir))
                        Directory.CreateDirectory(TempDir);
                    if (File.Exists(fn))
                        File.Delete(fn);
                    File.Create(fn).Close();
                    File.Delete(fn);
                }
                catch
                {
                    // Any failure, in creating the folder or the file, is taken as missing rights:
                    // the same executable is restarted with the runas verb, which asks Windows for
                    // elevation, and true tells the caller to build no form.
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        // Each argument is wrapped in double quotes and followed by a space, so a
                        // path with spaces stays one argument in the new process.
                        foreach (string s in args)
                            sb.Append("\"" + s + "\" ");
                        Process process =
                            new Process
                            {
                                StartInfo =
                                    new ProcessStartInfo(Application.ExecutablePath, sb.ToString())
                                    {
                                        UseShellExecute = true,
                                        Verb = "runas"
                                    }
                            };
                        // Start does not wait; the elevated copy blocks on the same named mutex
                        // until this instance releases it in MainProc's finally block.
                        process.Start();
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // Declining the elevation prompt raises Win32Exception; the user is told
                        // the operation was cancelled, and true is still returned.
                        MessageBox.Show("Операція скасована користувачем");
                    }

                    return true;
                }
            }

            // False means the probe succeeded and the caller goes on to build its form.
            return false;
        }
        //---------------------------------------------------------------------------
        private static bool IsPresentingInRegistry()
        {
            // Searches up to six places and stops at the first hit: the machine hive in the native
            // view, its Wow6432Node path and, for a 32-bit process, the 64-bit view; then the same
            // three in the current-user hive.
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey intSrv = localMachine.OpenSubKey("software\\RenroDor", false);
            if (IsPresentingKeyInRegistry(intSrv))
                return true;

            intSrv = localMachine.OpenSubKey("software\\Wow6432Node\\RenroDor", false);
            if (IsPresentingKeyInRegistry(intSrv))
                return true;

            // IntPtr.Size of 4 means a 32-bit process, whose plain OpenSubKey is redirected to the
            // 32-bit view, so the 64-bit view is opened explicitly with the flag.
            if (IntPtr.Size == 4)
            {
                intSrv = localMachine.OpenSubKey("software\\RenroDor", false, RegWow64Options.KEY_WOW64_64KEY);
                if (IsPresentingKeyInRegistry(intSrv))
                    return true;
            }

            RegistryKey currUser = Registry.CurrentUser;

            intSrv = currUser.OpenSubKey("software\\RenroDor", false);
            if (IsPresentingKeyInRegistry(intSrv))
                return true;

            intSrv = currUser.OpenSubKey("software\\Wow6432Node\\RenroDor", false);
            if (IsPresentingKeyInRegistry(intSrv))
                return true;

            if (IntPtr.Size == 4)
            {
                intSrv = currUser.OpenSubKey("software\\RenroDor", false, RegWow64Options.KEY_WOW64_64KEY);
                if (IsPresentingKeyInRegistry(intSrv))
                    return true;
            }
            
            return false;
        }
        //---------------------------------------------------------------------------
        private static bool IsPresentingKeyInRegistry(RegistryKey rKey)
        {
            // using disposes the key passed in, so each key opened by IsPresentingInRegistry is
            // closed here; a null key, from a path that does not exist, returns false.
            using (rKey)
            if (rKey != null)
            {
                string[] names = rKey.GetSubKeyNames();
                foreach (string s in names)
                {
                    // ToUpper makes the prefix match case-insensitive, so a subkey starting with
                    // the expected text in any letter case counts as an installed copy.
                    if (s.ToUpper().StartsWith("BUSINESSDOC"))
                        return true;
                }
            }
            return false;
        }
        //---------------------------------------------------------------------------
        public static void SetUkUaCulture()
        {
            // Fixes UI and formatting culture for the current thread and the Windows Forms
            // application, whatever the system settings are.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("uk-UA");
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("uk-UA");
            System.Windows.Forms.Application.CurrentCulture = new System.Globalization.CultureInfo("uk-UA");
            try
            {
                // Also replaces the runtime's private cached user default culture, which threads
                // that never had a culture set fall back to; a missing field or failed write is
                // ignored.
                var info = typeof(System.Globalization.CultureInfo).GetField("m_userDefaultCulture", BindingFlags.NonPublic | BindingFlags.Static);
                if (info != null)
                    info.SetValue(null, new System.Globalization.CultureInfo("uk-UA"));
            }
            catch
            { }
        }
        //---------------------------------------------------------------------------
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Handling ThreadException keeps the message loop running after the text is shown.
            Utils.SafeShowMessage(e.Exception.ToString());
        }
        //---------------------------------------------------------------------------
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This event cannot stop the process from ending; it only shows the exception text
            // first.
            Utils.SafeShowMessage(e.ExceptionObject.ToString());
        }
        //---------------------------------------------------------------------------
        internal static void WaitForExitParentProcess(int? pid)
        {
            if( pid.HasValue )
            {
                try
                {
                    // GetProcessById throws when no process has that id, for example after the
                    // parent has exited; the catch turns that into no wait.
                    Process proc = Process.GetProcessById( pid.Value );
                    if (proc != null)
                    {
                        if( string.Compare( proc.ProcessName, "update", true ) == 0 )  // Батьківський процес update - ждем завершення
                        {
                            // WaitForExit has no timeout, so a parent that never ends keeps this
                            // instance waiting.
                            proc.WaitForExit();
                        }
                    }
                }
                catch { }
            }
        }
    }
}
