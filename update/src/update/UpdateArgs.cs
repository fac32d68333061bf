/*
 * Turns the updater's command line into an UpdateArgs object, or null when no known operation can
 * be derived. FromArgs reads named options through the CommandLine library. FromOldArgs reads the
 * positional syntax: a two-letter operation code, optionally with user and parent-process
 * suffixes, followed by paths and flags. ParseOldOperation splits those suffixes off the code.
 */
using CommandLine;
using System;
using System.Globalization;
using System.IO;

namespace update
{
    class UpdateArgs
    {
        [Option('o', "operation"
            , Required = true)]
        public UpdateOperType Operation { get; set; }

        [Option('u', "user"
            , Required = false)]
        public int? UserId { get; set; }

        [Option('p', "parent-pid"
            , Required = false)]
        public int? ParentPid { get; set; }

        [Option('i', "auto-install"
            , Required = false
            , Default = false)]
        public bool AutoInstall { get; set; }

        [Option('r', "run-zvit"
            , Required = false
            , Default = false)]
        public bool RunZvit { get; set; }

        [Option('m', "message"
            , Required = false
            , Default = "")]
        public string MessageText { get; set; }

        [Option('d', "unpacked-dir"
            , Required = false
            , Default = "")]
        public string UnpackedDir { get; set; }

        [Option('b', "backup-dir"
            , Required = false
            , Default = "")]
        public string BackupDir { get; set; }

        [Option('z', "zvit-dir"
            , Required = false
            , Default = "")]
        public string ZvitDir { get; set; }

        [Option('f', "unpack-file-list"
            , Required = false
            , Default = "")]
        public string UnpackFileList { get; set; }

        [Option('a', "patch-dir"
            , Required = false
            , Default = "")]
        public string PatchDir { get; set; }

        [Option('l', "log-file"
            , Required = false
            , Default = "")]
        public string LogFile { get; set; }

