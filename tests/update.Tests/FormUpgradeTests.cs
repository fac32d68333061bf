/*
 * Runs FormUpgrade in a message loop on a throwaway install holding old a.dll and DATA/b.xml, with
 * a package bringing new copies. It checks a plain upgrade, backup and revert, a failed copy, and
 * the Final step. The installed update.exe is a script that writes its arguments to final.args,
 * showing whether and how Final is started. Other results are read from files, the install's
 * version and the static UpdGlobals fields the form sets.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace update.Tests
{
    public class FormUpgradeTests
    {
        const string Config = "<VERSION>11.01.001</VERSION><ConnectionType value=\"FB\"/>";

        /// <summary>
        /// An unpacked package 11.01.001 → 11.01.002 as FormUnpack leaves it, bringing a.dll and DATA/b.xml.
        /// </summary>
        static string Unpacked()
        {
            string dir = TestEnv.NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "DATA"));
            File.WriteAllText(Path.Combine(dir, "a.dll"), "new a");
            File.WriteAllText(Path.Combine(dir, "DATA", "b.xml"), "new b");
            File.WriteAllText(Path.Combine(dir, "UPDATE.CONFIG.XML"),
                "<config><SRCVERSION>11.01.001</SRCVERSION><DSTVERSION>11.01.002</DSTVERSION><COMMENT>notes</COMMENT></config>");
            return dir;
        }

        static string Install(string extra = "")
        {
            string zvit = TestEnv.NewInstall(Config + extra);
            Directory.CreateDirectory(Path.Combine(zvit, "DATA"));
            File.WriteAllText(Path.Combine(zvit, "a.dll"), "old a");
            File.WriteAllText(Path.Combine(zvit, "DATA", "b.xml"), "old b");
            // Stands for the installed update.exe that the upgrade starts for Final.
            TestEnv.WriteScript(Path.Combine(zvit, "update.exe"), "echo \"$@\" > \"$(dirname \"$0\")/final.args\"");
            return zvit;
        }

        static void Run(FormUpgrade form)
        {
            // Application.Run returns once the form closes itself, and the using then disposes it.
            using (form)
                Application.Run(form);
        }

        static string Version(string zvit)
        {
            int v, r, b;
            // The version comes back as three numbers; VersionToString must turn them into the
            // form used in global.xml, e.g. 11, 1, 2 into "11.01.002".
            Utils.GetDirVersion(zvit, out v, out r, out b);
            return Utils.VersionToString(v, r, b);
        }

        [Fact]
        public void UpgradeReplacesFilesWritesVersionAndStartsFinal()
        {
            string zvit = Install(), unpacked = Unpacked();
            TestEnv.Args("-o", "Upgrade", "-d", unpacked, "-z", zvit);

            Run(new FormUpgrade(unpacked, zvit, true, ""));

            Assert.Equal("new a", File.ReadAllText(Path.Combine(zvit, "a.dll")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(zvit, "DATA", "b.xml")));
            // The package's own config must not be copied into the install.
            Assert.False(File.Exists(Path.Combine(zvit, "UPDATE.CONFIG.XML")));
            Assert.Equal("11.01.002", Version(zvit));
            Assert.False(UpdGlobals.NeedToRevert);

            string finalArgs = Path.Combine(zvit, "final.args");
            TestEnv.WaitFor(() => File.Exists(finalArgs));
            // Trim drops the newline echo adds before the arguments are split on spaces and parsed
            // back.
            var final = UpdateArgs.FromArgs(File.ReadAllText(finalArgs).Trim().Split(' '));
            Assert.Equal(UpdateOperType.Final, final.Operation);
            // The package folder passed to Final may be quoted and must still hold its config.
            Assert.True(File.Exists(Path.Combine(final.UnpackedDir.Trim('"'), "UPDATE.CONFIG.XML")));
        }

        [Fact]
        public void BackupOfUpgradeIsPutBackByRevert()
        {
            string zvit = Install("<SAVEBACKUP>true</SAVEBACKUP>"), unpacked = Unpacked();
            TestEnv.Args("-o", "Upgrade", "-d", unpacked, "-z", zvit);

            Run(new FormUpgrade(unpacked, zvit, true, ""));
            // BackupDir is static and set by the upgrade above, which backs up because of
            // SAVEBACKUP.
            string backup = UpdGlobals.BackupDir;
            Assert.Equal("old a", File.ReadAllText(Path.Combine(backup, "a.dll")));
            Assert.Equal("new a", File.ReadAllText(Path.Combine(zvit, "a.dll")));

            TestEnv.Args("-o", "Revert", "-b", backup, "-z", zvit);
            // This constructor, with the Revert arguments, copies the backup over the install and
            // restores version 11.01.001.
            Run(new FormUpgrade(zvit, true, ""));

            Assert.Equal("old a", File.ReadAllText(Path.Combine(zvit, "a.dll")));
            Assert.Equal("old b", File.ReadAllText(Path.Combine(zvit, "DATA", "b.xml")));
            Assert.Equal("11.01.001", Version(zvit));
        }

        [Fact]
        public void FailedCopySetsNeedToRevert()
        {
            string zvit = Install(), unpacked = Unpacked();
            // A file where the package brings a folder: the copy fails.
            File.WriteAllText(Path.Combine(zvit, "LIB"), "file");
            Directory.CreateDirectory(Path.Combine(unpacked, "LIB"));
            File.WriteAllText(Path.Combine(unpacked, "LIB", "c.dll"), "new c");
            TestEnv.Args("-o", "Upgrade", "-d", unpacked, "-z", zvit);

            Run(new FormUpgrade(unpacked, zvit, true, ""));

            // A failed copy must flag a revert and must not start Final.
            Assert.True(UpdGlobals.NeedToRevert);
            Assert.False(File.Exists(Path.Combine(zvit, "final.args")));
        }

        [Fact]
        public void FinalInAutoModeClosesByItself()
        {
            TestEnv.Args("-o", "Final", "-d", Unpacked(), "-z", TestEnv.Host, "-i");

            using (Form form = UpdateOperations.GetFinalForm())
            {
                Application.Run(form);
                // In auto mode Run returned without any dialog being answered, and the form ended
                // hidden.
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void NormalizePathEquatesFolderWithAndWithoutSeparator()
        {
            string dir = TestEnv.NewDir();
            // A trailing separator must not change the normalized path.
            Assert.Equal(FormUpgrade.NormalizePath(dir), FormUpgrade.NormalizePath(dir + "/"));
        }
    }
}
