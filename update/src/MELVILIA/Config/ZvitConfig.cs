/*
 * Loads and saves the application's XML configuration under a CONFIG subfolder, and turns
 * connection strings into key/value maps. Reading goes through GetConfig, which checks the first
 * bytes for a four-byte marker and, when it is present, unmasks the rest with a rotating four-byte
 * XOR key before parsing the text. The global helpers build the CONFIG\global.xml path from a
 * directory, which is the application base folder by default. The setters load the document,
 * change an element under an items parent, save it as plain XML and then mask it again in place if
 * it was masked before, so the marker check must run before the save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MELVILIA.Config
{
    public static class ZvitConfig
    {
        /// <summary>
        /// Joined onto a base directory together with GBL_CFG_FNAME to give CONFIG\global.xml, the
        /// file the global getters, setters and lock check use.
        /// </summary>
        public const string CFG_DIR = "CONFIG";
        public const string GBL_CFG_FNAME = "global.xml";

        #region Global Config

        /// <summary>
        /// Uses the application base folder, so a base of C:\app reads C:\app\CONFIG\global.xml;
        /// returns null when the file is missing or cannot be parsed.
        /// </summary>
        public static XmlDocument GetGblConfig()
        {
            return GetConfig(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(CFG_DIR, GBL_CFG_FNAME));
        }

        /// <summary> Проверка блокировки файла глобального конфига </summary>
        /// <param name="dir"> Путь к файлу глобального конфига </param>
        /// <returns></returns>
        public static bool IsGblConfigLocked(string dir)
        {
            // dir is the folder that contains CONFIG, not the path of the config file itself.
            return IsLocked(Path.Combine(dir, CFG_DIR, GBL_CFG_FNAME));
        }

        /// <summary> Проверка блокировки файла конфигурации </summary>
        /// <param name="filePath"> Путь к файлу конфигурации </param>
        /// <returns></returns>
        private static bool IsLocked(string filePath)
        {
            // Only attempts a shared read open; any IOException other than a missing file or
            // folder is taken as a lock, a missing file counts as unlocked, and exceptions outside
            // IOException, such as UnauthorizedAccessException, are not caught here.
            try
            {
                using (FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fileStream.Close();
                }
            }
            catch (IOException e) when (!(e is FileNotFoundException || e is DirectoryNotFoundException))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as the parameterless overload but relative to dir instead of the base folder.
        /// </summary>
        public static XmlDocument GetGblConfig(string dir)
        {
            return GetConfig(dir, Path.Combine(CFG_DIR, GBL_CFG_FNAME));
        }

        /// <summary> Получить файл конфигурации </summary>
        /// <param name="dir"> Общий путь к каталогу </param>
        /// <param name="file"> Относительный путь к файлу конфигурации</param>
        /// <returns></returns>
        public static XmlDocument GetConfig(string dir, string file)
        {
            return GetConfig(Path.Combine(dir, file));
        }

        /// <summary> Получить файл конфигурации </summary>
        /// <param name="cfgFName"> Путь к файлу конфигурации</param>
        /// <returns></returns>
        public static XmlDocument GetConfig(string cfgFName)
        {
            if (!File.Exists(cfgFName))
                return null;

            try
            {
                XmlDocument DDoc = new XmlDocument();
                byte[] bytes;
                using (FileStream xmlStream = new FileStream(cfgFName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The marker check reads eight bytes and seeks back, so the stream is at its
                    // start again when either branch reads the whole file.
                    if (IsXmlHiddenSign(xmlStream))
                    {
                        // For a marked file the full contents, header included, go to
                        // ReadHiddenFileBytes, which strips the eight-byte header and unmasks the
                        // rest.
                        if (!ReadHiddenFileBytes(xmlStream, out bytes))
                            throw new Exception("File corruppted: " + cfgFName);
                    }
                    else
                    {
                        bytes = new byte[xmlStream.Length];
                        xmlStream.Read(bytes, 0, bytes.Length);
                    }
                }

                // StreamReader decodes using a byte-order mark if present and UTF-8 otherwise
                // before the text is handed to XmlUtils.LoadXml.
                using (TextReader txtReader = new StreamReader(new MemoryStream(bytes)))
                {
                    XmlUtils.LoadXml(DDoc, txtReader.ReadToEnd());
                }

                return DDoc;
            }
            catch (IOException exc)
            {
                // Only I/O failures escape, rewrapped with the file path appended; any other
                // exception, including the corruption one thrown above and any from parsing, falls
                // into the empty catch and the method returns null.
                throw new Exception(exc.Message + ": " + cfgFName);
            }
            catch
            {
            }

            return null;
        }

        /// <summary> Получить значение хранимое в глоабльном конфиге </summary>
        /// <param name="xmlDoc"> Объекта XML документа </param>
        /// <param name="tagName"> Имя тэга </param>
        /// <returns></returns>
        public static string GetGblValue(XmlDocument xmlDoc, string tagName)
        {
            string result = null;

            // Returns null for a null document, a missing element, or any exception, such as an
            // invalid XPath built from tagName.
            if (xmlDoc == null)
                return result;

            try
            {
                // The element may sit at any depth as long as its parent is named items; the first
                // match in document order wins.
                XmlNode node = xmlDoc.SelectSingleNode("//items/" + tagName);
                if (node == null)
                    return result;

                // A value attribute takes precedence; without it the first child's Value is used,
                // which is the text for <a>x</a> and null when that first child is an element.
                // Example: <port value="80">81</port> yields 80.
                if (node.Attributes.Count > 0)
                {
                    XmlNode valueNode = node.Attributes.GetNamedItem("value");
                    if (valueNode == null)
                        result = node.FirstChild?.Value;
                    else
                        result = valueNode.Value;
                }
                else
                    result = node.FirstChild?.Value;
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Writes into the base folder's global config; nothing happens if that file does not
        /// exist, because the overload below never creates it.
        /// </summary>
        public static void SetGblValue(string tagName, string value)
        {
            SetGblValue(AppDomain.CurrentDomain.BaseDirectory, tagName, value);
        }

        public static void SetGblValue(string dir, string tagName, string value)
        {
            string gblConfigFName = Path.Combine(dir, Path.Combine(CFG_DIR, GBL_CFG_FNAME));

            if (!File.Exists(gblConfigFName))
                return;

            try
            {
                // Checked before saving because Save writes plain XML, and this flag decides
                // whether the file is masked again afterwards.
                bool isXmlHiddenSign = IsXmlHiddenSign(gblConfigFName);
                // A config that does not parse is left as it is, with all its other settings.
                XmlDocument xmlDoc = GetConfig(gblConfigFName);
                if (xmlDoc == null)
                    return;
                XmlElement xmlElement = xmlDoc.DocumentElement;
                if (xmlElement == null || xmlElement.Name != "items")
                {
                    xmlElement = xmlDoc.CreateElement("items");
                    xmlDoc.AppendChild(xmlElement);
                }

                // A relative path, so only direct children of the root are searched, unlike the
                // //items/ search used by GetGblValue and SetGblAttrValue.
                XmlNode node = xmlElement.SelectSingleNode(tagName);
                if (node == null)
                {
                    node = xmlDoc.CreateElement(tagName);
                    xmlElement.AppendChild(node);
                }

                // The value goes into the element's first child, which is its text for a plain
                // element; an existing value attribute is left untouched, and GetGblValue would
                // still return that attribute.
                if (node.FirstChild == null)
                    node.AppendChild(xmlDoc.CreateTextNode(value));
                else
                    node.FirstChild.Value = value;

                // Save writes plain XML; the pack step then reads those bytes back and overwrites
                // the file with a masked copy under a fresh key.
                xmlDoc.Save(gblConfigFName);
                if (isXmlHiddenSign)
                    PackHidenBytesInFile(gblConfigFName);
            }
            catch
            {
            }
        }

        public static void SetGblAttrValue(string tagName, string value)
        {
            SetGblAttrValue(AppDomain.CurrentDomain.BaseDirectory, tagName, value);
        }

        /// <summary>
        /// Same flow as SetGblValue, but the value is stored in the element's value attribute,
        /// which GetGblValue reads first, and the element is looked up anywhere under an items
        /// parent.
        /// </summary>
        public static void SetGblAttrValue(string dir, string tagName, string value)
        {
            string gblConfigFName = Path.Combine(dir, Path.Combine(CFG_DIR, GBL_CFG_FNAME));

            if (!File.Exists(gblConfigFName))
                return;

            try
            {
                string attrName = "value";
                bool isXmlHiddenSign = IsXmlHiddenSign(gblConfigFName);
                XmlDocument xmlDoc = GetConfig(gblConfigFName);
                if (xmlDoc == null)
                    return;
                XmlNode xmlNode = xmlDoc.SelectSingleNode("//items/" + tagName);
                if (xmlNode == null)
                {
                    // A missing element is created under the first items element found anywhere,
                    // or under a new items element appended to the document.
                    XmlNode itemsNode = xmlDoc.SelectSingleNode("//items");
                    if (itemsNode == null)
                    {
                        itemsNode = xmlDoc.CreateElement("items");
                        itemsNode = xmlDoc.AppendChild(itemsNode);
                    }

                    xmlNode = xmlDoc.CreateElement(tagName);
                    xmlNode = itemsNode.AppendChild(xmlNode);
                }

                XmlAttribute xmlAttrib = xmlNode.Attributes.GetNamedItem(attrName) as XmlAttribute;
                if (xmlAttrib == null)
                {
                    xmlAttrib = xmlDoc.CreateAttribute(attrName);
                    xmlAttrib = xmlNode.Attributes.Append(xmlAttrib);
                }

                xmlAttrib.Value = value;
                xmlDoc.Save(gblConfigFName);

                if (isXmlHiddenSign)
                    PackHidenBytesInFile(gblConfigFName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any failure to open the file, including a missing one, yields false, so callers treat
        /// the file as plain.
        /// </summary>
        public static bool IsXmlHiddenSign(string fileName)
        {
            try
            {
                using (FileStream xmlStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return IsXmlHiddenSign(xmlStream);
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool IsXmlHiddenSign(byte[] fileData)
        {
            // Eight bytes are required, four for the marker and four for the key, but only the
            // first four are compared with HIDDEN_SIGN.
            if (fileData.Length < 8)
                return false;

            return fileData[0] == HIDDEN_SIGN[0] && fileData[1] == HIDDEN_SIGN[1] &&
                fileData[2] == HIDDEN_SIGN[2] && fileData[3] == HIDDEN_SIGN[3];
        }

        public static bool IsXmlHiddenSign(Stream fileStream)
        {
            try
            {
                // Needs a seekable stream; exceptions from Length, Read or Seek are caught and
                // give false.
                if (fileStream.Length < 8)
                    return false;

                byte[] head = new byte[8];
                fileStream.Read(head, 0, 8);
                // Moves back relative to the current position, so a stream that began at position
                // 0 is left at 0 for the caller's full read.
                fileStream.Seek(-8, SeekOrigin.Current);

                return IsXmlHiddenSign(head);
            }
            catch
            {
                return false;
            }
        }

        public static bool ReadHiddenFileBytes(string fileName, out byte[] data)
        {
            try
            {
                using (FileStream xmlStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return ReadHiddenFileBytes(xmlStream, out data);
                }
            }
            catch
            {
            }

            data = null;
            return false;
        }

        public static bool ReadHiddenFileBytes(Stream fileStream, out byte[] data)
        {
            try
            {
                byte[] input = new byte[fileStream.Length];
                // Reads Length bytes from the current position, which covers the whole stream only
                // when the stream is at its start.
                fileStream.Read(input, 0, input.Length);

                return ReadHiddenFileBytes(input, out data);
            }
            catch
            {
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Never returns false for non-null input: unmarked input is copied unchanged, and marked
        /// input is unmasked.
        /// </summary>
        public static bool ReadHiddenFileBytes(byte[] input, out byte[] data)
        {
            if (input == null)
            {
                data = null;
                return false;
            }

            if (!IsXmlHiddenSign(input))
            {
                data = new byte[input.Length];
                input.CopyTo(data, 0);
            }
            else
            {
                // Bytes 4 to 7 of the input hold the starting key written by PackHidenBytesInFile.
                byte[] arr04 = new byte[4];
                Array.Copy(input, 4, arr04, 0, 4);

                data = new byte[input.Length - 8];
                for (int i = 8; i < input.Length; i++)
                {
                    // Index i starts at 8, and 8 % 4 == 0, so i % 4 picks the same key byte that
                    // (i - 8) % 4 picked when packing; each output byte is XORed with the key as
                    // it stands after i - 8 rotations.
                    data[i - 8] = (byte)(input[i] ^ arr04[i % 4]);
                    // The four key bytes act as one 32-bit value rotated left by four bits: each
                    // byte keeps its low nibble as its new high nibble and takes the next byte's
                    // high nibble as its low one, and byte 0's high nibble wraps into byte 3.
                    // Example: 12 34 56 78 becomes 23 45 67 81, and after eight steps the key is
                    // back to its start.
                    byte b = (byte)((arr04[0] & 0xF0) >> 4);
                    arr04[0] = (byte)(arr04[0] << 4);
                    arr04[0] |= (byte)((arr04[1] & 0xF0) >> 4);
                    arr04[1] = (byte)(arr04[1] << 4);
                    arr04[1] |= (byte)((arr04[2] & 0xF0) >> 4);
                    arr04[2] = (byte)(arr04[2] << 4);
                    arr04[2] |= (byte)((arr04[3] & 0xF0) >> 4);
                    arr04[3] = (byte)(arr04[3] << 4);
                    arr04[3] |= b;
                }
            }

            return true;
        }

        public static void PackHidenBytesInFile(string fileName)
        {
            // The key is four bytes from a Random seeded with the low 32 bits of the clock ticks,
            // so it changes with the time of the call; it is stored in the header, which is all
            // ReadHiddenFileBytes needs to reverse the masking.
            byte[] arr04 = BitConverter.GetBytes(new Random((int)(DateTime.Now.Ticks & 0xFFFFFFFF)).Next());
            byte[] fileBytes = File.ReadAllBytes(fileName);
            // Layout: four marker bytes, four key bytes, then the masked data, so the output is
            // eight bytes longer than the input.
            byte[] bytes = new byte[fileBytes.Length + 4 + 4];

            HIDDEN_SIGN.CopyTo(bytes, 0);
            arr04.CopyTo(bytes, 4);

            for (int i = 0; i < fileBytes.Length; i++)
            {
                // Same XOR and rotation as ReadHiddenFileBytes, and applying it twice with the
                // same starting key gives back the original bytes.
                bytes[i + 4 + 4] = (byte)(fileBytes[i] ^ arr04[i % 4]);
                byte b = (byte)((arr04[0] & 0xF0) >> 4);
                arr04[0] = (byte)(arr04[0] << 4);
                arr04[0] |= (byte)((arr04[1] & 0xF0) >> 4);
                arr04[1] = (byte)(arr04[1] << 4);
                arr04[1] |= (byte)((arr04[2] & 0xF0) >> 4);
                arr04[2] = (byte)(arr04[2] << 4);
                arr04[2] |= (byte)((arr04[3] & 0xF0) >> 4);
                arr04[3] = (byte)(arr04[3] << 4);
                arr04[3] |= b;
            }

            File.WriteAllBytes(fileName, bytes);
        }

        #endregion Global Config

        #region ConnectionString Utils

        /// <summary>
        /// Splits on ';' and then on the first '='; keys are trimmed and upper-cased, values are
        /// trimmed, parts without '=' are skipped, and a repeated key keeps its last value.
        /// Example: "Data Source=db; user=a;USER=b; pwd=x=y" gives DATA SOURCE=db, USER=b, PWD=x=y.
        /// </summary>
        public static Dictionary<string, string> GetConnectionStringDictionary(string connstring)
        {
            string[] connstrings = connstring.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new Dictionary<string, string>();
            foreach (var s in connstrings)
            {
                // Only the first '=' divides; a value such as a password may hold more.
                var kv = s.Split(new[] { '=' }, 2);
                if (kv.Length > 1)
                    result[kv[0].ToUpper().Trim()] = kv[1].Trim();
            }

            return result;
        }

        #endregion ConnectionString Utils

        /// <summary>
        /// Marker that starts every file written by PackHidenBytesInFile; IsXmlHiddenSign compares
        /// a file's first four bytes against it.
        /// </summary>
        private static readonly byte[] HIDDEN_SIGN = new byte[] { 0x01, 0xff, 0x02, 0xfe };
    }
}
