/*
 * Configures the shared MELVILIA Logger for the updater and maps operation kinds to Ukrainian
 * display names. Setup reads UpdGlobals.LogFile and UpdGlobals.ZvitDir, so both should be set
 * before it runs. When no log file is given, it creates a daily file name in the LOG folder under
 * the app-data directory; otherwise it uses the given file's folder.
 */
using MELVILIA.Config;
using System;
using System.IO;

namespace update
{
    static class UpdateLogger
    {
        public static void Setup()
        {
            MELVILIA.Config.Logger.LogPrefix = "update_";
            MELVILIA.Config.Logger.LogLevel = LogLevel.WARNING;

            // An empty LogFile means no explicit file was given on the command line, so a daily
            // file under LOG is used.
            if (String.IsNullOrEmpty(UpdGlobals.LogFile))
            {
                try
                {
                    MELVILIA.Config.Logger.LogDir = Path.Combine(Utils.AppDataDir(UpdGlobals.ZvitDir), "LOG");
                    if (!Directory.Exists(MELVILIA.Config.Logger.LogDir))
                        Directory.CreateDirectory(MELVILIA.Config.Logger.LogDir);

                    // Produces names like update_yyyy-MM-dd.log; the escaped hyphens stay literal
                    // in any culture.
                    UpdGlobals.LogFile = Path.Combine(MELVILIA.Config.Logger.LogDir, MELVILIA.Config.Logger.LogPrefix + DateTime.Now.Date.ToString(@"yyyy\-MM\-dd") + ".log");
                }
                catch
                {
                    // A null LogDir skips LoadConfig below, and UpdGlobals.LogFile stays empty.
                    MELVILIA.Config.Logger.LogDir = null;
                }
            }
            else
            {
                // An explicit log file supplies the folder; this branch does not create it.
                MELVILIA.Config.Logger.LogDir = Path.GetDirectoryName(UpdGlobals.LogFile);
            }

            // LOG\log.config of the install may set a more detailed level.
            if (MELVILIA.Config.Logger.LogDir != null)
                MELVILIA.Config.Logger.LoadConfig();
        }

        public static string UpdateOperToStr(UpdateOperType oper)
        {
            switch (oper)
            {
                case UpdateOperType.Unknown: return "Невизначена"; // 0
                case UpdateOperType.Pack: return "Запакувати конфіг";
                case UpdateOperType.PackAll: return "Запакувати усі конфіги";
                case UpdateOperType.Install: return "Встановлення";
                case UpdateOperType.UpgradeUpdate: return "Оновлення update.exe";
                case UpdateOperType.RevertUpdate: return "Скасувати оновлення update.exe";
                case UpdateOperType.Unpack: return "Розпакування";
                case UpdateOperType.Upgrade: return "Оновлення";
                case UpdateOperType.UnpackList: return "Розпакування списку";
                case UpdateOperType.LoadWebList: return "Завантаження з WEB";
                case UpdateOperType.Revert: return "Скасувати оновлення";
                case UpdateOperType.Final: return "Завершення";
                // New enum values fall back to this message with the value's name.
                default: return "Тип операції не підтримується: " + oper.ToString();
            }
        }
    }
}
