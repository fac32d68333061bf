using System.IO;
using System.Text;
using System.Xml;
using MELVILIA.Config;
using Microsoft.Win32;
using Xunit;

namespace update.Tests
{
    /// <summary>
    /// The programs run as a user runs them, in a stand-in install.
    /// </summary>
    public class ProgramTests
    {
        static int Update(string install, string args)
        {
            using (var p = TestEnv.Run("mono", "\"" + Path.Combine(install, "update.exe") + "\" " + args, install))
                return p.ExitCode;
        }

        [Fact]
        public void SControlEndsWithErrorOnWrongArguments()
        {
            string scontrol = Path.Combine(TestEnv.RepoRoot, "scontrol", "bin", "Debug", "net48", "scontrol.exe");
            using (var p = TestEnv.Run("mono", "\"" + scontrol + "\" restart SVC", null))
                Assert.Equal(1, p.ExitCode);
            using (var p = TestEnv.Run("mono", "\"" + scontrol + "\" stop", null))
                Assert.Equal(1, p.ExitCode);
        }

        [Fact]
        public void PackHidesGlobalConfigOnceAndSetsFileAssociation()
        {
            string install = TestEnv.NewStandInInstall("11.01.001");
            try
            {
                string config = Path.Combine(install, "CONFIG", "global.xml");
                Assert.Equal(0, Update(install, "PACK"));
                Assert.Equal(0, Update(install, "PACK"));

                Assert.True(ZvitConfig.IsXmlHiddenSign(config));
                byte[] xml;
                Assert.True(ZvitConfig.ReadHiddenFileBytes(config, out xml));
                Assert.StartsWith("<?xml", Encoding.UTF8.GetString(xml));
                Assert.Equal("11.01.001", ZvitConfig.GetGblValue(ZvitConfig.GetGblConfig(install), "VERSION"));

                // The start associates .upd files with this update.exe for the current user.
                using (RegistryKey command = Registry.CurrentUser.OpenSubKey(@"Software\Classes\update.upd\shell\open\command"))
                    Assert.Equal("\"" + Path.Combine(install, "update.exe") + "\" --install \"%1\"", command.GetValue(""));
            }
            finally
            {
                TestEnv.Unregister(install);
            }
        }

        [Fact]
        public void PackAllPacksListedConfigsSoTheyUnpackBack()
        {
            string install = TestEnv.NewStandInInstall("11.01.001");
            try
            {
                string menu = Path.Combine(install, "CONFIG", "MAINMENU.XML");
                File.WriteAllText(menu, "<menu><item name=\"Звіти\"/></menu>");
                byte[] plain = File.ReadAllBytes(menu);

                Assert.Equal(0, Update(install, "PACKALL"));

                using (var packed = new MemoryStream(File.ReadAllBytes(menu)))
                    Assert.Equal(plain, FilePacker.UnPackBuffer(packed).ToArray());
            }
            finally
            {
                TestEnv.Unregister(install);
            }
        }
    }
}
