/*
 * Prepares the process for native and Firebird libraries: it deletes a fixed list of old files
 * from the application folder, points DLL lookup at a 32- or 64-bit folder chosen by process
 * bitness, can make the runtime report an interactive user, and picks the Firebird client library
 * after checking a byte in the database file's header. The DLL path setup affects only libraries
 * loaded after it runs. The methods share no state beyond the process environment.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using MELVILIA.Common;

namespace MELVILIA.Config
{
    public static class ZvitPathEnv
    {
        /// <summary>
        /// Signature for SetDllDirectoryW, called through a pointer looked up at run time; Unicode
        /// marshalling matches the W export, and its BOOL result comes back as int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int SetDllDirectoryProc(string lpPathName);

        public static void RemoveOldX32Dll()
        {
            // Snapshot of the lower-cased file names in the base folder, sorted so that
            // BinarySearch with the same default comparer can find them.
            string[] files = Array.ConvertAll(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory),
                x => Path.GetFileName(x).ToLower());

            Array.Sort(files);

            string[] rmFiles = new string[] {"CAGUI.dll", "CSPBase.dll", "CSPExtension.dll", "CSPLib2.dll", "CSPLib6.dll", "CheckDoc.dll", "Crypt_IIT.dll", "CryptoLib2.dll",
                "CryptoLib6.dll", "MELVILIA.Native.dll", "MELVILIA.Nativep.dll", "MELVILIA.VbScript.dll", "EUBestRPlus.dll", "EUGUI.dll", "EUTaxGUISettings.dll", "EUTaxService.dll",
                "Environ1.dll", "Environ2.dll", "GCrypt.dll", "GOSTCRYPTOGRAPHY.DLL", "GrdAPI32.DLL", "IEvolution2.dll", "KM.AladdinEToken.dll",
                "KM.CModGryada61.dll", "KM.EKeyCrystal1.dll", "KM.HSMGryada41S.dll", "KM.NCMGryada301.dll", "KM.SISAlmazS.dll", "KM.TechnotradeUAToken.dll",
                "KM.dll", "LDAPClient.dll", "LigaSrv.dll", "LigaCln.dll", "Txt.exe", "MSPTLS.DLL", "NovaDll.dll", "NovaProxy.dll", "PKIFormats.dll", "PrintCert.dll",
                "Qt3Support4.dll", "QtCLucene4.dll", "QtCore4.dll", "QtDeclarative4.dll", "QtDesigner4.dll", "QtDesignerComponents4.dll", "QtGui4.dll", "QtHelp4.dll",
                "QtMultimedia4.dll", "QtNetwork4.dll", "QtOpenGL4.dll", "QtScript4.dll", "QtScriptTools4.dll", "QtSql4.dll", "QtSvg4.dll", "QtWebKit4.dll", "QtXml4.dll",
                "QtXmlPatterns4.dll", "RICHED20.DLL", "RSCSRequestGen.dll", "SciLexer.dll", "USCCrypt.dll", "USCRequest.dll", "UniCrypt.ini", "UniCryptC.exe",
                "UniCryptD.dll", "UniCryptD.ini", "UniCryptE.exe", "UniCryptHD.dll", "UniCrypt_QLB.dll", "UniCrypt_UA1.dll", "UniCrypt_USC.dll", "VMProtectSDK32.dll",
                "VMProtectSDK64.dll", "ZCrypt.dll", "aedstu04.dll", "fbembed.dll", "ib_util.dll", "icudt30.dll", "icuin30.dll", "icuuc30.dll", "iecore.dll", "libeay32.dll",
                "libetpan.dll", "liblzma.dll", "libzpunicrypt.dll", "medoc.dll", "msvcm80.dll", "msvcp71.dll", "msvcp80.dll", "msvcr71.dll", "msvcr80.dll", "ocsprequest.dll",
                "prapihelper.dll", "primitives.dll", "ssleay32.dll", "tstrequest.dll", "tx151.dll", "tx151bmp.flt", "tx151css.dll", "tx151doc.dll", "tx151dox.dll",
                "tx151gif.flt", "tx151htm.dll", "tx151ic.dll", "tx151ic.ini", "tx151jpg.flt", "tx151pdf.dll", "tx151png.flt", "tx151rtf.dll", "tx151tif.flt",
                "tx151tls.dll", "tx151wmf.flt", "tx151wnd.dll", "tx151xml.dll", "tx18_bmp.flt", "tx18_css.dll", "tx18_doc.dll", "tx18_dox.dll", "tx18_gif.flt",
                "tx18_htm.dll", "tx18_ic.ini", "tx18_jpg.flt", "tx18_pdf.dll", "tx18_png.flt", "tx18_rtf.dll", "tx18_tif.flt", "tx18_xml.dll", "txic.dll",
                "txkernel.dll", "txpdf.dll", "txtools.dll", "zip.dll", "zlibwapid.dll", "zpgatefs.dll", "zpmail.dll", "tx18_bmp.flt", "tx18_css.dll", "tx18_doc.dll",
                "tx18_dox.dll", "tx18_gif.flt", "tx18_htm.dll", "tx18_ic.ini", "tx18_jpg.flt", "tx18_pdf.dll", "tx18_png.flt", "tx18_rtf.dll", "tx18_tif.flt",
                "tx18_xml.dll", "tx23_css.dll", "tx23_doc.dll", "tx23_dox.dll", "tx23_htm.dll", "tx23_pdf.dll", "tx23_rtf.dll", "tx23_xml.dll", "txic.dll",
                "txkernel.dll", "txpdf.dll"
            };

            // Each listed name is lower-cased to match the snapshot, and only names present are
            // deleted; a name listed twice is found again in the unchanged snapshot, and
            // File.Delete does not throw for a file that is already gone. Other delete failures,
            // such as a file in use, are ignored.
            foreach (string file in rmFiles)
            {
                string lower = file.ToLower();
                if (Array.BinarySearch(files, lower) >= 0)
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
                    try
                    {
                        File.Delete(path);
                    }
                    catch
                    { }
                }
            }
        }

        public static void SetDllLoadPath()
        {
            string binPath;

            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one; for a base of C:\app the
            // folder becomes C:\app\32 or C:\app\64.
            if (IntPtr.Size == 4)
                binPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"32");
            else
                binPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"64");

            // Prepending gives the folder first place in this process's Path, which child
            // processes inherit; user and machine settings are not changed.
            Environment.SetEnvironmentVariable("Path", binPath + ";" + Environment.GetEnvironmentVariable("Path"));

            // Эта команда должна запретить поиск библиотек, указанных без полного пути, по всей системе
            IntPtr procAddr = WinApi.GetProcAddress(WinApi.LoadLibrary("kernel32.dll"), "SetDllDirectoryW");

            // The export is looked up rather than imported, so the step is skipped where
            // SetDllDirectoryW does not exist; the call adds binPath to the DLL search order and
            // removes the current directory from it.
            if (procAddr != IntPtr.Zero)
            {
                SetDllDirectoryProc proc = Marshal.GetDelegateForFunctionPointer(procAddr, typeof(SetDllDirectoryProc)) as SetDllDirectoryProc;
                proc(binPath);
            }
        }

        public static void SetDllLoadPath2()
        {
            string binPath;

            // Same as SetDllLoadPath, except that the bitness folders are siblings of the base
            // folder, one level up.
            if (IntPtr.Size == 4)
                binPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\32");
            else
                binPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\64");

            Environment.SetEnvironmentVariable("Path", binPath + ";" + Environment.GetEnvironmentVariable("Path"));

            // Эта команда должна запретить поиск библиотек, указанных без полного пути, по всей системе
            IntPtr procAddr = WinApi.GetProcAddress(WinApi.LoadLibrary("kernel32.dll"), "SetDllDirectoryW");

            if (procAddr != IntPtr.Zero)
            {
                SetDllDirectoryProc proc = Marshal.GetDelegateForFunctionPointer(procAddr, typeof(SetDllDirectoryProc)) as SetDllDirectoryProc;
                proc(binPath);
            }
        }

        public static void SetUserInteractive()
        {
            // Acts only when the runtime reports no interactive user, as in a service; it writes
            // false into a private static Environment field of that name if this runtime has one,
            // and otherwise changes nothing.
            if (!Environment.UserInteractive)
            {
                FieldInfo nonInteractiveField = typeof(Environment).GetField("isUserNonInteractive",
                    BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetField);
                if (nonInteractiveField != null)
                {
                    nonInteractiveField.SetValue(null, false);
                }
            }
        }

        public static void CfgFBClient(bool isEmbedded, string dbFile, out string clientLib)
        {
            // The trailing backslash lets the folder be joined directly, giving for example
            // fb3\64\fbclient.dll under the assembly path.
            string bitDir = Environment.Is64BitProcess ? "64\\" : "32\\";

            string defClientLib = Path.Combine(GetAssemblyPath(), "fb3\\" + bitDir + "fbclient.dll");

            // Without an existing database file no version check is possible, so the default
            // library is used.
            if (!File.Exists(dbFile))
            {
                clientLib = defClientLib;
                return;
            }

            int verDB;
            GetDbVer(dbFile, out verDB);

            // Every path that returns gives the same default library; the header byte only decides
            // whether to throw. A value of 11 throws NotSupportedException, with the message
            // NotSupportVerDB unless embedded, while 12 or more passes.
            if (verDB < 12)
            {
                if (isEmbedded)
                    throw new NotSupportedException();
                else
                    throw new NotSupportedException("NotSupportVerDB");
            }

            clientLib = defClientLib;
        }

        private static string GetAssemblyPath()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string trimmedDir = dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Example: a base of C:\app\ConvertFB\ returns C:\app; any other base is returned
            // unchanged, trailing separator included.
            if (!Path.GetFileName(trimmedDir).Equals("ConvertFB", StringComparison.OrdinalIgnoreCase))
                return dir;

            return Directory.GetParent(trimmedDir)?.FullName;
        }

        private static void GetDbVer(string dbFile, out int dbVer)
        {
            // Sharing read, write and delete lets the header be read even while others have the
            // file open for writing or deleting.
            using (FileStream fs = new FileStream(dbFile, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                byte[] bver = new byte[2];
                fs.Seek(18, SeekOrigin.Begin);
                fs.Read(bver, 0, bver.Length);

                // On a little-endian machine the mask keeps only the byte at offset 18: bytes 0C
                // 80 give 0x800C & 0xFF = 12. If fewer bytes are read, the buffer stays zero and
                // the result is 0.
                dbVer = BitConverter.ToUInt16(bver, 0) & 0xFF;
            }
        }
    }
}
