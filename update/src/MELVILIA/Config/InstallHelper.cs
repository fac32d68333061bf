/*
 * Prepares the Visual C++ 2015-2019 runtime and .NET Framework 4.8: it reads the registry to see
 * whether they are installed and looks for their installers in an install\Redist folder under the
 * program or app-data directory. Missing installers are downloaded into that folder, run elevated
 * and silently, and their exit codes are turned into a success flag plus a Ukrainian user message.
 * Lookups try the program directory first and then the app-data directory, and in the lookup
 * helpers a null directory falls back to the application base directory. The doc comments pair
 * each Setup method with the exit-code check that reads its result.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using System.Diagnostics;

namespace MELVILIA.Config
{
    public static class InstallHelper
    {
        /// <summary>
        /// total is -1 when the server gave no parsable Content-Length, and then only current
        /// carries progress.
        /// </summary>
        public delegate void DownloadProgressDelegate(int current, int total);
        /// <summary>
        /// Supplies the WebClient used for one URL, and DownloadFile disposes the returned client
        /// after that single download.
        /// </summary>
        public delegate WebClient RecolveWebClientDelegate(string url);

        #region VC2015-19(x86, x64)
        /// <summary>
        /// Relative folder joined onto a program or app-data directory, where installers are both
        /// looked up and saved.
        /// </summary>
        public const string RedistDir = @"install\Redist";
        public const string VC2015_19x86File = "vc_redist.x86.exe";
        private const string VC2015_19x86Url = "https://aka.ms/vs/16/release/vc_redist.x86.exe";
        public const string VC2015_19x64File = "vc_redist.x64.exe";
        private const string VC2015_19x64Url = "https://aka.ms/vs/16/release/vc_redist.x64.exe";
        /// <summary>
        /// An installed runtime passes only if its major version equals 14 and its minor version is
        /// at least 24.
        /// </summary>
        private const int VC2015_19MajorVer = 14;
        private const int VC2015_19MinorVer = 24;

        private static string GetRedistDir(string baseDir, bool createIfNot = false)
        {
            string redistDir = Path.Combine(baseDir, RedistDir);
            // Only the save and download paths pass createIfNot, so plain lookups never create
            // folders.
            if (createIfNot && !Directory.Exists(redistDir))
            {
                Directory.CreateDirectory(redistDir);
            }
            return redistDir;
        }

        private static string GetVC2015_19Dist(string baseDir)
        {
            baseDir = baseDir ?? AppDomain.CurrentDomain.BaseDirectory;
            // IntPtr.Size is 4 in a 32-bit process, so a 32-bit process looks for the x86
            // installer and any other process looks for the x64 one.
            return Path.Combine(GetRedistDir(baseDir), (IntPtr.Size == 4) ? VC2015_19x86File : VC2015_19x64File);
        }

        private static string GetVC2015_19x86Dist(string baseDir)
        {
            baseDir = baseDir ?? AppDomain.CurrentDomain.BaseDirectory;
            return Path.Combine(GetRedistDir(baseDir), VC2015_19x86File);
        }
        public static void SaveRedistFile(string baseDir, string fileName, byte[] data)
        {
            // FileMode.Create overwrites an existing installer of the same name.
            fileName = Path.Combine(GetRedistDir(baseDir, true), fileName);
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                fs.Write(data, 0, data.Length);
            }
        }
        public static bool CheckVC2015_19Available(string prgDir, string appDataDir)
        {
            // Only the installer for the current process bitness is checked, and it counts if it
            // exists in either directory.
            return File.Exists(GetVC2015_19Dist(prgDir)) || File.Exists(GetVC2015_19Dist(appDataDir));
        }
        public static bool CheckVC2015_19x86Available(string prgDir, string appDataDir)
        {
            return File.Exists(GetVC2015_19x86Dist(prgDir)) || File.Exists(GetVC2015_19x86Dist(appDataDir));
        }

        /// <returns>Полный путь к загруженному файлу</returns>
        private static string DownloadFile(string url, string appDataDir, string fileName, string packageName, bool is1C, RecolveWebClientDelegate recolveWebClientDelegate, DownloadProgressDelegate downloadProgressDelegate)
        {
            // Data goes to a .tmp file and gets the real name only after a complete download, so
            // the availability checks never see a partial installer.
            string redistDir = GetRedistDir(appDataDir, true);
            string filePath = Path.Combine(redistDir, fileName);
            string tempFilePath = Path.Combine(redistDir, fileName) + ".tmp";
            using (FileStream fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    using (WebClient wc = recolveWebClientDelegate(url))
                    using (Stream stream = wc.OpenRead(url))
                    {
                        byte[] buffer = new byte[65535]; // 64kb
                        // A missing or non-numeric header becomes -1, which makes the loop read
                        // until the stream ends.
                        if (!int.TryParse(wc.ResponseHeaders.Get("Content-Length"), out int length))
                            length = -1;
                        int totalRead = 0;
                        int read;
                        // With a known length, no further read is made once totalRead reaches it:
                        // for length 100000, reads of 65535 and 34465 end the loop without a third
                        // read, and progress is reported after each buffer.
                        while ((totalRead < length || length < 0) && (read = stream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            fs.Write(buffer, 0, read);
                            totalRead += read;
                            downloadProgressDelegate?.Invoke(totalRead, length);
                        }
                        // A connection closed before the announced length leaves a truncated file.
                        if (totalRead < length)
                            throw new IOException("Завантажено " + totalRead + " з " + length + " байт");
                    }
                    // File.Move does not overwrite, so an older copy is deleted first, and the
                    // stream is closed so its open handle does not block renaming the temp file.
                    if (File.Exists(filePath))
                        File.Delete(filePath);
                    fs.Close();
                    File.Move(tempFilePath, filePath);
                }
                catch (Exception ex)
                {
                    // Closing releases the temp file so it can be deleted, and a failed delete is
                    // ignored so the download error still propagates.
                    fs.Close();
                    if (File.Exists(tempFilePath))
                    {
                        try { File.Delete(tempFilePath); } catch { }
                    }
                    // Any failure, including the truncation IOException above, becomes a
                    // user-facing message, and the caught exception is not attached as an inner
                    // exception.
                    throw new Exception(FormatDownloadException(packageName, ex, is1C));
                }
            }
            return filePath;
        }

        /// <summary>
        /// Returns null for a null exception. Otherwise it writes two lines naming the package, a
        /// contact line chosen by is1C and the Windows major version, and a blank line. After that
        /// come the messages of e and of each inner exception, outermost first.
        /// </summary>
        public static string FormatDownloadException(string packageName, Exception e, bool is1C)
        {
            if (e == null) return null;
            System.Text.StringBuilder ret = new System.Text.StringBuilder();
            ret.Append("Під час встановлення пакета ");
            ret.Append(packageName);
            ret.AppendLine(" виникла помилка.");
            ret.Append("Для коректної роботи необхідно встановити пакет ");
            ret.Append(packageName);
            ret.AppendLine(".");
            if (is1C)
            {
                ret.AppendLine("Зверніться до адміністратора або зателефонуйте до технічної підтримки.");
            }
            else if (Environment.OSVersion.Version.Major >= 6)//Vista or greater
            {
                ret.AppendLine("Зверніться до адміністратора або до організації, що вас обслуговує");
            }
            else
            {
                ret.AppendLine("Зверніться до адміністратора або зателефонуйте за номером телефону (000) 123-45-67");
            }
            ret.AppendLine();
            while (e != null)
            {
                ret.AppendLine(e.Message);
                e = e.InnerException;
            }
            return ret.ToString();
        }

        public static Task<bool> CheckDownloadVC2015_19Async(string prgDir, string appDataDir, bool is1C, RecolveWebClientDelegate recolveWebClientDelegate, DownloadProgressDelegate downloadProgressDelegate)
        {
            // A download failure faults the returned task with the FormatDownloadException message
            // rather than producing false.
            return Task<bool>.Factory.StartNew(() =>
            {
                if (CheckVC2015_19Available(prgDir, appDataDir)) return true;
                // Both architectures are fetched whenever the current-bitness installer is missing
                // from both directories. x64 goes first, so an x64 failure skips the x86 download.
                // The target is appDataDir unless it is null or empty, in which case prgDir is
                // used.
                DownloadFile(VC2015_19x64Url, string.IsNullOrEmpty(appDataDir) ? prgDir : appDataDir, VC2015_19x64File, "Microsoft Visual C++ 2015-2019", is1C, recolveWebClientDelegate, downloadProgressDelegate);
                DownloadFile(VC2015_19x86Url, string.IsNullOrEmpty(appDataDir) ? prgDir : appDataDir, VC2015_19x86File, "Microsoft Visual C++ 2015-2019", is1C, recolveWebClientDelegate, downloadProgressDelegate);
                // The result reflects only the installer for the current process bitness, even
                // though both were fetched.
                return CheckVC2015_19Available(prgDir, appDataDir);
            });
        }

        public static bool CheckIsVC2015_19Installed()
        {
            // A 64-bit process accepts either the x64 or the arm64 runtime, while a 32-bit process
            // checks only x86.
            return IntPtr.Size == 4
                ? RedistributablePackage.IsInstalled(RedistributablePackageVersion.VC2015to2019x86)
                : RedistributablePackage.IsInstalled(RedistributablePackageVersion.VC2015to2019x64) || RedistributablePackage.IsInstalled(RedistributablePackageVersion.VC2015to2019arm64);
        }
        public static bool CheckIsVC2015_19x86Installed()
        {
            return RedistributablePackage.IsInstalled(RedistributablePackageVersion.VC2015to2019x86);
        }

        /// <param name="prgDir">Пытается сначала с него запустить дистрибутив</param>
        /// <param name="appDataDir">Если не получилось с первой попытки то запускает с этого пути дистрибутив</param>
        /// <returns>Код завершения процесса или -1 при ошибке</returns>
        public static long SetupVC2015_19(string prgDir, string appDataDir, bool forCurArch, bool additional)
        {
            // Stays -1 when no installer runs, for example with forCurArch false in a 32-bit
            // process.
            int exitCode = -1;
            string file2015_19 = GetVC2015_19Dist(prgDir);
            if (!File.Exists(file2015_19))
            {
                // The app-data path is used without an existence check, so a missing file makes
                // Process.Start throw and the method return -1.
                file2015_19 = GetVC2015_19Dist(appDataDir);
            }
            try
            {
                if (forCurArch)
                {
                    // Shell execute with the runas verb asks Windows to elevate the installer, and
                    // /q /norestart runs it without UI and without restarting.
                    ProcessStartInfo psi = new ProcessStartInfo(file2015_19, "/q /norestart");
                    psi.UseShellExecute = true;
                    psi.Verb = "runas";
                    using (var p = Process.Start(psi))
                    {
                        p.WaitForExit();
                        exitCode = p.ExitCode;
                    }
                }
                // The x86 runtime is installed as well only from a 64-bit process, and only when
                // additional is set.
                if (IntPtr.Size == 8 & additional)
                {
                    file2015_19 = GetVC2015_19x86Dist(prgDir);
                    if (!File.Exists(file2015_19))
                    {
                        file2015_19 = GetVC2015_19x86Dist(appDataDir);
                    }
                    ProcessStartInfo psi = new ProcessStartInfo(file2015_19, "/q /norestart");
                    psi.UseShellExecute = true;
                    psi.Verb = "runas";
                    using (var p = Process.Start(psi))
                    {
                        // Examples: first 3010 and second 0 keeps 3010; first 0 and second 0 gives
                        // 0; first 3010 and second 7 gives 7; if the first installer never ran
                        // (-1), the second installer's code is taken.
                        p.WaitForExit();
                        // A failure of the first install is kept unless this one fails too.
                        if (exitCode <= 0 || p.ExitCode != 0)
                            exitCode = p.ExitCode;
                    }
                }
                return exitCode;
            }
            catch
            {
                // Any exception, such as a declined elevation prompt, returns -1 and discards a
                // code already received from the first installer.
                return -1;
            }
        }

        /// <param name="exitCode">Код возвращаемый функцией SetupVC2015_19</param>
        /// <param name="errMessage">Если успешно то ожидается установка свйоства в null</param>
        /// <returns>Результаты проверки кода завершения</returns>
        public static bool CheckSetupVC2015_19ExitCode(long exitCode, bool is1C, out string errMessage)
        {
            if (exitCode == 0) //Успешное завершение
            {
                errMessage = null;
                return true;
            }
            string additionalMesasge = string.Empty;
            switch (exitCode)
            {
                // Code 5 is still a failure, and it only adds a missing-rights note to the
                // message.
                case 5:
                    additionalMesasge = ", недостатньо прав для встановлення";
                    break;
                // These codes count as success but still set errMessage, so callers must not treat
                // a non-null message as failure.
                case 1641:
                case 3010:
                    errMessage = "Встановлено пакет Microsoft Visual C++\nДля застосування змін необхідно перезавантажити систему.";
                    return true; //Успешное завершение от Microsoft
            }
            // A -1 from SetupVC2015_19 lands here and appears as the error number in the message.
            if (is1C)
            {//Для 1С
                errMessage = "Під час встановлення пакета Microsoft Visual C++ виникла помилка: " + exitCode + additionalMesasge + "\nДля коректної роботи необхідно встановити пакет Microsoft Visual C++ 2015-2019.\nЗверніться до адміністратора.";
                return false;
            }
            else
            {
                if (Environment.OSVersion.Version.Major >= 6)//Vista or greater
                {
                    errMessage = "Під час встановлення пакета Microsoft Visual C++ виникла помилка: " + exitCode + additionalMesasge + "\nДля коректної роботи необхідно встановити пакет Microsoft Visual C++ 2015-2019.\nЗверніться до адміністратора або до організації, що вас обслуговує";
                    return false;
                }
                else
                {
                    errMessage = "Під час встановлення пакета Microsoft Visual C++ виникла помилка: " + exitCode + additionalMesasge + "\nДля коректної роботи необхідно встановити пакет Microsoft Visual C++ 2015-2019.\nЗверніться до адміністратора або зателефонуйте за номером телефону (000) 123-45-67";
                    return false;
                }
            }
        }

        /// <summary>
        /// Each lookup returns false on any exception, such as a non-numeric version value.
        /// </summary>
        private static class RedistributablePackage
        {
            public static bool IsInstalled(RedistributablePackageVersion redistributableVersion)
            {
                try
                {
                    switch (redistributableVersion)
                    {
                        case RedistributablePackageVersion.VC2015to2019x86:
                            //Проверика через реестр (предпочтительный вариант, т.к. не будет требовать права администратора)
                            var Major = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\X86", "Major", null);
                            var Minor = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\X86", "Minor", null);
                            if (Major != null && Minor != null)
                            {
                                // For example, Major 14 with Minor 29 gives true, while Minor 16
                                // or Major 15 gives false.
                                return int.Parse(Major.ToString()) == VC2015_19MajorVer && int.Parse(Minor.ToString()) >= VC2015_19MinorVer;
                            }
                            //Проверика через реестр (старый вариант, для старых версий DLL)
                            var versionValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum", "Version", null);
                            if (versionValue == null) return false;
                            var versionValueComponents = versionValue.ToString().Split('.');
                            if (versionValueComponents.Length < 2) return false;
                            return int.Parse(versionValueComponents[0]) == VC2015_19MajorVer && int.Parse(versionValueComponents[1]) >= VC2015_19MinorVer;
                        case RedistributablePackageVersion.VC2015to2019x64:
                            //Проверика через реестр (предпочтительный вариант, т.к. не будет требовать права администратора)
                            var Major2 = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\X64", "Major", null);
                            var Minor2 = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\X64", "Minor", null);

                            if (Major2 != null && Minor2 != null)
                            {
                                return int.Parse(Major2.ToString()) == VC2015_19MajorVer && int.Parse(Minor2.ToString()) >= VC2015_19MinorVer;
                            }
                            //Проверика через реестр (старый вариант, для старых версий DLL)
                            var versionValue2 = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum", "Version", null);
                            if (versionValue2 == null) return false;
                            var versionValueComponents2 = versionValue2.ToString().Split('.');
                            if (versionValueComponents2.Length < 2) return false;
                            return int.Parse(versionValueComponents2[0]) == VC2015_19MajorVer && int.Parse(versionValueComponents2[1]) >= VC2015_19MinorVer;

                        case RedistributablePackageVersion.VC2015to2019arm64:
                            //Проверика через реестр
                            var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\arm64", false)

                                ?? Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\arm64", false);

                            if (key == null) return false;

                            using (key)
                            {
                                // A missing Major or Minor value yields null, whose ToString
                                // throws, and the outer catch turns that into false.
                                var Major3 = key.GetValue("Major").ToString();
                                var Minor3 = key.GetValue("Minor").ToString();

                                return int.Parse(Major3) == VC2015_19MajorVer && int.Parse(Minor3) >= VC2015_19MinorVer;
                            }
                        // Every other member, including all the older runtimes, is reported as not
                        // installed.
                        default:
                            return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Only the three VC2015to2019 members have lookups in IsInstalled.
        /// </summary>
        private enum RedistributablePackageVersion
        {
            VC2005x86,
            VC2005x64,
            VC2008x86,
            VC2008x64,
            VC2010x86,
            VC2010x64,
            VC2012x86,
            VC2012x64,
            VC2013x86,
            VC2013x64,
            VC2015x86,
            VC2015x64,
            VC2017x86,
            VC2017x64,
            VC2017arm64,
            VC2015to2019x86,
            VC2015to2019x64,
            VC2015to2019arm64
        }
        #endregion
        #region Net48
        public const string Net48File = "ndp48-x86-x64-allos-enu.exe";
        private const string Net48Url = "https://go.microsoft.com/fwlink/?linkid=2088631";
        public static string GetNet4Dist(string baseDir)
        {
            baseDir = baseDir ?? AppDomain.CurrentDomain.BaseDirectory;
            // GetRedistDir already begins with baseDir, and for an absolute baseDir its result is
            // rooted, so Path.Combine drops the leading baseDir argument.
            return Path.Combine(baseDir, GetRedistDir(baseDir), Net48File);
        }

        public static bool CheckNet4Available(string baseDir, string appDataDir)
        {
            return File.Exists(GetNet4Dist(baseDir)) || File.Exists(GetNet4Dist(appDataDir));
        }

        public static Task<bool> CheckDownloadNet4Async(string prgDir, string appDataDir, bool is1C, RecolveWebClientDelegate recolveWebClientDelegate, DownloadProgressDelegate downloadProgressDelegate)
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                // Unlike the VC runtime, a single installer is fetched regardless of process
                // bitness.
                if (CheckNet4Available(prgDir, appDataDir)) return true;
                DownloadFile(Net48Url, string.IsNullOrEmpty(appDataDir) ? prgDir : appDataDir, Net48File, ".Net Framework 4.8", is1C, recolveWebClientDelegate, downloadProgressDelegate);
                return CheckNet4Available(prgDir, appDataDir);
            });
        }

        public static bool CheckIsNet4Installed()
        {
            try
            {
                // The Full key is preferred, and the Client key is read only when Full is absent.
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", false);
                if (key == null)
                {
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client", false);
                }
                if (key == null) return false;
                try
                {
                    object v = key.GetValue("Install");
                    // Release is read only after Install equals 1, and values at or above 528040
                    // pass. A missing Release makes ToString throw, and finally closes the key
                    // before the outer catch returns false.
                    if (v != null && long.TryParse(v.ToString(), out long i) && i == 1)
                    {
                        v = key.GetValue("Release");
                        if (long.TryParse(v.ToString(), out i) && i >= 528040)//4.8 Win10, 4.8.1 Win11
                        {
                            return true;
                        }
                    }
                }
                finally
                {
                    key.Close();
                }
            }
            catch { }
            return false;
        }

        public static bool CheckIsWebView2RuntimeInstalled()
        {
            const string EdgeWebView2RuntimeGuid = "{F1E7C4F8-0D3B-4A6B-8F5A-6A2F9A1A5A1C}"; // EdgeWebView
            const string WebView2Guid = "{F1E7EE4F-16C4-4A04-A5B2-C8DEBC0D8C5A}";             // WebView2
            const string WebView2LegacyGuid = "{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

            // Each path ends with a backslash, so appending a GUID forms a subkey path.
            string[] paths = new[]{
                @"SOFTWARE\Microsoft\EdgeUpdate\Clients\",            // Нормальные 64-bit Win10/11
                @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\",// x64 Win10/11 → если что-то было 32-битное ранньше
                @"SOFTWARE\Microsoft\EdgeWebView\"                    // иногда встречается
             };

            // Tries all nine GUID and path combinations. The first non-empty pv string means
            // installed, and pv values that are not strings are ignored.
            foreach (string guid in new[] { EdgeWebView2RuntimeGuid, WebView2Guid, WebView2LegacyGuid })
            {
                foreach (string p in paths)
                {
                    string fullPath = p + guid;
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(fullPath))
                    {
                        object val = key?.GetValue("pv");
                        if (val is string s && !string.IsNullOrEmpty(s))
                            return true;
                    }
                }
            }

            //проверка через прямое чтение ключа
            string directPath = @"SOFTWARE\Microsoft\EdgeWebView";
            // Reads pv on the EdgeWebView key itself, without a GUID subkey.
            using (var key1 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(directPath))
            {
                if (key1?.GetValue("pv") is string pv2 && !string.IsNullOrEmpty(pv2))
                    return true;
            }

            return false;
        }

        /// <param name="prgDir">Пытается сначала с него запустить дистрибутив</param>
        /// <param name="appDataDir">Если не получилось с первой попытки то запускает с этого пути дистрибутив</param>
        /// <returns>Код завершения процесса или -1 при ошибке</returns>
        public static long SetupNet4(string prgDir, string appDataDir)
        {
            string file = GetNet4Dist(prgDir);
            if (!File.Exists(file))
            {
                file = GetNet4Dist(appDataDir);
            }
            try
            {
                // Same silent, elevated launch as the VC installer, and the exit code is returned
                // unchanged.
                ProcessStartInfo psi = new ProcessStartInfo(file, "/q /norestart");
                psi.UseShellExecute = true;
                psi.Verb = "runas";
                using (var p = Process.Start(psi))
                {
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
            catch
            {
                // A failure to start or wait, including a missing installer file, returns -1.
                return -1;
            }
        }

        /// <param name="exitCode">Код возвращаемый функцией SetupNet4</param>
        /// <param name="errMessage">Если успешно то ожидается установка свойства в null</param>
        /// <returns>Результаты проверки кода завершения</returns>
        public static bool CheckSetupNet4ExitCode(long exitCode, bool is1C, out string errMessage)
        {
            if (exitCode == 0) //Успешное завершение
            {
                errMessage = null;
                return true;
            }
            string additionalMesasge = string.Empty;
            // Mirrors CheckSetupVC2015_19ExitCode with .NET-specific text: 0 and the two restart
            // codes succeed, 5 adds a rights note, and any other code fails.
            switch (exitCode)
            {
                case 5:
                    additionalMesasge = ", недостатньо прав для встановлення";
                    break;
                case 1641:
                case 3010:
                    errMessage = "Встановлено компонент .Net Framework 4.8\nДля застосування змін необхідно перезавантажити систему.";
                    return true; //Успешное завершение от Microsoft
            }
            if (is1C)
            {//Для 1С
                errMessage = "Під час встановлення .Net Framework 4.8 виникла помилка: " + exitCode + additionalMesasge + "\nДля коректної роботи необхідно встановити компонент .Net Framework версії 4.8.\nЗверніться до адміністратора.";
                return false;
            }
            else
            {
                if (Environment.OSVersion.Version.Major >= 6)//Vista or greater
                {
                    errMessage = "Під час встановлення .Net Framework 4.8 виникла помилка: " + exitCode + additionalMesasge + "\nДля коректної роботи необхідно встановити компонент .Net Framework версії 4.8.\nЗверніться до адміністратора або до організації, що вас обслуговує";
                    return false;
                }
                else
                {
                    errMessage = "Під час встановлення .Net Framework 4.8 виникла помилка: " + exitCode + additionalMesasge + "\nДля коректної роботи необхідно встановити компонент .Net Framework версії 4.8.\nЗверніться до адміністратора або зателефонуйте за номером (000) 123-45-67";
                    return false;
                }
            }
        }
        #endregion
    }
}
