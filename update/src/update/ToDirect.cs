/*
 * Switches a configuration to a direct Oracle connection and can undo the switch. On a 64-bit
 * process, ForceToDirect first copies the IntellectService entry that matches cfgDir from the
 * 32-bit registry view into the 64-bit one. For an ORA connection type it then reads
 * ConnectionString and picks an Oracle client through the Oracle registry branch and PATH. It
 * resolves the SERVER alias from that client's tnsnames.ora to host, port and SID or service name,
 * and writes the rewritten string back. The copied key path and the original string are kept in
 * static fields, so RevertDirect only has an effect after ForceToDirect has set them in the same
 * process.
 */
using MELVILIA.Config;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;


namespace update
{
    /// <summary>
    /// All members are static; the public fields below are process-wide and no method in this class
    /// resets them to empty.
    /// </summary>
    static class ToDirectUtils
    {
        /// <summary>
        /// Raw ConnectionString captured by FormConnectionStringDictionary before any rewrite; it
        /// stays empty for non-ORA connection types, and RevertDirect then leaves the configuration
        /// untouched.
        /// </summary>
        public static string OldConnectionString = string.Empty;
        /// <summary>
        /// Path, relative to HKEY_LOCAL_MACHINE, of the branch OpenAndCopyRegistry created; empty
        /// when nothing was copied, including when a matching branch already existed, so
        /// RevertDirect deletes only what this process created.
        /// </summary>
        public static string NewRegistryPath = string.Empty;
        public static bool DirectFailed = false;

