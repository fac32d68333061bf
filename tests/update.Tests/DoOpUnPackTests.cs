/*
 * Drives UpdateOperations.DoOpUnPack with arguments set through TestEnv.Args and a package faked
 * by its UPDATE.CONFIG.XML alone. It checks, for each version pair, whether an error is shown,
 * whether the package folder is removed and whether an upgrade starts. The install's update.exe is
 * a shell script that appends its arguments to update.args.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace update.Tests
{
    public class DoOpUnPackTests
    {
        /// <summary>
        /// An unpacked package as FormUnpack leaves it.
        /// </summary>
        static string Unpacked(string from, string to)
        {
            string dir = TestEnv.NewDir();
            File.WriteAllText(Path.Combine(dir, "UPDATE.CONFIG.XML"),
                "<config><SRCVERSION>" + from + "</SRCVERSION><DSTVERSION>" + to + "</DSTVERSION><COMMENT>notes</COMMENT></config>");
            return dir;
        }

        [Fact]
        public void VersionWindowDecidesWhetherUpgradeStarts()
        {
            string zvit = TestEnv.NewInstall("<VERSION>11.01.005</VERSION>");
            TestEnv.WriteScript(Path.Combine(zvit, "update.exe"), "echo \"$@\" >> \"$(dirname \"$0\")/update.args\"");
            string args = Path.Combine(zvit, "update.args");

            // The package starts above the installed 11.01.005, so one error naming 11.01.005 and
            // 11.01.006 is expected and the folder is deleted.
            string above = Unpacked("11.01.006", "11.01.007");
            TestEnv.Args("-o", "Unpack", "-z", zvit, "-d", above);
            using (var dialogs = new DialogWatcher())
            {
                UpdateOperations.DoOpUnPack(false);
                Assert.Equal(string.Format(Properties.Resources.ErrorVersion1, "11.01.005", "11.01.006"), Assert.Single(dialogs.Messages));
            }
            Assert.False(Directory.Exists(above));

            // The package ends at the installed version: no message, the folder is deleted, and
            // nothing is started.
            string installed = Unpacked("11.01.003", "11.01.005");
            TestEnv.Args("-o", "Unpack", "-z", zvit, "-d", installed);
            using (var dialogs = new DialogWatcher())
            {
                UpdateOperations.DoOpUnPack(false);
                Assert.Empty(dialogs.Messages);
            }
            Assert.False(Directory.Exists(installed));
            Assert.False(File.Exists(args));

            // The package starts at the installed version, so update.exe is started for Upgrade
            // with this folder. The start is not awaited, so the test polls for the file.
            string next = Unpacked("11.01.005", "11.01.006");
            TestEnv.Args("-o", "Unpack", "-z", zvit, "-d", next);
            UpdateOperations.DoOpUnPack(false);
            TestEnv.WaitFor(() => File.Exists(args));
            Assert.StartsWith("-o Upgrade -d " + next, File.ReadAllText(args));
        }

        [Fact]
        public void CancelledReleaseNotesDropThePackage()
        {
            string unpacked = Unpacked("11.01.001", "11.01.002");
            TestEnv.Args("-o", "Unpack", "-z", TestEnv.Host, "-d", unpacked);

            // Cancelling FormUpdComment must delete the unpacked package.
            using (new DialogWatcher("FormUpdComment", DialogResult.Cancel))
                UpdateOperations.DoOpUnPack(true);

            Assert.False(Directory.Exists(unpacked));
        }
    }
}
