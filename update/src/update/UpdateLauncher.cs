/*
 * Process entry point that runs on a single-threaded apartment thread, as Windows Forms dialogs
 * require, and passes all work to UpdateProgram.
 */
using MELVILIA.Config;
using MELVILIA.Common;

namespace update
{
    static class UpdateLauncher
    {
        [System.STAThread]
        static void Main(string[] args)
        {
            MainProc(args);
        }

        public static void SetUkUaCulture()
        {
            UpdateProgram.SetUkUaCulture();
        }

        public static void MainProc(string[] args)
        {
            UpdateProgram.MainProc(args);
        }
    }
}
