/*
 * A small dialog that runs one service or directory operation on a worker thread while showing a
 * wait message, then hands a return code to its creator. FormMain_Load sets the label and starts
 * ThreadProc, which dispatches on _OperId; each operation records its outcome in _RetCode and
 * _Error. Done is then marshalled back to the UI thread with Invoke. Close requests are refused
 * until Done sets _AllowClose, so the window cannot be dismissed mid-operation; on Error it stays
 * open showing the message, and otherwise it closes itself.
 */
using System;
using System.Windows.Forms;
using MELVILIA.Common;
using System.Threading;
using System.ServiceProcess;
using System.Management;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Diagnostics;

namespace scontrol
{
    internal class FormMain : Form
    {
        /// <summary>
        /// Stays false until Done runs, and FormMain_FormClosing cancels every close request before
        /// that point.
        /// </summary>
        private bool _AllowClose;

        // Код повернення.
        private int _RetCode;

        // Причина невдачі.
        private string _Error;

        /// <summary>
        /// Chooses which operation ThreadProc runs and which wait message FormMain_Load shows; it
        /// is set once, in the constructor.
        /// </summary>
        private OperId _OperId;

        // Ім'я служби.
        private string _SvcName;

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label label1;

        /// <summary>
        /// operId and svcName come from Program.ParseArgs; for SetEveryoneAccess, svcName holds a
        /// directory path rather than a service name. The delegate is the only way the result
        /// leaves the form.
        /// </summary>
        public FormMain(OperId operId, string svcName, SetRetcodeDelegate setRetcodeDelegate)
        {
            _OperId = operId;
            _SvcName = svcName;
            _SetRetcodeDelegate = setRetcodeDelegate;

            InitializeComponent();
        }

        /// <summary>
        /// Runs on the thread started by FormMain_Load. The operations catch their own exceptions,
        /// so the catch here only covers anything that escapes them; either way Done runs
        /// afterwards.
        /// </summary>
        private void ThreadProc()
        {
            try
            {
                switch (_OperId)
                {
                    case OperId.Start: StartSvc(false); break;
                    case OperId.StartAc: StartSvc(true); break;
                    case OperId.Stop: StopSvc(); break;
                    case OperId.SetEveryoneAccess: SetEveryoneAccess(); break;
                }
            }
            catch (Exception exp)
            {
                _RetCode = RetCode.Error;
                _Error = exp.Message;
            }

            // Invoke runs Done on the UI thread and blocks this thread until Done returns, so
            // label and Close calls happen on the thread that owns the form.
            this.Invoke((EventHandler)Done);
        }

        /// <summary>
        /// Services are matched by name ignoring case and surrounding spaces, so " spooler "
        /// matches "Spooler". If nothing matches, _RetCode stays NotFound and _Error stays null, so
        /// Done closes the form without showing a message.
        /// </summary>
        private void StartSvc(bool resetAccount)
        {
            var sl = ServiceController.GetServices();

            _RetCode = RetCode.NotFound;

            foreach (var sc in sl)
            {
                if (string.Equals(sc.ServiceName.Trim().ToUpper(), _SvcName.Trim().ToUpper()))
                {
                    try
                    {
                                // startac runs the service under LocalSystem.
                                if (resetAccount && !SvcConfig.SetServiceAccountName(sc.ServiceName, "LocalSystem"))
                                {
                                    throw new InvalidOperationException("Не вдалося встановити обліковий запис LocalSystem для служби " + _SvcName);
                                }

                                // A service that is already running skips Start, and the wait loop
                                // below then exits on its first check.
                                if (sc.Status != ServiceControllerStatus.Running)
                                {
                                    sc.Start();
                                }

                                // A service that stops during its start, or does not start in a minute, fails.
                                int sleepCount = 0;
                                while (sc.Status != ServiceControllerStatus.Running)
                                {
                                    Thread.Sleep(1000);

                                    sc.Refresh();

                                    // Each Sleep comes before its check, so the 60th failed poll,
                                    // about 60 seconds after Start, ends the wait; a Stopped
                                    // status ends it earlier.
                                    if (sc.Status == ServiceControllerStatus.Stopped || ++sleepCount == 60)
                                        throw new InvalidOperationException("Служба " + _SvcName + " не запустилася");
                                }

                                _RetCode = RetCode.Ok;
                        sc.Dispose();

                        Thread.Sleep(1000);
                    }
                    catch (Exception exp)
                    {
                        _RetCode = RetCode.Error;
                        _Error = exp.Message;
                }

                    // Only the first matching service is acted on.
                    break;
                }


                sc.Dispose();
            }
        }