        /// <summary>
        /// Отвечает за перевод IntellectService в direct, копирование веток реестра и данных подключения.
        /// Также выполняет вызов процедуры преобразования tnsnames -> local.
        /// </summary>
        /// <param name="cfgDir"></param>
        public static bool ForceToDirect(string cfgDir)
        {
            // IntPtr.Size is 8 only in a 64-bit process, where the 32-bit registry view is reached
            // through Wow6432Node; this flag decides both the IntellectService copy and which
            // Oracle branch is read.
            bool x64 = false;
            //проверяем разрядность ОС. Вызывает ошибки функция Environment.Is64BitOperatingSystem, поэтому этот способ.
            if (IntPtr.Size == 8)
            {
                x64 = true;
            }
            if (x64)
            {
                // A failed copy stops the whole switch before the configuration is touched.
                if (!OpenAndCopyRegistry(@"software\Wow6432Node\IntellectService", @"software\IntellectService", cfgDir))
                {
                    return false;
                }
            }

            // Only an exact, case-sensitive ORA value leads to a rewrite; any other connection
            // type returns true with no further change.
            if (Utils.GetConfigParamAttributes(cfgDir, "ConnectionType", false) == "ORA")
            {
                RegistryKey oracle32 = null;
                if (x64)
                {
                    oracle32 = Registry.LocalMachine.OpenSubKey(@"software\Wow6432Node\oracle", false);
                }
                else
                {
                    oracle32 = Registry.LocalMachine.OpenSubKey(@"software\oracle", false);
                }
                // Without an Oracle branch there are no clients to search, so the switch fails
                // here with an error message.
                if (oracle32 == null)
                {
                    MessageBox.Show("Не знайдено жодного OracleClient х32 у реєстрі.", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // This call also stores the raw string in OldConnectionString, so from here on
                // RevertDirect can restore it.
                var ConnectionStringDict = FormConnectionStringDictionary(cfgDir);
                // The client named by HOME is tried first, then every client in the branch; an
                // empty result means no tnsnames.ora was found.
                string tnsorapath = GetOraClientPath(ConnectionStringDict, oracle32);
                if (string.IsNullOrEmpty(tnsorapath))
                {
                    MessageBox.Show("Не знайдено жодного OracleClient по вказанному шляху у реєстрі.", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else if (File.Exists(tnsorapath))
                {
                    // The result reflects whether the alias was resolved; the configuration write
                    // inside does not report failure.
                    return TransferFromTNSoraToGlobal(tnsorapath, ConnectionStringDict, cfgDir);
                }
                MessageBox.Show(string.Format("Не знайдено файл tnsnames.ora за адресою {0}.", tnsorapath), "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Записывает информацию о подключении из файла tnsnames.ora в соответствующие параметры global.xml
        /// </summary>
        /// <param name="tnsorapath"></param>
        /// <param name="ConnectionsStringFormated"></param>
        /// <returns></returns>
        private static bool TransferFromTNSoraToGlobal(string tnsorapath, Dictionary<string, string> ConnectionsStringFormated, string cfgDir)
        {
            string port = string.Empty;
            string serviceName = string.Empty;
            string host = string.Empty;
            string sid = string.Empty;
            string tnselement = string.Empty;
            //получаем текущий connectionstring и кидаем его в новый словарь
            ConnectionsStringFormated.Remove("HOME");
            // SERVER holds the TNS alias to resolve. HOME was removed just before this so the
            // saved direct string no longer names an Oracle home.
            tnselement = ConnectionsStringFormated["SERVER"];

            if (!string.IsNullOrEmpty(tnselement))
            {

                var entries = LoadTNSNames(tnsorapath);
                // Aliases compare ignoring case, and the first entry with a host, a port and a
                // service name or SID wins; an incomplete entry is skipped, so a later entry with
                // the same alias can still match.
                foreach (TNSEntry entry in entries)
                {
                    if (entry.Name.ToUpper() == tnselement.ToUpper())
                    {
                        if (entry.Host != null && entry.Port != null)
                        {
                            if (entry.ServiceName != null || entry.SystemIdentifier != null)
                            {
                                host = entry.Host;
                                port = entry.Port;
                                serviceName = entry.ServiceName;
                                sid = entry.SystemIdentifier;
                                break;
                            }
                        }
                    }
                }
                // && binds tighter than ||, so this fails when host or port is empty, or when both
                // service name and SID are empty.
                if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(port) || String.IsNullOrEmpty(serviceName) && string.IsNullOrEmpty(sid))
                {
                    MessageBox.Show(string.Format("Відсутній TNSName {0} або недостатньо параметрів у файлі за адресою {1}", tnselement, tnsorapath), "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                MessageBox.Show("Не знайдено параметр Server в ConnectionString файл global.xml.", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            //записываем информацию в dictionary
            ConnectionsStringFormated["SERVER"] = host;
            // Example: SERVER=ORCL;HOME=H1;USER ID=u with entry ORCL having host db1, port 1521
            // and SERVICE_NAME orcl leaves the dictionary with SERVER=db1, USER ID=u, PORT=1521,
            // SID=orcl and DIRECT=True.
            ConnectionsStringFormated["PORT"] = port;
            //Важно, в некоторых случаях нужен SID в не ServiceName
            if (String.IsNullOrEmpty(sid))
            {
                // With no SID the service name is stored under the SID key, so one of the two
                // always ends up in SID.
                ConnectionsStringFormated["SID"] = serviceName;
            }
            else
            {
                ConnectionsStringFormated["SID"] = sid;
            }
            ConnectionsStringFormated["DIRECT"] = "True";
            //сохраняем та файл конфигурации

            SaveGlobalXml(ConnectionsStringFormated, cfgDir);
            // SaveGlobalXml returns nothing and ignores its own exceptions, so true here means the
            // alias was resolved.
            return true;
        }

        /// <summary>
        /// Определяет путь к требуемой версии OracleClient, на основании TNS_ADMIN и/или ORACLE_HOME указанных в строке подключения.
        /// </summary>
        /// <param name="ConnectionStringDict"></param>
        /// <param name="oracle32"></param>
        /// <returns></returns>
        private static string GetOraClientPath(Dictionary<string, string> ConnectionStringDict, RegistryKey oracle32)
        {
            string home = string.Empty;
            string sclient = string.Empty;
            string tnsorapath = string.Empty;
            List<string> clientspathes = new List<string>();

            // HOME is optional. Without it, when no client has that home name, or when that client
            // has no tnsnames.ora, the search over all clients below is used.
            if (ConnectionStringDict.ContainsKey("HOME"))
            {
                home = ConnectionStringDict["HOME"];
            }
            if (!string.IsNullOrEmpty(home))
            {
                sclient = GetClientByHome(oracle32, home);
                if (!string.IsNullOrEmpty(sclient))
                {
                    tnsorapath = FindTNSORA(sclient);
                }
            }
            if (string.IsNullOrEmpty(tnsorapath))
            {
                // Collects oracle_home of every key in the Oracle branch at any depth, in
                // depth-first order.
                GetClients(oracle32, clientspathes);

                if (clientspathes.Count > 0)
                {
                    tnsorapath = TakeLastClient(clientspathes);
                }
            }
            return tnsorapath;
        }

        /// <summary>
        /// Ищет файл tnsnames.ora начиная от корневой директории OracleClient, расположенной по указанному пути.
        /// </summary>
        /// <param name="sDir"></param>
        /// <returns></returns>
        private static string FindTNSORA(string sDir)
        {
            // A client directory that no longer exists yields an empty string, which callers treat
            // as not found.
            if (!Directory.Exists(sDir))
            {
                return string.Empty;
            }
            // Example: C:\ora\client\bin becomes C:\ora\client\network\admin\tnsnames.ora; Replace
            // removes every case-sensitive \bin occurrence, and a path without one is used as is.
            string path = Path.Combine(sDir.Replace(@"\bin", ""), @"network\admin\" + "tnsnames.ora");
            if (File.Exists(path))
            {
                return path;
            }

            // Fallback: a depth-first search from the unmodified directory, returning the first
            // tnsnames.ora found or an empty string.
            path = DirSearch(sDir, "tnsnames.ora");
            return path;
        }

        ///<summary>
        ///Восстановление предыдущего состояния Intellect
        ///</summary>
        ///<param name="cfgDir">Каталог конфигурации</param>
        public static void RevertDirect(string cfgDir)
        {
            //если при работе приложения заменили ветку реестра, делаем обратную замену.
            if (!string.IsNullOrEmpty(NewRegistryPath))
            {
                // Removes the whole copied subtree; DeleteRegistry ignores any failure.
                DeleteRegistry(NewRegistryPath);
            }
            if (!string.IsNullOrEmpty(OldConnectionString))
            {
                // The captured string is re-parsed before saving, so keys come back upper-cased
                // and values trimmed.
                GetConnStringBackToGlobal(OldConnectionString, cfgDir);
            }


        }

        /// <summary>
        /// Files in dir are checked before descending into subdirectories. Names compare ignoring
        /// case, and the returned path is built from dir and fileName rather than from the file's
        /// own casing.
        /// </summary>
        private static string DirSearch(string dir, string fileName)
        {
            string result = string.Empty;
            foreach (var f in Directory.GetFiles(dir))
            {
                if (f.ToUpper().TrimEnd(Path.DirectorySeparatorChar) == Path.Combine(dir, fileName).ToUpper().TrimEnd(Path.DirectorySeparatorChar))
                {
                    return Path.Combine(dir, fileName);
                }
            }
            foreach (string d in Directory.GetDirectories(dir))
            {
                result = DirSearch(d, fileName);
                if (!string.IsNullOrEmpty(result))
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Считывает ConnectionString из global.xml и кладет параметры в словарь.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        private static Dictionary<string, string> FormConnectionStringDictionary(string dir)
        {
            //получаем connection string из global.xml
            OldConnectionString = Utils.GetConfigParamAttributes(dir, "ConnectionString", true);
            // Within this class this is the only write to OldConnectionString, and it happens
            // before anything is rewritten, so RevertDirect gets the original.
            return GetConnectionStringDictionary(OldConnectionString);
        }


        /// <summary>
        /// Makes sure the key at to exists. Unless a BUSINESSDOC entry under it already points at
        /// appDir, it copies the entry under from whose PATH equals appDir to the same relative
        /// place under to. Returns false when no such entry is found under from or an
        /// UnauthorizedAccessException occurs.
        /// </summary>
        public static bool OpenAndCopyRegistry(string from, string to, string appDir)
        {

            RegistryKey ServiceCopyKey = Registry.LocalMachine.OpenSubKey(to);
            //проверить существует ли путь
            RegistryKey fromKey = Registry.LocalMachine.OpenSubKey(from, false);
            try
            {
                if (ServiceCopyKey == null)
                {
                    // Creating keys under HKEY_LOCAL_MACHINE is where the
                    // UnauthorizedAccessException caught below can arise.
                    Registry.LocalMachine.CreateSubKey(to);
                }
                using (ServiceCopyKey = Registry.LocalMachine.OpenSubKey(to))
                {
                    if (ServiceCopyKey != null)
                    {
                        // A match means the copy already exists, so nothing is copied and
                        // NewRegistryPath stays empty, which keeps a revert from deleting it.
                        if (GetRegistryByPath(ServiceCopyKey, appDir) != null)
                        {
                            return true;
                        }
                        string CurrentKey = GetRegistryByPath(fromKey, appDir);
                        if (CurrentKey != null)
                        {
                            CurrentKey = CurrentKey.Replace("HKEY_LOCAL_MACHINE\\", "");
                            // Example: with from software\Wow6432Node\IntellectService and a match
                            // at that path plus \BusinessDoc1, stripping the hive prefix and the
                            // from path leaves \BusinessDoc1, which is appended to the to key's
                            // path to give software\IntellectService\BusinessDoc1.
                            string NewKeyPath = ServiceCopyKey.Name.Replace(@"HKEY_LOCAL_MACHINE\", "") + CurrentKey.Replace(fromKey.Name.Replace(@"HKEY_LOCAL_MACHINE\", ""), "");
                            Registry.LocalMachine.CreateSubKey(NewKeyPath);
                            // Recorded before copying, so a revert also deletes a partially copied
                            // branch.
                            NewRegistryPath = NewKeyPath;
                            using (RegistryKey readKey = Registry.LocalMachine.OpenSubKey(CurrentKey, false))
                            {
                                using (RegistryKey copyKey = Registry.LocalMachine.OpenSubKey(NewKeyPath, true))
                                {
                                    CopyRegistry(readKey, copyKey);
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Не знайдено гілки IntellectService у реєстрі.", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("Недостатньо прав для копіювання гілки реєстру", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Depth-first search for a key whose name contains BUSINESSDOC in any case and whose PATH
        /// value equals path, ignoring case and trailing separators. Only such keys are descended
        /// into. Returns the full key name including the hive, or null when none matches.
        /// </summary>
        private static string GetRegistryByPath(RegistryKey key, string path)
        {
            string name = null;
            foreach (string n1 in key.GetSubKeyNames())
            {
                using (RegistryKey k = key.OpenSubKey(n1, false))
                {
                    if (n1.ToUpper().Contains("BUSINESSDOC"))
                    {
                        string p = (string)k.GetValue("PATH");
                        if (p != null && p.ToUpper().TrimEnd(Path.DirectorySeparatorChar) == path.ToUpper().TrimEnd(Path.DirectorySeparatorChar))
                        {
                            return k.Name;
                        }
                        if (k.SubKeyCount > 0)
                        {
                            name = GetRegistryByPath(k, path);
                        }
                        if (!string.IsNullOrEmpty(name))
                        {
                            break;
                        }
                    }
                }
            }
            return name;
        }
        /// <summary>
        /// Deletes the key and all its subkeys under HKEY_LOCAL_MACHINE; any exception, such as for
        /// a missing key, is ignored.
        /// </summary>
        public static void DeleteRegistry(string keypath)
        {
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(keypath);
            }
            catch { }
        }

        ///<summary>
        ///Восстановление строки подключения в требуемый формат и внесение ее в global.xml
        ///</summary>
        ///<param name="connstring">Строка подключения</param>
        public static void GetConnStringBackToGlobal(string connstring, string cfgDir)
        {
            // Round-trips the string through the dictionary, so the stored form is whatever
            // SaveGlobalXml builds from the parsed pairs.
            SaveGlobalXml(GetConnectionStringDictionary(connstring), cfgDir);
        }

        /// <summary>
        /// Обработка строки подключения и перевод ее в Dictionary с параметрами подключения
        /// </summary>
        /// <param name="connstring"></param>
        /// <returns></returns>
        private static Dictionary<string, string> GetConnectionStringDictionary(string connstring)
        {
            // Example: "Server=ORCL; server = X;;Home=H" yields SERVER=X and HOME=H. Empty pieces
            // are dropped, keys are upper-cased and trimmed, and a repeated key keeps its last
            // value.
            string[] ConnectParams = connstring.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            var ConnectionStringFormated = new Dictionary<string, string>();
            foreach (string str in ConnectParams)
            {
                // Segments without '=' are skipped. The value is all the text after the first '='.
                string[] kvp = str.Split(new char[] { '=' }, 2);

                if (kvp.Length > 1)
                {
                    ConnectionStringFormated[kvp[0].ToUpper().Trim()] = kvp[1].Trim(); //put to Dictionary key and value
                }
            }
            return ConnectionStringFormated;
        }

        /// <summary>
        /// Отлавливает из строки в файле tnsnames.ora ее ключевое значение
        /// </summary>
        /// <param name="line"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string GetConfigValue(string line, string name)
        {
            // The value is the text between the first and any second '=' with parentheses and
            // spaces trimmed from both ends; e.g. HOST=DB1) gives DB1.
            if (line.Contains("="))
            {
                return (line.Split(new char[] { '=' }))[1].Trim(new char[] { '(', ')', ' ' });
            }
            return string.Empty;
        }

        /// <summary>
        /// Поиск в файле tnsnames.ora параметров подключения oracle и возврат их через параметры host, port, servicename, sid
        /// </summary>
        /// <param name="path"></param>
        /// <param name="toFind"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="serviceName"></param>
        /// <param name="sid"></param>
        /// <returns></returns>
        private static bool ParseTNSORA(string path, string toFind, ref string host, ref string port, ref string serviceName, ref string sid)
        {
            using (StreamReader sr = File.OpenText(path))
            {
                // All whitespace is stripped and the text upper-cased, so returned values are
                // upper-case; a file whose '(' and ')' counts differ is rejected with a message.
                string text = ExceptBlanks(sr.ReadToEnd()).ToUpper();
                if (CountOccurrenceInString(text, "(") != CountOccurrenceInString(text, ")"))
                {
                    MessageBox.Show(string.Format("Битый файл настроек оракла по адресу {0}", path), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (text.Contains(toFind.ToUpper() + "="))
                {
                    int opbraketcount = 0;
                    int clbraketcount = 0;
                    // Parsing starts at the first occurrence of the alias followed by '='.
                    int start = text.IndexOf(toFind.ToUpper() + "=");
                    int end = 0;
                    for (int i = start; i < text.Length; i++)
                    {
                        if (text[i] == '(')
                        {
                            opbraketcount++;
                        }
                        if (text[i] == ')')
                        {
                            clbraketcount++;
                        }
                        // The block ends where the counts first match after at least one '(', at
                        // the ')' closing the alias's outer parenthesis. For ORCL=(A=(B=1)) end is
                        // 13, and the substring drops that final ')'.
                        if (opbraketcount == clbraketcount && opbraketcount != 0 && clbraketcount != 0)
                        {
                            end = i;
                            break;
                        }
                    }
                    if (end > start)
                    {
                        StringBuilder subst = new StringBuilder(text.Substring(start, end - start));
                        // A line break goes after each '(' and before each ')', and i += 2 steps
                        // over the inserted \r\n; e.g. (HOST=DB1)(PORT=1521) splits into the lines
                        // "(", "HOST=DB1", ")(", "PORT=1521" and ")".
                        for (int i = 0; i < subst.Length; i++)
                        {
                            if (subst[i] == '(')
                            {
                                subst.Insert(i + 1, Environment.NewLine);
                                i += 2;
                            }
                            else if (subst[i] == ')')
                            {
                                subst.Insert(i, Environment.NewLine);
                                i += 2;
                            }
                        }
                        string[] lines = subst.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        for (int i = 0; i < lines.Length; i++)
                        {
                            // A line takes the first keyword it contains in this order, and later
                            // lines overwrite earlier values, so with several addresses the last
                            // HOST and PORT are kept.
                            if (lines[i].Contains("HOST"))
                            {
                                host = GetConfigValue(lines[i], "HOST");
                            }
                            else if (lines[i].Contains("PORT"))
                            {
                                port = GetConfigValue(lines[i], "PORT");
                            }
                            else if (lines[i].Contains("SERVICE_NAME"))
                            {
                                serviceName = GetConfigValue(lines[i], "SERVICE_NAME");
                            }
                            else if (lines[i].Contains("SID"))
                            {
                                sid = GetConfigValue(lines[i], "SID");
                            }
                        }
                        // True when host or port was found, or when both service name and SID were
                        // found, since && binds tighter than ||.
                        if (!string.IsNullOrEmpty(host) || !string.IsNullOrEmpty(port) || !string.IsNullOrEmpty(serviceName) && !string.IsNullOrEmpty(sid))
                        {
                            return true;
                        }
                    }
                }
                // Reached when the alias is absent or the check above fails; the ref arguments may
                // still hold values set while scanning.
                MessageBox.Show(string.Format("Отсутствует TNSName {0} или недостаточно параметров в файле по адресу {1}", toFind, path), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Подсчет количества вхождений заданной подстроки в строку
        /// </summary>
        /// <param name="line">Строка поиска</param>
        /// <param name="subline">Искомая строка</param>
        /// <returns></returns>
        private static int CountOccurrenceInString(string line, string subline)
        {
            // Each removed occurrence shortens the string by the subline's length, so for the
            // one-character "(" and ")" used here the difference is the count; e.g. "(a(b)" with
            // "(" gives 5 - 3 = 2.
            return (line.Length - line.Replace(subline, "").Length);
        }

        /// <summary>
        /// Полный трим Tab, space
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string ExceptBlanks(string str)
        {
            // Drops every character char.IsWhiteSpace accepts, line breaks included; e.g. "A =
            // (B)\r\n" becomes "A=(B)".
            StringBuilder stringBuilder = new StringBuilder(str.Length);
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (!char.IsWhiteSpace(c))
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }

        private static string TakeLastClient(List<string> clients)
        {
            string tnsorapath = string.Empty;
            // Called only with at least one client. A single client's directory is searched
            // directly; with several, the choice is made by position in PATH.
            if (clients.Count == 1)
            {
                tnsorapath = FindTNSORA(clients[0]);
            }
            else
            {
                tnsorapath = CheckEnvironment(clients);
            }
            return tnsorapath;
        }

        private static string CheckEnvironment(List<string> clientspathes)
        {
            // Clients are ordered by the index of the first PATH entry containing them, ignoring
            // case, and the earliest one with a tnsnames.ora wins. The outer Contains check is
            // case-sensitive, and clients not in PATH are never tried.
            string path = System.Environment.GetEnvironmentVariable("path");

            SortedList<int, string> clientsByPathIndex = new SortedList<int, string>();
            string[] paths = path.Split(new char[] { ';' });
            string tnspath = string.Empty;
            foreach (string s in clientspathes)
            {
                if (path.Contains(s))
                {
                    for (int i = 0; i < paths.Length; i++)
                    {
                        if (paths[i].ToUpper().Contains(s.ToUpper()))
                        {
                            clientsByPathIndex.Add(i, s);
                            break;
                        }
                    }
                }
            }
            // Example: PATH C:\Windows;C:\ora\12\bin;C:\ora\11\bin with clients C:\ora\11 and
            // C:\ora\12 tries C:\ora\12 at index 1 before C:\ora\11 at index 2.
            foreach (KeyValuePair<int, string> kvp in clientsByPathIndex)
            {
                tnspath = FindTNSORA(kvp.Value);
                if (!string.IsNullOrEmpty(tnspath))
                {
                    break;
                }
            }
            return tnspath;
        }

        /// <summary>
        /// Поиск в ветке реестра Oracle всех клиентов
        /// </summary>
        /// <param name="key"></param>
        /// <param name="pathes"></param>
        private static void GetClients(RegistryKey key, List<string> pathes)
        {
            foreach (string n in key.GetSubKeyNames())
            {
                using (RegistryKey k = key.OpenSubKey(n, false))
                {
                    // Registry value names ignore case, so this also reads ORACLE_HOME. Keys are
                    // descended into whether or not they hold the value.
                    string oracleHome = (string)k.GetValue("oracle_home");
                    if (!string.IsNullOrEmpty(oracleHome))
                    {
                        pathes.Add(oracleHome);
                    }

                    if (k.SubKeyCount > 0)
                    {
                        GetClients(k, pathes);
                    }
                }
            }
        }
        /// <summary>
        /// Поиск в ветке реестра Oracle клиента по homename
        /// </summary>
        /// <param name="key"></param>
        /// <param name="home"></param>
        /// <returns></returns>
        private static string GetClientByHome(RegistryKey key, string home)
        {
            string path = string.Empty;
            foreach (string n in key.GetSubKeyNames())
            {
                using (RegistryKey k = key.OpenSubKey(n, false))
                {
                    // Home names compare ignoring case and trailing separators. The first match in
                    // depth-first order returns its oracle_home value, which is null if that value
                    // is missing.
                    string homestring = (string)k.GetValue("ORACLE_HOME_NAME");
                    if (!string.IsNullOrEmpty(homestring) && homestring.ToUpper().TrimEnd(Path.DirectorySeparatorChar) == home.ToUpper().TrimEnd(Path.DirectorySeparatorChar))
                    {
                        return (string)k.GetValue("oracle_home");
                    }
                    if (k.SubKeyCount > 0)
                    {
                        path = GetClientByHome(k, home);
                    }
                    if (!string.IsNullOrEmpty(path))
                    {
                        break;
                    }
                }
            }
            return path;
        }
        /// <summary>
        /// Функция копирования веток реестра
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        private static void CopyRegistry(RegistryKey src, RegistryKey dst)
        {
            // Every value keeps its original kind and overwrites a same-named value in dst. Each
            // subkey is then created under dst and filled recursively, so the whole tree under src
            // ends up under dst.
            foreach (string name in src.GetValueNames())
            {
                dst.SetValue(name, src.GetValue(name), src.GetValueKind(name));
            }

            foreach (string str in src.GetSubKeyNames())
            {
                using (var sourceSubkey = src.OpenSubKey(str, false))
                using (var dstSubkey = dst.CreateSubKey(str, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    CopyRegistry(sourceSubkey, dstSubkey);
                }
            }
        }

        /// <summary>
        /// Запись изменений в конфигурационный файл global.xml
        /// </summary>
        /// <param name="ConnectionString"></param>
        /// <param name="cfgDir"></param>
        private static void SaveGlobalXml(Dictionary<string, string> ConnectionString, string cfgDir)
        {
            try
            {
                StringBuilder connstring = new StringBuilder();
                foreach (var kvp in ConnectionString)
                {
                    // Example: SERVER=db1 and PORT=1521 become SERVER=db1;PORT=1521; with a
                    // trailing ';', in the dictionary's enumeration order.
                    connstring.Append(String.Format("{0}={1};", kvp.Key, kvp.Value));
                }
                // Any exception while building or writing is ignored, so callers get no signal
                // whether the attribute was written.
                ZvitConfig.SetGblAttrValue(cfgDir, "ConnectionString", connstring.ToString());
            }
            catch { }

        }


        private static string ExceptComments(string path)
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (StreamReader sr = File.OpenText(path))
            {
                string line = string.Empty;
                // A line containing '#' anywhere is dropped whole. The rest are joined without
                // separators, which is harmless because LoadTNSNames strips whitespace afterwards.
                while ((line = sr.ReadLine()) != null)
                {
                    if (!line.Contains("#"))
                    {
                        stringBuilder.Append(line);
                    }

                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Example:
        /// ORCL=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=db1)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=orcl)))
        /// yields one entry with Name ORCL, Protocol TCP, Host db1, Port 1521, ServiceName orcl and
        /// a null SystemIdentifier.
        /// </summary>
        public static List<TNSEntry> LoadTNSNames(string path)
        {
            string toParse = ExceptBlanks(ExceptComments(path));
            List<TNSEntry> entries = new List<TNSEntry>();

            // Keywords match case-sensitively, so only upper-case PROTOCOL=, HOST=, PORT=, SID=
            // and SERVICE_NAME= are seen; an alias is recognised only when directly followed by
            // =(D.
            string pattern = @"(?<name>[A-Za-z0-9\-._]+)=\(D|(PROTOCOL=(?<protocol>[A-Za-z]+))|(HOST=(?<host>[A-Za-z0-9\-._]+))|(PORT=(?<port>[0-9]+))|(SID=(?<sid>[A-Za-z0-9\-_.]+))|(SERVICE_NAME=(?<service>[A-Za-z0-9\-._]+))";
            TNSEntry currentEntry = null; // contains name + keywords
            foreach (Match m in Regex.Matches(toParse, pattern))
            {
                string name = m.Groups["name"].Value;
                string protocol = m.Groups["protocol"].Value;
                string host = m.Groups["host"].Value;
                string port = m.Groups["port"].Value;
                string service = m.Groups["service"].Value;
                string sid = m.Groups["sid"].Value;

                // Keywords before the first alias are dropped because currentEntry is still null.
                // Each later keyword overwrites its field, so the last HOST or PORT in an entry
                // wins.
                if (name.Length > 0)
                {
                    // a new entry has been found
                    currentEntry = new TNSEntry();
                    entries.Add(currentEntry);
                    currentEntry.Name = name.Replace("=", "");
                }
                else if (currentEntry != null)
                {
                    // assign the new keyword to the current entry
                    if (protocol.Length > 0)
                    {
                        currentEntry.Protocol = protocol;
                    }
                    else if (host.Length > 0)
                    {
                        currentEntry.Host = host;
                    }
                    else if (port.Length > 0)
                    {
                        currentEntry.Port = port;
                    }
                    else if (service.Length > 0)
                    {
                        currentEntry.ServiceName = service;
                    }
                    else if (sid.Length > 0)
                    {
                        currentEntry.SystemIdentifier = sid;
                    }
                }
            }
            return entries;
        }
    }
    /// <summary>
    /// Properties stay null until LoadTNSNames sees the matching keyword, which is why
    /// TransferFromTNSoraToGlobal tests them for null.
    /// </summary>
    public class TNSEntry
    {
        public string Name { get; set; }
        public string Protocol { get; set; }
        public string Host { get; set; }
        public string Port { get; set; }
        public string ServiceName { get; set; }
        public string SystemIdentifier { get; set; }
    }
}
