/*
 * Shared static constants and helpers for the updater. Most readers go through GetConfigDoc and
 * GetConfigNode to take text or a value attribute from the items section of a folder's global
 * config. The parameter readers return null when something fails, and writers go through
 * ZvitConfig.SetGblValue. A second group inspects unpacked patches: a folder holding
 * UPDATE.CONFIG.XML is one patch, otherwise each top-level subfolder is one, and their versions
 * and comments are combined. The rest finds installs in the registry and processes by folder,
 * starts processes with elevation when needed, and calls into install-folder assemblies by
 * reflection, using the names defined here.
 */
using MELVILIA.Config;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace update
{
    /// <summary>
    /// Holds no mutable per-call state; every helper takes the install folder it works on as an
    /// argument, so calls for different folders do not interfere.
    /// </summary>
    internal static class Utils
    {

        /// <summary>
        /// Element names for patch description markup. XML element names are case-sensitive, so
        /// these must match the patch files exactly.
        /// </summary>
        public const string PATCH_TAG = "PATCH";
        public const string PATCH_HEAD_TAG = "PATCHHEAD";
        public const string PATCH_BODY_TAG = "PATCHBODY";

        /// <summary>
        /// Of these, SRCVERSION, DSTVERSION and COMMENT are read in this class through
        /// GetPatchTagValue, by GetStartVersion, GetEndVersion and GetComment.
        /// </summary>
        public const string PATCH_SRC_VER_TAG = "SRCVERSION";
        public const string PATCH_DST_VER_TAG = "DSTVERSION";
        public const string PATCH_FRM_TYPE_TAG = "FORMATTYPE";
        public const string PATCH_CRT_DATE_TAG = "CRTDATE";
        public const string PATCH_COMMENT_TAG = "COMMENT";

        /// <summary>
        /// Each folder name ends in a backslash, so a file name can be appended with plain string
        /// concatenation.
        /// </summary>
        public const string PATCH_APPDATA_DIR = "APPDATA\\";
        public const string PATCH_DB_DIR = "DB\\";
        public const string PATCH_CRT_DIR = "CRT\\";
        public const string PATCH_ROOTCERT_DIR = "ROOTCERT\\";

        /// <summary>
        /// Two-letter operation codes; this class only defines them and does not read them.
        /// </summary>
        public const string OP_UNPACK = "UC";
        public const string OP_UPGRADE = "UG";
        public const string OP_UPGRADEUPDATE = "UU";
        public const string OP_UNPACKLIST = "UL";
        public const string OP_LOADWEBLIST = "UW";
        public const string OP_REVERT = "UR";
        public const string OP_REVERTUPDATE = "UA";
        public const string OP_FINAL = "UF";

        /// <summary>
        /// Several files below come in pairs of a live name and a _tmp name, so a new copy can sit
        /// beside the file while that file is still in use.
        /// </summary>
        public const string UPD_EXE = "update.exe";
        public const string UPD_EXE_CONFIG = "update.exe.config";
        public const string UPD_EXE_CONFIG_TMP = "update.exe_tmp.config";

        public const string UPD_DLL = "updategui.dll";
        public const string UPD_EXE_TMP = "update_tmp.exe";
        public const string UPD_DLL_TMP = "updategui_tmp.dll";

        public const string NPGSQL_DLL = "Npgsql.dll";
        public const string NPGSQL_DLL_TMP = "Npgsql_tmp.dll";

        public const string TEXT_JSON_DLL = "System.Text.Json.dll";
        public const string TEXT_JSON_DLL_TMP = "System.Text.Json_tmp.dll";

        /// <summary>
        /// The history folder sits under TEMP; the second constant is the same folder name without
        /// the TEMP parent.
        /// </summary>
        public const string UPDHISTFOLDER = @"TEMP\TmpUpdHist";
        public const string OLDUPDHISTFOLDER = @"TmpUpdHist";

        public const string UPDHIST_XML = "UpdHist.XML";

        /// <summary>
        /// Its presence in a folder tells GetStartVersion, GetEndVersion and GetComment whether
        /// that folder is a single patch or a parent of several patch subfolders.
        /// </summary>
        public const string UPD_CONFIG_XML = "UPDATE.CONFIG.XML";

        public const string ZIP_DLL = "zip.dll";
        public const string PO_DLL = "ZVITPUBLISHEDOBJECTS.DLL";
        public const string ZI_DLL = "ZVITINTERFACE.DLL";
        public const string MELVILIA_CONFIG_DLL = "MELVILIA.Config.dll";

        public const string ICSHARP_DLL = "ICSharpCode.SharpZipLib.dll";
        public const string ICSHARP_DLL_TEMP = "ICSharpCode.SharpZipLib_tmp.dll";

        public const string MODIFYAPCONFIG_EXE = "ModifyAPConfig.exe";
        public const string MODIFYAPCONFIG_EXE_TEMP = "ModifyAPConfig_tmp.exe";

        public const string SEVENZIP_DLL = "SevenZip.dll";
        public const string SEVENZIP_DLL_TEMP = "SevenZip_tmp.dll";

        public const string DEVARTDATA_DLL = "Devart.Data.dll";
        public const string DEVARTDATA_DLL_TEMP = "Devart.Data_tmp.dll";

        public const string DEVARTDATAORACLE_DLL = "Devart.Data.Oracle.dll";
        public const string DEVARTDATAORACLE_DLL_TEMP = "Devart.Data.Oracle_tmp.dll";

        public const string TMPL = "TMPL";

        /// <summary>
        /// One comma-separated string of six entries, each a base name (SQL_DIR or DATA_SQL_DIR)
        /// joined to a connection suffix; callers must split it on commas to get the list.
        /// </summary>
        public const string SQL_FOLDERS = "SQL_FB,SQL_ORA,SQL_PG,DATASQL_FB,DATASQL_ORA,DATASQL_PG";
        public const string SQL_DIR = "SQL";
        public const string DATA_SQL_DIR = "DATASQL";
        public const string DATA_DIR = "DATA";
        public const string CFG_DIR = "CONFIG";

        public const string GBL_CFG_FNAME = "global.xml";
        public const string APP_SERVER_CONFIG_FNAME = "MELVILIA.AppServer.exe.config";

        /// <summary>
        /// PR_FILENAME and PR_PLANER_LOG are relative paths inside the folder named by PR_LOG.
        /// </summary>
        public const string PR_FOLDERUPD = "Update";
        public const string PR_FILENAME = "LOG\\UpdateLog.txt";
        public const string PR_AUTO = "AUTO";
        public const string PR_NULL = "";
        public const string PR_LOG = "LOG";
        public const string PR_PLANER_LOG = "LOG\\Planner.log";

        /// <summary>
        /// Markers that open log lines, so a block start, block end, error, message or completion
        /// can be found by prefix.
        /// </summary>
        public const string UP_BLOCK_BEGIN = "START: ";
        public const string UP_BLOCK_END = "FINISH: ";
        public const string UP_ERROR = "ERROR =>";
        public const string UP_MESSAGE = "MESSAGE =>";
        public const string UP_COMPLETE = "COMPLETE =>";

        /// <summary>
        /// A type name and a static method name that LoadIfacesConfig binds at run time.
        /// </summary>
        public const string RUNCLS_MELVILIA = "MELVILIA.Config.CurrentConfig";
        public const string LOADCONFIG_MELVILIA = "LoadConfig";

        /// <summary>
        /// Type and member names in other assemblies, resolved only by string. A rename on the
        /// other side compiles cleanly and fails only when the lookup runs.
        /// </summary>
        public const string CLS_PXY_DESC = "ZvitInterface.UserProxyDesc, ZvitInterface";
        public const string RUNCLS_NM = "ZvitPublishedObjects.Server.UpdaterUtils";
        public const string RUNSCRIPT_NM = "RunScript";
        public const string LOADDATA_NM = "LoadData";
        public const string CLEARSHEMACASH_NM = "ClearShemaCash";
        public const string PREPARETRANSACTION_NM = "PrepareTransaction";
        public const string LOADWEBPATCHESLIST_NM = "PatchesList";
        public const string LOADMINWEBPATCHESLIST_NM = "PatchesListForInstall";

        /// <summary>
        /// Used by InitUnicrypt and TermUnicrypt, which look up the methods by these names and
        /// exact parameter lists.
        /// </summary>
        public const string UNICRYPT_NM = "ZvitInterface.UniCrypt.UniCryptWrapper";
        public const string UNICRYPT_INIT_NM = "Init";
        public const string UNICRYPT_TERM_NM = "Terminate";

        /// <summary>
        /// Used by RemovePathSigns to find the helper type and its method.
        /// </summary>
        public const string PATHSIGNSHELPER_NM = "ZvitPublishedObjects.Server.PrgUpdates.PathSignsHelper";
        public const string PATHSIGNSHELPER_REMOVEPATHSIGNS_NM = "RemovePathSigns";

        public const string GETUSERPROXY_NM = "GetUserProxy";
        public const string SETUSERPROXY_NM = "SetUserProxy";

        public const string ISSPLITLOGIN = "IsSplitLogin";

        public const string LOGUPDATEEVENT_NM = "LogUpdateEvent";
        public const string LOGNEWPRGVERTODB_NM = "LogNewPrgVerToDB";

        /// <summary>
        /// Element names under items in the global config, read by NeedSaveBackup and BackupDir.
        /// </summary>
        public const string GBL_SAVEBACKUP_NM = "SAVEBACKUP";
        public const string GBL_BACKUPDIR_NM = "BACKUPDIR";

        public const string INSERTUPDHISTORY_NM = "InsertUPDHISTORYEvent";
        public const string GETPRGVERSION_NM = "GetDBVersion";
        public const string GETDBVERSION_NM = "GetVersionDB";

        public const string PURGERECYCLEBIN_NM = "PurgeRecycleBin";

        public const string CLEARALLPOOLS_NM = "ClearAllPools";
        public const string UPDATELOGCONVERT_NM = "UpdateLogConvert";
        public const string PLANNERHASUNCOMMONTASKS_NM = "PlannerHasUncommonTasks";
        public const string ISPLANNERACTIVE_NM = "IsPlannerActive";

        /// <summary>
        /// TRANBEGIN_NM and PREPARETRANSACTION_NM hold the same string, so either name reaches the
        /// same member.
        /// </summary>
        public const string TRANBEGIN_NM = "PrepareTransaction";
        public const string TRANCOMMIT_NM = "CommitSession";
        public const string TRANROLLBACK_NM = "RollbackSession";
        public const string CHECK_DB_CONNECTION = "CheckDBConnection";

        /// <summary>
        /// The plain and _tmp names again form a live and temporary pair.
        /// </summary>
        public const string MODIFYLISTFILE_NM = "modify.txt";
        public const string MODIFYLISTFILE_NM_TMP = "modify_tmp.txt";
        public const string MODIFYLISTFILE_LOG_NM = "ZvitCalcLog.txt";
        public const string LINKLISTFILE_NM = "link.xml";

        public const string UNPACKFILELIST_NM = "UnpackFileList.txt";

        /// <summary>
        /// Five file names kept as a static list; this class does not read it.
        /// </summary>
        internal static readonly List<string> PackedConfig = new List<string>() {
            "MAINMENU.XML", "MAINMENU_M.XML", "MAINMENU1C.XML", "STATIONFILES.XML", "SUBSYSMODS.XML" };

        /// <summary>
        /// Pairs a config file name with the temporary name it uses while being replaced.
        /// </summary>
        internal struct ConfigName
        {
            public string name;
            public string tempName;
        }

        /// <summary>
        /// Eighteen entries. Each temporary name inserts _temp before the final .config; this
        /// differs from the _tmp suffix used for the updater's own files.
        /// </summary>
        internal static List<ConfigName> ConfigList = new List<ConfigName>() {
            new ConfigName {name = "APMonitor.exe.config", tempName = "APMonitor.exe_temp.config"},
            new ConfigName {name = "APnet.exe.config", tempName = "APnet.exe_temp.config"},
            new ConfigName {name = "APService.exe.config", tempName = "APService.exe_temp.config"},
            new ConfigName {name = "APStart.exe.config", tempName = "APStart.exe_temp.config"},
            new ConfigName {name = "BackupManager.exe.config", tempName = "BackupManager.exe_temp.config"},
            new ConfigName {name = "ConfigTool.exe.config", tempName = "ConfigTool.exe_temp.config"},
            new ConfigName {name = "ConnectionSetup.exe.config", tempName = "ConnectionSetup.exe_temp.config"},
            new ConfigName {name = "ConvertFB.exe.config", tempName = "ConvertFB.exe_temp.config"},
            new ConfigName {name = "MELVILIA.AppServer.exe.config", tempName = "MELVILIA.AppServer.exe_temp.config"},
            new ConfigName {name = "ezvit.exe.config", tempName = "ezvit.exe_temp.config"},
            new ConfigName {name = "ezvitnet.exe.config", tempName = "ezvitnet.exe_temp.config"},
            new ConfigName {name = "iMELVILIAListener.config", tempName = "iMELVILIAListener_temp.config"},
            new ConfigName {name = "ifaces.config", tempName = "ifaces_temp.config"},
            new ConfigName {name = "MedCorpGetKey.exe.config", tempName = "MedCorpGetKey.exe_temp.config"},
            new ConfigName {name = "ScriptRun.exe.config", tempName = "ScriptRun.exe_temp.config"},
            new ConfigName {name = "station.exe.config", tempName = "station.exe_temp.config"},
            new ConfigName {name = "ZServiceHost.exe.config", tempName = "ZServiceHost.exe_temp.config"},
            new ConfigName {name = "ZvitServerMonitor.exe.config", tempName = "ZvitServerMonitor.exe_temp.config"}
        };

        /// <summary>
        /// Opens the file in append mode for each call, creating it if missing, and closes it
        /// again, so the file is not held open between entries. Every exception, such as a missing
        /// folder or a locked file, is swallowed, so a logging failure never interrupts the caller.
        /// </summary>
        public static void AddLog(string sNote, string filePath)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath, true))
                    writer.WriteLine(sNote);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the value attribute of the ConnectionType node, not its text content, so a node
        /// written as text alone gives no suffix.
        /// </summary>
        public static string AddSqlDir(string zvitDir)
        {
            // The result is upper-cased, so a ConnectionType of "pg" produces the suffix "_PG",
            // matching folder names such as SQL_PG in SQL_FOLDERS.
            string connType = Utils.GetConfigParamAttributes(zvitDir, "ConnectionType");
            if (!string.IsNullOrEmpty(connType))
            {
                return "_" + connType;
            }

            // A null return means no ConnectionType was found; callers appending it get the bare
            // folder name.
            return null;            
        }

        /// <summary>
        /// Resolves the application-data folder from the text of the APPDATA node in the install
        /// folder's global config. NeedSaveBackup and BackupDir use it to read a second config from
        /// there.
        /// </summary>
        public static string AppDataDir(string path)
        {
            string dataDir = Utils.GetConfigParamValue(path, "APPDATA");
            // Falls back to the install folder when APPDATA is unset or empty, so the result is
            // never null for a non-null path.
            if (string.IsNullOrEmpty(dataDir))
            {
                // The APPDATA value is upper-cased by GetConfigParamValue; Windows paths are
                // case-insensitive, so this still resolves.
                dataDir = path;
            }
            return dataDir;
        }

        /// <summary>
        /// Every global-config read in this class gets its document here, so GetConfigNode,
        /// GetServiceName and the parameter readers all see the same source. A null document makes
        /// them return null or an empty string.
        /// </summary>
        private static XmlDocument GetConfigDoc(string dir)
        {
            return ZvitConfig.GetGblConfig(dir);
        }

        /// <summary>
        /// Unlike the parameter readers, this method has no try/catch, so an exception from loading
        /// the config reaches its caller.
        /// </summary>
        private static XmlNode GetConfigNode(string dir, string tagName)
        {
            XmlDocument xmlDoc = GetConfigDoc(dir);
            if (xmlDoc == null)
                return null;

            // The path matches the tag as a direct child of an items element at any depth.
            // SelectSingleNode returns the first match in document order, so later duplicates of a
            // tag are ignored.
            return xmlDoc.SelectSingleNode("//items/" + tagName);
        }

        /// <summary>
        /// Any exception, including one from loading the document, returns null. The default
        /// ToUpper follows the current culture.
        /// </summary>
        public static string GetConfigParamAttributes(string dir, string tagName, bool keepCase = false)
        {
            string res = null;
            try
            {
                XmlNode node = GetConfigNode(dir, tagName);
                if (node == null)
                    return res;

                // A node without a value attribute gives null, the same as a missing node, so
                // callers cannot tell the two apart.
                XmlNode atr = node.Attributes.GetNamedItem("value");
                if (atr == null)
                    return res;

                if (keepCase)
                    res = atr.Value;
                else
                    res = atr.Value.ToUpper();
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Reads the first child's Value. For &lt;VERSION&gt;05.03.007&lt;/VERSION&gt; that is the
        /// text "05.03.007". A node with no children, such as &lt;X/&gt; or &lt;X&gt;&lt;/X&gt;,
        /// gives null; a first child that is an element has a null Value, so the result becomes an
        /// empty string.
        /// </summary>
        public static string GetConfigParamValue(string dir, string tagName, bool keepCase = false)
        {
            string res = null;
            try
            {
                XmlNode node = GetConfigNode(dir, tagName);
                if ((node != null) && (node.FirstChild != null))
                    if (keepCase)
                        res = node.FirstChild.Value ?? string.Empty;
                    else
                        res = (node.FirstChild.Value ?? string.Empty).ToUpper();
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// This is the format WriteDirVersion stores and GetDirVersion parses. Convert.ToInt32
        /// ignores the leading zeros, so (5, 3, 7) round-trips.
        /// </summary>
        public static string VersionToString(int ver, int rel, int bld)
        {
            // Pads to fixed widths, e.g. (5, 3, 7) gives "05.03.007"; wider numbers are not
            // truncated, so 1234 stays "1234".
            return string.Format("{0:D2}.{1:D2}.{2:D3}", ver, rel, bld);
        }

        /// <summary>
        /// A null verStr throws NullReferenceException. The three-argument Version leaves Revision
        /// undefined, and such a Version compares as smaller than the same numbers with a revision
        /// of 0, so it should only be compared with three-part versions.
        /// </summary>
        public static Version ParceVersion(string verStr)
        {
            Version res = null;

            // Empty pieces are dropped, so "1..2.3" still yields three parts. Anything other than
            // exactly three parts returns null; a non-numeric part throws FormatException.
            string[] verItem = verStr.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (verItem.Length == 3)
            {
                res = new Version(Convert.ToInt32(verItem[0]), Convert.ToInt32(verItem[1]), Convert.ToInt32(verItem[2]));
            }

            return res;
        }

        /// <summary>
        /// Checks the global config belonging to the folder dir, not an arbitrary file.
        /// </summary>
        public static bool IsFileLocked(string dir)
        {
            return ZvitConfig.IsGblConfigLocked(dir);
        }

        /// <summary>
        /// The outputs are zeroed first, so they are defined on every return path.
        /// </summary>
        public static bool GetDirVersion(string dir, out int ver, out int rel, out int bld)
        {
            ver = 0; rel = 0; bld = 0;
            try
            {
                string verStr = GetConfigParamValue(dir, "VERSION");
                if (!string.IsNullOrEmpty(verStr))
                {
                    // Unlike ParceVersion, empty pieces are kept here, so "1..2.3" has four parts
                    // and leaves all outputs at zero.
                    string[] verItem = verStr.Split(new[] { '.' });
                    // Convert failures land in the catch below and may leave earlier outputs set.
                    // For "05.X.007", ver is already 5 when the release part throws, and the
                    // method returns false with ver still 5.
                    if (verItem.Length == 3)
                    {
                        ver = Convert.ToInt32(verItem[0]);
                        rel = Convert.ToInt32(verItem[1]);
                        bld = Convert.ToInt32(verItem[2]);
                    }
                }

            }
            catch
            {
                // Config read errors never get here, since GetConfigParamValue swallows them and
                // returns null; only number conversion can throw.
                return false;
            }

            // A major of 0 counts as "no version", so "00.05.001" reports false even though rel
            // and bld are set.
            return ver != 0;
        }

        /// <summary>
        /// A case-preserving read of the node's text; null when the node is missing or empty.
        /// </summary>
        public static string GetConfigParam(string dir, string tagName)
        {
            return GetConfigParamValue(dir, tagName, true);
        }

        /// <summary>
        /// When AppDataDir falls back to dir, both lookups read the same config. These lookups are
        /// not wrapped in try/catch, so a config load exception reaches the caller.
        /// </summary>
        public static bool NeedSaveBackup(string dir)
        {
            // The setting in the application-data config takes priority; the install folder's
            // config is read only when the node is absent there.
            XmlNode node = GetConfigNode(AppDataDir(dir), GBL_SAVEBACKUP_NM);
            // A node that is present but empty in the application-data config still counts as
            // found. With <SAVEBACKUP/> there and <SAVEBACKUP>true</SAVEBACKUP> in the install
            // folder, the install value is never read and the result is false.
            if (node == null)
            {
                node = GetConfigNode(dir, GBL_SAVEBACKUP_NM);
            }

            string res = (node == null) || (node.FirstChild == null) ? null : node.FirstChild.Value;
            bool needBackup;
            // Only "true"/"false" (any case) are accepted; anything else, or a missing value,
            // means no backup.
            if (!string.IsNullOrEmpty(res) && Boolean.TryParse(res, out needBackup))
            {
                return needBackup;
            }

            return false;
        }

        /// <summary>
        /// Nothing is trimmed, so a value with surrounding spaces, such as " 1C", gives false.
        /// </summary>
        public static bool Is1C(string dir)
        {
            // GetConfigParam preserves case, so only an exact "1C" matches.
            string interopMode = Utils.GetConfigParam(dir, "INTEROPMODE");
            if (!String.IsNullOrEmpty(interopMode) && interopMode == "1C")
                return true;
            return false;
        }

        /// <summary>
        /// Returns the raw text with case and spaces kept, or null. As in NeedSaveBackup, an empty
        /// node in the application-data config hides a value in the install folder.
        /// </summary>
        public static string BackupDir(string dir)
        {
            // Same lookup order as NeedSaveBackup: application-data config first, then the install
            // folder.
            XmlNode node = GetConfigNode(AppDataDir(dir), GBL_BACKUPDIR_NM);
            if (node == null)
            {
                node = GetConfigNode(dir, GBL_BACKUPDIR_NM);
            }

            return (node != null) && (node.FirstChild != null) ? node.FirstChild.Value : null;
        }

        /// <summary>
        /// Writes the zero-padded form, so GetDirVersion's three-part split succeeds on what is
        /// stored.
        /// </summary>
        public static void WriteDirVersion(string dir, int ver, int rel, int bld)
        {
            ZvitConfig.SetGblValue(dir, "VERSION", Utils.VersionToString(ver, rel, bld));
        }

        /// <summary>
        /// The patch's UPDATE.CONFIG.XML is loaded again on every call. TagValue is set to an empty
        /// string before any return, so callers see "" whenever the result is false.
        /// </summary>
        public static bool GetPatchTagValue(string UnpackedDir, out string TagValue, string XmlTagName)
        {
            string xmlPatchConfig = Path.Combine(UnpackedDir, UPD_CONFIG_XML);
            TagValue = string.Empty;

            bool res = false;

            if (!File.Exists(xmlPatchConfig))
                return res;

            try
            {
                XmlDocument pchDoc = new XmlDocument();
                pchDoc.Load(xmlPatchConfig);

                // Matches the tag at any depth below any config element and takes the first one in
                // document order. An element with no child, or whose first child has a null Value,
                // gives false.
                XmlNode node = pchDoc.SelectSingleNode("//config//" + XmlTagName);
                if (node == null)
                    res = false;
                else
                    if ((node.FirstChild != null) && (node.FirstChild.Value != null))
                {
                    TagValue = node.FirstChild.Value;
                    res = true;
                }
            }
            catch
            {
                res = false;
            }
            return res;
        }


        /// <summary>
        /// Finds the lowest SRCVERSION among the patches. Example: subfolders with 5.3.7 and 5.2.10
        /// give 5.2.10, because Version compares each part as a number, major part first, and the
        /// release 2 is below 3.
        /// </summary>
        public static bool GetStartVersion(string unpackedDir, out int startVer, out int startRel, out int startBld)
        {
            startVer = 0; startRel = 0; startBld = 0;
            List<string> lst = new List<string>();
            string srcVerStr;

            if (!File.Exists(Path.Combine(unpackedDir, UPD_CONFIG_XML)))
            {
                // Directory.GetDirectories throws if unpackedDir does not exist, and that
                // exception is not caught here.
                lst.AddRange(Directory.GetDirectories(unpackedDir, "*", SearchOption.TopDirectoryOnly));
            }
            else
            {
                lst.Add(unpackedDir);
            }

            if (lst.Count == 0)
                return false;


            // The first folder seeds the minimum; the loop below visits it again and compares it
            // with itself, which changes nothing. Since a minimum is taken, the unspecified order
            // of GetDirectories does not affect the result.
            if (!GetPatchTagValue(lst[0], out srcVerStr, Utils.PATCH_SRC_VER_TAG))
                return false;

            string[] verItem = srcVerStr.Split(new[] { '.' });
            if (verItem.Length != 3)
                return false;

            // A non-numeric part throws FormatException out of the method, and a negative part
            // makes the Version constructor below throw ArgumentOutOfRangeException.
            startVer = Convert.ToInt32(verItem[0]);
            startRel = Convert.ToInt32(verItem[1]);
            startBld = Convert.ToInt32(verItem[2]);

            foreach (string unpacked in lst)
            {
                // One patch with a missing tag, or a version without exactly three parts, makes
                // the whole call return false. The outputs may then already hold the minimum found
                // so far.
                if (!GetPatchTagValue(unpacked, out srcVerStr, Utils.PATCH_SRC_VER_TAG))
                    return false;

                verItem = srcVerStr.Split(new[] { '.' });
                if (verItem.Length != 3)
                    return false;

                int curVer = Convert.ToInt32(verItem[0]),
                    curRel = Convert.ToInt32(verItem[1]),
                    curBld = Convert.ToInt32(verItem[2]);

                Version curStart = new Version(startVer, startRel, startBld),
                    cur = new Version(curVer, curRel, curBld);

                if (cur < curStart)
                {
                    startVer = curVer;
                    startRel = curRel;
                    startBld = curBld;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirrors GetStartVersion but keeps the highest DSTVERSION. Example: subfolders with 5.3.7
        /// and 5.4.1 give 5.4.1. The same failure rules apply: any bad patch returns false, and
        /// conversion errors propagate.
        /// </summary>
        public static bool GetEndVersion(string unpackedDir, out int endVer, out int endRel, out int endBld)
        {
            endVer = 0; endRel = 0; endBld = 0;
            List<string> lst = new List<string>();
            string dstVerStr;

            if (!File.Exists(Path.Combine(unpackedDir, UPD_CONFIG_XML)))
            {
                lst.AddRange(Directory.GetDirectories(unpackedDir, "*", SearchOption.TopDirectoryOnly));
            }
            else
            {
                lst.Add(unpackedDir);
            }

            if (lst.Count == 0)
                return false;

            // The first folder seeds the maximum, so a set holding only one patch returns that
            // patch's destination version.
            if (!GetPatchTagValue(lst[0], out dstVerStr, Utils.PATCH_DST_VER_TAG))
                return false;

            string[] verItem = dstVerStr.Split(new[] { '.' });
            if (verItem.Length != 3)
                return false;

            endVer = Convert.ToInt32(verItem[0]);
            endRel = Convert.ToInt32(verItem[1]);
            endBld = Convert.ToInt32(verItem[2]);


            foreach (string unpacked in lst)
            {
                if (!GetPatchTagValue(unpacked, out dstVerStr, Utils.PATCH_DST_VER_TAG))
                    return false;

                verItem = dstVerStr.Split(new[] { '.' });
                if (verItem.Length != 3)
                    return false;

                int curVer = Convert.ToInt32(verItem[0]),
                    curRel = Convert.ToInt32(verItem[1]),
                    curBld = Convert.ToInt32(verItem[2]);

                Version curEnd = new Version(endVer, endRel, endBld),
                    cur = new Version(curVer, curRel, curBld);

                if (cur > curEnd)
                {
                    endVer = curVer;
                    endRel = curRel;
                    endBld = curBld;
                }
            }

            return true;
        }

        /// <summary>
        /// Searches up to three registry views for subkeys with a given name prefix. It looks for
        /// the one whose PATH value equals zvitDir and returns true only when that subkey also has
        /// a SERVICENAME that is neither empty nor "-1".
        /// </summary>
        internal static bool IsNetVersion(string zvitDir)
        {
            bool findRootPath = false;
            string serviceName = string.Empty;
            var lst = new List<RegistryKey>();
            // OpenSubKey returns null for an absent key; such entries stay in the list and are
            // skipped below.
            lst.Add(Registry.LocalMachine.OpenSubKey(@"software\RenroDor", false));
            lst.Add(Registry.LocalMachine.OpenSubKey(@"software\Wow6432Node\RenroDor", false));
            // A 32-bit process is redirected into Wow6432Node, so the 64-bit view must be opened
            // explicitly to see entries written by 64-bit installers.
            if (IntPtr.Size == 4)
            {
                lst.Add(Registry.LocalMachine.OpenSubKey(@"software\RenroDor", false, RegWow64Options.KEY_WOW64_64KEY));
            }

            foreach (RegistryKey key in lst)
            {
                if (key != null)
                {
                    string cmpPath = zvitDir;
                    // zvitDir must be non-empty, or indexing its last character throws. A trailing
                    // backslash is dropped on both sides so "C:\App\" matches "C:\App".
                    if (zvitDir[zvitDir.Length - 1] == '\\')
                        cmpPath = cmpPath.Substring(0, cmpPath.Length - 1);

                    var srvKeyNames = key.GetSubKeyNames();
                    foreach (string srvKeyName in srvKeyNames)
                    {
                        // The prefix check ignores case because both sides are upper-cased.
                        if (srvKeyName.ToUpper().StartsWith("BUSINESSDOC"))
                        {
                            // Each install's key gives its own SERVICENAME, or none.
                            serviceName = string.Empty;
                            using (var srvKey = key.OpenSubKey(srvKeyName, false))
                            if (srvKey != null)
                            {
                                var names = srvKey.GetValueNames();
                                foreach (var name in names)
                                {
                                    // Value names are trimmed and upper-cased before comparing, so
                                    // "Path" or " path " also match.
                                    if (name.ToUpper().Trim() == "PATH")
                                    {
                                        string curPath = srvKey.GetValue(name).ToString();
                                        if (!string.IsNullOrEmpty(curPath))
                                        {
                                            if (curPath[curPath.Length - 1] == '\\')
                                                curPath = curPath.Substring(0, curPath.Length - 1);

                                            // The comparison ignores case, since Windows paths are
                                            // case-insensitive.
                                            if (string.Compare(cmpPath, curPath, true) == 0)
                                                findRootPath = true;
                                        }
                                    }
                                    else
                                        if (name.ToUpper().Trim() == "SERVICENAME")
                                    {
                                        serviceName = srvKey.GetValue(name).ToString();
                                    }
                                }
                            }
                            // Stopping at the match keeps serviceName from the matching subkey
                            // rather than from later ones.
                            if (findRootPath)
                                break;
                        }
                    }
                }
                if (findRootPath)
                    break;
            }

            // Every root key opened above is closed here. The breaks only leave the loops, so a
            // match does not skip this step; subkeys are already closed by their using blocks.
            lst.ForEach(key => key?.Close());
            if (!findRootPath)
                return false;

            // Example: a matching PATH with SERVICENAME "-1", or with no SERVICENAME, gives false.
            return (!string.IsNullOrEmpty(serviceName)) && (serviceName != "-1");
        }

        /// <summary>
        /// Builds one RTF text from the COMMENT tags of a single patch folder or of each top-level
        /// subfolder. A folder without UPDATE.CONFIG.XML and without subfolders yields whatever
        /// RtfConvert produces when nothing was added.
        /// </summary>
        public static void GetComment(string unpackedDir, out string comment)
        {
            comment = string.Empty;

            RtfConvert cmt = new RtfConvert();
            string curDat;
            List<string> lst = new List<string>();
            if (!File.Exists(Path.Combine(unpackedDir, UPD_CONFIG_XML)))
            {
                lst.AddRange(Directory.GetDirectories(unpackedDir, "*", SearchOption.TopDirectoryOnly));
            }
            else
            {
                lst.Add(unpackedDir);
            }

            // Each insert goes to the beginning, so the last folder processed ends up first. With
            // folders A then B, the result is B's separator, B's comment, A's separator, A's
            // comment. GetDirectories does not guarantee any order.
            foreach (string unpacked in lst)
            {
                if (Utils.GetPatchTagValue(unpacked, out curDat, Utils.PATCH_COMMENT_TAG))
                {
                    try
                    {
                        // Comments that are not valid RTF are inserted as plain text.
                        cmt.AddRTF(curDat, RtfConvert.position.begin);
                    }
                    catch
                    {
                        cmt.AddText(curDat, RtfConvert.position.begin);
                    }
                }

                // A separator is added only for folders that have a DSTVERSION tag, and a comment
                // only for folders that have a COMMENT tag.
                if (Utils.GetPatchTagValue(unpacked, out curDat, Utils.PATCH_DST_VER_TAG))
                {
                    // Inserted after the comment at the beginning, so this bold green line break
                    // ends up above that patch's comment as a separator.
                    using (Font font = new Font("", 10, FontStyle.Bold))
                        cmt.AddText("\r\n ", RtfConvert.position.begin, font, Color.Green);
                }
            }

            comment = cmt.Rtf;
        }

        /// <summary>
        /// Returns running processes with the given name whose executable lies directly in dir,
        /// compared without case or trailing backslashes.
        /// </summary>
        public static List<Process> GetProcListByNameAndExecuteDir(string procName, string dir)
        {
            // The returned Process objects are not disposed here; the caller owns them.
            var res = new List<Process>();
            // GetProcessesByName takes the name without the .exe extension and returns an empty
            // array when nothing matches.
            var procArr = Process.GetProcessesByName(procName);
            if (procArr != null)
            {
                foreach (var proc in procArr)
                {
                    try
                    {
                        // MainModule throws for processes of another bitness or without access
                        // rights; those are skipped rather than failing the search.
                        string procDir = Path.GetDirectoryName(proc.MainModule.FileName);
                        // A null dir throws inside the try, so every process is skipped and an
                        // empty list comes back.
                        if (dir.TrimEnd('\\').ToUpper() == procDir.TrimEnd('\\').ToUpper())
                            res.Add(proc);
                    }
                    catch
                    {
                    }
                }
            }
            return res;
        }


        /// <summary>
        /// Returns the trimmed SERVICENAME only when the MODE text equals "net", ignoring case;
        /// otherwise it returns an empty string, never null. MODE is not trimmed, so " net " does
        /// not match.
        /// </summary>
        internal static string GetServiceName(string dir)
        {
            try
            {
                XmlDocument pchDoc = GetConfigDoc(dir);
                if (pchDoc != null)
                {
                    // These paths are relative to the document, so they match only when items is
                    // the root element, unlike the //items lookup in GetConfigNode.
                    XmlNode node = pchDoc.SelectSingleNode("items/MODE");
                    if ((node != null) && (node.FirstChild != null) && (string.Compare(node.FirstChild.Value, "net", true) == 0))
                    {
                        node = pchDoc.SelectSingleNode("items/SERVICENAME");
                        if ((node != null) && (node.FirstChild != null))
                        {
                            return (node.FirstChild.Value ?? string.Empty).Trim();
                        }
                    }
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true only when the current culture uses the ASCII minus and plus signs. A
        /// culture whose negative sign is another dash character gives false. Decimal and group
        /// separators are not checked.
        /// </summary>
        internal static bool CheckRegionParameters()
        {
            if ((NumberFormatInfo.CurrentInfo.NegativeSign != "-") ||
                (NumberFormatInfo.CurrentInfo.PositiveSign != "+"))
                return false;
            else
                return true;
        }

        /// <summary>
        /// In a 32-bit process on 64-bit Windows, CommonProgramFiles resolves to the x86 common
        /// folder.
        /// </summary>
        internal static string GetCommonDllFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "zvit");
        }

        /// <summary>
        /// A fixed file name; the property computes nothing.
        /// </summary>
        internal static string Common1CDll
        {
            get
            {
                return "ZVITAPI.DLL";
            }
        }

        /// <summary>
        /// The dialog is shown only in an interactive session, so a process without a desktop does
        /// not block on a box nobody can close. MessageBox.Show blocks, so in an interactive
        /// session the message reaches Logger.Write only after the dialog is dismissed.
        /// </summary>
        internal static void SafeShowMessage(string message)
        {
            if (Environment.UserInteractive)
                MessageBox.Show(message);
            Logger.Write(LogLevel.INFO, message);
        }

        /// <summary>
        /// The member is invoked with no target object, so it has to be static; its one argument is
        /// the file name "ifaces.config".
        /// </summary>
        internal static void LoadIfacesConfig(string zvitDir)
        {
            try
            {
                // Loading the file and then loading by its name puts the assembly in the default
                // load context, so types it references resolve the normal way. Any failure is
                // ignored and the config is left unloaded.
                var asm = Assembly.Load(Assembly.LoadFile(Path.Combine(zvitDir, Utils.MELVILIA_CONFIG_DLL)).GetName());
                Type runType = asm.GetType(Utils.RUNCLS_MELVILIA);
                if (runType != null)
                {
                    runType.InvokeMember(
                        Utils.LOADCONFIG_MELVILIA,
                        BindingFlags.InvokeMethod,
                        null, null, new object[] {
                        "ifaces.config"});
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike LoadIfacesConfig, there is no try/catch here. A missing assembly throws to the
        /// caller, and an exception inside Init arrives wrapped in TargetInvocationException.
        /// </summary>
        internal static void InitUnicrypt(string zvitDir)
        {
            var asm = Assembly.Load(Assembly.LoadFile(Path.Combine(zvitDir, Utils.ZI_DLL)).GetName());
            Type runType = asm.GetType(Utils.UNICRYPT_NM);
            if (runType != null)
            {
                // The lookup requires the exact (string, string, bool) signature. If the type or
                // that overload is missing, the method does nothing and Init is called with null,
                // null and false.
                var mi = runType.GetMethod(UNICRYPT_INIT_NM, new Type[] { typeof(string), typeof(string), typeof(bool) });
                if (mi != null)
                {
                    mi.Invoke(null, new object[] { null, null, false });
                }
            }
        }

        /// <summary>
        /// Same pattern as InitUnicrypt: Terminate is found by its exact (bool) signature and
        /// called with false, and nothing happens if it is missing.
        /// </summary>
        internal static void TermUnicrypt(string zvitDir)
        {
            var asm = Assembly.Load(Assembly.LoadFile(Path.Combine(zvitDir, Utils.ZI_DLL)).GetName());
            Type runType = asm.GetType(Utils.UNICRYPT_NM);
            if (runType != null)
            {
                var mi = runType.GetMethod(UNICRYPT_TERM_NM, new Type[] { typeof(bool) });
                if (mi != null)
                {
                    mi.Invoke(null, new object[] { false });
                }
            }
        }

        /// <summary>
        /// The same as the four-argument overload, but the description result is dropped.
        /// </summary>
        public static void RemovePathSigns(string zvitDir, byte[] data, out byte[] outBuf)
        {
            StringBuilder desc;
            RemovePathSigns(zvitDir, data, out outBuf, out desc);
        }

        /// <summary>
        /// outBuf and signsDesc stay null when the helper type or method is not found, so callers
        /// must handle a null buffer.
        /// </summary>
        public static void RemovePathSigns(string zvitDir, byte[] data, out byte[] outBuf, out StringBuilder signsDesc)
        {
            // This load is outside any try, so a missing assembly file throws straight to the
            // caller.
            Assembly asLoad = Assembly.LoadFile(Path.Combine(zvitDir, Utils.PO_DLL));

            outBuf = null;
            signsDesc = null;
            Type type = Assembly.Load(asLoad.GetName()).GetType(Utils.PATHSIGNSHELPER_NM);
            if (type != null)
            {
                // The parameter types must match exactly: byte[] passed in, then byte[] and
                // StringBuilder passed by reference.
                var mi = type.GetMethod(Utils.PATHSIGNSHELPER_REMOVEPATHSIGNS_NM, 
                    new Type[] { typeof(byte[]), typeof(byte[]).MakeByRefType(), typeof(StringBuilder).MakeByRefType() });

                if (mi != null)
                {
                    try
                    {
                        object[] parameters = new object[] { data, null, null };
                        mi.Invoke(null, parameters);
                        // Reflection writes out-parameters back into the argument array, so the
                        // results are read from positions 1 and 2 after the call.
                        outBuf = (byte[])parameters[1];
                        signsDesc = (StringBuilder)parameters[2];
                    }
                    catch (TargetInvocationException ex)
                    {
                        // Rethrows the helper's own exception instead of the reflection wrapper,
                        // so callers see the real error; its original stack trace is lost.
                        if (ex.InnerException != null)
                            throw ex.InnerException;
                        else
                            throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Treats cmt as a zip archive held in memory and returns the bytes of its COMMENT.RTF
        /// entry, or null when there is no such entry. Input that is not a zip archive makes the
        /// ZipFile constructor throw.
        /// </summary>
        public static byte[] UnpackComment(byte[] cmt)
        {
            byte[] res = null;
            using (var m = new MemoryStream(cmt))
            {
                using (ZipFile zip = new ZipFile(m))
                {
                    // The second argument makes the name match ignore case, so "comment.rtf" is
                    // found too.
                    int i = zip.FindEntry("COMMENT.RTF", true);
                    if (i >= 0)
                    {
                        using (var buf = zip.GetInputStream(i))
                        {
                            res = new byte[zip[i].Size];
                            // A single Read on a decompressing stream may return fewer bytes than
                            // requested, so it is read until res is full.
                            ICSharpCode.SharpZipLib.Core.StreamUtils.ReadFully(buf, res);
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// With no folder to test, elevation is never requested, and the started Process is
        /// discarded.
        /// </summary>
        public static void StartProcess(string fileName, string arguments)
        {
            StartProcessWithDirCheck(fileName, arguments, null);
        }

        /// <summary>
        /// Returns the started process. Process.Start can return null when shell execution hands
        /// the file to a process that is already running.
        /// </summary>
        public static Process StartProcessWithDirCheck(string fileName, string arguments, string dirWriteTo)
        {
            bool needRunAsAdmin = false;
            if (!string.IsNullOrEmpty(dirWriteTo))
            {
                // A random GUID name keeps the test from touching or colliding with a real file.
                string tmpFile = Path.Combine(dirWriteTo, Guid.NewGuid().ToString("N") + ".test");
                try
                {
                    //Check current execution account have rights to write to file
                    if (File.Exists(tmpFile))
                        File.Delete(tmpFile);
                    // Any failure, such as no write permission or a folder that does not exist,
                    // sets the elevation flag, so a missing folder also leads to an elevation
                    // prompt.
                    File.Create(tmpFile).Close();
                    File.Delete(tmpFile);
                }
                catch
                {
                    needRunAsAdmin = true;
                }
            }

            var startInfo = new ProcessStartInfo(fileName, arguments);
            if (needRunAsAdmin)
            {
                // The "runas" verb is honoured only through shell execution.
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas"; //For need elevation
            }

            // Declining the elevation prompt makes Process.Start throw a Win32Exception.
            return Process.Start(startInfo);
        }

        /// <summary>
        /// Stores value unchanged under the L0105D key of dir's global config, through the same
        /// setter WriteDirVersion uses.
        /// </summary>
        public static void WriteL0105D(string dir, string value)
        {
            ZvitConfig.SetGblValue(dir, "L0105D", value);
        }
    }
}
