/*
 * Runs the updater as a chain of update.exe launches. Each stage does its part and then starts
 * update.exe again with "-o <operation>", the wait suffixes from AddWaitForExitSuffixes and the
 * flags from AddCmdParams, so state reaches the next stage through the command line and the shared
 * UpdGlobals fields. The Get*Form methods prepare a stage by stopping processes and services,
 * checking the database link or creating a temp unpack folder, and return the window that does the
 * work, or null to abort. DoOpUnPack compares the package's version window with the installed
 * version and picks the next stage. DoOpUpgradeUpdate saves the updater's own files under _tmp
 * names and DoOpRevertUpdate copies them back, while DoOpUpgrade cleans up or starts a revert.
 * DeleteList carries out a modify.txt script of RUN, DELETE and REPLACE lines kept inside the
 * install folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using MELVILIA.Config;

namespace update
{
    /// <summary>
    /// Static helpers with no fields of their own: all shared state is in UpdGlobals, so which
    /// fields a caller has set before calling a method decides what it does.
    /// </summary>
    static class UpdateOperations
    {
        /// <summary>
        /// Kills every process whose module name is in the list below and whose program folder
        /// equals zvitDir. Both sides are upper-cased and lose one trailing slash before they are
        /// compared. For example, C:\App\BOOM\boom.exe gives execDir C:\APP\BOOM, then C:\APP,
        /// which matches zvitDir "c:\app\". Every exception is swallowed, so the method never
        /// throws, and a process that cannot be killed keeps running.
        /// </summary>
        public static void KillUnicrypt(string zvitDir)
        {
            try
            {
                Process[] processes = Process.GetProcesses();
                // Upper-casing both paths makes the folder comparison case-insensitive. An empty
                // zvitDir makes the index below throw, and the outer catch absorbs that, so
                // nothing is killed.
                string cmpDir = zvitDir.ToUpper();
                if (cmpDir[cmpDir.Length - 1] == '\\' || cmpDir[cmpDir.Length - 1] == '/')
                {
                    cmpDir = cmpDir.Substring(0, cmpDir.Length - 1);
                }
                string execDir;
                string processName;

                // Computed once before the loop because it decides whether EZVITINFO.EXE is a
                // target for this install.
                var is1C = Utils.Is1C(zvitDir);

                foreach (Process p in processes)
                {
                    try
                    {
                        // Reading MainModule can throw for processes this one is not allowed to
                        // inspect. Such processes are skipped through the continue in the catch
                        // below, so they are never killed.
                        processName = p.MainModule.ModuleName.ToUpper();
                        execDir = Path.GetDirectoryName(p.MainModule.FileName).ToUpper();
                        if (execDir[execDir.Length - 1] == '\\' || execDir[execDir.Length - 1] == '/')
                        {
                            execDir = execDir.Substring(0, execDir.Length - 1);
                        }
                        // Folds a BOOM subfolder onto its parent folder, so processes started from
                        // there compare equal to the install folder.
                        if (execDir.EndsWith(@"\BOOM"))
                        {
                            execDir = execDir.Replace(@"\BOOM", "");
                        }
                    }
                    catch
                    {
                        continue;
                    }
                    // EZVITINFO.EXE counts only when the install is not 1C; every name must run
                    // from zvitDir.
                    if ((!is1C && processName == "EZVITINFO.EXE" ||
                        processName == "UNICRYPTC.EXE" ||
                        processName == "UNICRYPTH.EXE" ||
                        processName == "BACKUPMANAGER.EXE" ||
                        processName == "ZVITOLEDBSRV.EXE" ||
                        processName == "BOOM.EXE" ||
                        processName == "BOOM.CLIENT") &&
                        execDir == cmpDir)
                    {
                        // A failed Kill, for example on a process that has already exited, is
                        // ignored so that the remaining processes are still checked.
                        try
                        {
                            p.Kill();
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads ZVITPUBLISHEDOBJECTS.DLL from the install folder by reflection and creates
        /// ZvitPublishedObjects.Server.UpdaterUtils. It passes true when a constructor taking one
        /// Boolean exists and uses the parameterless one otherwise, then calls its
        /// CheckDBConnection. Returns true only when that call comes back without throwing. If the
        /// type is not found it returns false without logging. Any exception is logged and also
        /// yields false.
        /// </summary>
        private static Boolean CheckDBConnection(string zvitDir)
        {
            try
            {
                Utils.LoadIfacesConfig(zvitDir);
                // LoadFile is used only to read the assembly name. The type is taken from
                // Assembly.Load with that name, which resolves the assembly through the regular
                // load context.
                Type genClass = Assembly.Load(Assembly.LoadFile(Path.Combine(zvitDir, "ZVITPUBLISHEDOBJECTS.DLL")).GetName()).GetType("ZvitPublishedObjects.Server.UpdaterUtils");
                if (genClass != null)
                {
                    object updaterUtils;
                    if (genClass.GetConstructor(new Type[] { typeof(Boolean) }) != null)
                    {
                        updaterUtils = Activator.CreateInstance(genClass, new object[] { true });
                    }
                    else
                    {
                        updaterUtils = Activator.CreateInstance(genClass);
                    }
                    // Called with no arguments and the return value is ignored, so only the
                    // absence of an exception signals a working connection.
                    genClass.GetMethod("CheckDBConnection").Invoke(updaterUtils, new object[] { });
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                MELVILIA.Config.Logger.LogException(ex);
            }
            return false;
        }
        /// <summary>
        /// True when ConnectionType is FB in any case and ConnectionString has no SERVER= part. For
        /// example, "fb" with "Database=C:\DB\X.FDB" gives true, and adding "Server=host" gives
        /// false. GetUnpackForm uses a true result to skip the reflected connection test.
        /// </summary>
        private static Boolean CheckFBEmbedded(string zvitDir)
        {
            if (Utils.GetConfigParamAttributes(zvitDir, "ConnectionType", false).ToUpper() == "FB"
                && !Utils.GetConfigParamAttributes(zvitDir, "ConnectionString", false).ToUpper().Contains("SERVER="))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds an operation tag ending in the current process id:
        /// "&lt;opName&gt;-&lt;userId&gt;:&lt;pid&gt;" when UpdGlobals.UserId is set, otherwise
        /// "&lt;opName&gt;:&lt;pid&gt;". For example, "UA" with user 5 and pid 1234 gives
        /// "UA-5:1234". DoOpUpgrade passes it, prefixed with "/", as the first argument of
        /// update_tmp.exe.
        /// </summary>
        internal static String AddWaitForExitSuffixes(String opName)
        {
            if (UpdGlobals.UserId != null)
            {
                return opName + "-" + UpdGlobals.UserId.Value.ToString() + ":" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            }
            return opName + ":" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
        }
        /// <summary>
        /// Command-line form of the same data: " -u &lt;userId&gt;" only when a user id is set,
        /// then always " -p &lt;pid&gt;". For example, user 5 and pid 1234 give " -u 5 -p 1234".
        /// The leading spaces let it be appended straight after a quoted argument.
        /// </summary>
        internal static String AddWaitForExitSuffixes()
        {
            StringBuilder sb = new StringBuilder();
            if (UpdGlobals.UserId != null)
            {
                sb.Append(" -u ");
                sb.Append(UpdGlobals.UserId.Value.ToString());
            }
            sb.Append(" -p ");
            sb.Append(System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            return sb.ToString();
        }
        /// <summary>
        /// Rebuilds the flags that carry UpdGlobals into the next stage: -z with the quoted folder,
        /// -i for AutoInstall, -r for RunEzvit, -m with the quoted message and -l with the quoted
        /// log file. Empty or false values are left out. For example, zvitDir C:\App with only
        /// AutoInstall set gives ` -z "C:\App" -i`.
        /// </summary>
        internal static String AddCmdParams(String zvitDir)
        {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(zvitDir))
            {
                sb.Append(" -z \"");
                sb.Append(zvitDir);
                sb.Append("\"");
            }
            if (UpdGlobals.AutoInstall)
            {
                sb.Append(" -i");
            }
            if (UpdGlobals.RunEzvit)
            {
                sb.Append(" -r");
            }
            if (!String.IsNullOrEmpty(UpdGlobals.MessText))
            {
                sb.Append(" -m \"");
                sb.Append(UpdGlobals.MessText);
                sb.Append("\"");
            }
            if (!string.IsNullOrEmpty(UpdGlobals.LogFile))
            {
                sb.Append(" -l \"");
                sb.Append(UpdGlobals.LogFile);
                sb.Append("\"");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Packs CONFIG\global.xml, next to the running executable, through ZvitConfig. It does so
        /// only when IsXmlHiddenSign reports that the file does not yet carry the packed marker,
        /// and does nothing when the file is absent.
        /// </summary>
        public static void DoPack()
        {
            string pathConfigFile = Path.Combine(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "CONFIG"), "global.xml");
            if (File.Exists(pathConfigFile))
            {
                if (!ZvitConfig.IsXmlHiddenSign(pathConfigFile))  //Global.xml - не упакований
                {
                    ZvitConfig.PackHidenBytesInFile(pathConfigFile);
                }
            }
        }

        /// <summary>
        /// Reads every existing file named in Utils.PackedConfig under CONFIG as a whole, passes it
        /// through FilePacker.PackBAS and writes the result back in place. Unlike DoPack, there is
        /// no already-packed test. Missing files are skipped.
        /// </summary>
        public static void DoPackAll()
        {
            foreach (var config in Utils.PackedConfig)
            {
                string pathConfigFile = Path.Combine(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "CONFIG"), config);
                if (File.Exists(pathConfigFile))
                {
                    byte[] xmlBytes = File.ReadAllBytes(pathConfigFile);
                    xmlBytes = FilePacker.PackBAS(xmlBytes);
                    File.WriteAllBytes(pathConfigFile, xmlBytes);
                }
            }
        }
        /// <summary>
        /// Stage that replaces the updater's own files. For each listed file present in the
        /// package, the installed copy is first saved under its _tmp name and then overwritten from
        /// unpackedDir. The configs named in Utils.ConfigList are saved under their tempName both
        /// in the install folder and in the package folder. After modify.txt has run through
        /// DeleteList, the freshly copied update.exe is started with -o Upgrade to apply the rest
        /// of the package.
        /// </summary>
        public static void DoOpUpgradeUpdate(string unpackedDir, string zvitDir)
        {
            // Nothing in this method catches exceptions, so after this pause a locked or missing
            // file makes File.Copy throw and aborts the stage in the caller.
            Thread.Sleep(2000);
            // for upgrade update renamed curent files.
            foreach (var updateFile in new[]
                             {
                                            ("update.exe","update_tmp.exe"), 
                                            ("updategui.dll","updategui_tmp.dll"),
                                            ("update.exe.config","update.exe_tmp.config"), 
                                            ("ICSharpCode.SharpZipLib.dll","ICSharpCode.SharpZipLib_tmp.dll"), 
                                            ("SevenZip.dll","SevenZip_tmp.dll"), 
                                            ("ModifyAPConfig.exe","ModifyAPConfig_tmp.exe"), 
                                            ("Devart.Data.dll","Devart.Data_tmp.dll"), 
                                            ("Devart.Data.Oracle.dll","Devart.Data.Oracle_tmp.dll"), 
                                            ("modify.txt","modify_tmp.txt"), 
                                            ("Npgsql.dll","Npgsql_tmp.dll"),
                                            ("System.Text.Json.dll","System.Text.Json_tmp.dll")
                             }
                )
            {
                // Item1 is the live file name and Item2 the backup name, for example update.exe
                // and update_tmp.exe. DoOpRevertUpdate copies these backups back, and DoOpUpgrade
                // looks for update_tmp.exe.
                var fileName = updateFile.Item1;
                var fileToCreateName = updateFile.Item2;
                var sourceUpdFilePath = System.IO.Path.Combine(unpackedDir, fileName);
                var destPath = Path.Combine(zvitDir, fileName);
                if (File.Exists(sourceUpdFilePath))
                {
                    Logger.Write(MELVILIA.Config.LogLevel.INFO, "Оновлення " + fileName);

                    // A backup is made only when an installed copy exists. A file that is new to
                    // this install gets no _tmp copy, so a revert leaves it in place.
                    if (File.Exists(destPath))
                    {
                        Logger.Write(MELVILIA.Config.LogLevel.INFO, "Створення " + fileToCreateName);

                        File.Copy(destPath,
                                 System.IO.Path.Combine(zvitDir, fileToCreateName),
                                    overwrite: true
                            );
                    }
                    // Overwrite is on, so the installed file is replaced. The same applies to the
                    // _tmp copy above when a previous run left one behind.
                    File.Copy(sourceUpdFilePath, destPath, overwrite: true);
                }
            }

            //renamed config
            foreach (var configName in Utils.ConfigList)
            {
                // Config backups do not depend on the package: every config in Utils.ConfigList
                // that exists in zvitDir is saved.
                var destPath = Path.Combine(zvitDir, configName.name);
                if (File.Exists(destPath))
                {
                    Logger.Write(MELVILIA.Config.LogLevel.INFO, "Створення " + configName.tempName);

                    // The target folder is UpdGlobals.ZvitDir rather than the zvitDir parameter,
                    // so this copy lands beside the installed config only when the caller has set
                    // the two to the same folder.
                    File.Copy(destPath,
                        System.IO.Path.Combine(UpdGlobals.ZvitDir, configName.tempName),
                        overwrite: true);
                    // Takes subfolder "1" of UpdGlobals.UnpackedDir when it exists and the folder
                    // itself otherwise. A second copy of each config is saved there.
                    string unpackDirUpgradeUpdate = Directory.Exists(Path.Combine(UpdGlobals.UnpackedDir, "1"))
                         ? Path.Combine(UpdGlobals.UnpackedDir, "1")
                         : UpdGlobals.UnpackedDir;
                    File.Copy(destPath,
                        System.IO.Path.Combine(unpackDirUpgradeUpdate, configName.tempName),
                        overwrite: true);
                }
            }
            // The modify.txt processed here is the one just copied from the package into zvitDir,
            // so its commands run before the next stage starts.
            DeleteList(zvitDir);

            // Starts the update.exe that was just copied in. For example, the arguments can read `
            // -o Upgrade -d "C:\T\x" -p 1234 -z "C:\App" -i`.
            Utils.StartProcessWithDirCheck(Path.Combine(zvitDir, "update.exe"), " -o " + UpdateOperType.Upgrade.ToString() + " -d \"" + unpackedDir + "\"" + UpdateOperations.AddWaitForExitSuffixes() + AddCmdParams(zvitDir), zvitDir);
        }      

        /// <summary>
        /// Reverse of DoOpUpgradeUpdate inside zvitDir: each existing _tmp file is copied back over
        /// its live name, and each config tempName copy over its name. The _tmp files themselves
        /// stay. The list holds the same pairs as the upgrade list in a different order. Exceptions
        /// are not caught here.
        /// </summary>
        public static void DoOpRevertUpdate(string backupDir, string zvitDir)
        {
            Thread.Sleep(2000);
            foreach (var updateFile in new[]
                                   {
                                        ("update_tmp.exe","update.exe"), 
                                        ("updategui_tmp.dll","updategui.dll"),
                                        ("update.exe_tmp.config", "update.exe.config"), 
                                        ("ICSharpCode.SharpZipLib_tmp.dll", "ICSharpCode.SharpZipLib.dll"),
                                        ("modify_tmp.txt", "modify.txt"),
                                        ("ModifyAPConfig_tmp.exe", "ModifyAPConfig.exe"), 
                                        ("SevenZip_tmp.dll", "SevenZip.dll"), 
                                        ("Devart.Data_tmp.dll", "Devart.Data.dll"), 
                                        ("Devart.Data.Oracle_tmp.dll", "Devart.Data.Oracle.dll"), 
                                        ("Npgsql_tmp.dll", "Npgsql.dll"),
                                        ("System.Text.Json_tmp.dll", "System.Text.Json.dll")
                                   }
                      )
            {
                var sourceUpdFilePath = Path.Combine(zvitDir, updateFile.Item1);
                var destPath = Path.Combine(zvitDir, updateFile.Item2);
                if (File.Exists(sourceUpdFilePath))
                {
                    Logger.Write(MELVILIA.Config.LogLevel.INFO, "Відновлення " + updateFile.Item2);

                    File.Copy(sourceUpdFilePath, destPath, overwrite: true);
                }
            }

            //renamed config
            foreach (var configName in Utils.ConfigList)
            {
                var sourceUpdFilePath = Path.Combine(zvitDir, configName.tempName);
                var destPath = Path.Combine(zvitDir, configName.name);
                if (File.Exists(sourceUpdFilePath))
                {
                    Logger.Write(MELVILIA.Config.LogLevel.INFO, "Відновлення " + configName.name);

                    File.Copy(sourceUpdFilePath, destPath, overwrite: true);
                }
            }

            // Continues only when a saved update_tmp.exe or updategui_tmp.dll exists. Otherwise it
            // returns after the copies, without starting another update.exe.
            if (!(File.Exists(Path.Combine(zvitDir, "update_tmp.exe")) || File.Exists(Path.Combine(zvitDir, "updategui_tmp.dll"))))
            {
                return;
            }
            Utils.StartProcessWithDirCheck(Path.Combine(zvitDir, "update.exe"), " -o " + UpdateOperType.Revert.ToString() + " -b \"" + backupDir + "\"" + UpdateOperations.AddWaitForExitSuffixes() + AddCmdParams(zvitDir), zvitDir);
        }

        /// <summary>
        /// Обработка унакета
        /// </summary>
        /// <param name="userSelect"></param>
        public static void DoOpUnPack(bool userSelect)
        {
            // Without an unpack folder there is no package to examine, so the method returns
            // without deleting anything.
            if (String.IsNullOrEmpty(UpdGlobals.UnpackedDir))
            {
                return;
            }
            // The package declares a version window: start and end. Installation proceeds
            // only when start <= installed < end.
            int startVer = 0, startRel = 0, startBld = 0;
            int endVer = 0, endRel = 0, endBld = 0;
            // The end version is read only if the start version was read, so endVer, endRel and
            // endBld stay 0 when hasStart is false.
            bool hasStart = Utils.GetStartVersion(UpdGlobals.UnpackedDir, out startVer, out startRel, out startBld);
            bool hasEnd = hasStart && Utils.GetEndVersion(UpdGlobals.UnpackedDir, out endVer, out endRel, out endBld);
            // When either version marker is missing, the else branch at the end deletes the
            // unpacked package.
            if (hasStart && hasEnd)
            {
                string zvitDir;
                if (userSelect)
                {
                    // Interactive path: the package comment is shown first, and any result other
                    // than OK deletes the package and stops.
                    using (FormUpdComment formComment = new FormUpdComment(UpdGlobals.UnpackedDir))
                    {
                        if (formComment.ShowDialog() != DialogResult.OK)
                        {
                            MELVILIA.Config.Logger.Write(LogLevel.INFO, "Видалення каталогу розпакованого оновлення: " + UpdGlobals.UnpackedDir);
                            Directory.Delete(UpdGlobals.UnpackedDir, true);
                            return;
                        }
                    }
                    // The selection form receives both ends of the version window. Cancelling it
                    // also deletes the package, and on OK its ZvitDir becomes the target.
                    using (FormSelZvit sel = new FormSelZvit(startVer, startRel, startBld, endVer, endRel, endBld))
                    {
                        if (sel.ShowDialog() != DialogResult.OK)
                        {
                            MELVILIA.Config.Logger.Write(LogLevel.INFO, "Видалення каталогу розпакованого оновлення: " + UpdGlobals.UnpackedDir);
                            Directory.Delete(UpdGlobals.UnpackedDir, true);
                            return;
                        }
                        zvitDir = sel.ZvitDir;
                    }
                }
                else
                {
                    // A command-line argument such as "C:\App\" can arrive as C:\App" because the
                    // backslash escapes the closing quote. The quote is stripped first, then one
                    // trailing separator, leaving C:\App.
                    zvitDir = UpdGlobals.ZvitDir;
                    if (zvitDir[zvitDir.Length - 1].ToString() == "\"")
                    {
                        zvitDir = zvitDir.Substring(0, zvitDir.Length - 1); //Утверждается экспериментальным путем что без обратного слеша путь будет указывать на каталоги рядом
                    }
                    if (zvitDir[zvitDir.Length - 1] == Path.AltDirectorySeparatorChar || zvitDir[zvitDir.Length - 1] == Path.DirectorySeparatorChar)
                    {
                        zvitDir = zvitDir.Remove(zvitDir.Length - 1);
                    }
                }
                // A target folder that does not exist discards the package.
                if (!Directory.Exists(zvitDir))
                {
                    MELVILIA.Config.Logger.Write(LogLevel.INFO, "Видалення каталогу розпакованого оновлення: " + UpdGlobals.UnpackedDir);
                    Directory.Delete(UpdGlobals.UnpackedDir, true);
                    return;
                }
                int ver, rel, bld;
                // If the installed version cannot be read, the method returns here and, unlike the
                // other exits, keeps the unpacked package.
                if (!Utils.GetDirVersion(zvitDir, out ver, out rel, out bld))
                    return;
                // System.Version compares major, then minor, then build. For a window 11.1.5 to
                // 11.2.0 with 11.1.7 installed, start 11.1.5 <= 11.1.7 < 11.2.0, so installation
                // goes on. With 11.2.0 installed the package is dropped silently.
                Version zvitVersion = new Version(ver, rel, bld);
                Version startVersion = new Version(startVer, startRel, startBld);
                Version endVersion = new Version(endVer, endRel, endBld);
                bool is1C = Utils.Is1C(zvitDir);
                // Installed version older than the window start. Under auto-install, a
                // non-interactive run with non-blank MessText appends "Error" plus that text to
                // LOG\Planner.log. Otherwise a message box names both versions. Either way the
                // package is deleted, ignoring any failure.
                if (startVersion > zvitVersion)
                {
                    if (UpdGlobals.AutoInstall)
                    {
                        if (!userSelect && UpdGlobals.MessText.Trim() != String.Empty)
                        {
                            Utils.AddLog(string.Format("Error{0}", UpdGlobals.MessText), Path.Combine(UpdGlobals.ZvitDir, @"LOG\Planner.log"));
                        }
                    }
                    else
                    {
                        MessageBox.Show(String.Format(Properties.Resources.ErrorVersion1, Utils.VersionToString(ver, rel, bld), Utils.VersionToString(startVer, startRel, startBld)),
                                      "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    try
                    {
                        MELVILIA.Config.Logger.Write(LogLevel.INFO, "Видалення каталогу розпакованого оновлення: " + UpdGlobals.UnpackedDir);
                        Directory.Delete(UpdGlobals.UnpackedDir, true);
                    }
                    catch { }
                    return;
                }
                // Installed version already at or past the end of the window: the package is
                // deleted without any message.
                if (zvitVersion >= endVersion)
                {
                    try
                    {
                        MELVILIA.Config.Logger.Write(LogLevel.INFO, "Видалення каталогу розпакованого оновлення: " + UpdGlobals.UnpackedDir);
                        Directory.Delete(UpdGlobals.UnpackedDir, true);
                    }
                    catch { }
                    return;
                }
                // The prerequisite check applies only to packages whose end is 11.2 or later with
                // major 11 outside 1C, or 1.2 or later with major 1 under 1C. For example, end
                // 11.3 on a non-1C install is checked, while end 11.1 is not.
                if ((!is1C && (endVer == 11 && endRel >= 2)) || (is1C && (endVer == 1 && endRel >= 2)))
                {
                    if (!(MELVILIA.Config.InstallHelper.CheckIsNet4Installed() && MELVILIA.Config.InstallHelper.CheckIsVC2015_19Installed()))
                    {
                        // The package is deleted before the message is built, so running again
                        // needs a fresh package.
                        StringBuilder sb = new StringBuilder();
                        try
                        {
                            MELVILIA.Config.Logger.Write(LogLevel.INFO, "Видалення каталогу розпакованого оновлення: " + UpdGlobals.UnpackedDir);
                            Directory.Delete(UpdGlobals.UnpackedDir, true);
                        }
                        catch
                        { }
                        if (!MELVILIA.Config.InstallHelper.CheckIsNet4Installed())
                        {
                            sb.AppendLine("У вас не встановлена версія .NET Framework 4.8,");
                            sb.AppendLine("яка необхідна для коректного оновлення та роботи програми.");
                        }
                        if (!MELVILIA.Config.InstallHelper.CheckIsVC2015_19Installed())
                        {
                            sb.AppendLine("У вас не встановлено пакет Microsoft Visual C++ 2015-2019,");
                            sb.AppendLine("який необхідний для коректного оновлення та роботи програми.");
                        }

                        // The closing line depends on the install type and then on the Windows
                        // major version, where 6 and above covers Vista and later.
                        if (is1C)
                        {
                            sb.AppendLine("Зверніться до адміністратора або зателефонуйте до технічної підтримки.");
                        }
                        else if (System.Environment.OSVersion.Version.Major >= 6)
                        {
                            sb.AppendLine("Зверніться до адміністратора або до організації, що вас обслуговує");
                        }
                        else
                        {
                            sb.AppendLine("Зверніться до адміністратора або зателефонуйте за номером телефону (000) 000-00-00");
                        }
                        // Under auto-install the text is built but neither shown nor logged; only
                        // the package deletion was logged.
                        if (!UpdGlobals.AutoInstall)
                        {
                            MessageBox.Show(sb.ToString());
                        }
                        return;
                    }
                }
                // Stores the chosen folder in UpdGlobals, so KillUnicrypt and the following stage
                // (through -z) use it.
                UpdGlobals.ZvitDir = zvitDir;
                KillUnicrypt(UpdGlobals.ZvitDir);

                string updatePath = Path.Combine(UpdGlobals.UnpackedDir, "update.exe");

                // Both paths are made absolute before they go into a child's command line, since
                // the child's working directory may differ.
                UpdGlobals.UnpackedDir = Path.GetFullPath(UpdGlobals.UnpackedDir);
                UpdGlobals.ZvitDir = Path.GetFullPath(UpdGlobals.ZvitDir);
                // A trailing separator is removed because inside quotes it would escape the
                // closing quote: -d "C:\T\x\" would parse as C:\T\x" plus the rest of the line.
                if (UpdGlobals.UnpackedDir[UpdGlobals.UnpackedDir.Length - 1] == Path.AltDirectorySeparatorChar ||
                    UpdGlobals.UnpackedDir[UpdGlobals.UnpackedDir.Length - 1] == Path.DirectorySeparatorChar)
                {
                    UpdGlobals.UnpackedDir = UpdGlobals.UnpackedDir.Remove(UpdGlobals.UnpackedDir.Length - 1);
                }
                if (UpdGlobals.ZvitDir[UpdGlobals.ZvitDir.Length - 1] == Path.AltDirectorySeparatorChar ||
                    UpdGlobals.ZvitDir[UpdGlobals.ZvitDir.Length - 1] == Path.DirectorySeparatorChar)
                {
                    UpdGlobals.ZvitDir = UpdGlobals.ZvitDir.Remove(UpdGlobals.ZvitDir.Length - 1);
                }

                // A package that carries its own update.exe first runs that copy with -o
                // UpgradeUpdate, so the updater is replaced before everything else. Otherwise the
                // installed update.exe is started with -o Upgrade.
                if (File.Exists(updatePath))
                {
                    Utils.StartProcessWithDirCheck(Path.Combine(UpdGlobals.UnpackedDir, "update.exe"), " -o " + UpdateOperType.UpgradeUpdate.ToString() + " -d \"" + UpdGlobals.UnpackedDir + "\"" + UpdateOperations.AddWaitForExitSuffixes() + AddCmdParams(UpdGlobals.ZvitDir), UpdGlobals.ZvitDir);
                    return;
                }
                Utils.StartProcessWithDirCheck(Path.Combine(UpdGlobals.ZvitDir, "update.exe"), " -o " + UpdateOperType.Upgrade.ToString() + " -d \"" + UpdGlobals.UnpackedDir + "\"" + UpdateOperations.AddWaitForExitSuffixes() + AddCmdParams(UpdGlobals.ZvitDir), UpdGlobals.ZvitDir);
            }
            else
            {
                MELVILIA.Config.Logger.Write(LogLevel.INFO, "Видалення каталогу розпакованого оновлення: " + UpdGlobals.UnpackedDir);
                Directory.Delete(UpdGlobals.UnpackedDir, true);
            }
        }
        /// <summary>
        /// Обработка обновления
        /// </summary>
        public static void DoOpUpgrade()
        {
            // Final stage after the package has been applied. It deletes the package and
            // TEMP\TmpUpdHist and ignores failures of both. When UpdGlobals.NeedToRevert is set
            // with a BackupDir, it starts a revert and returns. Otherwise it runs DeleteUpdateTmp
            // and kills the listed processes through KillUnicrypt.
            int endVer = 0, endRel = 0, endBld = 0;
            try
            {
                // A failure to read the end version is ignored and leaves endVer, endRel and
                // endBld at 0.
                Utils.GetEndVersion(UpdGlobals.UnpackedDir, out endVer, out endRel, out endBld);
            }
            catch { }
            // The package is deleted before a revert is chosen; the revert uses only BackupDir and
            // ZvitDir.
            try
            {
                MELVILIA.Config.Logger.Write(LogLevel.INFO, "Видалення каталогу розпакованого оновлення: " + UpdGlobals.UnpackedDir);
                Directory.Delete(UpdGlobals.UnpackedDir, true);
            }
            catch { }
            try
            {
                // Очищаем папку с временными файлами.
                string tmpHistPath = Path.Combine(UpdGlobals.ZvitDir, @"TEMP\TmpUpdHist");
                if (Directory.Exists(tmpHistPath))
                    Directory.Delete(tmpHistPath, true);
            }
            catch { }
            // A revert needs both the flag and a backup folder. With either one missing, the
            // method takes the cleanup path below.
            if (UpdGlobals.NeedToRevert && !String.IsNullOrEmpty(UpdGlobals.BackupDir))
            {
                string updateTmpPathEXE = Path.Combine(UpdGlobals.ZvitDir, "update_tmp.exe");
                bool updateTmpExists = File.Exists(updateTmpPathEXE);
                // update_tmp.exe is the updater that DoOpUpgradeUpdate saved, and it receives
                // positional arguments. For example: `/UA-5:1234 "C:\B" "C:\App" "AUTO" "True"
                // "msg" "false"`. Here AUTO is empty without auto-install and RunEzvit appears as
                // True or False.
                if (updateTmpExists)
                    Utils.StartProcessWithDirCheck(updateTmpPathEXE,
                                            "/" + UpdateOperations.AddWaitForExitSuffixes("UA") + " \"" + UpdGlobals.BackupDir + "\" \"" + UpdGlobals.ZvitDir + "\" \"" +
                                            (UpdGlobals.AutoInstall ? "AUTO" : "") + "\" \"" + UpdGlobals.RunEzvit.ToString() + "\" \"" + UpdGlobals.MessText + "\" \"false\"",
                                            UpdGlobals.ZvitDir);
                else
                {
                    // In this branch updateTmpExists is false, so the operation passed is always
                    // Revert.
                    Utils.StartProcessWithDirCheck(Path.Combine(UpdGlobals.ZvitDir, "update.exe"),
                    " -o " + (updateTmpExists ? UpdateOperType.Revert1.ToString() : UpdateOperType.Revert.ToString()) + " -b \"" + UpdGlobals.BackupDir + "\"" + UpdateOperations.AddWaitForExitSuffixes() + AddCmdParams(UpdGlobals.ZvitDir),
                    UpdGlobals.ZvitDir);
                }
                // Returning here skips DeleteUpdateTmp and KillUnicrypt for the revert case.
                return;
            }
            try
            {
                // Reached only when no revert was started; its failures are ignored, like those of
                // the KillUnicrypt call after it.
                UpdGlobals.DeleteUpdateTmp(UpdGlobals.ZvitDir);
            }
            catch { }
            try
            {
                KillUnicrypt(UpdGlobals.ZvitDir);
            }
            catch { }
        }

        /// <summary>
        /// If the list file exists, the installed update.exe is started with -o Unpack and -f for
        /// the file. Otherwise ServiceControl.StartBoundApplications is called, the counterpart of
        /// the ShutDownBoundApplications calls in the Get*Form methods.
        /// </summary>
        public static void DoOpUnPackList(string unpackFile)
        {
            if (File.Exists(unpackFile))
            {
                Utils.StartProcess(Path.Combine(UpdGlobals.ZvitDir, "update.exe"), " -o " + UpdateOperType.Unpack.ToString() + " -f \"" + unpackFile + "\"" + UpdateOperations.AddWaitForExitSuffixes() + AddCmdParams(UpdGlobals.ZvitDir));
            }
            else
            {
                ServiceControl.StartBoundApplications();
            }
        }

        /// <summary>
        /// Writes the list text to UnpackFileList.txt next to the executable in code page 1251 and
        /// passes that path with -o Unpack. GetUnpackForm recognises the file name, reads it with
        /// the same encoding and deletes it. An empty list only restarts the bound applications.
        /// </summary>
        public static void DoOpLoadWebList(string unpackFileList)
        {
            if (!string.IsNullOrEmpty(unpackFileList))
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"UnpackFileList.txt");
                using (StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding(1251)))
                {
                    sw.Write(unpackFileList);
                }

                Utils.StartProcess(Path.Combine(UpdGlobals.ZvitDir, "update.exe"), " -o " + UpdateOperType.Unpack.ToString() + " -f \"" + path + "\"" + UpdateOperations.AddWaitForExitSuffixes() + AddCmdParams(UpdGlobals.ZvitDir));
            }
            else
            {
                ServiceControl.StartBoundApplications();
            }
        }

        /// <summary>
        /// Returns FormUnpackList only when the install folder exists, its version is readable and
        /// the bound applications were shut down and reported stopped. Every other case returns
        /// null.
        /// </summary>
        public static Form GetUnpackListForm(string patchDir)
        {
            if (!Directory.Exists(UpdGlobals.ZvitDir))
                return null;
            int ver, rel, bld;
            if (Utils.GetDirVersion(UpdGlobals.ZvitDir, out ver, out rel, out bld))
            {
                Version zvitVersion = new Version(ver, rel, bld);
                List<Process> processesEzvit = Utils.GetProcListByNameAndExecuteDir(@"ezvit", UpdGlobals.ZvitDir);
                if (processesEzvit.Count > 0)
                {
                    // After the close request, several ezvit processes are killed at once, while a
                    // single one is waited for through WaitForm with a text chosen by Is1C.
                    MessageToMainProc.ShowCloseWnd();
                    if (processesEzvit.Count > 1)
                    {
                        foreach (Process p in processesEzvit)
                        {
                            p.Kill();
                        }
                    }
                    else
                    {
                        Process p = processesEzvit[0];
                        string text = Utils.Is1C(UpdGlobals.ZvitDir) ? Properties.Resources.WaitForClose1C : Properties.Resources.WaitForCloseMEDOC;
                        WaitForm.ShowWaitForm(text, p);
                    }
                }
                bool stopped = false;
                // Both the return value and stopped must be true. Either failure returns null
                // without restarting the applications.
                if (!ServiceControl.ShutDownBoundApplications(out stopped))
                {
                    return null;
                }
                if (!stopped)
                {
                    return null;
                }

                return new FormUnpackList(patchDir, UpdGlobals.ZvitDir, zvitVersion);
            }
            return null;
        }

        /// <summary>
        /// fromFileList is either the list text itself or the path of UnpackFileList.txt written by
        /// DoOpLoadWebList. After the database check it creates a new GUID-named folder under the
        /// AppData TEMP folder, stores it in UpdGlobals.UnpackedDir and returns FormUnpack for it.
        /// </summary>
        public static Form GetUnpackForm(bool userSelect, string fromFileList)
        {
            if (String.IsNullOrEmpty(fromFileList))
            {
                return null;
            }
            // For example, "C:\App\UnpackFileList.txt" is replaced by the file's trimmed text and
            // the file is deleted, so the command is not replayed. Any other value is used as the
            // list text directly.
            if (fromFileList.Trim().EndsWith("UnpackFileList.txt"))
            {
                string unpackFileList = fromFileList;
                fromFileList = File.ReadAllText(unpackFileList, Encoding.GetEncoding(1251)).Trim();
                //Подчищаем после себя, выполнили команду и зачем он нам теперь
                File.Delete(unpackFileList);
            }
            //Для любой версии Юникрипта
            if (!(CheckFBEmbedded(UpdGlobals.ZvitDir) || CheckDBConnection(UpdGlobals.ZvitDir)))
            {
                // An embedded FB setup needs no connection test, and because of the short-circuit
                // the reflected CheckDBConnection runs only otherwise. On failure the bound
                // applications are restarted, since no unpack will follow.
                Logger.LogError("Помилка з'єднання з базою даних");
                MessageBox.Show(Properties.Resources.ErrorDBConnection, "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ServiceControl.StartBoundApplications();
                return null;
            }
            // A new GUID folder for each call keeps packages apart. DoOpUnPack and the later
            // stages read this path from UpdGlobals.
            UpdGlobals.UnpackedDir = Path.Combine(Path.Combine(Utils.AppDataDir(UpdGlobals.ZvitDir), @"TEMP"), Guid.NewGuid().ToString());
            if (!Directory.Exists(UpdGlobals.UnpackedDir))
            {
                Directory.CreateDirectory(UpdGlobals.UnpackedDir);
            }
            return new FormUnpack(fromFileList, UpdGlobals.UnpackedDir, UpdGlobals.AutoInstall, UpdGlobals.MessText, userSelect);
        }

        /// <summary>
        /// Requires both the package folder and the install folder. It then stops things in order:
        /// helper processes and ezvit, a 1C shutdown for 1C installs (declining it aborts with a
        /// message), the bound applications for net versions and finally the KillUnicrypt list. It
        /// returns FormUpgrade with the package and the install folder.
        /// </summary>
        public static Form GetUpgradeForm()
        {
            if (!Directory.Exists(UpdGlobals.UnpackedDir))
                return null;
            if (!Directory.Exists(UpdGlobals.ZvitDir))
                return null;
            // Exceptions from Kill inside this call are not caught here and propagate to the
            // caller.
            KillRunProcessBeforeUpgrade();
            if (Utils.Is1C(UpdGlobals.ZvitDir))
            {
                if (!FormWaitClose1C.Shutdown1C(UpdGlobals.ZvitDir, true))
                {
                    MessageBox.Show("Оновлення програми скасовано");
                    return null;
                }
            }
            if (Utils.IsNetVersion(UpdGlobals.ZvitDir))
            {
                bool stopped = false;
                // Here only the call's return value decides; stopped is not consulted.
                if (!ServiceControl.ShutDownBoundApplications(out stopped))
                {
                    return null;
                }
            }

            // Runs last, after the windows and services have had their chance to close.
            KillUnicrypt(UpdGlobals.ZvitDir);
            return new FormUpgrade(UpdGlobals.UnpackedDir, UpdGlobals.ZvitDir, UpdGlobals.AutoInstall, UpdGlobals.MessText);
        }

        /// <summary>
        /// Refuses to start when another update process from this executable's folder is running,
        /// then requires the install folder and a readable version. For net versions it also
        /// requires a confirmed shutdown of the bound applications. Then it returns FormWebList.
        /// </summary>
        public static Form GetWebListForm()
        {
            //Узнаем есть ли запущеные процессы обновления
            if (Utils.GetProcListByNameAndExecuteDir("update", AppDomain.CurrentDomain.BaseDirectory).Count > 1)
            {
                // The count is compared with 1 because the list also contains this process.
                MessageBox.Show(Properties.Resources.UpdateAlreadyRunning, "Увага", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            if (!Directory.Exists(UpdGlobals.ZvitDir))
                return null;
            int ver, rel, bld;
            if (Utils.GetDirVersion(UpdGlobals.ZvitDir, out ver, out rel, out bld))
            {
                Version zvitVersion = new Version(ver, rel, bld);
                if (Utils.IsNetVersion(UpdGlobals.ZvitDir))
                {
                    bool stopped = false;
                    if (!ServiceControl.ShutDownBoundApplications(out stopped))
                    {
                        return null;
                    }
                    if (!stopped)
                    {
                        return null;
                    }
                }
                return new FormWebList(UpdGlobals.ZvitDir, zvitVersion);
            }
            return null;
        }

        /// <summary>
        /// Checks that BackupDir and ZvitDir exist, but the form receives only the install folder,
        /// AutoInstall and MessText.
        /// </summary>
        public static Form GetRevertForm()
        {
            if (!Directory.Exists(UpdGlobals.BackupDir))
                return null;
            if (!Directory.Exists(UpdGlobals.ZvitDir))
                return null;
            return new FormUpgrade(UpdGlobals.ZvitDir, UpdGlobals.AutoInstall, UpdGlobals.MessText);
        }

        /// <summary>
        /// Reads the end version and the comment from the package before deleting it, because the
        /// folder is gone afterwards.
        /// </summary>
        public static Form GetFinalForm()
        {
            int ver, rel, bld;
            string comment = string.Empty;
            // The boolean results of GetEndVersion and GetComment are not checked here; the form
            // gets whatever they wrote to the out values.
            Utils.GetEndVersion(UpdGlobals.UnpackedDir, out ver, out rel, out bld);
            Utils.GetComment(UpdGlobals.UnpackedDir, out comment);
            KillUnicrypt(UpdGlobals.ZvitDir);
            MELVILIA.Config.Logger.Write(LogLevel.INFO, "Видалення каталогу розпакованого оновлення: " + UpdGlobals.UnpackedDir);
            // Unlike the other package deletions, this one has no try, so a locked file throws
            // before FormFinal is created.
            Directory.Delete(UpdGlobals.UnpackedDir, true);
            return new FormFinal(UpdGlobals.ZvitDir, ver, rel, bld, comment, UpdGlobals.AutoInstall, UpdGlobals.RunEzvit);
        }
        /// <summary>
        /// Carries out pathRoot\modify.txt line by line, each as COMMAND::path[::extra]. Lines
        /// without "::" and unknown commands are skipped. Run starts a program, Delete removes a
        /// file or folder (files also under APPDATA) and Replace moves one path onto another.
        /// Exceptions inside Replace and Delete are logged per line. Any other exception ends the
        /// loop in the outer catch and skips the final delete, so modify.txt stays for the next
        /// call.
        /// </summary>
        internal static void DeleteList(string pathRoot)
        {
            try
            {
                var pathListFile = System.IO.Path.Combine(pathRoot, "modify.txt");

                Logger.Write(LogLevel.INFO, ". pathListFile : " + pathListFile + ",   pathRoot : " + pathRoot);

                string appData = string.Empty;
                // APPDATA may hold %VARIABLES%, which are expanded. When it points at pathRoot
                // itself it is cleared, so the APPDATA pass under Delete does not target the same
                // file again.
                appData = Utils.GetConfigParamValue(pathRoot, "APPDATA", false);
                if (!String.IsNullOrEmpty(appData))
                {
                    appData = Environment.ExpandEnvironmentVariables(appData);
                    if (FormUpgrade.NormalizePath(appData) == FormUpgrade.NormalizePath(pathRoot)) //For Bug 48023 Если в целевом каталоге AppData задет APPDATA то он равен pathRoot
                        appData = string.Empty;
                }
                Logger.Write(LogLevel.INFO, ". appData : " + appData);

                // The APPDATA lookup above always runs; without modify.txt the method stops here.
                if (!System.IO.File.Exists(pathListFile))
                    return;

                Logger.Write(MELVILIA.Config.LogLevel.INFO, "Підготовка до перевірки результату оновлення");

                using (System.IO.StreamReader sr = new System.IO.StreamReader(pathListFile))
                {
                    while (sr.Peek() >= 0)
                    {
                        //('Delete'/'Run')::'<ve_rsource>'::'<time-out_max_sec.)'
                        var line = sr.ReadLine();
                        // For example, "Run::ModifyAPConfig.exe::60" splits into Run,
                        // ModifyAPConfig.exe and 60, and "Replace::a.dll::b.dll" into three fields
                        // as well. The command is compared upper-cased, so its case does not
                        // matter.
                        var strs = line.Split(new string[] { "::" }, StringSplitOptions.None);
                        if (strs.Length <= 1)
                            continue;
                        FormUpgrade.ModifyCommand com = FormUpgrade.ModifyCommand.None;
                        bool isKnownCommand = true;
                        switch (strs[0].ToUpper())
                        {
                            case "RUN":
                                com = FormUpgrade.ModifyCommand.Run;
                                break;
                            case "DELETE":
                                com = FormUpgrade.ModifyCommand.Delete;
                                break;
                            case "REPLACE":
                                com = FormUpgrade.ModifyCommand.Replace;
                                break;
                            default:
                                isKnownCommand = false;
                                break;
                        }
                        if (!isKnownCommand)
                            continue;

                        // For Replace the shared path stays empty, so the generic root check below
                        // is skipped; the Replace branch checks its own two paths.
                        var DirectoryOrFile = com == FormUpgrade.ModifyCommand.Replace
                                            ? string.Empty //для замены файлы указываются явно как целевой и оригинальный путь, общую папку не указываем
                                            : System.IO.Path.Combine(pathRoot, strs[1]);

                        Logger.Write(LogLevel.INFO, string.Format(". DirectoryOrFile : {0}, com : {1}", DirectoryOrFile, com));
                        // A relative path with ".." that resolves outside pathRoot is skipped. An
                        // absolute strs[1] replaces pathRoot in Path.Combine and must still
                        // resolve inside pathRoot.
                        if (com != FormUpgrade.ModifyCommand.Replace && !IsPathUnderRoot(pathRoot, DirectoryOrFile))
                        {
                            Logger.Write(LogLevel.INFO, "Шлях поза каталогом програми, рядок пропущено: " + line);
                            continue;
                        }
                        // nameFile appears only in the log lines below, where an .exe or .dll name
                        // is shown with a .tmp extension.
                        string nameFile = strs[1];
                        string ext = System.IO.Path.GetExtension(strs[1]);
                        if (string.Compare(ext, @".exe", true) == 0 || string.Compare(ext, @".dll", true) == 0)
                            nameFile = System.IO.Path.ChangeExtension(nameFile, ".tmp");

                        switch (com)
                        {
                            case FormUpgrade.ModifyCommand.Run:
                                {
                                    // The optional third field is a limit in seconds, and 0 or
                                    // missing waits with no limit, polling every 100 ms. "30"
                                    // waits up to 30000 ms and then kills the process. A
                                    // non-numeric value throws and ends the whole list through the
                                    // outer catch.
                                    int timeMax_sec = (strs.Length > 2) ? Convert.ToInt32(strs[2]) : 0;

                                    Logger.Write(LogLevel.INFO, @"    0," + nameFile + @"," + timeMax_sec.ToString());

                                    // A Run target that does not exist is skipped without a log
                                    // entry of its own.
                                    if (System.IO.File.Exists(DirectoryOrFile))  // + BugFix 46620
                                    {
                                        var proc = Process.Start(new ProcessStartInfo(DirectoryOrFile) { WindowStyle = ProcessWindowStyle.Hidden });
                                        // - BugFix 46589 start (in Test, not TestServer!!!)
                                        if (timeMax_sec > 0)
                                        {
                                            // The limit is applied only when positive; a negative
                                            // value takes the unlimited-wait branch.
                                            proc.WaitForExit(timeMax_sec*1000);
                                            if (!proc.HasExited)
                                                proc.Kill();
                                        }
                                        else
                                        {
                                            while (!proc.HasExited)
                                                System.Threading.Thread.Sleep(100);
                                        }
                                        // - BugFix 46589 end
                                        try
                                        {
                                            // Если ModifyAPConfig выходит с: 
                                            // -1, значит - ошибка внутри него (и мы должны оставить в списке ModifyAPConfig для следующего запуска)
                                            if (proc.ExitCode < 0)
                                                throw new Exception("Не вдалося виконати ModifyAPConfig.exe");
                                        }
                                        finally
                                        {
                                            // A negative exit code throws. The finally closes the
                                            // process handle first, then the outer catch ends
                                            // processing, so the remaining lines do not run and
                                            // modify.txt is kept for the next call.
                                            proc.Close();
                                        }
                                    }
                                    break;
                                }
                            case FormUpgrade.ModifyCommand.Replace:
                                {
                                    // REPLACE::source_name::target_name

                                    // Логируем вход в блок и список аргументов
                                    Logger.Write(LogLevel.INFO, @"REPLACE args: " + strs[1]);

                                    // A Replace line needs both a source and a target field; with
                                    // fewer it is logged and skipped.
                                    if (strs.Length < 3)
                                    {
                                        Logger.Write(LogLevel.INFO, "REPLACE: недостатньо аргументів у рядку: " + line);
                                        break;
                                    }

                                    // Both paths are joined to pathRoot and must resolve inside
                                    // it; if either does not, the line is skipped.
                                    string sourcePath = System.IO.Path.Combine(pathRoot, strs[1]);
                                    string targetPath = System.IO.Path.Combine(pathRoot, strs[2]);

                                    if (!IsPathUnderRoot(pathRoot, sourcePath) || !IsPathUnderRoot(pathRoot, targetPath))
                                    {
                                        Logger.Write(LogLevel.INFO, "REPLACE: шлях поза каталогом програми, рядок пропущено: " + line);
                                        break;
                                    }

                                    Logger.Write(LogLevel.INFO,
                                        "REPLACE: source = " + sourcePath + ", target = " + targetPath);

                                    // Додана перевірка на тотожність шляхів
                                    if (string.Equals(sourcePath, targetPath, StringComparison.OrdinalIgnoreCase))
                                    {
                                        Logger.Write(LogLevel.INFO, "REPLACE: source і target співпадають, операція пропущена.");
                                        break;
                                    }

                                    // The target is removed first because File.Move and
                                    // Directory.Move throw when the destination exists. A failure
                                    // here is logged and, unlike Run, processing continues with
                                    // the next line.
                                    try
                                    {
                                        if (System.IO.File.Exists(sourcePath))
                                        {
                                            // Если файл назначения уже есть — удаляем, 
                                            // чтобы была гарантия, что перемещение состоится.
                                            if (System.IO.File.Exists(targetPath))
                                            {
                                                Logger.Write(LogLevel.INFO,
                                                    "REPLACE: файл призначення вже існує, видаляю: " + targetPath);
                                                System.IO.File.Delete(targetPath);
                                            }

                                            // Собственно перемещение, 
                                            // так мы сразу переименуем sourcePath -> targetPath
                                            System.IO.File.Move(sourcePath, targetPath);

                                            Logger.Write(LogLevel.INFO, "REPLACE: файл перейменовано успішно");
                                        }
                                        else if (System.IO.Directory.Exists(sourcePath))
                                        {
                                            // Аналогічно для папки
                                            if (System.IO.Directory.Exists(targetPath))
                                            {
                                                Logger.Write(LogLevel.INFO,
                                                    "REPLACE: директорія призначення вже існує, видаляю: " + targetPath);
                                                // рекурсивное удаление
                                                System.IO.Directory.Delete(targetPath, true);
                                            }

                                            System.IO.Directory.Move(sourcePath, targetPath);
                                            Logger.Write(LogLevel.INFO, "REPLACE: директорія перейменована успішно");
                                        }
                                        else
                                        {
                                            Logger.Write(LogLevel.INFO, "REPLACE: об'єкт не знайдено: " + sourcePath);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Write(LogLevel.INFO, @"REPLACE EXCEPTION: '" + ex.Message + @"'");
                                    }

                                    break;
                                }
                            case FormUpgrade.ModifyCommand.Delete:
                                {
                                    Logger.Write(LogLevel.INFO, @"    1," + nameFile + @"       DirectoryOrFile : '" + DirectoryOrFile + @"' ");
                                    // A path without an extension is taken as a folder and deleted
                                    // recursively, so a folder whose name contains a dot goes to
                                    // the file branch. For example, "Delete::Plugins\Old" removes
                                    // the folder and "Delete::lib\a.dll" removes the file.
                                    if (System.IO.Path.GetExtension(DirectoryOrFile) == "")  //сносим каталог
                                    {
                                        if (System.IO.Directory.Exists(DirectoryOrFile))  // + BugFix 46620
                                        {
                                            Logger.Write(LogLevel.INFO, @"    1, Directory found: '" + DirectoryOrFile + @"' ");
                                            try
                                            {
                                                System.IO.Directory.Delete(DirectoryOrFile, true); // - Bug 47174
                                                Logger.Write(LogLevel.INFO, (!System.IO.Directory.Exists(DirectoryOrFile))
                                                            ? @"         1, deleted '" + DirectoryOrFile + @"' "
                                                            : @"         1, could not delete '" + DirectoryOrFile + @"' ");
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Write(LogLevel.INFO, @"    1, Directory.Delete  EXCEPTION '" + ex.Message + @"' ");
                                            }
                                        }
                                        else
                                        {
                                            Logger.Write(LogLevel.INFO, @"    1, Directory NOT found: '" + DirectoryOrFile + @"' ");
                                        }
                                    }
                                    else
                                    {
                                        if (System.IO.File.Exists(DirectoryOrFile))  // + BugFix 46620
                                        {
                                            Logger.Write(LogLevel.INFO, @"    1, File found: '" + DirectoryOrFile + @"' ");

                                            try
                                            {
                                                System.IO.File.Delete(DirectoryOrFile);
                                                Logger.Write(LogLevel.INFO, (!System.IO.File.Exists(DirectoryOrFile))
                                                            ? @"         1, File deleted: '" + DirectoryOrFile + @"' "
                                                            : @"         1, could not delete file: '" + DirectoryOrFile + @"' ");
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Write(LogLevel.INFO, @"    1, File.Delete  EXCEPTION '" + ex.Message + @"' ");
                                            }
                                        }
                                        else
                                        {
                                            Logger.Write(LogLevel.INFO, @"    1, File NOT found: '" + DirectoryOrFile + @"' ");
                                        }
                                        // + Bug 47339 - не тільки за місцем встановлення
                                        // + Bug 47673 Починаючи з цієї версії, APPDATA по дефолту буде вказувати на %LOCALAPPDATA%\ZVIT
                                        Logger.Write(LogLevel.INFO, string.Format(@"    1, IsNullOrEmpty(appData): '{0}' ", string.IsNullOrEmpty(appData)));
                                        // Files only: the same relative path is also deleted under
                                        // the APPDATA folder, provided it resolves inside that
                                        // folder. For example, "cache\a.dat" with APPDATA
                                        // C:\Users\U\AppData\Local\X removes
                                        // C:\Users\U\AppData\Local\X\cache\a.dat as well.
                                        if (!string.IsNullOrEmpty(appData) && IsPathUnderRoot(appData, System.IO.Path.Combine(appData, strs[1])))
                                        {
                                            DirectoryOrFile = System.IO.Path.Combine(appData, strs[1]);
                                            Logger.Write(LogLevel.INFO, @"    1, ! IsNullOrEmpty(appData): '" + DirectoryOrFile + @"' ");
                                            if (System.IO.File.Exists(DirectoryOrFile))  // + BugFix 46620
                                            {
                                                try
                                                {
                                                    System.IO.File.Delete(DirectoryOrFile);
                                                    Logger.Write(LogLevel.INFO, (!System.IO.File.Exists(DirectoryOrFile))
                                                                ? @"         1, File deleted: '" + DirectoryOrFile + @"' "
                                                                : @"         1, could not delete file: '" + DirectoryOrFile + @"' ");
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Write(LogLevel.INFO, @"    1, " + DirectoryOrFile + @" File.Delete  EXCEPTION '" + ex.Message + @"' ");
                                                }
                                            }
                                        }
                                        // - Bug 47339
                                    }

                                    break;
                                }
                        }

                    }
                }
                Logger.Write(LogLevel.INFO, "Успішне завершення перевірки результату оновлення");
                // Reached only when every line was processed without an exception escaping to the
                // outer catch.
                System.IO.File.Delete(pathListFile);
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.INFO, @"Помилка перевірки результату оновлення: " + ex.Message);
            }
        }

        /// <summary>
        /// Makes both paths absolute and gives the root exactly one trailing separator, so the
        /// case-insensitive prefix test matches whole folder names. With root C:\App, C:\app\x.dll
        /// is inside, C:\App2\x.dll is not, and C:\App itself is not. An empty root means the
        /// current directory. A path that GetFullPath rejects throws to the caller.
        /// </summary>
        private static bool IsPathUnderRoot(string root, string path)
        {
            string fullRoot = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Nothing here catches exceptions, so a failed Kill propagates to the caller. A single
        /// ezvit process is waited for through WaitForm rather than killed.
        /// </summary>
        public static void KillRunProcessBeforeUpgrade()
        {
            //Сначала убиваем процессы чтобы только после их смерти запустить ожидающие завершения процессы ezvit и полотер
            string[] processes = { @"ZvitServerMonitor", @"ConnectionSetup", @"APMonitor", @"ZServiceHost" };
            List<Process> processesEzvit;
            foreach (string process in processes)
            {
                processesEzvit = Utils.GetProcListByNameAndExecuteDir(process, UpdGlobals.ZvitDir);
                if (processesEzvit.Count > 0)
                {
                    foreach (Process p in processesEzvit)
                    {
                        p.Kill();
                    }
                }
            }
            // Same close handling as in GetUnpackListForm: several ezvit instances are killed, and
            // one is waited for with a text chosen by Is1C.
            processesEzvit = Utils.GetProcListByNameAndExecuteDir(@"ezvit", UpdGlobals.ZvitDir);
            if (processesEzvit.Count > 0)
            {
                MessageToMainProc.ShowCloseWnd();
                if (processesEzvit.Count > 1)
                {
                    foreach (Process p in processesEzvit)
                    {
                        p.Kill();
                    }
                }
                else
                {
                    Process p = processesEzvit[0];
                    string text = Utils.Is1C(UpdGlobals.ZvitDir) ? Properties.Resources.WaitForClose1C : Properties.Resources.WaitForCloseMEDOC;
                    WaitForm.ShowWaitForm(text, p);
                }
            }
        }
    }
}
