/*
 * Entry point that runs one or two operations, each in its own modal FormMain, and returns a
 * process exit code. The first two arguments name an operation and a service or directory. An
 * optional second pair in positions 2 and 3 runs after the first window closes, and the exit code
 * is whatever the last form reported.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace scontrol
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Overwritten by the delegate of each form that runs.
            int retCode = RetCode.Ok;
            OperId operId;
            string svcName;

            // Розподіл аргументів.
            if (!ParseArgs(args, out operId, out svcName))
            {
                // Bad arguments end the process with Error without opening any window.
                return RetCode.Error;
            }
            

            // Щоб для форми встановити іконку.
            System.Drawing.Icon appIcon = System.Drawing.Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Sets the private static Form.defaultIcon field through reflection, so every form
            // shows the executable's icon. If the field does not exist, the ?. skips the
            // assignment.
            typeof(Form).GetField("defaultIcon", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.SetValue(null, appIcon);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Application.Run blocks until the form closes, which can only happen after Done has
            // reported the code.
            Application.Run(new FormMain(operId, svcName, (rc) => retCode = rc));

                    // Можливе ще виконання конфіг наступного сервісу.
            if (args.Length >= 4)
            {
                // Worked example: "stop A start B" gives a second run of "start B", and its code
                // replaces the first. If this second pair fails to parse, no second window opens
                // and the first code stands.
                if (ParseArgs(args.Skip(2).ToArray(), out operId, out svcName))
                {
                    Application.Run(new FormMain(operId, svcName, (rc) => retCode = rc));
        }
            }

            return retCode;
        }

        // Розподіл аргументів.
        static bool ParseArgs(string[] args, out OperId operId, out string svcName)
        {
            // The out parameters get defaults because every return path must assign them; callers
            // read them only when true is returned.
            operId = OperId.Start;
            svcName = null;

            // Мінімум два аргументи.
            if (args == null || args.Length < 2)
            {
                return false;
            }

            // Не повинно бути порожніх значень.
            for (int i = 0; i < 2; ++i)
            {
                // Only the first two arguments are checked, and any extra ones are ignored by this
                // method.
                if (string.IsNullOrEmpty(args[i]))
                {
                    return false;
                }
            }

            // Розпізнаємо операцію.
            switch (args[0].ToLower())
            {
                // ToLower makes "START" and "Start" match as well.
                case "start": operId = OperId.Start; break;
                case "startac": operId = OperId.StartAc; break;
                case "stop": operId = OperId.Stop; break;
                case "everyoneaccess": operId = OperId.SetEveryoneAccess; break;

                default:
                    return false;
            }

            // Зберемо ім'я службу, або каталог.
            svcName = args[1];

            // The name is kept exactly as given; StartSvc and StopSvc trim it only when comparing.
            return true;
        }
    }
}
