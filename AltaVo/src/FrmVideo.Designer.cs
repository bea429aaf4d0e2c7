namespace AltaVo
{
    partial class FrmVideo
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

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pictureBoxShow = new System.Windows.Forms.PictureBox();
            this.userBtnLogin1 = new System.Windows.Forms.Button();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.userBtnLogin2 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxShow)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxShow
            // 
            this.pictureBoxShow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxShow.Location = new System.Drawing.Point(6, 3);
            this.pictureBoxShow.Name = "pictureBoxShow";
            this.pictureBoxShow.Size = new System.Drawing.Size(498, 375);
            this.pictureBoxShow.TabIndex = 0;
            this.pictureBoxShow.TabStop = false;
            // 
            // userBtnLogin1
            // 
            this.userBtnLogin1.BackColor = System.Drawing.Color.Transparent;
            this.userBtnLogin1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.userBtnLogin1.Enabled = false;
            this.userBtnLogin1.Font = new System.Drawing.Font("微软雅黑", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.userBtnLogin1.Location = new System.Drawing.Point(394, 382);
            this.userBtnLogin1.Name = "userBtnLogin1";
            this.userBtnLogin1.Size = new System.Drawing.Size(110, 38);
            this.userBtnLogin1.TabIndex = 1;
            this.userBtnLogin1.Text = "拍照";
            this.userBtnLogin1.UseVisualStyleBackColor = false;
            this.userBtnLogin1.Click += new System.EventHandler(this.userBtnLogin1_Click);
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(6, 384);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(264, 20);
            this.comboBox1.TabIndex = 3;
            // 
            // userBtnLogin2
            // 
            this.userBtnLogin2.BackColor = System.Drawing.Color.Transparent;
            this.userBtnLogin2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.userBtnLogin2.Font = new System.Drawing.Font("微软雅黑", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.userBtnLogin2.Location = new System.Drawing.Point(280, 382);
            this.userBtnLogin2.Name = "userBtnLogin2";
            this.userBtnLogin2.Size = new System.Drawing.Size(110, 38);
            this.userBtnLogin2.TabIndex = 4;
            this.userBtnLogin2.Text = "开始";
            this.userBtnLogin2.UseVisualStyleBackColor = false;
            this.userBtnLogin2.Click += new System.EventHandler(this.userBtnLogin2_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 300;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(510, 3);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(479, 339);
            this.textBox1.TabIndex = 5;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(867, 355);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // comboBox2
            // 
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Location = new System.Drawing.Point(82, 410);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(188, 20);
            this.comboBox2.TabIndex = 7;
            this.comboBox2.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 414);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 8;
            this.label1.Text = "选择驱动";
            this.label1.Visible = false;
            // 
            // FrmVideo
            // 
            this.ClientSize = new System.Drawing.Size(509, 436);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.userBtnLogin2);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.userBtnLogin1);
            this.Controls.Add(this.pictureBoxShow);
            this.Name = "FrmVideo";
            this.Text = "内窥镜拍照";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmVideo_FormClosing);
            this.Load += new System.EventHandler(this.FrmVideo_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxShow)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxShow;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Button userBtnLogin2;
        public System.Windows.Forms.Button userBtnLogin1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.Label label1;
    }
}
