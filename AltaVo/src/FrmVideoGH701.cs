/*
 * Shows a live preview from a video device chosen in a list and saves captured frames as JPEG
 * files in the temp folder, opening every one after the first in a preview window inside the main
 * MDI frame. Load fills the device list and stores the 拍照 button's handle. The 开始/停止 button opens
 * or ends the preview and hands GetNewImage to the capture object as its callback. The hardware
 * trigger works through window messages: a background thread watches for a top-level window titled
 * VMCap, closes it and sends a left-button press and release to the 拍照 button, so the picture goes
 * through that button's click handler. NeedSplash with timer1, and timer2 after the first image,
 * also ask for pictures.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DirectX.Capture;
using CaptureVideo;
using System.Threading;
namespace AltaVo
{
    public class FrmVideoGH701 : Form
    {
        /// <summary>
        /// Win32 message codes sent by CheckIsShot: close a window, and press and release the left
        /// mouse button.
        /// </summary>
        private const int WM_CLOSE = 0x0010;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;

        private PictureBox pictureBoxShow;
        private ComboBox comboBox1;
        
        
        
        
        
        private Button userBtnLogin2;
        
        
        
        
        public Button userBtnLogin1;
        private FRMainFrame fmain = null;
        private Thread listenShotThread = null;
        private string path = System.IO.Path.GetTempPath();
        private CaptureClass c = null;
        private int vId = 0;
        private string OpenDateTime = System.DateTime.Now.ToString("MMddHHmmss");
        /// <summary>
        /// Count of previewed pictures: 0 after the first image, raised before each later save, and
        /// part of both the file name and the preview title.
        /// </summary>
        public int imgnum = 0;
        private System.Random  r=new Random();
        /// <summary>
        /// Creation time as HHmmss, fixed for the form's life; it prefixes every saved file name,
        /// e.g. 143005.
        /// </summary>
        private string datet = System.DateTime.Now.ToString("HHmmss");
        /// <summary>
        /// True until the first image arrives and never set back, so only that image is saved as _f
        /// and arms timer2.
        /// </summary>
        private bool isFirst = true;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;

        /// <summary>
        /// Request flag served by timer1_Tick after the start-up delay: one picture per true value,
        /// then cleared.
        /// </summary>
        public bool NeedSplash = false;

        private TextBox textBox1;

        /// <summary>
        /// 要检测是否拍照的handle
        /// </summary>
        private static IntPtr btnHandle = IntPtr.Zero;
        /// <summary>
        /// 线程开关
        /// </summary>
        private static bool threadStop = true;

         /// <summary>
         /// Ticks of timer1 before NeedSplash counts; 80 ticks at the default 100 ms interval are
         /// about 8 seconds. It is not reset, so this only delays the first start.
         /// </summary>
         private int waittimes = 80;
         private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Leaves c null, so Load fails into its catch and shows the error instead of listing
        /// devices.
        /// </summary>
        public FrmVideoGH701()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设备按钮
        /// </summary>
        public FrmVideoGH701(FRMainFrame mainFrame)
        {
            InitializeComponent();
            this.fmain = mainFrame;
            try
            {
                // If this throws, c stays null and later calls in Load and the handlers end in
                // their catch blocks.
                this.c = new CaptureClass();

            }
            catch (Exception er)
            {
                MessageBox.Show("不能使用设备按钮"+er.Message);
            }

        }
        private void FrmVideo_Load(object sender, EventArgs e)
        {
            try
            {

                Filter[] f = this.c.GetDriversFilter();
                for (int i = 0; i < f.Length; i++)
                {
                    // Item text is the name, padding spaces, a bar and the moniker; GetFilter
                    // depends on this layout to find the filter again.
                    comboBox1.Items.Add(f[i].Name + "                                                              |" + f[i].MonikerString);
                }
               
                // btnHandle is static and set here, on the UI thread, before any start;
                // CheckIsShot sends its clicks to this handle, and reading Handle creates the
                // button's window if needed.
                btnHandle = userBtnLogin1.Handle;
                int selectIndex = 0;
                // A value that does not parse, or is not below the item count, leaves the
                // selection unchanged.
                if (Int32.TryParse(FRMainFrame.SelectIndex, out selectIndex))
                {
                    if (selectIndex < comboBox1.Items.Count)
                        comboBox1.SelectedIndex = selectIndex;
                }
                
            }
            catch (Exception eee)
            {
                MessageBox.Show(eee.Message);
            }
        }

         

        /// <summary>
        /// 检查是否 开始的方法
        /// </summary>
        void CheckIsShot()
        {
            // Polls with no pause until the static threadStop is set, which every instance of this
            // form shares; exceptions are swallowed so polling continues.
            while (!threadStop)
            {
                try
                {
                    // With a null class name, FindWindow matches a top-level window whose title is
                    // exactly VMCap.
                    IntPtr hwnd = GetWindowCapture.FindWindow(null, @"VMCap");//查找窗口
                    if (hwnd !=IntPtr.Zero)
                    {
                        //关闭
                        FRMainFrame.SendMessage(hwnd.ToInt32(), WM_CLOSE , 0, 0);
                        // SendMessage waits until the button's own UI thread handles each message,
                        // so the press and release reach the 拍照 button as a click there and
                        // userBtnLogin1_Click runs on the UI thread. If the VMCap window is still
                        // open on the next pass, it is found and clicked again.
                        FRMainFrame.SendMessage(btnHandle.ToInt32(), WM_LBUTTONDOWN, 0, 0);//左键单击
                        FRMainFrame.SendMessage(btnHandle.ToInt32(), WM_LBUTTONUP, 0, 0);
                    }
                    
                }
                catch (Exception ew)
                {
                }
            }
        }

        /// <summary>
        /// 开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void userBtnLogin2_Click(object sender, EventArgs e)
        {
            try
            {
                // The button text is the state: 开始 means stopped, 停止 means running.
                if (userBtnLogin2.Text == "开始")
                {
                    IniFile ini = new IniFile(FRMainFrame.iniPath);
                    // Saved before the null check, so with nothing chosen "-1" is stored, and the
                    // next Load then clears the selection.
                    ini.IniWriteValue(@"select", "index", comboBox1.SelectedIndex.ToString());
                    FRMainFrame.SelectIndex = comboBox1.SelectedIndex.ToString();
                
                    if (comboBox1.SelectedItem == null)
                    {
                        MessageBox.Show("先选择内窥镜！");
                        return;
                    }
                    // GetNewImage becomes the capture callback and is given a PictureBox on each
                    // call.
                    DirectX.Capture.Capture.FrameCapHandler callbackfunc = new DirectX.Capture.Capture.FrameCapHandler(GetNewImage);
                    // Null when no listed filter matches the selected item; it is passed on as is.
                    Filter f = GetFilter();
                    this.c.PriViewVideo(this.pictureBoxShow, f, callbackfunc);
                    userBtnLogin2.Text = "停止";
                    threadStop = false;
                    // A new thread on each start, as 停止 aborts the last one; being a background
                    // thread, it does not keep the process alive.
                    listenShotThread = new Thread(CheckIsShot);
                    listenShotThread.IsBackground = true;
                    listenShotThread.Start();
                    userBtnLogin1.Enabled = true;
                    timer1.Enabled = true;
                }
                else
                {
                    threadStop = true;
                    // threadStop is already set, so the loop would end on its own; Abort ends it
                    // at once.
                    listenShotThread.Abort();
                    this.c.StopPriViewVideo();
                    this.c.Stop();
                    // c is kept and reused on the next start.
                    this.c.CDispose();
                    timer1.Enabled = false;
                    userBtnLogin2.Text = "开始";
                    userBtnLogin1.Enabled = false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 获取设备
        /// </summary>
        /// <returns></returns>
        public Filter GetFilter()
        {
            Filter[] f = this.c.GetDriversFilter();
            Filter fil = null;
            // Splits on the bar into the padded name and the moniker; names match after trimming,
            // e.g. "USB Cam      " matches "USB Cam", and monikers match ignoring case. Throws
            // when no item is selected.
            string[] s = comboBox1.SelectedItem.ToString().Split('|');
            foreach (Filter f1 in f)
            {
                if (f1.Name.Trim().Equals(s[0].Trim()) && s[1].ToLower().Trim()==f1.MonikerString.ToLower())
                {
                    fil = f1;
                    break;
                }
            }
            // Null when no current filter has both the same name and moniker.
            return fil;
        }

        /// <summary>
        /// 捕获图形
        /// </summary>
        public  void GetNewImage(PictureBox pic)
          {
              try
              {
                  if (pic == null) 
                      return;
                  if (pic.Image == null) return;                 
                  // r lies between 80 and 899999; with datet 143005, r 4521 and imgnum 3 the file
                  // is 14300545213.jpg.
                  System.Random rd = new Random();
                  long r = rd.Next(80, 900000);//为了防止重复。
                  // The first image gets an _f name, resets imgnum to 0, opens no preview and
                  // starts timer2.
                  if (isFirst)
                  {
                      pic.Image.Save(path + "\\" + datet + r.ToString() + imgnum.ToString() + "_f.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                      timer2.Enabled = true; 
                      isFirst = false;
                      imgnum = 0;
                      return;
                  }
                  imgnum++;
                  r = rd.Next(80, 900000);//为了防止重复。
                  pic.Image.Save(path + "\\" + datet + r.ToString() + imgnum.ToString() + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                  
                  // Image.FromFile keeps the file open while the Image lives; the preview becomes
                  // an MDI child and the children are then tiled side by side.
                  Image imgbmp = Image.FromFile(path + "\\" + datet + r.ToString() + imgnum.ToString() + ".jpg");
                  FrView form = new FrView(imgbmp);
                  form.Text = "图片预览【" + imgnum.ToString() + "】";
                  form.MdiParent = fmain;
                  form.Show();
                  fmain.LayoutMdi(MdiLayout.TileVertical);
             
              }
              catch (Exception eee)
              {
                  // On failure the number is given back and the error reported.
                  imgnum--;
                  MessageBox.Show("拍照错误：" + eee.Message);
              }




          }


       /// <summary>
       /// 拍照按钮
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        public void userBtnLogin1_Click(object sender, EventArgs e)
        {

            try
            {
                // This is also the path taken by the clicks that CheckIsShot sends through window
                // messages.
                this.c.GetImage();
                  
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message); 
            }
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Counts waittimes down to 0 first; after that each tick serves at most one NeedSplash
            // request.
            if (waittimes > 0)
            {
                waittimes--;
            }
            else
            {
                if (NeedSplash)
                {
                    // Cleared before capturing, so a failed capture is not retried on the next
                    // tick.
                    NeedSplash = false;
                    try
                    {
                        this.c.GetImage();

                    }
                    catch (Exception eee)
                    {
                        MessageBox.Show("拍照错误："+eee.Message);


                    }
                }
            }
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmVideo_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The listener is not aborted here; it leaves its loop at the next check. Errors are
            // swallowed and e.Cancel is never set, so the form always closes.
            try
            {
              
                // The listener thread ends with the form, or it would go on taking the
                // device's presses.
                threadStop = true;
                timer1.Enabled = false;
                this.c.StopPriViewVideo();
                this.c.Stop();
                this.c.CDispose();
                userBtnLogin2.Text = "开始";
                userBtnLogin1.Enabled = false;
             
            }
            catch (Exception ex)
            {
             
            }
        }

        /// <summary>
        /// 开始拍一张照 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer2_Tick(object sender, EventArgs e)
        {
            // Disabled first so each arming by GetNewImage gives a single tick.
            timer2.Enabled = false;
            try
            {
                this.c.GetImage();
            
              

            }
            catch (Exception ex)
            { 
                MessageBox.Show(ex.Message);


            }
        }


        #region Dispose
        /// <summary>
        /// 释放
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The designer container owns both timers; the capture object is released in
            // FormClosing and on stop, not here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region 窗体中的控件
        /// <summary>
        /// 窗体设计器
        /// </summary>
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
            // FrmVideoGH701
            // 
            this.ClientSize = new System.Drawing.Size(510, 427);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.userBtnLogin2);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.userBtnLogin1);
            this.Controls.Add(this.pictureBoxShow);
            this.Name = "FrmVideoEM2800";
            this.Text = "内窥镜拍照EM2800";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmVideo_FormClosing);
            this.Load += new System.EventHandler(this.FrmVideo_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxShow)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


    }
}
