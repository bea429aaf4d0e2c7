/*
 * Shows a live preview from a video device chosen in a list and saves captured frames as JPEG
 * files in the temp folder, opening every one after the first in a preview window inside the main
 * MDI frame. The constructor makes the capture object and Load fills the device list. The 开始/停止
 * button opens or ends the preview and hands GetNewImage to the capture object as its callback.
 * While the preview runs, three things ask for a picture: the 拍照 button, a background thread
 * polling a native hardware-button check, and timer1 once NeedSplash is set. The first image the
 * callback receives is saved without a preview and arms timer2, which asks for one more picture
 * 300 ms later.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DirectX.Capture;
using CaptureVideo;
using System.Threading;
using System.Runtime.InteropServices;
namespace AltaVo
{
    public class FrmVideoEM2800 : Form
    {
        private PictureBox pictureBoxShow;
        private ComboBox comboBox1;
        
        
        
        
        
        private Button userBtnLogin2;
        
        
        
        
        public Button userBtnLogin1;
        private FRMainFrame fmain = null;
        private Thread listenShotThread = null;
        /// <summary>
        /// Temp folder for every saved image; GetNewImage builds each name by appending a backslash
        /// and the file name to it.
        /// </summary>
        private string path = System.IO.Path.GetTempPath();
        private CaptureClass c = null;
        private int vId = 0;
        private string OpenDateTime = System.DateTime.Now.ToString("MMddHHmmss");
        /// <summary>
        /// Count of previewed pictures: set to 0 by the first image, raised before each later save,
        /// and used in both the file name and the preview window title.
        /// </summary>
        public int imgnum = 0;
        private System.Random  r=new Random();
        /// <summary>
        /// Time the form was created, as HHmmss (e.g. 143005); it stays fixed for the form's life
        /// and prefixes every saved file name.
        /// </summary>
        private string datet = System.DateTime.Now.ToString("HHmmss");
        /// <summary>
        /// True until GetNewImage receives its first image and never set back, so only that one
        /// image takes the _f path.
        /// </summary>
        private bool isFirst = true;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        /// <summary>
        /// Native check for the device's hardware button; CheckIsShot treats a return of 1 as a
        /// press.
        /// </summary>
        [DllImport("QSWDM.dll", CharSet = CharSet.Auto)]
        private static extern uint IsBtnPressed(Int32 param1, Int32 param2);

        /// <summary>
        /// Request flag read by timer1_Tick: once the start-up delay has passed, a true value takes
        /// one picture and is cleared.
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
         /// Ticks timer1 must count before NeedSplash is served; at the Timer's default 100 ms
         /// interval, 80 ticks are about 8 seconds. It is not reset on stop, so the delay only
         /// applies after the first start.
         /// </summary>
         private int waittimes = 80;
         private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Leaves c null, so Load's device listing fails into its catch and reports the error in a
        /// message box.
        /// </summary>
        public FrmVideoEM2800()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设备按钮
        /// </summary>
        public FrmVideoEM2800(FRMainFrame mainFrame)
        {
            InitializeComponent();
            this.fmain = mainFrame;
            try
            {
                // If this throws, c stays null and the later calls in Load and the click handlers
                // end in their catch blocks.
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
                    // Each item is the filter name, a run of spaces and a bar, then the moniker
                    // string; GetFilter splits on the bar to find the filter again.
                    comboBox1.Items.Add(f[i].Name + "                                                              |" + f[i].MonikerString);
                }
               
                int selectIndex = 0;
                // Restores the index kept in FRMainFrame.SelectIndex; text that is not a number,
                // or a number not below the item count, leaves the selection unchanged.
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
            // Polls with no pause between calls until the static threadStop is set, so one flag is
            // shared by every instance of this form; each exception is swallowed so the loop keeps
            // going.
            while (!threadStop)
            {
                try
                {
                    // The capture is requested from the listener thread here, not from the UI
                    // thread.
                    if (1 == IsBtnPressed(123, 2))//拍照图标
                    {
                        this.c.GetImage();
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
                // The button text doubles as its state: 开始 means stopped, 停止 means running.
                if (userBtnLogin2.Text == "开始")
                {
                    btnHandle = userBtnLogin1.Handle;
                    IniFile ini = new IniFile(FRMainFrame.iniPath);
                    // The index is stored before the null check, so with nothing chosen "-1" is
                    // saved, which on the next Load clears the selection.
                    ini.IniWriteValue(@"select", "index", comboBox1.SelectedIndex.ToString());
                    FRMainFrame.SelectIndex = comboBox1.SelectedIndex.ToString();
                
                    if (comboBox1.SelectedItem == null)
                    {
                        MessageBox.Show("先选择内窥镜！");
                        return;
                    }

                    // GetNewImage becomes the capture callback and receives a PictureBox each time
                    // it is called.
                    DirectX.Capture.Capture.FrameCapHandler callbackfunc = new DirectX.Capture.Capture.FrameCapHandler(GetNewImage);
                    // GetFilter returns null when no listed filter matches, and that null is
                    // passed on to PriViewVideo.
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
                    // threadStop is set first so the loop would end at its next check anyway;
                    // Abort then stops it at once.
                    listenShotThread.Abort();
                    this.c.StopPriViewVideo();
                    this.c.Stop();
                    // The same c is kept and reused by the next start; no new CaptureClass is
                    // made.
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
            // s[0] is the padded name and s[1] the moniker. Names are compared after trimming both
            // sides, e.g. "USB Cam      " matches a filter named "USB Cam", and monikers ignore
            // case. This throws when no item is selected.
            string[] s = comboBox1.SelectedItem.ToString().Split('|');
            foreach (Filter f1 in f)
            {
                if (f1.Name.Trim().Equals(s[0].Trim()) && s[1].ToLower().Trim()==f1.MonikerString.ToLower())
                {
                    fil = f1;
                    break;
                }
            }
            // Null when no filter in the current list has both the same name and moniker.
            return fil;
        }

        /// <summary>
        /// 捕获图形
        /// </summary>
          public void GetNewImage(PictureBox pic)
          {
              try
              {
                  if (pic == null) 
                      return;
                  if (pic.Image == null) return;                 
                  // r is between 80 and 899999 and sits in the name between datet and imgnum, e.g.
                  // datet 143005, r 4521 and imgnum 3 give 14300545213.jpg.
                  System.Random rd = new Random();
                  long r = rd.Next(80, 900000);//为了防止重复。
                  // The first image is saved with an _f suffix and imgnum 0 and gets no preview
                  // window; it starts timer2 instead.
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
                  
                  // The file just written is read back with Image.FromFile, which keeps it open
                  // while the Image is alive, shown in an FrView child of the main frame, and then
                  // all child windows are tiled side by side.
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
                // The 拍照 button is enabled only between start and stop.
                this.c.GetImage();
                  
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message); 
            }
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Counts waittimes down first; only after it reaches 0 are NeedSplash requests served,
            // at most one per tick.
            if (waittimes > 0)
            {
                waittimes--;
            }
            else
            {
                if (NeedSplash)
                {
                    // The flag is cleared before the capture, so a failing capture is not retried
                    // on the next tick.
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
            // Unlike 停止, the listener thread is not aborted here; it leaves its loop at the next
            // check. Teardown errors are swallowed and e.Cancel is never set, so the form always
            // closes.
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
            // Turned off first so that each time GetNewImage arms timer2, it fires only once.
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
        /// Disposes the designer container, which owns both timers; the capture object is released
        /// in FormClosing and on stop.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region 设计器
        /// <summary>
        /// timer1 keeps the default interval, timer2 runs at 300 ms, and the 拍照 button starts
        /// disabled until the preview is started.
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
            // FrmVideoEM2800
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