        /// <summary>
        /// Returns null when parsing fails, help is requested, or the parser throws, because a
        /// NotParsed result fails the cast to Parsed.
        /// </summary>
        public static UpdateArgs FromArgs(string[] args)
        {
            try
            {
                var parser = new Parser(with =>
                {
                    with.CaseSensitive = false;
                    with.CaseInsensitiveEnumValues = true;
                    with.ParsingCulture = CultureInfo.InvariantCulture;
                    with.HelpWriter = null;
                    // An unknown option makes parsing fail, so the caller gets null rather than a
                    // partly filled object.
                    with.IgnoreUnknownArguments = false;
                    with.AutoHelp = true;
                    with.AutoVersion = false;
                    with.EnableDashDash = true;
                });
                return (parser.ParseArguments<UpdateArgs>(args) as CommandLine.Parsed<UpdateArgs>)?.Value;
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// Positional form: args[0] is the code, args[1] a file or folder, args[2] the base folder,
        /// args[3] "AUTO", args[4] a bool for RunZvit, args[5] a message. It returns null for an
        /// empty array, an unparsable code, or an unresolved "?".
        /// </summary>
        public static UpdateArgs FromOldArgs(string[] args)
        {
            if (args.Length < 1)
                return null;

            UpdateArgs updateArgs = new UpdateArgs();
            updateArgs.Operation = UpdateOperType.Unknown;

            // A single argument that is neither PACK nor PACKALL falls through and is read as an
            // operation code such as "UF".
            if (args.Length == 1)
            {
                if (args[0].ToUpper() == @"PACK")
                {
                    updateArgs.Operation = UpdateOperType.Pack;
                    return updateArgs;
                }
                else if (args[0].ToUpper() == @"PACKALL")
                {
                    updateArgs.Operation = UpdateOperType.PackAll;
                    return updateArgs;
                }
            }
            else if (args.Length == 2 && args[0].ToUpper() == @"--INSTALL")
            {
                updateArgs.Operation = UpdateOperType.Install;
                updateArgs.UnpackFileList = args[1];
                return updateArgs;
            }


            // For example "/UG-5:1234" becomes "UG" with userId 5 and parentPid 1234, which passes
            // the two-letter check.
            string operation = args[0].Trim().ToUpper();

            int userId;
            int parentPid;
            ParseOldOperation(ref operation, out userId, out parentPid);

            if (operation.Length != 2)
                return null;

            if(userId >= 0) // default value is null for UserId
                updateArgs.UserId = userId;
            if (parentPid >= 0) // default value is null for ParentPid
                updateArgs.ParentPid = parentPid;

            // args[2] is resolved first so that a "?" in args[1] searches under the program's own
            // folder.
            if (args.Length > 2 && args[2] == @"?")
                args[2] = AppDomain.CurrentDomain.BaseDirectory;
            // A "?" file name is replaced by the single *.upd file found directly in the base
            // folder's Update subfolder.
            if (args.Length > 1 && args[1] == @"?")
            {
                // Without args[2] there is no folder to search.
                if (args.Length < 3)
                    return null;
                int count = 0;
                foreach (var file in Directory.GetFiles(Path.Combine(args[2], "Update"), "*.upd", SearchOption.TopDirectoryOnly))
                {
                    count++;
                    args[1] = Path.Combine(Path.Combine ( args[2], "Update"), Path.GetFileName(file));
                }

                // With no match args[1] is still "?", and with several matches count exceeds 1;
                // either way null is returned.
                if (args[1] == "?")
                    return null;

                if (count != 1)
                    return null;
            }

            if (args.Length > 3)
            {
                // The comparison ignores case and surrounding spaces; any other value turns
                // AutoInstall off.
                if (args[3].Trim().ToUpper() == "AUTO")
                    updateArgs.AutoInstall = true;
                else
                    updateArgs.AutoInstall = false;
            }

            if (args.Length > 4)
            {
                string s4 = args[4].Trim();

                if (!String.IsNullOrEmpty(s4))
                {
                    bool runZvit;
                    // Only text that Boolean.TryParse accepts, such as "true" in any case, gives
                    // true; "1" or other text leaves RunZvit false.
                    Boolean.TryParse(s4, out runZvit);
                    updateArgs.RunZvit = runZvit;
                }
            }

            if (args.Length > 5)
            {
                if (args[5].Trim() != String.Empty)
                    updateArgs.MessageText = args[5].Trim();
            }

            // The default for ZvitDir; the cases below may overwrite it from args[1] or args[2].
            updateArgs.ZvitDir = args.Length > 2 ? args[2].Trim() : AppDomain.CurrentDomain.BaseDirectory;

            switch (operation)
            {
                // UU, UA, UG and UR read args[2] directly and need at least three arguments;
                // UC, UL and UW need two. With fewer, the operation stays unknown.
                case "UU":
                    if (args.Length < 3) break;
                    updateArgs.Operation = UpdateOperType.UpgradeUpdate;
                    updateArgs.UnpackedDir = args[1].Trim();
                    updateArgs.ZvitDir = args[2].Trim();
                    break;
                case "UA":
                    if (args.Length < 3) break;
                    updateArgs.Operation = UpdateOperType.RevertUpdate;
                    updateArgs.BackupDir = args[1].Trim();
                    updateArgs.ZvitDir = args[2].Trim();
                    break;
                case "UC":
                    if (args.Length < 2) break;
                    updateArgs.UnpackFileList = args[1];
                    updateArgs.ZvitDir = args.Length > 2 ? args[2].Trim() : AppDomain.CurrentDomain.BaseDirectory;
                    updateArgs.Operation = UpdateOperType.Unpack;
                    break;
                case "UG":
                    if (args.Length < 3) break;
                    updateArgs.UnpackedDir = args[1].Trim();
                    updateArgs.ZvitDir = args[2].Trim();
                    updateArgs.Operation = UpdateOperType.Upgrade;
                    break;
                case "UL":
                    if (args.Length < 2) break;
                    updateArgs.ZvitDir = args[1].Trim();
                    updateArgs.PatchDir = updateArgs.ZvitDir;

                    // The optional patch folder is used only when exactly three arguments are
                    // given and that folder exists; a trailing quote is dropped because, under the
                    // usual Windows rules, a quoted path ending in a backslash reaches the program
                    // with a stray quote.
                    if (args.Length == 3)
                    {
                        string patchdir = args[2];

                        if (patchdir.EndsWith(@""""))
                            patchdir = patchdir.Substring(0, patchdir.Length - 1);

                        if (Directory.Exists(patchdir))
                            updateArgs.PatchDir = patchdir;

                    }

                    updateArgs.Operation = UpdateOperType.UnpackList;
                    break;
                case "UW":
                    if (args.Length < 2) break;
                    updateArgs.ZvitDir = args[1].Trim();
                    updateArgs.Operation = UpdateOperType.LoadWebList;
                    break;
                case "UR":
                    if (args.Length < 3) break;
                    updateArgs.BackupDir = args[1];
                    updateArgs.ZvitDir = args[2];
                    updateArgs.Operation = UpdateOperType.Revert;
                    break;
                // UF needs no arguments beyond the code.
                case "UF":
                    updateArgs.Operation = UpdateOperType.Final;
                    break;
            }

            // A code that matches no case, or lacks its arguments, leaves the operation Unknown.
            return updateArgs.Operation == UpdateOperType.Unknown ? null : updateArgs; // Невизначена операція
        }

        /// <summary>
        /// Strips every "/", then reads a numeric ":" suffix as the parent PID and a "-" suffix as
        /// the user id; either one is -1 when it is absent or not a number.
        /// </summary>
        public static void ParseOldOperation(ref string operation, out int userId, out int parentPid)
        {
            string code = operation.Replace("/", "");
            int startIndex = code.IndexOf(":");
            userId = -1;
            parentPid = -1;
            if (startIndex != -1)
            {
                // If the text after ":" is not a number, it stays in the code, which then fails
                // the caller's two-letter check.
                if (int.TryParse(code.Substring(startIndex + 1), out parentPid))
                    code = code.Substring(0, startIndex);
                else
                    parentPid = -1;
            }
            int dashIndex = code.IndexOf("-");
            if (dashIndex != -1)
            {
                // The dash part is cut from the code even when it is not a number; "UG-x" gives
                // "UG" and userId -1.
                if (!int.TryParse(code.Substring(dashIndex + 1), out userId))
                    userId = -1;
                code = code.Substring(0, dashIndex);
            }
            operation = code;
        }
    }
}
