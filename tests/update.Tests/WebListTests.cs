using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace update.Tests
{
    public class WebListTests
    {
        [Fact]
        public void WebListRetriesThenDownloadsTheChainAndStartsUnpack()
        {
            string server = TestEnv.NewDir();
            foreach (var v in new[] { new[] { "11.01.001", "11.01.002" }, new[] { "11.01.002", "11.01.003" } })
            {
                string src = TestEnv.NewDir();
                File.WriteAllText(Path.Combine(src, "a.dll"), v[1]);
                TestEnv.Pack(src, v[0], v[1], @"{\rtf1 notes " + v[1] + "}", server);
            }
            File.Delete(Path.Combine(TestEnv.Host, "update.args"));
            TestEnv.Args("-o", "LoadWebList", "-z", TestEnv.Host);

            string list;
            System.Diagnostics.Process http = null;
            // The server is down at first: the connection error is answered with Retry until it is up.
            using (var dialogs = new DialogWatcher("FormConnectionError", DialogResult.Retry))
            using (var form = (FormWebList)UpdateOperations.GetWebListForm())
            {
                var starter = new System.Threading.Thread(() =>
                {
                    while (dialogs.Answered == 0)
                        System.Threading.Thread.Sleep(100);
                    http = TestEnv.StartServer(server);
                });
                starter.Start();
                form.Show();
                TestEnv.WaitFor(() => http != null);
                var next = (Button)form.Controls.Find("btNext", true)[0];
                TestEnv.WaitFor(() => next.Enabled);
                Assert.Contains("notes 11.01.002", ((RichTextBox)form.Controls.Find("tBoxComment", true)[0]).Text);

                // The second package is missing at first: its download fails, and Retry fetches it.
                string third = Path.Combine(server, "11.01.003.upd");
                File.Move(third, third + ".away");
                next.PerformClick();
                Assert.Equal("Повторити", next.Text);
                File.Move(third + ".away", third);
                next.PerformClick();
                next.PerformClick();
                list = form.UnpackFileList;
            }
            http.Kill();

            Assert.Equal(new[] { "11.01.002.upd", "11.01.003.upd" }, list.Split('|').Select(Path.GetFileName));
            UpdateOperations.DoOpLoadWebList(list);
            string listFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnpackFileList.txt");
            Assert.Equal(list, File.ReadAllText(listFile, Encoding.GetEncoding(1251)));
            string args = Path.Combine(TestEnv.Host, "update.args");
            TestEnv.WaitFor(() => File.Exists(args));
            Assert.StartsWith("-o Unpack -f " + listFile, File.ReadAllText(args));
        }

        [Fact]
        public void ProxySettingsAreKeptByTheHostLibraryAndDecideTheProxy()
        {
            TestEnv.Args("-o", "LoadWebList", "-z", TestEnv.Host);
            const long user = 21;

            UserProxyConfigStore.SetConfig(user, 2, "http://proxy.local:3128", "user", "pswd", "corp", false);
            int use; string url, name, pswd, domain; bool split;
            UserProxyConfigStore.GetConfig(user, out use, out url, out name, out pswd, out domain, out split);
            Assert.Equal(new object[] { 2, "http://proxy.local:3128", "user", "pswd", "corp", false }, new object[] { use, url, name, pswd, domain, split });

            var own = Assert.IsType<WebProxy>(ZvitWebProxy.ResolveProxy(user));
            Assert.Equal(new Uri("http://proxy.local:3128/"), own.Address);
            NetworkCredential credential = own.Credentials.GetCredential(new Uri("http://proxy.local:3128/"), "Basic");
            Assert.Equal(new[] { "user", "pswd", "corp" }, new[] { credential.UserName, credential.Password, credential.Domain });

            UserProxyConfigStore.SetConfig(user, 1, "", "", "", "", true);
            Assert.Same(CredentialCache.DefaultCredentials, ZvitWebProxy.ResolveProxy(user).Credentials);

            UserProxyConfigStore.SetConfig(user, 0, "", "", "", "", true);
            Assert.Null(ZvitWebProxy.ResolveProxy(user));

            // A net install whose host library cannot be read keeps the default settings.
            string net = TestEnv.NewInstall("");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"software\RenroDor\BUSINESSDOCNET"))
            {
                key.SetValue("PATH", net);
                key.SetValue("SERVICENAME", "ZSvc");
            }
            try
            {
                TestEnv.Args("-o", "LoadWebList", "-z", net);
                UserProxyConfigStore.GetConfig(user, out use, out url, out name, out pswd, out domain, out split);
                Assert.Equal(new object[] { 1, "", "", "", "", true }, new object[] { use, url, name, pswd, domain, split });
            }
            finally
            {
                TestEnv.Unregister(net);
            }
        }

        [Fact]
        public void ProxyDialogStaysOpenUntilTheSettingsPassTheCheck()
        {
            // The check address is on this machine, and nothing answers there.
            TestEnv.Args("-o", "LoadWebList", "-z", TestEnv.Host);
            bool saved;
            using (var dialogs = new DialogWatcher())
            {
                var user = new Thread(() =>
                {
                    Form form = null;
                    while (form == null)
                    {
                        Thread.Sleep(200);
                        try { form = Application.OpenForms.OfType<FormProxyConfig>().FirstOrDefault(f => f.Visible); }
                        catch { }
                    }
                    form.BeginInvoke((MethodInvoker)(() => ((Button)form.Controls.Find("btOK", true)[0]).PerformClick()));
                    while (dialogs.Answered == 0)
                        Thread.Sleep(200);
                    form.BeginInvoke((MethodInvoker)(() => ((Button)form.Controls.Find("btCancel", true)[0]).PerformClick()));
                }) { IsBackground = true };
                user.Start();
                saved = FormProxyConfig.ShowFormProxyConfig(22);
                Assert.Single(dialogs.Messages);
            }
            Assert.False(saved);
        }

        [Fact]
        public void NotesAddedAtTheEndFollowTheText()
        {
            using (var box = new RichTextBox { Text = "Release" })
            {
                new RtfConvert(box).AddText(" notes", RtfConvert.position.end);
                Assert.StartsWith("Release notes", box.Text);
            }
        }
    }
}
