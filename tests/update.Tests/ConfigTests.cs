/*
 * Checks three things the update jobs depend on. When global.xml no longer parses, setting values
 * must leave it byte for byte as it was. MedocLogger must accept Write and Flush before Start and
 * after Stop without blocking. A runtime download whose server closes early must leave no file
 * behind. The download test runs a minimal HTTP server on a loopback port that the system picks,
 * and LocalWebClient sends InstallHelper's requests to it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MELVILIA.Config;
using Xunit;

namespace update.Tests
{
    /// <summary>
    /// The install's settings, the log and the runtime downloads that every job rests on.
    /// </summary>
    public class ConfigTests
    {
        [Fact]
        public void GlobalConfigThatDoesNotParseKeepsItsSettings()
        {
            string dir = TestEnv.NewInstall("<VERSION>11.01.001</VERSION><UPDATEURL>http://127.0.0.1/</UPDATEURL>");
            string config = Path.Combine(dir, "CONFIG", "global.xml");
            // Dropping the closing tag makes the XML malformed, and the text is read only after
            // this so the final comparison is against the broken file.
            File.WriteAllText(config, File.ReadAllText(config).Replace("</items>", ""));
            string text = File.ReadAllText(config);

            ZvitConfig.SetGblValue(dir, "VERSION", "11.01.002");
            ZvitConfig.SetGblAttrValue(dir, "ConnectionString", "SERVER=db");

            // Neither setter may rewrite a file it cannot parse. In the second check, only the
            // first '=' splits key from value, so "PASSWORD=a=b" gives "a=b".
            Assert.Equal(text, File.ReadAllText(config));
            Assert.Equal("a=b", ZvitConfig.GetConnectionStringDictionary("SERVER=db;PASSWORD=a=b")["PASSWORD"]);
        }

        [Fact]
        public void LogWithoutItsWorkerNeitherHangsNorFails()
        {
            var log = new MedocLogger { LogDir = TestEnv.NewDir(), LogLevel = LogLevel.INFO };
            log.Write(LogLevel.INFO, "before start");
            // Flush runs on a pool task with a ten-second limit, so a Flush that waits for a
            // worker never started fails the test instead of hanging it.
            Assert.True(Task.Run(() => log.Flush()).Wait(10000));

            log.Start();
            log.Stop();
            // Passing means only that Write and Flush after Stop return without throwing.
            log.Write(LogLevel.INFO, "after stop");
            log.Flush();
        }

        /// <summary>
        /// Sends every request to the given address.
        /// </summary>
        class LocalWebClient : WebClient
        {
            readonly Uri _To;
            public LocalWebClient(Uri to) { _To = to; }
            /// <summary>
            /// Whatever address InstallHelper builds, the request goes to _To.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address) { return base.GetWebRequest(_To); }
        }

        [Fact]
        public void DownloadCutShortIsNotKept()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var to = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            // Announces 100 bytes and closes after 10.
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            // One read of the request, whose content is ignored.
                            stream.Read(new byte[4096], 0, 4096);
                            // The header promises 100 bytes but only 10 follow, and the using then
                            // closes the socket, so the client gets a truncated body.
                            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100\r\n\r\n0123456789");
                            stream.Write(answer, 0, answer.Length);
                        }
                }
                catch { }
            }) { IsBackground = true }.Start();
            string dir = TestEnv.NewDir();
            try
            {
                Task<bool> download = InstallHelper.CheckDownloadVC2015_19Async(dir, dir, false, url => new LocalWebClient(to), null);
                // Task.Wait wraps the download's failure in an AggregateException.
                Assert.Throws<AggregateException>(() => download.Wait());
            }
            finally
            {
                // Stopping the listener makes AcceptTcpClient throw, which the empty catch turns
                // into the end of the server thread.
                listener.Stop();
            }
            Assert.False(File.Exists(Path.Combine(dir, InstallHelper.RedistDir, InstallHelper.VC2015_19x64File)));
        }
    }
}
