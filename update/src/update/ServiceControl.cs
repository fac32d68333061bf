using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using MELVILIA.Config;

namespace update
{
    /// <summary>
    /// Stops and starts what is bound to the install around an update: the Windows service of a
    /// network version, through the elevated helper scontrol.exe, and the main program.
    /// </summary>
    static class ServiceControl
    {
        // Exit codes of scontrol.exe.
        private const int SC_OK = 0;
        private const int SC_ERROR = 1;
        private const int SC_NOT_FOUND = 2;

        /// <summary>
        /// False, after telling the user, when the service could not be stopped. stopped is true
        /// when nothing bound to the install runs any more, also when there was nothing to stop.
        /// </summary>
        public static bool ShutDownBoundApplications(out bool stopped)
        {
            stopped = false;
            string svcName = Utils.GetServiceName(UpdGlobals.ZvitDir);
            if (!string.IsNullOrEmpty(svcName))
            {
                Logger.Write(LogLevel.INFO, "Зупинка служби " + svcName);
                int retCode = RunSControl("stop", svcName);
                if (retCode != SC_OK && retCode != SC_NOT_FOUND)
                {
                    Logger.LogError("Не вдалося зупинити службу " + svcName + ", код " + retCode);
                    MessageBox.Show("Не вдалося зупинити службу " + svcName + "." + Environment.NewLine + "Оновлення програми скасовано.",
                        "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            stopped = true;
            return true;
        }

        public static void StartBoundApplications()
        {
            string svcName = Utils.GetServiceName(UpdGlobals.ZvitDir);
            if (!string.IsNullOrEmpty(svcName))
            {
                Logger.Write(LogLevel.INFO, "Запуск служби " + svcName);
                RunSControl("start", svcName);
            }
            try
            {
                Utils.StartProcess(Path.Combine(UpdGlobals.ZvitDir, UpdGlobals.MAINPROCNAME + ".exe"), string.Empty);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Runs the install's scontrol.exe, elevated when the install folder is not writable, and
        /// gives its exit code; a helper that cannot be started counts as an error.
        /// </summary>
        private static int RunSControl(string operation, string svcName)
        {
            try
            {
                using (Process p = Utils.StartProcessWithDirCheck(Path.Combine(UpdGlobals.ZvitDir, "scontrol.exe"), operation + " \"" + svcName + "\"", UpdGlobals.ZvitDir))
                {
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return SC_ERROR;
            }
        }
    }
}
