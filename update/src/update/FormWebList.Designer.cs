namespace update {
    public partial class FormWebList {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormWebList));
            this.bSPatches = new System.Windows.Forms.BindingSource(this.components);
            this.lDstVerName = new System.Windows.Forms.Label();
            this.btNext = new System.Windows.Forms.Button();
            this.btConfigureProxy = new System.Windows.Forms.Button();
            this.btSaveRtf = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.cbVerScr = new System.Windows.Forms.TextBox();
            this.cbVerDst = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.bSOrgLic = new System.Windows.Forms.BindingSource(this.components);
            this.pnlSelect = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.tBoxComment = new update.RTFScrolledBottom();
            this.panel4 = new System.Windows.Forms.Panel();
            this.pnlLastPatch = new System.Windows.Forms.Panel();
            this.pnlDownload = new System.Windows.Forms.Panel();
            this.pnlDownloadStatus = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.panel6 = new System.Windows.Forms.Panel();
            this.lblDownloadResult = new System.Windows.Forms.Label();
            this.pnlLabels = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel5 = new System.Windows.Forms.Panel();
            this.btBack = new System.Windows.Forms.Button();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsPrint = new System.Windows.Forms.ToolStripButton();
            this.tsSave = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.bSPatches)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bSOrgLic)).BeginInit();
            this.pnlSelect.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.pnlDownload.SuspendLayout();
            this.pnlDownloadStatus.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel6.SuspendLayout();
            this.pnlLabels.SuspendLayout();
            this.panel5.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // bSPatches
            // 
            this.bSPatches.DataSourceChanged += new System.EventHandler(this.bSPatches_DataSourceChanged);
            this.bSPatches.PositionChanged += new System.EventHandler(this.bSPatches_PositionChanged);
            // 
            // lDstVerName
            // 
            this.lDstVerName.Dock = System.Windows.Forms.DockStyle.Top;
            this.lDstVerName.Location = new System.Drawing.Point(0, 32);
            this.lDstVerName.Name = "lDstVerName";
            this.lDstVerName.Size = new System.Drawing.Size(778, 20);
            this.lDstVerName.TabIndex = 34;
            this.lDstVerName.Text = "Коментар до оновлення:";
            this.lDstVerName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btNext
            // 
            this.btNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btNext.Enabled = false;
            this.btNext.Location = new System.Drawing.Point(712, 8);
            this.btNext.Name = "btNext";
            this.btNext.Size = new System.Drawing.Size(75, 23);
            this.btNext.TabIndex = 36;
            this.btNext.Text = "Далі";
            this.btNext.UseVisualStyleBackColor = true;
            this.btNext.Click += new System.EventHandler(this.btNext_Click);
            // 
            // btConfigureProxy
            // 
            this.btConfigureProxy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btConfigureProxy.Location = new System.Drawing.Point(432, 8);
            this.btConfigureProxy.Name = "btConfigureProxy";
            this.btConfigureProxy.Size = new System.Drawing.Size(138, 23);
            this.btConfigureProxy.TabIndex = 38;
            this.btConfigureProxy.Text = "Налаштування проксі";
            this.btConfigureProxy.UseVisualStyleBackColor = true;
            this.btConfigureProxy.Visible = false;
            this.btConfigureProxy.Click += new System.EventHandler(this.btConfigureProxy_Click);
            // 
            // btSaveRtf
            // 
            this.btSaveRtf.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btSaveRtf.Location = new System.Drawing.Point(200, 8);
            this.btSaveRtf.Name = "btSaveRtf";
            this.btSaveRtf.Size = new System.Drawing.Size(106, 23);
            this.btSaveRtf.TabIndex = 39;
            this.btSaveRtf.Text = "Експорт в word";
            this.btSaveRtf.UseVisualStyleBackColor = true;
            this.btSaveRtf.Visible = false;
            // 
            // label6
            // 
            this.label6.Dock = System.Windows.Forms.DockStyle.Top;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label6.ForeColor = System.Drawing.Color.Black;
            this.label6.Location = new System.Drawing.Point(8, 40);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(778, 34);
            this.label6.TabIndex = 46;
            this.label6.Text = "Рекомендуємо оновлювати програму одразу до останньої версії.";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cbVerScr
            // 
            this.cbVerScr.BackColor = System.Drawing.SystemColors.Window;
            this.cbVerScr.Location = new System.Drawing.Point(104, 8);
            this.cbVerScr.Name = "cbVerScr";
            this.cbVerScr.ReadOnly = true;
            this.cbVerScr.Size = new System.Drawing.Size(128, 20);
            this.cbVerScr.TabIndex = 42;
            // 
            // cbVerDst
            // 
            this.cbVerDst.BackColor = System.Drawing.Color.LightGray;
            this.cbVerDst.Location = new System.Drawing.Point(456, 9);
            this.cbVerDst.Name = "cbVerDst";
            this.cbVerDst.ReadOnly = true;
            this.cbVerDst.Size = new System.Drawing.Size(88, 20);
            this.cbVerDst.TabIndex = 43;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(87, 13);
            this.label3.TabIndex = 41;
            this.label3.Text = "Поточна версія:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(509, 10);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(141, 13);
            this.label4.TabIndex = 44;
            this.label4.Text = "Кінцева версія оновлення:";
            // 
            // label5
            // 
            this.label5.Dock = System.Windows.Forms.DockStyle.Top;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label5.Location = new System.Drawing.Point(8, 0);
            this.label5.Name = "label5";
            this.label5.Padding = new System.Windows.Forms.Padding(0, 16, 0, 0);
            this.label5.Size = new System.Drawing.Size(778, 40);
            this.label5.TabIndex = 32;
            this.label5.Text = "Оберіть версію оновлення, яку необхідно встановити";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlSelect
            // 
            this.pnlSelect.Controls.Add(this.panel3);
            this.pnlSelect.Controls.Add(this.label6);
            this.pnlSelect.Controls.Add(this.label5);
            this.pnlSelect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSelect.Location = new System.Drawing.Point(0, 0);
            this.pnlSelect.Name = "pnlSelect";
            this.pnlSelect.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.pnlSelect.Size = new System.Drawing.Size(794, 382);
            this.pnlSelect.TabIndex = 1;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.tBoxComment);
            this.panel3.Controls.Add(this.lDstVerName);
            this.panel3.Controls.Add(this.panel4);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(8, 74);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(778, 308);
            this.panel3.TabIndex = 48;
            // 
            // tBoxComment
            // 
            this.tBoxComment.BackColor = System.Drawing.Color.White;
            this.tBoxComment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tBoxComment.Location = new System.Drawing.Point(0, 52);
            this.tBoxComment.Name = "tBoxComment";
            this.tBoxComment.ReadOnly = true;
            this.tBoxComment.Size = new System.Drawing.Size(778, 256);
            this.tBoxComment.TabIndex = 35;
            this.tBoxComment.Text = "";
            this.tBoxComment.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.tBoxComment_LinkClicked);
            this.tBoxComment.VScroll += new System.EventHandler(this.tBoxComment_VScroll);
            this.tBoxComment.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tBoxComment_MouseClick);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.pnlLastPatch);
            this.panel4.Controls.Add(this.cbVerScr);
            this.panel4.Controls.Add(this.label4);
            this.panel4.Controls.Add(this.label3);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(778, 32);
            this.panel4.TabIndex = 0;
            // 
            // pnlLastPatch
            // 
            this.pnlLastPatch.Location = new System.Drawing.Point(656, 8);
            this.pnlLastPatch.Name = "pnlLastPatch";
            this.pnlLastPatch.Size = new System.Drawing.Size(120, 21);
            this.pnlLastPatch.TabIndex = 46;
            // 
            // pnlDownload
            // 
            this.pnlDownload.Controls.Add(this.pnlDownloadStatus);
            this.pnlDownload.Controls.Add(this.panel6);
            this.pnlDownload.Controls.Add(this.pnlLabels);
            this.pnlDownload.Location = new System.Drawing.Point(32, 64);
            this.pnlDownload.Name = "pnlDownload";
            this.pnlDownload.Size = new System.Drawing.Size(733, 312);
            this.pnlDownload.TabIndex = 36;
            // 
            // pnlDownloadStatus
            // 
            this.pnlDownloadStatus.AutoScroll = true;
            this.pnlDownloadStatus.Controls.Add(this.panel1);
            this.pnlDownloadStatus.Controls.Add(this.cbVerDst);
            this.pnlDownloadStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDownloadStatus.Location = new System.Drawing.Point(0, 110);
            this.pnlDownloadStatus.Name = "pnlDownloadStatus";
            this.pnlDownloadStatus.Size = new System.Drawing.Size(733, 86);
            this.pnlDownloadStatus.TabIndex = 35;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(733, 86);
            this.panel1.TabIndex = 44;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.Color.LightGray;
            this.textBox1.Location = new System.Drawing.Point(456, 9);
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(88, 20);
            this.textBox1.TabIndex = 43;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.lblDownloadResult);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel6.Location = new System.Drawing.Point(0, 196);
            this.panel6.Name = "panel6";
            this.panel6.Padding = new System.Windows.Forms.Padding(8);
            this.panel6.Size = new System.Drawing.Size(733, 116);
            this.panel6.TabIndex = 34;
            // 
            // lblDownloadResult
            // 
            this.lblDownloadResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblDownloadResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblDownloadResult.Location = new System.Drawing.Point(8, 8);
            this.lblDownloadResult.Name = "lblDownloadResult";
            this.lblDownloadResult.Size = new System.Drawing.Size(717, 100);
            this.lblDownloadResult.TabIndex = 0;
            this.lblDownloadResult.Text = "Зачекайте, будь ласка. Триває завантаження файлів оновлень.";
            this.lblDownloadResult.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlLabels
            // 
            this.pnlLabels.AutoScroll = true;
            this.pnlLabels.Controls.Add(this.label1);
            this.pnlLabels.Controls.Add(this.label7);
            this.pnlLabels.Controls.Add(this.label2);
            this.pnlLabels.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLabels.Location = new System.Drawing.Point(0, 0);
            this.pnlLabels.Name = "pnlLabels";
            this.pnlLabels.Size = new System.Drawing.Size(733, 110);
            this.pnlLabels.TabIndex = 46;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(0, 68);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(4, 4, 0, 0);
            this.label1.Size = new System.Drawing.Size(733, 38);
            this.label1.TabIndex = 33;
            this.label1.Text = "Список файлів оновлень:\r\n                           Версія       " +
    "                                      Розмір                      " +
    "                            Стан\r\n";
            // 
            // label7
            // 
            this.label7.Dock = System.Windows.Forms.DockStyle.Top;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label7.Location = new System.Drawing.Point(0, 30);
            this.label7.Name = "label7";
            this.label7.Padding = new System.Windows.Forms.Padding(4, 4, 0, 0);
            this.label7.Size = new System.Drawing.Size(733, 38);
            this.label7.TabIndex = 45;
            this.label7.Text = resources.GetString("label7.Text");
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Padding = new System.Windows.Forms.Padding(4, 4, 0, 0);
            this.label2.Size = new System.Drawing.Size(733, 30);
            this.label2.TabIndex = 44;
            this.label2.Text = "Стан завантаження оновлення";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.btBack);
            this.panel5.Controls.Add(this.btSaveRtf);
            this.panel5.Controls.Add(this.btNext);
            this.panel5.Controls.Add(this.btConfigureProxy);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel5.Location = new System.Drawing.Point(0, 382);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(794, 40);
            this.panel5.TabIndex = 2;
            // 
            // btBack
            // 
            this.btBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btBack.Enabled = false;
            this.btBack.Location = new System.Drawing.Point(624, 8);
            this.btBack.Name = "btBack";
            this.btBack.Size = new System.Drawing.Size(75, 23);
            this.btBack.TabIndex = 40;
            this.btBack.Text = "Назад";
            this.btBack.UseVisualStyleBackColor = true;
            this.btBack.Click += new System.EventHandler(this.btBack_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Enabled = false;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsPrint,
            this.tsSave});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(8, 0, 1, 0);
            this.toolStrip1.Size = new System.Drawing.Size(794, 31);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.Visible = false;
            // 
            // tsPrint
            // 
            this.tsPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsPrint.Image = global::update.Properties.Resources.update_print;
            this.tsPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsPrint.Name = "tsPrint";
            this.tsPrint.Size = new System.Drawing.Size(23, 28);
            this.tsPrint.Text = "Друк";
            this.tsPrint.Click += new System.EventHandler(this.tsPrint_Click);
            // 
            // tsSave
            // 
            this.tsSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsSave.Image = global::update.Properties.Resources.update_save;
            this.tsSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsSave.Name = "tsSave";
            this.tsSave.Size = new System.Drawing.Size(23, 28);
            this.tsSave.Text = "Зберегти";
            this.tsSave.Click += new System.EventHandler(this.tsSave_Click);
            // 
            // FormWebList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(794, 422);
            this.Controls.Add(this.pnlDownload);
            this.Controls.Add(this.pnlSelect);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.toolStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormWebList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Оновлення програмного забезпечення";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormWebList_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormWebList_FormClosed);
            this.Shown += new System.EventHandler(this.FormWebList_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.bSPatches)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bSOrgLic)).EndInit();
            this.pnlSelect.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.pnlDownload.ResumeLayout(false);
            this.pnlDownloadStatus.ResumeLayout(false);
            this.pnlDownloadStatus.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.pnlLabels.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.BindingSource bSPatches;
        private RTFScrolledBottom tBoxComment;
        private System.Windows.Forms.Label lDstVerName;
        private System.Windows.Forms.Button btNext;
        private System.Windows.Forms.Button btConfigureProxy;
        private System.Windows.Forms.Button btSaveRtf;
        private System.Windows.Forms.BindingSource bSOrgLic;
        private System.Windows.Forms.TextBox cbVerScr;
        private System.Windows.Forms.TextBox cbVerDst;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel pnlSelect;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsPrint;
        private System.Windows.Forms.ToolStripButton tsSave;
        private System.Windows.Forms.Panel pnlDownload;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Label lblDownloadResult;
        private System.Windows.Forms.Panel pnlDownloadStatus;
        private System.Windows.Forms.Button btBack;
        private System.Windows.Forms.Panel pnlLastPatch;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Panel pnlLabels;

    }
}