        /// <summary>
        /// Uses the same name matching and NotFound default as StartSvc. The stop counts as
        /// finished when the service's host process exits or, failing that, when its status reaches
        /// Stopped.
        /// </summary>
        private void StopSvc()
        {
            var sl = ServiceController.GetServices();

            _RetCode = RetCode.NotFound;

            foreach (var sc in sl)
            {
                if (string.Equals(sc.ServiceName.Trim().ToUpper(), _SvcName.Trim().ToUpper()))
                {
                    try
                    {
                        if (sc.Status != ServiceControllerStatus.Stopped)
                        sc.Stop();

                        // Дочекуємося завершення процесу.
                        try
                        {
                            // The WMI path is built from the service name, and ProcessId is read
                            // as a uint from it. WaitForStatus throws after 60 seconds, while
                            // WaitForExit waits for the host process with no time limit.
                            ManagementObject opsMgmt = new ManagementObject("Win32_service.Name='" + sc.ServiceName + "'");

                            // A shared host process keeps running after its service stops: the status decides.
                            if ((sc.ServiceType & ServiceType.Win32ShareProcess) != 0)
                                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                            else
                                Process.GetProcessById((int)((uint)opsMgmt.GetPropertyValue("ProcessId"))).WaitForExit();
                        }
                        catch (Exception exp)
                        {
                            // Any failure while waiting is judged by a fresh status: a service
                            // that is already Stopped counts as success, whatever the exception
                            // was.
                            sc.Refresh(); 
                            
                            if (sc.Status != ServiceControllerStatus.Stopped)
                            {
                                // Only a Win32Exception earns a further wait of up to 60
                                // one-second polls; any other exception, such as the WaitForStatus
                                // timeout, is rethrown at once to the outer catch.
                                if (exp is System.ComponentModel.Win32Exception)
                                {
                                    int sleepCount = 0;
                                    while (sleepCount < 60 && sc.Status != ServiceControllerStatus.Stopped)
                                    {
                                        Thread.Sleep(1000);
                                        sc.Refresh();

                                        sleepCount++;
                                    }

                                    // sleepCount reaches 60 only when every poll ran out; the
                                    // original exception is then rethrown and recorded as Error.
                                    if (sleepCount == 60)
                                    {
                                        throw;
                                    }
                                }
                                else
                                {
                        throw;
                                }
                            }
                        }

                        _RetCode = RetCode.Ok;
                        sc.Dispose();
                    }
                    catch (Exception exp)
                    {
                        _RetCode = RetCode.Error;
                        _Error = exp.Message;
                    }

                    break;
                }
            sc.Dispose();
            }
        }

