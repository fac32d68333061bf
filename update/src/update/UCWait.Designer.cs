namespace update
{
    partial class UCWait
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlProgress = new System.Windows.Forms.Panel();
            this.ultraGroupBox1 = new System.Windows.Forms.GroupBox();
            this.lblProgress = new System.Windows.Forms.Label();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.pnlWait = new System.Windows.Forms.Panel();
            this.ultraGroupBox2 = new System.Windows.Forms.GroupBox();
            this.lblWait = new System.Windows.Forms.Label();
            this.pnlProgress.SuspendLayout();
            this.ultraGroupBox1.SuspendLayout();
            this.pnlWait.SuspendLayout();
            this.ultraGroupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlProgress
            // 
            this.pnlProgress.Controls.Add(this.ultraGroupBox1);
            this.pnlProgress.Location = new System.Drawing.Point(42, 148);
            this.pnlProgress.Margin = new System.Windows.Forms.Padding(0);
            this.pnlProgress.Name = "pnlProgress";
            this.pnlProgress.Size = new System.Drawing.Size(370, 80);
            this.pnlProgress.TabIndex = 0;
            // 
            // ultraGroupBox1
            // 
            this.ultraGroupBox1.Controls.Add(this.pbProgress);
            this.ultraGroupBox1.Controls.Add(this.lblProgress);
            this.ultraGroupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ultraGroupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ultraGroupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 1F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ultraGroupBox1.Location = new System.Drawing.Point(0, 0);
            this.ultraGroupBox1.Margin = new System.Windows.Forms.Padding(0);
            this.ultraGroupBox1.Name = "ultraGroupBox1";
            this.ultraGroupBox1.Padding = new System.Windows.Forms.Padding(0);
            this.ultraGroupBox1.Size = new System.Drawing.Size(370, 80);
            this.ultraGroupBox1.TabIndex = 0;
            this.ultraGroupBox1.TabStop = false;
            // 
            // lblProgress
            // 
            this.lblProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblProgress.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblProgress.Location = new System.Drawing.Point(10, 8);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(349, 33);
            this.lblProgress.TabIndex = 0;
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pbProgress
            // 
            this.pbProgress.Location = new System.Drawing.Point(8, 46);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(354, 23);
            this.pbProgress.TabIndex = 1;
            // 
            // pnlWait
            // 
            this.pnlWait.Controls.Add(this.ultraGroupBox2);
            this.pnlWait.Location = new System.Drawing.Point(42, 62);
            this.pnlWait.Margin = new System.Windows.Forms.Padding(0);
            this.pnlWait.Name = "pnlWait";
            this.pnlWait.Size = new System.Drawing.Size(370, 63);
            this.pnlWait.TabIndex = 1;
            // 
            // ultraGroupBox2
            // 
            this.ultraGroupBox2.Controls.Add(this.lblWait);
            this.ultraGroupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ultraGroupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ultraGroupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 1F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ultraGroupBox2.Location = new System.Drawing.Point(0, 0);
            this.ultraGroupBox2.Margin = new System.Windows.Forms.Padding(0);
            this.ultraGroupBox2.Name = "ultraGroupBox2";
            this.ultraGroupBox2.Padding = new System.Windows.Forms.Padding(0);
            this.ultraGroupBox2.Size = new System.Drawing.Size(370, 63);
            this.ultraGroupBox2.TabIndex = 0;
            this.ultraGroupBox2.TabStop = false;
            // 
            // lblWait
            // 
            this.lblWait.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblWait.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblWait.Location = new System.Drawing.Point(10, 14);
            this.lblWait.Name = "lblWait";
            this.lblWait.Size = new System.Drawing.Size(349, 35);
            this.lblWait.TabIndex = 0;
            this.lblWait.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // UCWait
            // 
            this.Controls.Add(this.pnlWait);
            this.Controls.Add(this.pnlProgress);
            this.Name = "UCWait";
            this.Size = new System.Drawing.Size(459, 256);
            this.pnlProgress.ResumeLayout(false);
            this.ultraGroupBox1.ResumeLayout(false);
            this.pnlWait.ResumeLayout(false);
            this.ultraGroupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel pnlProgress;
        private System.Windows.Forms.GroupBox ultraGroupBox1;
        private System.Windows.Forms.ProgressBar pbProgress;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.Panel pnlWait;
        private System.Windows.Forms.GroupBox ultraGroupBox2;
        private System.Windows.Forms.Label lblWait;
    }
}
