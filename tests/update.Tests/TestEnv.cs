using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Win32;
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

        static string _Host;
        static int Port;

        /// <summary>
        /// The install that in-process tests share: global.xml with the update server on this
        /// machine, the stand-in server library, the stand-in main program, and an update.exe script
        /// that records how it was started. A process loads the library once, from here.
        /// </summary>
        public static string Host
        {
            get
            {
                if (_Host == null)
                {
                    var listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                    string url = "http://127.0.0.1:" + Port + "/";
                    _Host = NewInstall("<VERSION>11.01.001</VERSION><ConnectionType value=\"FB\"/><ConnectionString value=\"DATABASE=ZVIT.FDB\"/><UPDATEURL>" + url +
                        "</UPDATEURL><CONNECTTESTURL>" + url + "check.txt</CONNECTTESTURL>");
                    File.Copy(Built("ZvitPublishedObjects", "ZVITPUBLISHEDOBJECTS.DLL"), Path.Combine(_Host, "ZVITPUBLISHEDOBJECTS.DLL"));
                    File.Copy(Built("ezvit", "ezvit.exe"), Path.Combine(_Host, "ezvit.exe"));
                    WriteScript(Path.Combine(_Host, "update.exe"), "echo \"$@\" >> \"$(dirname \"$0\")/update.args\"");
                }
                return _Host;
            }
        }

        static string Built(string stub, string file)
        {
            return Path.Combine(RepoRoot, "stubs", stub, "bin", "Debug", "net48", file);
        }

        /// <summary>
        /// Makes a .upd package of srcDir with the stand-in packer, also onto the update server's folder when given.
        /// </summary>
        public static string Pack(string srcDir, string from, string to, string notes, string server = null)
        {
            string notesFile = Path.Combine(NewDir(), "notes.rtf");
            File.WriteAllText(notesFile, notes);
            string upd = Path.Combine(NewDir(), to + ".upd");
            string args = "\"" + Path.Combine(RepoRoot, "stubs", "updserver", "pack.py") + "\" \"" + srcDir + "\" " + from + " " + to +
                " \"" + notesFile + "\" \"" + upd + "\"" + (server == null ? "" : " --server \"" + server + "\"");
            using (Process p = Run("python3", args, null))
                Assert.Equal(0, p.ExitCode);
            return upd;
        }

        /// <summary>
        /// The stand-in update server on Port, serving the given folder.
        /// </summary>
        public static Process StartServer(string folder)
        {
            Process p = Run("python3", "-m http.server --bind 127.0.0.1 " + Port + " --directory \"" + folder + "\"", null, false);
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) break; }
                catch { System.Threading.Thread.Sleep(100); }
            }
            return p;
        }

        /// <summary>
        /// A stand-in install made and registered by the stand-in installer.
        /// </summary>
        public static string NewStandInInstall(string version)
        {
            string dir = NewDir();
            using (Process p = Run("mono", "\"" + Built("install", "install.exe") + "\" \"" + dir + "\" " + version, null))
                Assert.Equal(0, p.ExitCode);
            return dir;
        }

        /// <summary>
        /// Removes the registry entries of the product that name the folder.
        /// </summary>
        public static void Unregister(string dir)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"software\RenroDor", true))
            {
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey sub = key.OpenSubKey(name))
                        if (string.Equals(sub.GetValue("PATH") as string, dir))
                            key.DeleteSubKeyTree(name);
                }
            }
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
