// Stand-in for the product's main program ezvit.exe: it records in the install's LOG that it was
// started, with its arguments, and ends.
using System;
using System.IO;

namespace ezvit
{
    static class Program
    {
        static void Main(string[] args)
        {
            string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LOG");
            Directory.CreateDirectory(logDir);
            File.AppendAllText(Path.Combine(logDir, "ezvit.log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ezvit started: " + string.Join(" ", args) + Environment.NewLine);
        }
    }
}
