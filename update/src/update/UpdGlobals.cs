/*
 * Holds the updater's parsed command-line arguments in one static UpdateArgs instance and exposes
 * its values through static properties that the rest of the program reads and, for some, writes.
 * ParseArgs must run before any setter, because the setters write straight into that instance,
 * while the getters return null or false until then; ZvitDir instead falls back to the
 * executable's base directory. Two name properties derive per-installation identifiers from a hash
 * of the program directory, and DeleteUpdateTmp removes the temporary copies of updater files left
 * in that directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Win32;
using ZvitInterface.Utl;
using Microsoft.Win32.SafeHandles;
using MELVILIA.Config;

namespace update
{
    static class UpdGlobals
    {
        /// <summary>
        /// Constant suffix appended after the directory hash in SH_GET_USER_PROXY_CONFIG_INSTANCE;
        /// it is used only as a fixed text value.
        /// </summary>
        private const string SH_GETUSERPROXYCONFIG = "FAFCAFB8-8228-43AF-B220-46D2AD9A2911";
        /// <summary>
        /// Suffix for SH_WIN_HANDLE_NAME_INSTANCE, appended after the hash of the normalized
        /// directory.
        /// </summary>
        private const string SH_EZVIT_WINHANDLENAME = "47E732AC-707D-4D1A-A62A-E6F18B7A3F88";
        public const string MAINPROCNAME = "ezvit";
        public const string ZVITSERVERMONITOR = "ZvitServerMonitor";
        public const string CONNECTIONSETUP = "ConnectionSetup";
        public const string APMONITOR = "APMonitor";
        public const string ZSERVICEHOST = "ZServiceHost";

        /// <summary>
        /// Set only by ParseArgs and null before the first call; the getters below tolerate that
        /// through ?., the setters do not.
        /// </summary>
        private static UpdateArgs _UpdateArgs;
        //---------------------------------------------------------------------------
        public static bool ParseArgs(string[] args)
        {
            // Changes the caller's array in place: each argument loses one trailing double quote,
            // so C:\dir" becomes C:\dir, and an argument ending in two quotes keeps one. A null
            // array skips this and is passed on as is.
            if (args != null)
            {
                //Видалення '"' в кінці аргументів
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].EndsWith("\""))
                    {
                        args[i] = args[i].Remove(args[i].Length - 1);
                    }
                }
            }

            // Tries the current argument syntax first, then the older syntax, then an empty
            // default, so after these lines _UpdateArgs is never null and the method returns true
            // whenever these calls do not throw.
            _UpdateArgs = UpdateArgs.FromArgs(args);
            if (_UpdateArgs == null)
                _UpdateArgs = UpdateArgs.FromOldArgs(args);
            if (_UpdateArgs == null)
                _UpdateArgs = new UpdateArgs();

            return _UpdateArgs != null;
        }
        //---------------------------------------------------------------------------
        public static UpdateArgs Args { get { return _UpdateArgs; } }

        //---------------------------------------------------------------------------
        public static string ZvitDir
        {
            // A missing or empty directory in the arguments resolves to the running executable's
            // directory, so readers always get a path; the setter still needs ParseArgs to have
            // run.
            get { return String.IsNullOrEmpty(_UpdateArgs?.ZvitDir) ? AppDomain.CurrentDomain.BaseDirectory : _UpdateArgs.ZvitDir; }
            set { _UpdateArgs.ZvitDir = value; }
        }
        //---------------------------------------------------------------------------
        public static int? UserId { get { return _UpdateArgs?.UserId; } }
        //---------------------------------------------------------------------------
        public static string LogFile
        {
            get { return _UpdateArgs?.LogFile; }
            set { _UpdateArgs.LogFile = value; }
        }
        //---------------------------------------------------------------------------
        public static string BackupDir
        {
            get { return _UpdateArgs?.BackupDir; }
            set { _UpdateArgs.BackupDir = value; }
        }
        //---------------------------------------------------------------------------
        public static bool AutoInstall { get { return _UpdateArgs?.AutoInstall ?? false; } }
        //---------------------------------------------------------------------------
        public static bool RunEzvit { get { return _UpdateArgs?.RunZvit ?? false; } }
        //---------------------------------------------------------------------------
        public static string MessText { get { return _UpdateArgs?.MessageText; } }
        //---------------------------------------------------------------------------
        public static string UnpackedDir
        {
            get { return _UpdateArgs?.UnpackedDir; }
            set { _UpdateArgs.UnpackedDir = value; }
        }
        //---------------------------------------------------------------------------
        public static bool NeedToRevert { get; set; }

        //---------------------------------------------------------------------------
        public static string SH_GET_USER_PROXY_CONFIG_INSTANCE
        {
            get
            {
                // Hashes ZvitDir exactly as stored, without normalizing case, trailing separators
                // or relative parts, so two spellings of one folder give different names, unlike
                // SH_WIN_HANDLE_NAME_INSTANCE below.
                byte[] bytes = ZvitMD5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(ZvitDir));
                StringBuilder sb = new StringBuilder();
                // Each hash byte becomes two uppercase hex digits, e.g. 0x0A gives "0A" and 0xFF
                // gives "FF", so the prefix is twice as long as the hash.
                foreach(byte b in bytes)
                    sb.Append(b.ToString("X2"));
                sb.Append(SH_GETUSERPROXYCONFIG);
                return sb.ToString();
            }
        }
        //---------------------------------------------------------------------------
        // Унікальне ім'я для екземпляра ShareMemory (WinHandle)
        public static string SH_WIN_HANDLE_NAME_INSTANCE
        {
            get
            {
                string path = UpdGlobals.ZvitDir;
                // A trailing separator is added first so C:\App and C:\App\ hash alike;
                // GetFullPath then resolves relative parts and ToUpper removes case differences,
                // so c:\app\ and C:\APP\ also give one name.
                if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    path = path + Path.DirectorySeparatorChar;

                byte[] bytes = ZvitMD5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Path.GetFullPath(path).ToUpper()));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in bytes)
                    sb.Append(b.ToString("X2"));
                sb.Append(SH_EZVIT_WINHANDLENAME);

                return sb.ToString();
            }
        }
        //---------------------------------------------------------------------------
        public static int WaitCount { get; set; }

        //---------------------------------------------------------------------------
        public static void DeleteUpdateTmp(string dir)
        {
            // Fixed list of temporary file names looked up directly in dir; names not on the list
            // and any subfolders are left alone.
            string[] tmpFiles = new string[] { "update_tmp.exe", "updategui_tmp.dll",
                        "update.exe_tmp.config", "ICSharpCode.SharpZipLib_tmp.dll", "SevenZip_tmp.dll",
                        "ModifyAPConfig_tmp.exe", "Devart.Data_tmp.dll", "Devart.Data.Oracle_tmp.dll", "modify_tmp.txt", "Npgsql_tmp.dll", "System.Text.Json_tmp.dll" };

            foreach(string s in tmpFiles)
            {
                string fn = Path.Combine(dir, s);
                // Missing files are skipped; a delete that fails, for example on a locked file,
                // throws out of this method and leaves the later names in the list undeleted.
                if (File.Exists(fn))
                {
                    Logger.Write(LogLevel.INFO, "Видалення " + s);
                    File.Delete(fn);
                }
            }
        }
    }
}
