using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace update.Tests
{
    /// <summary>
    /// Folders, installs and processes that the tests share.
    /// </summary>
    static class TestEnv
    {
        public static readonly string RepoRoot = FindRepoRoot();

        public static string MonoConfig { get { return Path.Combine(RepoRoot, "stubs", "winapi", "mono.config"); } }

        // This file's path when it was compiled: tests/update.Tests/TestEnv.cs.
        static string FindRepoRoot([CallerFilePath] string source = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", ".."));
        }

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "updtests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// An install folder with only CONFIG/global.xml holding the given items.
        /// </summary>
        public static string NewInstall(string items)
        {
            string dir = NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "CONFIG"));
            File.WriteAllText(Path.Combine(dir, "CONFIG", "global.xml"), "<items>" + items + "</items>");
            return dir;
        }

        /// <summary>
        /// An executable shell script; here it stands for a program that the code under test starts.
        /// </summary>
        public static void WriteScript(string path, string body)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Run("chmod", "+x \"" + path + "\"", null).Dispose();
        }

        public static Process Run(string file, string args, string workDir, bool wait = true)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = workDir ?? "" };
            psi.EnvironmentVariables["MONO_CONFIG"] = MonoConfig;
            Process p = Process.Start(psi);
            if (wait && !p.WaitForExit(120000))
                p.Kill();
            return p;
        }

        /// <summary>
        /// Makes UpdGlobals see the given command line, as update.exe's start does.
        /// </summary>
        public static void Args(params string[] args)
        {
            UpdGlobals.ParseArgs(args);
            UpdGlobals.NeedToRevert = false;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var sw = Stopwatch.StartNew();
            while (!condition() && sw.Elapsed.TotalSeconds < seconds)
                Application.DoEvents();
        }
    }
}
