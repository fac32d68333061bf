// Stand-in for the product's installer: lays out an install folder with the updater, the
// stand-in product files and CONFIG/global.xml, and registers it as the real installer does.
//   mono stubs/install/bin/Debug/net48/install.exe DIR VERSION [SERVER_PORT]
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.Win32;

namespace install
{
    static class Program
    {
        // InstallHelper's VC2015_19MajorVer and VC2015_19MinorVer.
        private const int VC_MAJOR = 14;
        private const int VC_MINOR = 24;

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: install.exe DIR VERSION [SERVER_PORT]");
                return 1;
            }
            string dir = Path.GetFullPath(args[0]);
            string version = args[1];
            string port = args.Length > 2 ? args[2] : "8765";
            string root = FindRoot();

            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Path.Combine(root, "update", "bin", "Debug", "net48")))
                Copy(file, dir);
            Copy(Path.Combine(root, "scontrol", "bin", "Debug", "net48", "scontrol.exe"), dir);
            Copy(Path.Combine(root, "stubs", "ZvitPublishedObjects", "bin", "Debug", "net48", "ZVITPUBLISHEDOBJECTS.DLL"), dir);
            Copy(Path.Combine(root, "stubs", "ezvit", "bin", "Debug", "net48", "ezvit.exe"), dir);

            // The WinApi stand-in, when built; the copied MONO_CONFIG maps to the copied library.
            string winapi = Path.Combine(root, "stubs", "winapi");
            if (File.Exists(Path.Combine(winapi, "libwinapi.so")) && File.Exists(Path.Combine(winapi, "mono.config")))
            {
                Copy(Path.Combine(winapi, "libwinapi.so"), dir);
                string config = File.ReadAllText(Path.Combine(winapi, "mono.config"));
                config = Regex.Replace(config, "target=\"[^\"]*libwinapi\\.so\"", "target=\"" + Path.Combine(dir, "libwinapi.so") + "\"");
                File.WriteAllText(Path.Combine(dir, "mono.config"), config);
            }

            string url = "http://127.0.0.1:" + port + "/";
            Directory.CreateDirectory(Path.Combine(dir, "CONFIG"));
            File.WriteAllText(Path.Combine(dir, "CONFIG", "global.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<items>\n" +
                "  <VERSION>" + SecurityElement.Escape(version) + "</VERSION>\n" +
                "  <ConnectionType value=\"FB\"/>\n" +
                "  <ConnectionString value=\"DATABASE=" + SecurityElement.Escape(Path.Combine(dir, "ZVIT.FDB")) + "\"/>\n" +
                "  <UPDATEURL>" + url + "</UPDATEURL>\n" +
                "  <CONNECTTESTURL>" + url + "check.txt</CONNECTTESTURL>\n" +
                "</items>\n");
            Directory.CreateDirectory(Path.Combine(dir, "LOG"));
            File.WriteAllText(Path.Combine(dir, "LOG", "log.config"), "<configuration level=\"INFO\"/>\n");

            // One key per install folder, so that several installs can coexist.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"software\RenroDor\BUSINESSDOC" + PathHash(dir)))
            {
                key.SetValue("PATH", dir);
            }
            // The runtimes that a Windows host has and InstallHelper checks.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                key.SetValue("Install", 1);
                key.SetValue("Release", 528040);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\X64"))
            {
                key.SetValue("Major", VC_MAJOR);
                key.SetValue("Minor", VC_MINOR);
            }

            Console.WriteLine(dir);
            return 0;
        }

        /// <summary>
        /// The repository root: the first folder up from this program that holds the solution.
        /// </summary>
        private static string FindRoot()
        {
            DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (d != null && !File.Exists(Path.Combine(d.FullName, "update.slnx")) && !File.Exists(Path.Combine(d.FullName, "update.sln")))
                d = d.Parent;
            if (d == null)
                throw new DirectoryNotFoundException("update.slnx not found above " + AppDomain.CurrentDomain.BaseDirectory);
            return d.FullName;
        }

        private static void Copy(string file, string dir)
        {
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
        }

        private static string PathHash(string path)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(path))).Replace("-", "");
            }
        }
    }
}
