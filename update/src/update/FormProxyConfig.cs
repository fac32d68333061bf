/*
 * Edits one user's proxy settings: no proxy, the system proxy, or a manual URL with login,
 * password and domain. Load reads the stored values for _UserId from UserProxyConfigStore and then
 * sets the radio buttons. rb_CheckedChanged enables the manual fields only in manual mode, and
 * SetOkEnabled enables OK only when the manual URL parses. On closing with OK,
 * ZvitWebProxy.CheckUserProxy tests the values. If the test passes they are stored; if it fails,
 * the close is cancelled. The login box can split a domain/user login into the domain box, and
 * both entry points check domains through IsDomainNameValid.
 */
namespace update
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using MELVILIA.Config;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Per-user proxy settings dialog. Settings are read in Load and written on closing only after
    /// OK and a passing CheckUserProxy.
    /// </summary>
    public class FormProxyConfig : Form
    {
        /// <summary>
        /// Key under which the settings are read in Load and written in FormClosing.
        /// </summary>
        long _UserId;
        private IContainer components = null;
        private Button btOK;
        private Button btCancel;
        private TextBox txtBoxProxyUrl;
        private Label label1;
        private Label label2;
        private TextBox txtBoxProxyUserName;
        private Label label3;
        private TextBox txtBoxProxyPswd;
        private Label label4;
        private TextBox tbDomain;
        private RadioButton rbNotUseProxy;
        private RadioButton rbUseSystemProxy;
        private RadioButton rbUseUserProxySettings;
        private CheckBox cbSplitLogin;

        // Конструктор
        FormProxyConfig( long userId )
        {
            _UserId = userId;
            InitializeComponent();
            // The Leave handlers are wired here, not in InitializeComponent.
            txtBoxProxyUserName.Leave += new EventHandler(txtBoxProxyUserName_Leave);
            tbDomain.Leave += new EventHandler(tbDomain_Leave);
        }

        private void tbDomain_Leave(object sender, EventArgs e)
        {
            // The result is ignored. On failure the helper has already shown the error and
            // returned focus to this box.
            IsDomainNameValid(tbDomain.Text, tbDomain);
        }

        private void txtBoxProxyUserName_Leave(object sender, EventArgs e)
        {
            string domain, userName;
            // The login is split only when the checkbox is set and the text parses into a
            // domain/user pair. Both boxes change only if the domain part is valid; otherwise
            // focus goes back to the login box.
            if (cbSplitLogin.Checked && ZvitWebProxy.GetDomainUserLoginPair(txtBoxProxyUserName.Text, out userName, out domain))
            {
                if (IsDomainNameValid(domain, txtBoxProxyUserName))
                {
                    txtBoxProxyUserName.Text = userName;
                    tbDomain.Text = domain;                    
                }
            }
        }

        // Показать модаально окно
        public static bool ShowFormProxyConfig( long userId )
        {
            DialogResult  res;
            // The constructor is private, so this method is the only way to open the dialog from
            // outside.
            using (FormProxyConfig fpc = new FormProxyConfig(userId))
            {
                // The dialog is disposed before its result is compared.
                res = fpc.ShowDialog();
            }
            // OK can only come back after FormClosing has stored the settings, because a failed
            // check cancels the close.
            return ( res == DialogResult.OK );
        }

        private static bool IsDomainNameValid(string dn,Control c)
        {
            // Dot-separated labels of letters, digits and inner hyphens. "corp.local" passes;
            // "-corp" and "corp." fail.
            Regex r = new Regex(@"^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-]*[A-Za-z0-9])$");
            // An empty name counts as valid. On failure the message is shown and logged, and focus
            // returns to the given control.
            if (!r.IsMatch(dn) && !String.IsNullOrEmpty(dn))
            {
                string msg = "Формат імені домена неправильний";
                MessageBox.Show(msg, "Увага", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.LogError(msg+" "+dn);
                c.Select();
                return false;
            }
            return true;
        }

        // Опция прокси
        int ProxyVar
        {
            get
            {
                // 0 = no proxy, 1 = system proxy, 2 = manual. When neither of the first two is
                // checked, the getter reports 2.
                if (rbNotUseProxy.Checked)
                    return (int)UseProxyVarEnum.e_not_use;
                if (rbUseSystemProxy.Checked)
                    return (int)UseProxyVarEnum.e_use_config;
                return (int)UseProxyVarEnum.e_use_cust;
            }
            set
            {
                // Values outside 0–2 leave the radio buttons unchanged.
                switch (value)
                {
                    case (int)UseProxyVarEnum.e_not_use:  rbNotUseProxy.Checked = true;  break;
                    case (int)UseProxyVarEnum.e_use_config:  rbUseSystemProxy.Checked = true;  break;
                    case (int)UseProxyVarEnum.e_use_cust:  rbUseUserProxySettings.Checked = true;  break;
                }
            }
        }

        // Событие Load
        private void FormProxyConfig_Load( object sender, EventArgs e )
        {
            int proxy;
            string url, userName, pwd,domain;
            bool slogin;
            // All seven values come back through out parameters, including the split-login flag.
            UserProxyConfigStore.GetConfig(_UserId, out proxy, out url, out userName, out pwd, out domain, out slogin);

            // Начальные значения на форме
            txtBoxProxyUrl.Text = url;
            txtBoxProxyUserName.Text = userName;
            txtBoxProxyPswd.Text = pwd;
            cbSplitLogin.Checked = slogin;
            tbDomain.Text = domain;
            // The text boxes are filled first, so the enable checks that this setter triggers see
            // the loaded URL.
            ProxyVar = proxy;
            // Called explicitly because ProxyVar may raise no CheckedChanged. For example, a
            // stored value outside 0–2 checks nothing.
            rb_CheckedChanged(null, null);
        }

        private void txtBoxProxyUrl_TextChanged(object sender, EventArgs e)
        {
            SetOkEnabled();
        }

        private void SetOkEnabled()
        {
            Uri url;
            // Проверка строки URL
            string s = txtBoxProxyUrl.Text.Trim();
            if (s != string.Empty && !s.StartsWith("http://"))
                s = "http://" + s;
            // OK is always enabled outside manual mode. In manual mode it needs a non-empty text
            // that forms an absolute URI.
            btOK.Enabled = ( ProxyVar != (int)UseProxyVarEnum.e_use_cust || ( txtBoxProxyUrl.TextLength >= 1 && Uri.TryCreate(s, UriKind.Absolute, out url) ) );
        }

        // Закрытие формы
        private void FormProxyConfig_FormClosing( object sender, FormClosingEventArgs e )
        {
            // Сохранить настройки прокси
            if ( DialogResult == DialogResult.OK && ZvitWebProxy.CheckUserProxy(ProxyVar, txtBoxProxyUrl.Text, txtBoxProxyUserName.Text, txtBoxProxyPswd.Text,tbDomain.Text))
                    UserProxyConfigStore.SetConfig( _UserId, ProxyVar, txtBoxProxyUrl.Text, txtBoxProxyUserName.Text, txtBoxProxyPswd.Text,tbDomain.Text, cbSplitLogin.Checked);
            else if ( DialogResult == DialogResult.OK )
            {
                // Nothing was saved: the dialog stays open for the settings to be corrected.
                MessageBox.Show("Не вдалося з'єднатися із зазначеними налаштуваннями проксі", "Увага", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }

        // Событие выбора переключателя
        private void rb_CheckedChanged( object sender, EventArgs e )
        {
            // Switching buttons raises this handler for both the unchecked and the checked button.
            // Each run sets the same state, so the double call is harmless.
            bool manual = ProxyVar == (int)UseProxyVarEnum.e_use_cust;
            // Everything except radio buttons and buttons, including labels and the split
            // checkbox, is enabled only in manual mode.
            foreach ( Control ctl in Controls )
                if ( ! ( ctl is RadioButton || ctl is Button ) )
                    ctl.Enabled = manual;
            SetOkEnabled();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btOK starts disabled until SetOkEnabled runs. The three radio buttons share the form as
        /// their container, so they act as one group.
        /// </summary>
        private void InitializeComponent()
        {
            this.btOK = new Button();
            this.btCancel = new Button();
            this.txtBoxProxyUrl = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.txtBoxProxyUserName = new TextBox();
            this.label3 = new Label();
            this.txtBoxProxyPswd = new TextBox();
            this.label4 = new Label();
            this.tbDomain = new TextBox();
            this.rbNotUseProxy = new RadioButton();
            this.rbUseSystemProxy = new RadioButton();
            this.rbUseUserProxySettings = new RadioButton();
            this.cbSplitLogin = new CheckBox();
            this.SuspendLayout();
            // btOK
            this.btOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btOK.DialogResult = DialogResult.OK;
            this.btOK.Enabled = false;
            this.btOK.Location = new Point(223, 224);
            this.btOK.Name = "btOK";
            this.btOK.Size = new Size(75, 23);
            this.btOK.TabIndex = 5;
            this.btOK.Text = "ОК";
            this.btOK.UseVisualStyleBackColor = true;
            // btCancel
            this.btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Location = new Point(318, 224);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(75, 23);
            this.btCancel.TabIndex = 6;
            this.btCancel.Text = "Скасувати";
            this.btCancel.UseVisualStyleBackColor = true;
            // txtBoxProxyUrl
            this.txtBoxProxyUrl.Location = new Point(103, 86);
            this.txtBoxProxyUrl.Name = "txtBoxProxyUrl";
            this.txtBoxProxyUrl.Size = new Size(290, 20);
            this.txtBoxProxyUrl.TabIndex = 0;
            this.txtBoxProxyUrl.TextChanged += new EventHandler(this.txtBoxProxyUrl_TextChanged);
            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new Point(15, 89);
            this.label1.Name = "label1";
            this.label1.Size = new Size(82, 13);
            this.label1.TabIndex = 35;
            this.label1.Text = "Адреса проксі:";
            // label2
            this.label2.AutoSize = true;
            this.label2.Location = new Point(13, 141);
            this.label2.Name = "label2";
            this.label2.Size = new Size(37, 13);
            this.label2.TabIndex = 37;
            this.label2.Text = "Логін:";
            // txtBoxProxyUserName
            this.txtBoxProxyUserName.Location = new Point(101, 138);
            this.txtBoxProxyUserName.Name = "txtBoxProxyUserName";
            this.txtBoxProxyUserName.Size = new Size(173, 20);
            this.txtBoxProxyUserName.TabIndex = 2;
            // label3
            this.label3.AutoSize = true;
            this.label3.Location = new Point(13, 167);
            this.label3.Name = "label3";
            this.label3.Size = new Size(48, 13);
            this.label3.TabIndex = 39;
            this.label3.Text = "Пароль:";
            // txtBoxProxyPswd
            this.txtBoxProxyPswd.Location = new Point(101, 164);
            this.txtBoxProxyPswd.Name = "txtBoxProxyPswd";
            this.txtBoxProxyPswd.PasswordChar = '*';
            this.txtBoxProxyPswd.Size = new Size(173, 20);
            this.txtBoxProxyPswd.TabIndex = 3;
            // label4
            this.label4.AutoSize = true;
            this.label4.Location = new Point(13, 193);
            this.label4.Name = "label4";
            this.label4.Size = new Size(45, 13);
            this.label4.TabIndex = 41;
            this.label4.Text = "Домен:";
            // tbDomain
            this.tbDomain.Location = new Point(101, 190);
            this.tbDomain.Name = "tbDomain";
            this.tbDomain.Size = new Size(173, 20);
            this.tbDomain.TabIndex = 4;
            // rbNotUseProxy
            this.rbNotUseProxy.AutoSize = true;
            this.rbNotUseProxy.Location = new Point(12, 12);
            this.rbNotUseProxy.Name = "rbNotUseProxy";
            this.rbNotUseProxy.Size = new Size(203, 17);
            this.rbNotUseProxy.TabIndex = 43;
            this.rbNotUseProxy.TabStop = true;
            this.rbNotUseProxy.Text = "Не використовувати проксі-сервер";
            this.rbNotUseProxy.UseVisualStyleBackColor = true;
            this.rbNotUseProxy.CheckedChanged += new EventHandler(this.rb_CheckedChanged);
            // rbUseSystemProxy
            this.rbUseSystemProxy.AutoSize = true;
            this.rbUseSystemProxy.Location = new Point(12, 35);
            this.rbUseSystemProxy.Name = "rbUseSystemProxy";
            this.rbUseSystemProxy.Size = new Size(316, 17);
            this.rbUseSystemProxy.TabIndex = 44;
            this.rbUseSystemProxy.TabStop = true;
            this.rbUseSystemProxy.Text = "Використовувати системні налаштування проксі-сервера";
            this.rbUseSystemProxy.UseVisualStyleBackColor = true;
            this.rbUseSystemProxy.CheckedChanged += new EventHandler(this.rb_CheckedChanged);
            // rbUseUserProxySettings
            this.rbUseUserProxySettings.AutoSize = true;
            this.rbUseUserProxySettings.Location = new Point(12, 58);
            this.rbUseUserProxySettings.Name = "rbUseUserProxySettings";
            this.rbUseUserProxySettings.Size = new Size(266, 17);
            this.rbUseUserProxySettings.TabIndex = 45;
            this.rbUseUserProxySettings.TabStop = true;
            this.rbUseUserProxySettings.Text = "Налаштувати параметри проксі-сервера вручну";
            this.rbUseUserProxySettings.UseVisualStyleBackColor = true;
            this.rbUseUserProxySettings.CheckedChanged += new EventHandler(this.rb_CheckedChanged);
            // cbSplitLogin
            this.cbSplitLogin.AutoSize = true;
            this.cbSplitLogin.Location = new Point(88, 112);
            this.cbSplitLogin.Name = "cbSplitLogin";
            this.cbSplitLogin.Size = new Size(190, 17);
            this.cbSplitLogin.TabIndex = 46;
            this.cbSplitLogin.Text = "Розділяти логін на (домен/логін)";
            this.cbSplitLogin.UseVisualStyleBackColor = true;
            // FormProxyConfig
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new Size(405, 259);
            this.Controls.Add(this.cbSplitLogin);
            this.Controls.Add(this.rbUseUserProxySettings);
            this.Controls.Add(this.rbUseSystemProxy);
            this.Controls.Add(this.rbNotUseProxy);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tbDomain);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtBoxProxyPswd);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtBoxProxyUserName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtBoxProxyUrl);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.btCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormProxyConfig";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Налаштування проксі";
            this.FormClosing += new FormClosingEventHandler(this.FormProxyConfig_FormClosing);
            this.Load += new EventHandler(this.FormProxyConfig_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
