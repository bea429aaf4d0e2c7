/*
 * Shows live endoscope video in a picture box, saves snapshots as JPEG files in the temp folder,
 * and opens each saved picture as a preview window inside the main MDI frame. The constructor
 * creates the capture object and a USB monitor, and registers this form as the monitor's event
 * sink. The start button's caption drives a three-way state machine (start, select driver, stop):
 * start begins the preview with GetNewImage as the frame handler and connects a monitor to the USB
 * device whose key matches the video filter's moniker. Pictures are requested by the picture
 * button, by timer1 when NeedSplash is set, and once by timer2. Closing stops capture, disconnects
 * the monitor and unregisters the sink.
 */
using CaptureVideo;
using DirectX.Capture;
using Interop.hhdusbmcLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace AltaVo
{
    public partial class FrmVideo : Form, _IUsbMonitorEvents
    {
        #region 成员

        /// <summary>
        /// USB monitor, created in the constructor; it supplies the device list and the monitor
        /// objects that are connected on start.
        /// </summary>
        private UsbMonitor mc = null;
        /// <summary>
        /// Becomes true only when the constructor finished creating both objects and the license
        /// step, which is also the only case in which Advise ran; every USB step and the Unadvise
        /// on close are gated on it.
        /// </summary>
        bool CanUseUsb = false;
        /// <summary>
        /// Main frame that hosts the preview windows as MDI children and receives the saved
        /// selection index.
        /// </summary>
        private FRMainFrame fmain = null;
        /// <summary>
        /// Folder for saved snapshots; GetNewImage appends a backslash and the file name to it.
        /// </summary>
        private string path = System.IO.Path.GetTempPath();
        CaptureClass c = null;
        /// <summary>
        /// Connection point and Advise cookie from the constructor; FormClosing passes the cookie
        /// back to Unadvise.
        /// </summary>
        IConnectionPoint CurrentcPoint;
        int cookie;
        #endregion

        public FrmVideo()
        {
            InitializeComponent();
        }
        public FrmVideo(FRMainFrame mainFrame)
        {
            InitializeComponent();
            fmain = mainFrame;


            try
            {
                c = new CaptureClass();
                mc = new UsbMonitorClass();
                // If a file with this fixed name exists beside the executable, it is passed to
                // InstallLicense and then deleted, so the install happens once per copy of the
                // file.
                string licenseFile = System.IO.Path.Combine(Application.StartupPath, "BRIVAVEX.dll");
                if (System.IO.File.Exists(licenseFile))
                {
                    mc.InstallLicense(licenseFile);
                    System.IO.File.Delete(licenseFile);
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show("不能使用设备按钮" + ee.Message);
                return;
            }
            CanUseUsb = true;
           

            IConnectionPointContainer icpc = (IConnectionPointContainer)mc;
            Guid ig = typeof(_IUsbMonitorEvents).GUID;
            icpc.FindConnectionPoint(ref ig, out CurrentcPoint);
            // Registers this form as the sink for _IUsbMonitorEvents. This is reached only when
            // the capture and monitor objects were created and the license step did not throw,
            // and ends when the form closes.
            CurrentcPoint.Advise(this, out cookie);
        }
        /// <summary>
        /// Empty callback of _IUsbMonitorEvents; changes reported through it cause no action here.
        /// </summary>
        public void OnChange()
        {
        }
        


        private void FrmVideo_Load(object sender, EventArgs e)
        {
            try
            {



                #region 获取驱动

                Filter[] f = c.GetDriversFilter();
                for (int i = 0; i < f.Length; i++)
                {
                    // Each item is the filter name, a run of spaces, a pipe and the moniker
                    // string; GetFilter splits on that pipe and trims both halves to find the
                    // filter again.
                    comboBox1.Items.Add(f[i].Name + "                                                              |" + f[i].MonikerString);
                }
                int show = 0;
                // Restores the last saved camera choice only when the stored text parses and is
                // within range, so a stale index from a shorter device list is ignored.
                if (Int32.TryParse(FRMainFrame.SelectIndex, out show))
                {
                    if (show < comboBox1.Items.Count)
                        comboBox1.SelectedIndex = show;
                }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Holds the connected monitor and its listener, so the stop branch and FormClosing can
        /// disconnect the monitor later.
        /// </summary>
        private struct Monitoring
        {
            public Interop.hhdusbmcLib.Monitoring monitor;
            public Listener listener;
        }

        private delegate void RefreshDevicesInMainThreadDelegate();

        Monitoring CurrentM;

        /// <summary>
        /// Snapshot counter used in file names and preview titles; the first frame resets it to 0,
        /// and each later saved frame increments it before saving.
        /// </summary>
        public int imgnum = 0;
        private int vId = 0;
        Random r = new Random();
        /// <summary>
        /// Timestamp taken when the form is created; it prefixes every snapshot file name.
        /// </summary>
        string datet = DateTime.Now.ToString("HHmmss");
        string OpenDateTime = DateTime.Now.ToString("MMddHHmmss");
        /// <summary>
        /// Only the first frame in the form's lifetime takes the special path in GetNewImage;
        /// nothing resets this flag.
        /// </summary>
        bool isFirst = true;
        /// <summary>
        /// Public flag set outside this class; timer1 takes one picture per setting and clears it.
        /// </summary>
        public bool NeedSplash = false;
        /// <summary>
        /// The button caption selects the branch: "开始" starts preview and looks up the USB device,
        /// "选择驱动" connects the device chosen by hand in comboBox2, and any other caption (that is,
        /// "停止") stops everything.
        /// </summary>
        private void userBtnLogin2_Click(object sender, EventArgs e)
        {
            try
            {
               

          

                    if (userBtnLogin2.Text == "选择驱动")
                    {

                        IniFile ini1 = new IniFile(FRMainFrame.iniPath);
                        // The index is stored before the null check, so -1 can be saved when no
                        // camera is selected; FrmVideo_Load ignores that value because the range
                        // check fails.
                        ini1.IniWriteValue("select", "index", comboBox1.SelectedIndex.ToString());
                        FRMainFrame.SelectIndex = comboBox1.SelectedIndex.ToString();
                        if (this.comboBox1.SelectedItem == null)
                        {
                            MessageBox.Show("先选择内窥镜！");
                            return;
                        }
                        if (this.comboBox2.SelectedItem == null)
                        {
                            MessageBox.Show("先选择驱动！");
                            return;
                        }
                        DirectX.Capture.Capture.FrameCapHandler VedioSampleCB = new DirectX.Capture.Capture.FrameCapHandler(this.GetNewImage);
                        Filter f = GetFilter();
                        c.PriViewVideo(this.pictureBoxShow, f, VedioSampleCB);
                        this.userBtnLogin2.Text = "停止";

                        Interop.hhdusbmcLib.Monitoring mmonitor = mc.CreateMonitor();
                        // ds and comboBox2 are filled in the same loop of the start branch, so the
                        // combo box index selects the matching device.
                        Device device = ds[comboBox2.SelectedIndex];
                        Listener listener = new Listener(this, mmonitor);
                        mmonitor.Connect(device, false);

                        CurrentM.listener = listener;
                        CurrentM.monitor = mmonitor;
                        // With waittimes at 1, timer1 skips one tick before it starts checking
                        // NeedSplash.
                        waittimes = 1;
                        timer1.Enabled = true;
                        userBtnLogin1.Enabled = true;
                    }
                    else if (userBtnLogin2.Text == "开始")
                    {
                        IniFile ini1 = new IniFile(FRMainFrame.iniPath);
                        ini1.IniWriteValue("select", "index", comboBox1.SelectedIndex.ToString());
                        FRMainFrame.SelectIndex = comboBox1.SelectedIndex.ToString();
                        if (this.comboBox1.SelectedItem == null)
                        {
                            MessageBox.Show("先选择内窥镜！");
                            return;
                        }                    
                       
                        DirectX.Capture.Capture.FrameCapHandler VedioSampleCB = new DirectX.Capture.Capture.FrameCapHandler(this.GetNewImage);
                        Filter f = GetFilter();
                        if (f == null)
                        {
                            MessageBox.Show("未找到所选内窥镜！");
                            return;
                        }
                        // GetNewImage is passed as the frame handler, so it receives the picture
                        // box whenever the capture object hands back a frame.
                        c.PriViewVideo(this.pictureBoxShow, f, VedioSampleCB);
                        this.userBtnLogin2.Text = "停止";
                        if (CanUseUsb)
                        {

                            Interop.hhdusbmcLib.Monitoring mmonitor = mc.CreateMonitor();
                            Device device = null;
                            Device deviceUs = null;
                            Device deviceH = null;
                            Device deviceP = null;
                            int index = 0;
                            // The device list is rebuilt on each start, so comboBox2 numbers (from
                            // 1) always refer to the current ds contents.
                            comboBox2.Items.Clear();
                            ds.Clear();
                            foreach (Device d in mc.Devices)
                            {
                                // This match has an empty body; the device chosen below comes from
                                // the key and moniker comparison instead.
                                if (d.Name.Trim() == f.Name && d.Present)
                                {
                                }
                                if (d.Present)
                                {

                                    ds.Add(d);
                                    comboBox2.Items.Add(++index);

                                    textBox1.Text += index.ToString() + "   d.Key:" + d.Key + "\r\n";
                                    textBox1.Text += index.ToString() + "   d.Name:" + d.Name + "\r\n";
                                    textBox1.Text += index.ToString() + "   d.Location:" + d.Location + "\r\n";
                                    textBox1.Text += index.ToString() + "   d.Manufacturer:" + d.Manufacturer + "\r\n";
                                    textBox1.Text += index.ToString() + "   d.Present:" + d.Present.ToString() + "\r\n";
                                    textBox1.Text += index.ToString() + "   getf:" + f.MonikerString + "\r\n";

                                    // Remembers the device at this fixed hub location; it is used
                                    // as the fallback when USB-style keys exist but none matches.
                                    if (d.Location == "Port_#0001.Hub_#0001")
                                    {
                                        deviceP = d;
                                    }
                                    // TopMost is cleared and set again for each present device, so
                                    // after any present device the form ends up topmost.
                                    TopMost = false;
                                    int d1 = d.Key.ToLower().IndexOf("usb");
                                    int d2 = d.Key.ToLower().IndexOf("{");
                                    int d3 = f.MonikerString.ToLower().IndexOf("usb");
                                    int d4 = f.MonikerString.ToLower().IndexOf("{");
                                    // Each index must be above 0 and the brace must follow "usb"
                                    // in both strings; otherwise the device counts as a non-USB
                                    // candidate (deviceH).
                                    if (d1 > 0 && d2 > 0 && d3 > 0 && d4 > 0 && d2 > d1 && d4 > d3)
                                    {
                                        deviceUs = d;
                                        // Compares the lowercase text from "usb" up to the first
                                        // "{" in both strings; for example, a key and a moniker
                                        // that both contain "usb#vid_x&pid_y#z#{" yield the same
                                        // substring "usb#vid_x&pid_y#z#", and that device is
                                        // chosen.
                                        string csf1 = d.Key.ToLower().Substring(d1, d2 - d1);
                                        string csf2 = f.MonikerString.ToLower().Substring(d3, d4 - d3);
                                        if (csf1 == csf2)
                                        {
                                            device = d;
                                        }
                                    }
                                    else
                                    {
                                        deviceH = d;
                                    }
                                    TopMost = true;
                                }
                            }
                            // When no key matches, the fallback is only announced: the caption
                            // becomes "选择驱动" and the user must pick a device in comboBox2 and
                            // click again, while the preview keeps running and the picture button
                            // stays disabled.
                            if (device == null)
                            {
                                if (deviceUs != null)
                                {
                                    device = deviceP;
                                    MessageBox.Show("加载设备按钮不确定，请仅连接使用内窥镜设备1-de！");
                                }
                                else if (deviceH != null)
                                {
                                    device = deviceH;
                                    MessageBox.Show("加载设备按钮不确定，请仅连接使用内窥镜设备2！");
                                }
                                else
                                {
                                    // With no present devices the method returns with the caption
                                    // already "停止", so the next click stops the preview.
                                    MessageBox.Show("未能加载到设备按钮！");
                                    return;
                                }
                                label1.Visible = true;
                                comboBox2.Visible = true;
                                this.userBtnLogin2.Text = "选择驱动";
                                return;
                            }
                            Listener listener = new Listener(this, mmonitor);
                            // Connecting the monitor happens only after an exact key match; timer1
                            // then starts polling NeedSplash.
                            mmonitor.Connect(device, false);

                            CurrentM.listener = listener;
                            CurrentM.monitor = mmonitor;
                            waittimes = 1;
                            timer1.Enabled = true;
                        }
                        userBtnLogin1.Enabled = true;
                    }
                    else
                    {
                        // Stops preview, then capture, then disposes the capture object; this
                        // order is repeated in FrmVideo_FormClosing.
                        c.StopPriViewVideo();
                        c.Stop();
                        c.CDispose();
                        if (CanUseUsb)
                        {
                            waittimes = 1;
                            timer1.Enabled = false;
                            // No monitor is connected when the device button could not be loaded.
                            if (CurrentM.monitor != null)
                                CurrentM.monitor.Disconnect();
                        }
                        this.userBtnLogin2.Text = "开始";
                        userBtnLogin1.Enabled = false;
                    }
                
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Finds the filter named by the selected comboBox1 item by matching its trimmed name and
        /// its case-insensitive moniker against a fresh driver list. Returns null when nothing
        /// matches. Callers must make sure an item is selected, since the item's text is read
        /// directly.
        /// </summary>
        public Filter GetFilter()
        {

            Filter[] f = c.GetDriversFilter();
            Filter ret = null;
            string[] drivers = this.comboBox1.SelectedItem.ToString().Split('|');
            foreach (Filter filter in f)
            {
                if (filter.Name.Trim().Equals(drivers[0].Trim()) && drivers[1].ToLower().Trim() == filter.MonikerString.ToLower())
                {
                    ret = filter;
                    break;
                }
            }




            return ret;

        }
        /// <summary>
        /// Saves the frame in pic as a JPEG named from datet, a random number from 80 to 899999 and
        /// imgnum. For example, datet "142530", random 4567 and imgnum 2 give "14253045672.jpg".
        /// Returns early when the box or its image is null.
        /// </summary>
        public void GetNewImage(PictureBox pic)
        {

            try
            {
                if (pic == null) return;
                if (pic.Image == null) return;
                Random ra = new Random();
                int picnum = ra.Next(80, 900000);
                // The first frame is saved with an "_f" suffix and no preview, and timer2 is
                // started so a second capture follows about 300 ms later.
                if (isFirst)
                {
                    pic.Image.Save(path + "\\" + datet + picnum.ToString() + this.imgnum.ToString() + "_f.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                    timer2.Enabled = true;
                    isFirst = false;
                    imgnum = 0;
                    return;
                }
                imgnum++;
                picnum = ra.Next(80, 900000);
                pic.Image.Save(path + "\\" + datet + picnum.ToString() + this.imgnum.ToString() + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                // The picture is reloaded from the file just written, so the preview shows the
                // saved JPEG and not the live picture box image.
                Image imgbmp = Image.FromFile(path + "\\" + datet + picnum.ToString() + this.imgnum.ToString() + ".jpg");


                FrView view = new FrView(imgbmp);
                view.Text = "图片预览【" + imgnum.ToString() + "】";
                view.MdiParent = fmain;
                view.Show();
                // Every new preview re-tiles all MDI children of the main frame vertically.
                fmain.LayoutMdi(System.Windows.Forms.MdiLayout.TileVertical);
            }
            catch (Exception ew)
            {
                // Undoes the increment so the next frame gets the same number, and reports the
                // failure.
                imgnum--;
                MessageBox.Show("拍照错误：" + ew.Message);

            }
        }

        /// <summary>
        /// Asks the capture object for an image; timer1 and timer2 make the same request.
        /// </summary>
        public void userBtnLogin1_Click(object sender, EventArgs e)
        {
            try
            {

                this.c.GetImage();

            }
            catch (Exception ew)
            {
                MessageBox.Show(ew.Message);

            }
        }

        /// <summary>
        /// Number of timer1 ticks to skip before NeedSplash is checked; start and stop set it to 1.
        /// </summary>
        int waittimes = 80;
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (waittimes > 0)
                waittimes--;
            else
            {
                if (NeedSplash)
                {
                    // The flag is cleared before capturing, so one setting yields at most one
                    // capture attempt even if the capture fails.
                    NeedSplash = false;
                    try
                    {

                        this.c.GetImage();

                    }
                    catch (Exception ew)
                    {
                        MessageBox.Show("拍照错误：" + ew.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same teardown as the stop branch and also unregisters the event sink. Unadvise
        /// is gated on CanUseUsb, which is true only when Advise ran. All exceptions are swallowed
        /// so the form still closes.
        /// </summary>
        private void FrmVideo_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                c.StopPriViewVideo();
                c.Stop();
                c.CDispose();
                if (CanUseUsb)
                {
                    waittimes = 1;
                    timer1.Enabled = false;
                    if (CurrentM.monitor != null)
                        CurrentM.monitor.Disconnect();
                    CurrentcPoint.Unadvise(cookie);
                }
                this.userBtnLogin2.Text = "开始";
                userBtnLogin1.Enabled = false;
            }
            catch (Exception ee)
            {

            }
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // Disabling first makes this a one-shot timer: it fires once per enable by
            // GetNewImage's first-frame path.
            timer2.Enabled = false;
            try
            {

                this.c.GetImage();

            }
            catch (Exception ew)
            {
                MessageBox.Show(ew.Message);

            }
        }
        private void button1_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Present USB devices from the last start, in the same order as the numbers in comboBox2.
        /// </summary>
        private List<Device> ds = new List<Device>();
    }
}
