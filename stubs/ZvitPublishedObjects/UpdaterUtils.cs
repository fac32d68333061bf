// Stand-in for the product's server class UpdaterUtils (ZVITPUBLISHEDOBJECTS.DLL): the members
// that update.exe calls by reflection. The install folder is the folder of this DLL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Xml.Serialization;

using MELVILIA.Config;

namespace ZvitPublishedObjects.Server
{
    /// <summary>
    /// Proxy settings of one user, as GetUserProxy returns them.
    /// </summary>
    public class UserProxyDesc
    {
        // 0 no proxy, 1 system proxy, 2 the user's own proxy.
        public int UseProxyVar = 1;
        public string Url = string.Empty;
        public string Login = string.Empty;
        public string Pass = string.Empty;
        public string Domain = string.Empty;
        public bool SplitLoginDomainPair = true;
    }

    public class UpdaterUtils
    {
        private const int DB_CONNECT_TIMEOUT = 3000;
        private const int FB_DEFAULT_PORT = 3050;

        public UpdaterUtils(bool forUpdater)
        {
        }

        private static string InstallDir
        {
            get { return Path.GetDirectoryName(typeof(UpdaterUtils).Assembly.Location); }
        }

        /// <summary>
        /// Opens a TCP connection to the database server that the install's ConnectionString
        /// names. Throws when there is no SERVER or the server does not answer.
        /// </summary>
        public void CheckDBConnection()
        {
            string connString = ZvitConfig.GetGblValue(ZvitConfig.GetGblConfig(InstallDir), "ConnectionString");
            Dictionary<string, string> conn = ZvitConfig.GetConnectionStringDictionary(connString ?? string.Empty);
            string server;
            if (!conn.TryGetValue("SERVER", out server) || server.Length == 0)
                throw new InvalidOperationException("У рядку з'єднання не вказано сервер бази даних (SERVER)");

            string portStr;
            int port = conn.TryGetValue("PORT", out portStr) ? int.Parse(portStr) : FB_DEFAULT_PORT;
            using (TcpClient client = new TcpClient())
            {
                IAsyncResult ar = client.BeginConnect(server, port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(DB_CONNECT_TIMEOUT))
                    throw new TimeoutException("Сервер бази даних " + server + ":" + port + " не відповідає");
                client.EndConnect(ar);
            }
        }

        /// <summary>
        /// The releases on the update server above the current version, in ascending order.
        /// </summary>
        public static DataTable PatchesList(Version current, bool is1C, IWebProxy proxy, ref string httpFtpDir, bool useCache)
        {
            DataTable all = ReadList(is1C, proxy, out httpFtpDir);
            DataTable result = all.Clone();
            foreach (DataRow row in all.Rows)
            {
                if (new Version(row["VERNAME"].ToString()) > current)
                    result.ImportRow(row);
            }
            return result;
        }

        /// <summary>
        /// The chain of packages that takes an install from one version to another, in order.
        /// </summary>
        public static DataTable PatchesListForInstall(Version from, Version to, bool is1C, IWebProxy proxy, ref string error)
        {
            string baseUrl;
            DataTable all = ReadList(is1C, proxy, out baseUrl);
            DataTable result = all.Clone();
            Version step = from;
            // Each release is used at most once, so a loop in the list cannot hang the walk.
            for (int i = 0; i < all.Rows.Count && step != to; i++)
            {
                DataRow next = null;
                foreach (DataRow row in all.Rows)
                {
                    if (new Version(row["FROMVERNAME"].ToString()) == step)
                    {
                        next = row;
                        break;
                    }
                }
                if (next == null)
                    break;
                result.ImportRow(next);
                step = new Version(next["VERNAME"].ToString());
            }
            if (step != to || result.Rows.Count == 0)
            {
                error = "На сервері оновлень немає пакетів для переходу з версії " + from + " на версію " + to;
                return null;
            }
            return result;
        }

        /// <summary>
        /// Downloads the server's list and returns all its releases in ascending version order.
        /// </summary>
        private static DataTable ReadList(bool is1C, IWebProxy proxy, out string baseUrl)
        {
            baseUrl = ZvitConfig.GetGblValue(ZvitConfig.GetGblConfig(InstallDir), "UPDATEURL");
            if (string.IsNullOrEmpty(baseUrl))
                throw new InvalidOperationException("У налаштуваннях не вказано адресу сервера оновлень (UPDATEURL)");
            baseUrl = baseUrl.Trim();
            Uri baseUri = new Uri(baseUrl);

            XmlDocument doc = new XmlDocument();
            using (WebClient client = new WebClient())
            {
                client.Proxy = proxy;
                doc.Load(new MemoryStream(client.DownloadData(new Uri(baseUri, is1C ? "list1c.xml" : "list.xml"))));
            }

            List<XmlElement> releases = new List<XmlElement>();
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("release"))
                releases.Add(e);
            releases.Sort((a, b) => new Version(a.GetAttribute("VERNAME")).CompareTo(new Version(b.GetAttribute("VERNAME"))));

            DataTable table = new DataTable("PATCHES");
            table.Columns.Add("VERNAME", typeof(string));
            table.Columns.Add("FROMVERNAME", typeof(string));
            table.Columns.Add("DATE", typeof(DateTime));
            table.Columns.Add("UPDSIZE", typeof(int));
            table.Columns.Add("UPDMSIZE", typeof(double));
            table.Columns.Add("UPDURL", typeof(string));
            table.Columns.Add("FILENAME", typeof(string));
            table.Columns.Add("TXTURL", typeof(string));
            table.Columns.Add("TXTBUFF", typeof(object));
            foreach (XmlElement e in releases)
            {
                int size = int.Parse(e.GetAttribute("UPDSIZE"));
                table.Rows.Add(e.GetAttribute("VERNAME"),
                               e.GetAttribute("FROMVERNAME"),
                               DateTime.ParseExact(e.GetAttribute("DATE"), "dd.MM.yyyy", CultureInfo.InvariantCulture),
                               size,
                               size / (1024.0 * 1024.0),
                               new Uri(baseUri, e.GetAttribute("UPD")).ToString(),
                               e.GetAttribute("FILENAME"),
                               new Uri(baseUri, e.GetAttribute("TXT")).ToString(),
                               DBNull.Value);
            }
            return table;
        }

        private static string UserProxyFile(long userId)
        {
            return Path.Combine(InstallDir, ZvitConfig.CFG_DIR, "userproxy_" + userId + ".xml");
        }

        /// <summary>
        /// The user's proxy settings from the install's CONFIG, or the defaults when none are kept.
        /// </summary>
        public static object GetUserProxy(long userId)
        {
            string fileName = UserProxyFile(userId);
            if (!File.Exists(fileName))
                return new UserProxyDesc();
            using (FileStream stream = File.OpenRead(fileName))
            {
                return new XmlSerializer(typeof(UserProxyDesc)).Deserialize(stream);
            }
        }

        public static void SetUserProxy(long userId, object proxy)
        {
            string fileName = UserProxyFile(userId);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (FileStream stream = File.Create(fileName))
            {
                new XmlSerializer(typeof(UserProxyDesc)).Serialize(stream, (UserProxyDesc)proxy);
            }
        }
    }
}