        /// <summary>
        /// Here _SvcName is a directory path. The method grants the Everyone SID full control
        /// through two rules built in memory, then writes the ACL once at the end, so if either
        /// rule is not applied nothing is written to disk.
        /// </summary>
        private void SetEveryoneAccess()
        {
            _RetCode = RetCode.Ok;

            try
            {
                SecurityIdentifier identifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                System.Security.AccessControl.FileSystemAccessRule accessRule1 = new System.Security.AccessControl.FileSystemAccessRule(
                    identifier,
                    System.Security.AccessControl.FileSystemRights.FullControl,
                    System.Security.AccessControl.InheritanceFlags.None,
                    System.Security.AccessControl.PropagationFlags.NoPropagateInherit,
                    System.Security.AccessControl.AccessControlType.Allow);

                System.IO.DirectoryInfo dInfo = new System.IO.DirectoryInfo(_SvcName);
                System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);

                bool modified;
                // Set replaces every existing allow rule for Everyone with this one.
                // InheritanceFlags.None makes the rule cover the directory itself only.
                dSecurity.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Set, accessRule1, out modified);

                if (!modified)
                {
                    throw new System.InvalidOperationException("Failed to give full-control permission to all users for path " + _SvcName);
                }

                // This rule is inherit-only with container and object inheritance, so it reaches
                // subfolders and files but not the directory; together with the first rule,
                // Everyone gets full control of the whole tree.
                System.Security.AccessControl.FileSystemAccessRule accessRule2 = new System.Security.AccessControl.FileSystemAccessRule(
                    identifier,
                    System.Security.AccessControl.FileSystemRights.FullControl,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                    System.Security.AccessControl.PropagationFlags.InheritOnly,
                    System.Security.AccessControl.AccessControlType.Allow);

                bool modified2;
                // Add merges this rule with the allow rule that Set just placed for Everyone,
                // rather than replacing it.
                dSecurity.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, accessRule2, out modified2);

                if (!modified2)
                {
                    throw new System.InvalidOperationException("Failed to give full-control permission inheritance to all users for " + _SvcName);
                }

                // Writes back only the Access section that was read earlier; the owner and audit
                // sections are not touched.
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception exp)
            {
                _RetCode = RetCode.Error;
                _Error = exp.Message;
            }
        }

        #region Treads to parent.

        /// <summary>
        /// Program passes a lambda that stores the code in its local variable.
        /// </summary>
        public delegate void SetRetcodeDelegate(int rc);

        private SetRetcodeDelegate _SetRetcodeDelegate;

        #endregion // Treads to parent.

        #region Формується з гуя.

        /// <summary>
        /// Runs on the UI thread through Invoke. _AllowClose must be set before Close, because
        /// Close raises FormClosing, which would otherwise cancel. The code is reported before
        /// Close, so Program's value is set by the time Application.Run returns.
        /// </summary>
        private void Done(object sender, EventArgs args)
        {
            _AllowClose = true;
            
            _SetRetcodeDelegate(_RetCode);

            if (!string.IsNullOrEmpty(_Error))
            {
                label1.Text = "Помилка: " + _Error;
            }

            // Ok and NotFound close the window automatically, while Error keeps the message
            // visible until the user closes it.
            if (_RetCode != RetCode.Error)
            {
                Close();
            }
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = !_AllowClose;
        }

        /// <summary>
        /// Application.DoEvents lets the wait message paint before the worker thread starts.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            // Сформуємо текст повідомлення.
            switch (_OperId)
            {
                case OperId.Start:
                case OperId.StartAc:
                    label1.Text = "Зачекайте, запускається служба " + _SvcName + "...";
                    break;

                case OperId.Stop:
                    label1.Text = "Зачекайте, зупиняється служба " + _SvcName + "...";
                    break;

                case OperId.SetEveryoneAccess:
                    label1.Text = "Зачекайте, налаштування каталогу " + _SvcName + "...";
                    break;
            }

            Application.DoEvents();

            // A foreground thread; it finishes after its Invoke of Done returns.
            new Thread(ThreadProc).Start();
        }

        #endregion // Формується з гуя.

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one label filling the padded client area of a fixed dialog without minimize or
        /// maximize buttons, and wires the Load and FormClosing handlers that drive the operation.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(494, 74);
            this.label1.TabIndex = 0;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(510, 90);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormMain";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Керування службою";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.ResumeLayout(false);
        }
    }
}
