using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace update.Tests
{
    public class UnpackTests
    {
        static string Source(string modify)
        {
            string src = TestEnv.NewDir();
            Directory.CreateDirectory(Path.Combine(src, "DATA"));
            File.WriteAllText(Path.Combine(src, "a.dll"), "new a");
            File.WriteAllText(Path.Combine(src, "DATA", "b.xml"), "new b");
            if (modify != null)
                File.WriteAllText(Path.Combine(src, "modify.txt"), modify);
            return src;
        }

        /// <summary>
        /// Unpacks the list as the Unpack job does and gives the unpacked folder.
        /// </summary>
        static string Unpack(string fileList)
        {
            TestEnv.Args("-o", "Unpack", "-f", fileList, "-z", TestEnv.Host);
            using (Form form = UpdateOperations.GetUnpackForm(false, fileList))
                Application.Run(form);
            return UpdGlobals.UnpackedDir;
        }

        [Fact]
        public void PackageUnpacksToItsFilesAndUpdateConfig()
        {
            string upd = TestEnv.Pack(Source(null), "11.01.001", "11.01.002", @"{\rtf1 notes}");

            string dir = Unpack(upd);

            Assert.Equal("new a", File.ReadAllText(Path.Combine(dir, "a.dll")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(dir, "DATA", "b.xml")));
            var config = new XmlDocument();
            config.Load(Path.Combine(dir, "UPDATE.CONFIG.XML"));
            Assert.Equal("11.01.001", config.SelectSingleNode("//SRCVERSION").InnerText);
            Assert.Equal("11.01.002", config.SelectSingleNode("//DSTVERSION").InnerText);
            Assert.Equal(@"{\rtf1 notes}", config.SelectSingleNode("//COMMENT").InnerText);
            Assert.True(File.Exists(Path.Combine(TestEnv.Host, @"TEMP\TmpUpdHist", "UpdHist.XML")));
        }

        [Fact]
        public void PackedBufferHoldsOnlyTheGivenSize()
        {
            byte[] packed = new byte[64], data = new byte[6];
            uint len = ZvitInterface.UniCrypt.Zip16Alg.PackBuffer(packed, new byte[] { 1, 2, 3, 4, 5, 6 }, 4);

            Assert.Equal(4u, ZvitInterface.UniCrypt.Zip16Alg.UnPackBuffer(data, data.Length, packed, (int)len));
        }

        [Fact]
        public void DamagedPackagesAreRefused()
        {
            string notPatch = Path.Combine(TestEnv.NewDir(), "a.upd");
            File.WriteAllText(notPatch, "NOT A PACKAGE");
            string cut = Path.Combine(TestEnv.NewDir(), "b.upd");
            byte[] whole = File.ReadAllBytes(TestEnv.Pack(Source(null), "11.01.001", "11.01.002", "notes"));
            File.WriteAllBytes(cut, whole.Take(whole.Length - 10).ToArray());

            foreach (string upd in new[] { notPatch, cut })
            {
                using (var dialogs = new DialogWatcher())
                {
                    string dir = Unpack(upd);
                    Assert.Single(dialogs.Messages);
                    Assert.False(File.Exists(Path.Combine(dir, "UPDATE.CONFIG.XML")));
                }
            }
        }

        [Fact]
        public void PackagesTickedInTheListUnpackSideBySideWithOneModifyList()
        {
            string patchDir = TestEnv.NewDir();
            foreach (var p in new[] { new[] { "11.01.001", "11.01.002", "x.dll" }, new[] { "11.01.002", "11.01.003", "y.dll" } })
            {
                string upd = TestEnv.Pack(Source("DELETE::" + p[2] + "\r\nDELETE::ModifyAPConfig.exe\r\nDELETE::ModifyAPConfig.log\r\n"), p[0], p[1], "notes");
                File.Copy(upd, Path.Combine(patchDir, p[1] + ".upd"));
            }
            TestEnv.Args("-o", "UnpackList", "-z", TestEnv.Host, "-a", patchDir);

            string listFile;
            using (var form = new FormUnpackList(patchDir, TestEnv.Host, new Version(11, 1, 1)))
            {
                form.Show();
                foreach (ListViewItem item in ((ListView)form.Controls.Find("lvPackages", true)[0]).Items)
                    item.Checked = true;
                ((Button)form.Controls.Find("btnNext", true)[0]).PerformClick();
                listFile = form.UnpackFile;
            }
            Assert.Equal(Path.Combine(patchDir, "11.01.002.upd") + "|" + Path.Combine(patchDir, "11.01.003.upd"),
                File.ReadAllText(listFile, Encoding.GetEncoding(1251)));

            string dir = Unpack(listFile);

            Assert.False(File.Exists(listFile));
            Assert.True(File.Exists(Path.Combine(dir, "1", "UPDATE.CONFIG.XML")));
            Assert.True(File.Exists(Path.Combine(dir, "2", "UPDATE.CONFIG.XML")));
            Assert.Equal(new[] { "DELETE::x.dll", "DELETE::y.dll", "DELETE::ModifyAPConfig.exe", "DELETE::ModifyAPConfig.log" },
                File.ReadAllLines(Path.Combine(dir, "modify.txt")));
        }
    }
}
