/*
 * Shows a progress window while a background thread unpacks one or more update packages and
 * records their version history. When the form is shown, it starts a worker thread running ThProc
 * with _Params and enables a timer. The timer closes the form once the worker finishes, and
 * FormClosing refuses to close before then. ThProc checks each package's markers and reads its
 * length-prefixed header sections. It then unpacks the body files, writes an UPDATE.CONFIG.XML per
 * package and finally saves the collected history rows to XML. Progress and stage changes travel
 * from the worker to the UI through ZipEvArgs, which calls Invoke with the form's delegates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Threading;
using System.Resources;

namespace update
{
	/// <summary>
	/// Summary description for FormUnpack.
	/// </summary>
	public class FormUnpack : System.Windows.Forms.Form
	{

		/// <summary>
		/// Carries the package file name shown in label1 when a list of several packages is being
		/// processed.
		/// </summary>
		private class ChangeStageEventArgs : EventArgs
		{
			public ChangeStageEventArgs() { }

			public string UnpackFileName
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Moves worker-thread notifications onto the UI thread. It waits in 100 ms steps until the
		/// form handle exists, then calls Invoke synchronously. A call made on the UI thread itself
		/// does nothing, because InvokeRequired is false there.
		/// </summary>
		private class ZipEvArgs
		{
			private readonly FormUnpack _Form;

			public ZipEvArgs(FormUnpack form)
			{
				_Form = form;
			}

			public void OnProgressHandler(object sender, ProgressChangedEventArgs e)
			{
				if (_Form.InvokeRequired)
				{
					while (!_Form.IsHandleCreated)
						System.Threading.Thread.Sleep(100);
					_Form.Invoke(_Form._OnPrgs, sender, e);
				}
			}

			public void OnChangeUnpackingStage(object sender, FormUnpack.ChangeStageEventArgs args)
			{
				if (_Form.InvokeRequired)
				{
					while (!_Form.IsHandleCreated)
						System.Threading.Thread.Sleep(100);
					_Form.Invoke(_Form._OnChangeStage, sender, args);
				}
			}
		}

		/// <summary>
		/// State handed to the worker thread as its object argument. DstDir is overwritten for each
		/// package when a list is processed.
		/// </summary>
		private class RunParams
		{
			public FormUnpack PrgsForm;
			public string SrcFNameList;
			public string DstDir;
			public string AppDataDir;
			public ZipEvArgs ZEvArgs;
			public bool AutoInstall { get; set; }
			public string MessText;
			public bool UserSelect { get; set; }
		}

		#region Threads

		/// <summary>
		/// Filled by the constructors before FormUnpack_Shown passes it to the worker.
		/// </summary>
		private RunParams _Params = new RunParams();

		Thread _Worker;

		/// <summary>
		/// Bound to the form's handlers in the constructor and called only through
		/// ZipEvArgs.Invoke.
		/// </summary>
		ProgressChangedEventHandler _OnPrgs;
		EventHandler _OnChangeStage;

		/// <summary>
		/// Created fresh at the start of ThProc; it gets one row per package whose header and body
		/// were read without cancelling.
		/// </summary>
		private DataTable _dtUpdHistory;

		#endregion

		#region Constructors&Disposers
		/// <summary>
		/// Runs the two-argument constructor first, so the paths and delegates are already set
		/// before these flags.
		/// </summary>
		public FormUnpack(string packedFName, string toDir, bool autoInstall, string messText, bool userSelect)
			: this(packedFName, toDir)
		{
			_Params.AutoInstall = autoInstall;
			_Params.MessText = messText;
			_Params.UserSelect = userSelect;
		}

		/// <summary>
		/// packedFName may hold several package paths separated by '|'.
		/// </summary>
		public FormUnpack(string packedFName, string toDir)
		{
			_Params.SrcFNameList = packedFName;
			_Params.DstDir = toDir;
			_Params.AppDataDir = Utils.AppDataDir(toDir);
			_Params.PrgsForm = this;
			_Params.ZEvArgs = new ZipEvArgs(this);
			_OnPrgs += OnProgressHandler;
			_OnChangeStage += OnChangeUnpackingStage;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}
		#endregion
		#region Threads procedures
		/// <summary>
		/// Worker body; it must not touch controls directly and reports only through p.ZEvArgs.
		/// </summary>
		private void ThProc(object o)
		{
			CreateTDUpdHistory();

			RunParams p = o as RunParams;
			if (!Directory.Exists(p.DstDir))
			{
				Directory.CreateDirectory(p.DstDir);
			}

			string DstDirSrc = p.DstDir;
			string captionError = "Увага";
			string areErrors = Properties.Resources.ParceError;
			string invFormat = Properties.Resources.WrongFormat;
			Encoding win1251 = Encoding.GetEncoding("windows-1251");
			try
			{
				MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Обробка переліку файлів: " + p.SrcFNameList);
				// Empty entries are dropped, so "a.upd|" counts as one file. "a.upd|b.upd" gives
				// two, which makes isUpdList true and sends each package into its own numbered
				// subfolder.
				string[] fileNameList = p.SrcFNameList.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				bool isUpdList = fileNameList.Length > 1;

				int ii = 1;

				string CurrentFname = string.Empty;
				foreach (string SrcFName in fileNameList)
				{
					MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Обробка файлу: " + SrcFName);
					CurrentFname = SrcFName;

					if (isUpdList)
					{
						// ii starts at 1, so a two-file list unpacks into DstDir\1 and DstDir\2,
						// while shared files are also copied to DstDirSrc.
						p.DstDir = Path.Combine(DstDirSrc, ii.ToString());
						if (!Directory.Exists(p.DstDir))
						{
							Directory.CreateDirectory(p.DstDir);
						}
						ii++;
						// оновлення інформації про пакет в вікні прогресу
						ChangeStageEventArgs finfo = new ChangeStageEventArgs();
						finfo.UnpackFileName = SrcFName;
						p.ZEvArgs.OnChangeUnpackingStage(null, finfo);
					}

					byte[] tarBufferAll = File.ReadAllBytes(SrcFName);
					MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Початок перевірки цілісності");
					Byte[] tarBuffer;
					// Only the resulting tarBuffer is parsed from here on.
					Utils.RemovePathSigns(UpdGlobals.ZvitDir, tarBufferAll, out tarBuffer);
					MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Файл перевірено, розпаковка");
					using (MemoryStream sourceTar = new MemoryStream(tarBuffer))
					{
						MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Перевірка заголовку");
						byte[] sig = new byte["PATCH".Length];
						// A wrong or short marker shows an error and returns from ThProc at once,
						// skipping the remaining files and the history file.
						if (sourceTar.Read(sig, 0, sig.Length) != sig.Length || win1251.GetString(sig) != "PATCH")
						{
							MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Порушено структуру файлу, очікувався заголовок: PATCH");
							MessageBox.Show(invFormat, captionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}


						byte[] buf;
						string sBuf;

						Dictionary<string, object> dicH = new Dictionary<string, object>();
						Dictionary<string, object> dicB = new Dictionary<string, object>();

						bool needCancel = false;
						BinaryReader binReader = new BinaryReader(sourceTar);
						try
						{
							// Each block is an Int32 length followed by that many bytes; the first
							// block must spell PATCHHEAD.
							buf = new byte[ReadBlockLength(binReader)];
							binReader.Read(buf, 0, buf.Length);
							sBuf = win1251.GetString(buf, 0, buf.Length);

							if (sBuf != "PATCHHEAD")
							{
								MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Порушено структуру файлу, очікувався залоговок: PATCHHEAD");
								MessageBox.Show(invFormat, captionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
								return;
							}

							bool allIsRead = true;
							bool bodyIsDetected = false;

							// Scales unpacked byte counts onto 0..99000 of the bar's 100000
							// maximum. For example, a 990000-byte stream gives fract 0.1, so a
							// 50000-byte file adds 5000.
							double fract = 99000f / sourceTar.Length;
							int currPrgs = 0;

							p.ZEvArgs.OnProgressHandler(null, new ProgressChangedEventArgs(100, null));

							// Before PATCHBODY, each pass reads one section name and its value.
							// After it, each pass unpacks one file until UnPackFile returns false.
							while (allIsRead)
							{
								if (needCancel) break;

								if (bodyIsDetected)
								{
									try
									{
										MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Спроба розпаковки вихідного файла");
										string packedName;
										Int32 srcBufferlen;
										string UnpackedFilePath;

										// Reads the next packed entry from the current stream
										// position and writes it under p.DstDir.
										if (FilePacker.UnPackFile(sourceTar, p.DstDir, out packedName, out srcBufferlen, out UnpackedFilePath))
										{
											// Only the log entry uses the substituted name; the
											// file keeps packedName.
											string logName = string.Compare(packedName, "modify.txt", StringComparison.OrdinalIgnoreCase) == 0 ? "ZvitCalcLog.txt" : packedName;
											MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, String.Format("Розпаковано файл: {0}, розмір: {1}",
												logName, new FileInfo(UnpackedFilePath).Length));


											// In a multi-package run, modify.txt is merged into
											// DstDirSrc and the listed files are also copied
											// there, so the last package processed wins.
											if (isUpdList)
											{
												string name = Path.GetFileName(packedName);
												string pathDst = Path.Combine(DstDirSrc, name);

												if (string.Equals(name, "modify.txt", StringComparison.OrdinalIgnoreCase))
												{
													if (File.Exists(pathDst))
													{
														string[] listExst = File.ReadAllLines(pathDst);
														string[] listAdd = File.ReadAllLines(UnpackedFilePath);
														List<string> resList = new List<string>();
														// Existing lines come first and new lines after
														// them, with duplicates dropped. The two DELETE
														// lines are stripped here and appended once at the
														// end. For example, [A, DELETE exe, DELETE log] plus
														// [B, A] gives [A, B, DELETE exe, DELETE log].
														foreach (string param in listExst)
														{
															if (!param.Equals("DELETE::ModifyAPConfig.exe") &&
																!param.Equals("DELETE::ModifyAPConfig.log") &&
																!resList.Contains(param))
																resList.Add(param);
														}
														foreach (string param in listAdd)
														{
															if (!param.Equals("DELETE::ModifyAPConfig.exe") &&
																!param.Equals("DELETE::ModifyAPConfig.log") &&
																!resList.Contains(param))
																resList.Add(param);
														}
														resList.Add("DELETE::ModifyAPConfig.exe");
														resList.Add("DELETE::ModifyAPConfig.log");

														File.WriteAllLines(pathDst, resList.ToArray());
													}
													else
													{
														File.Copy(UnpackedFilePath, pathDst, true);
													}

													MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "    " + pathDst);
												}

												else if (string.Equals(packedName, "ICSharpCode.SharpZipLib.dll", StringComparison.OrdinalIgnoreCase) ||
																string.Equals(packedName, "SevenZip.dll", StringComparison.OrdinalIgnoreCase) ||
																string.Equals(packedName, "update.exe", StringComparison.OrdinalIgnoreCase) ||
																string.Equals(packedName, "updategui.dll", StringComparison.OrdinalIgnoreCase) ||
																string.Equals(packedName, "update.exe.config", StringComparison.OrdinalIgnoreCase) ||
																string.Equals(packedName, "Npgsql.dll", StringComparison.OrdinalIgnoreCase) ||
																string.Equals(packedName, "System.Text.Json.dll", StringComparison.OrdinalIgnoreCase) ||
																string.Equals(packedName, "ModifyAPConfig.exe", StringComparison.OrdinalIgnoreCase) ||
																string.Equals(packedName, "Devart.Data.dll", StringComparison.OrdinalIgnoreCase) ||
																string.Equals(packedName, "Devart.Data.Oracle.dll", StringComparison.OrdinalIgnoreCase)
													)
												{
													Directory.CreateDirectory(DstDirSrc);
													File.Copy(UnpackedFilePath, pathDst, true);
													MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "    " + pathDst);
												}
											}

											// Rounded up per file and capped at 100000 so the bar
											// value stays within its Maximum.
											currPrgs = currPrgs + (int)Math.Ceiling(fract * srcBufferlen);
											if (currPrgs > 100000) currPrgs = 100000;

											p.ZEvArgs.OnProgressHandler(null, new ProgressChangedEventArgs(currPrgs, null));
										}
										else
										{
											allIsRead = false;
										}
										// Runs after every unpacked file; continue then skips the
										// section-reading code, which applies only before the
										// body.
										GC.Collect();
										GC.WaitForPendingFinalizers();
										GC.Collect();
										continue;
									}
									catch (Exception err)
									{
										// A failing file sets needCancel, which ends the loop on
										// the next pass. No config is written for that package,
										// and the outer foreach stops.
										MessageBox.Show(areErrors + "\r\n" + err.Message, captionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
										needCancel = true;
										MELVILIA.Config.Logger.LogException(err);
										continue;
									}
								}

								buf = new byte[ReadBlockLength(binReader)];
								binReader.Read(buf, 0, buf.Length);
								sBuf = win1251.GetString(buf, 0, buf.Length);
								MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Зчитано розділ: " + sBuf);
								if (sBuf == "PATCHBODY") { bodyIsDetected = true; continue; }

																
								object memBuf = null;

								// Header sections go to dicH and any other names to dicB.
								// Dictionary.Add throws on a repeated section name, and the outer
								// catch handles that.
								if (sBuf == "SRCVERSION" || sBuf == "DSTVERSION" || sBuf == "FORMATTYPE" || sBuf == "CRTDATE" || sBuf == "COMMENT")
								{
									if (sBuf == "FORMATTYPE")
									{
										binReader.ReadInt32(); // type of block - string
										// FORMATTYPE holds an Int32 value instead of a
										// length-prefixed string.
										memBuf = binReader.ReadInt32();
									}
									else
									{
										buf = new byte[ReadBlockLength(binReader)];
										binReader.Read(buf, 0, buf.Length);
										if (sBuf == "CRTDATE" || sBuf == "COMMENT")
										{
											// CRTDATE and COMMENT values are stored packed and are
											// expanded with UnPackBuffer before being decoded.
											using (MemoryStream srcRem = new MemoryStream(buf))
											{
												using (MemoryStream dstRem = FilePacker.UnPackBuffer(srcRem))
												{
													buf = dstRem.ToArray();
												}
											}
										}
										memBuf = win1251.GetString(buf, 0, buf.Length);
										// Skips the single byte that follows each string value.
										binReader.ReadByte();
									}
									dicH.Add(sBuf, memBuf);
								}
								else
								{
									buf = new byte[ReadBlockLength(binReader)];
									binReader.Read(buf, 0, buf.Length);
									memBuf = win1251.GetString(buf, 0, buf.Length);
									binReader.ReadByte();

									dicB.Add(sBuf, memBuf);
								}
								// The comment text is kept out of the log.
								if (sBuf != "COMMENT")
								{
									MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, String.Format("Значення розділу: {0}", memBuf));
								}
							}
						}
						finally
						{
							if (binReader != null)
							{
								binReader.Dispose();
							}
						}
						if (!needCancel)
						{
							MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Запис файлів на диск");
							// In a list run this lands in the package's numbered subfolder. Each
							// section becomes an element named after it, header sections first.
							string cfgFName = Path.Combine(p.DstDir, "UPDATE.CONFIG.XML");
							using (XmlTextWriter writer = new XmlTextWriter(cfgFName, System.Text.Encoding.UTF8))
							{
								writer.Formatting = Formatting.Indented;
								writer.Indentation = 4;
								writer.WriteStartDocument();
								writer.WriteStartElement("config");

								foreach (string key in dicH.Keys)
								{
									writer.WriteElementString(key, dicH[key].ToString());
								}

								foreach (string key in dicB.Keys)
								{
									writer.WriteElementString(key, dicB[key].ToString());
								}

								writer.WriteEndElement();
								writer.WriteEndDocument();
							}
							MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Створено файл конфігурації: " + cfgFName);

							// Needs SRCVERSION, DSTVERSION and COMMENT in the header; a missing
							// one throws KeyNotFoundException into the outer catch.
							InsertRow_UPDHISTORY_DT(dicH["SRCVERSION"].ToString(), dicH["DSTVERSION"].ToString(), dicH["COMMENT"].ToString());

							p.ZEvArgs.OnProgressHandler(null, new ProgressChangedEventArgs(100000, null));
						}
						else
						{
							// Leaves the foreach, so later packages in the list are not processed.
							break;
						}
					}
				}
				// Runs once after the loop, including after a cancel, and writes every row
				// collected so far.
				InsertVer_UPDHISTORY_TMP();
				// Skipped when the user chose the file. Otherwise it looks two levels above the
				// last package and deletes subfolders whose names start with UPD, are 11
				// characters long and were created over a day ago. Any error is ignored.
				if (CurrentFname != string.Empty && !p.UserSelect)
				{
					try
					{
						var setupPath = Path.GetDirectoryName(Path.GetDirectoryName(CurrentFname));
						var dirInfo = new DirectoryInfo(setupPath);
						DirectoryInfo[] updDirs = dirInfo.GetDirectories();

						foreach (var updDir in updDirs)
						{
							if (updDir.Name.StartsWith("UPD") && updDir.Name.Length == 11)
							{
								if (updDir.CreationTime.AddDays(1) < DateTime.Now)
								{
									updDir.Delete(true);
								}
							}
						}
					}
					catch {}
				}
			}
			catch (Exception err)
			{
				// In auto-install mode no dialog is shown, and the planner log gets an entry only
				// when MessText is set.
				if (p.AutoInstall)
				{
					if (!string.IsNullOrEmpty(p.MessText))
					{
						Utils.AddLog("Error" + p.MessText, Path.Combine(p.AppDataDir, "LOG\\Planner.log"));
					}
				}
				else
				{
					MessageBox.Show(areErrors + "\r\n" + err.Message, captionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				MELVILIA.Config.Logger.LogException(err);
			}
		}

		/// <summary>
		/// Reads an Int32 length and rejects values that are negative or exceed the unread bytes.
		/// For example, a length of 10 with 6 bytes left throws InvalidDataException, which is
		/// caught by ThProc's handlers.
		/// </summary>
		internal static int ReadBlockLength(BinaryReader reader)
		{
			int len = reader.ReadInt32();
			Stream s = reader.BaseStream;
			if (len < 0 || len > s.Length - s.Position)
			{
				throw new InvalidDataException(Properties.Resources.WrongFormat);
			}
			return len;
		}

		/// <summary>
		/// The three columns match the arguments of InsertRow_UPDHISTORY_DT; COMM stores bytes, not
		/// text.
		/// </summary>
		private void CreateTDUpdHistory()
		{
			_dtUpdHistory = new DataTable("UPDHISTORY");
			DataColumn dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "STARTVER";
			_dtUpdHistory.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "ENDVER";
			_dtUpdHistory.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.Byte[]");
			dc.ColumnName = "COMM";
			_dtUpdHistory.Columns.Add(dc);
		}

		private void InsertRow_UPDHISTORY_DT(string STARTVER, string ENDVER, string COMMENT)
		{		
			DataRow dRow = _dtUpdHistory.NewRow();

			dRow["STARTVER"] = STARTVER;
			dRow["ENDVER"] = ENDVER;
			// The comment is encoded as code page 1251 bytes, the same encoding ThProc used to
			// decode it.
			dRow["COMM"] = Encoding.GetEncoding(1251).GetBytes(COMMENT);

			_dtUpdHistory.Rows.Add(dRow);
		}

		private void InsertVer_UPDHISTORY_TMP()
		{
			// Deleting and recreating the folder leaves only this run's history file in it.
			string PathTmpVer = Path.Combine(Utils.AppDataDir(UpdGlobals.ZvitDir), "TEMP\\TmpUpdHist");

			if (Directory.Exists(PathTmpVer))
			{
				Directory.Delete(PathTmpVer, true);
			}
			Directory.CreateDirectory(PathTmpVer);
	
			_dtUpdHistory.WriteXml(Path.Combine(PathTmpVer, "UpdHist.XML"), XmlWriteMode.WriteSchema);
			MELVILIA.Config.Logger.Write(MELVILIA.Config.LogLevel.INFO, "Створено файл історії: " + PathTmpVer);
		}

		#endregion 
		#region Timer
		/// <summary>
		/// Join(0) returns at once, so this polls the worker without blocking the UI. Disabling the
		/// timer first lets FormClosing accept the Close.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			if(_Worker.Join(0))
			{
				timer1.Enabled = false;
				Close();
			}
		}
		#endregion

		/// <summary>
		/// Closing is refused while the timer runs, which means until the worker ends; after that
		/// TermUnicrypt runs with errors ignored.
		/// </summary>
		private void FormUnpack_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			e.Cancel = timer1.Enabled;
			if (!e.Cancel)
			{
				try
				{
					Utils.TermUnicrypt(UpdGlobals.ZvitDir);
				}
				catch { }
			}
		}

		#region Event Handlers
		/// <summary>
		/// Receives values from 0 to 100000, matching progressBar1.Maximum.
		/// </summary>
		private void OnProgressHandler(object sender, ProgressChangedEventArgs e)
		{
			progressBar1.Value = e.ProgressPercentage;
		}

		private void OnChangeUnpackingStage(object sender, EventArgs args)
		{
			if (args is FormUnpack.ChangeStageEventArgs)
			{
				ChangeStageEventArgs e = args as ChangeStageEventArgs;
				label1.Text = String.Format(Properties.Resources.ChangeStageStr, e.UnpackFileName);
			}
		}
		#endregion Event Handlers

		#region Window designed code

		#region Windows form designer

		/// <summary>
		/// InitUnicrypt runs before the worker starts, and errors are ignored. Starting from Shown
		/// means the handle exists for Invoke, and the worker copies the application's culture.
		/// </summary>
		private void FormUnpack_Shown(object sender, EventArgs e)
		{
			try
			{
				Utils.InitUnicrypt(UpdGlobals.ZvitDir);
			}
			catch { }

			_Worker = new Thread(new ParameterizedThreadStart(ThProc));
			_Worker.CurrentCulture = Application.CurrentCulture;
			_Worker.CurrentUICulture = Application.CurrentCulture;
			_Worker.Start(_Params);

			timer1.Enabled = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (components != null)
                {
                    components.Dispose();
                }
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnPrev = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(748, 57);
			this.label1.TabIndex = 2;
			this.label1.Text = "Зачекайте, триває перевірка вмісту оновлення";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.panel1.Controls.Add(this.btnPrev);
			this.panel1.Controls.Add(this.btnNext);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 356);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(748, 42);
			this.panel1.TabIndex = 3;
			this.btnPrev.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnPrev.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnPrev.Location = new System.Drawing.Point(666, 8);
			this.btnPrev.Name = "btnPrev";
			this.btnPrev.Size = new System.Drawing.Size(75, 23);
			this.btnPrev.TabIndex = 1;
			this.btnPrev.Text = "Скасувати";
			this.btnPrev.UseVisualStyleBackColor = true;
			this.btnPrev.Visible = false;
			this.btnNext.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnNext.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnNext.Enabled = false;
			this.btnNext.Location = new System.Drawing.Point(578, 8);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 0;
			this.btnNext.Text = "Далі >>";
			this.btnNext.UseVisualStyleBackColor = true;
			this.btnNext.Visible = false;
			this.progressBar1.Location = new System.Drawing.Point(16, 153);
			this.progressBar1.MarqueeAnimationSpeed = 50;
			this.progressBar1.Maximum = 100000;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(720, 24);
			this.progressBar1.TabIndex = 4;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(748, 398);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "FormUnpack";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Перевірка вмісту пакета оновлення";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormUnpack_FormClosing);
			this.Shown += new System.EventHandler(this.FormUnpack_Shown);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

        private IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnPrev;
		private System.Windows.Forms.Button btnNext;
		/// <summary>
		/// Its Maximum is 100000, the scale used by ThProc's progress values.
		/// </summary>
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Timer timer1;

		#endregion Windows Form Designer generated code
		#endregion
	}
}
