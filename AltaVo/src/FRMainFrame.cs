using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AltaVo
{
    /// <summary>
    /// MDI main frame: opens the capture forms and holds their photo previews.
    /// </summary>
    public class FRMainFrame : Form
    {
        /// <summary>
        /// 上次选择的内窥镜序号
        /// </summary>
        public static string SelectIndex = "";
        /// <summary>
        /// 配置文件
        /// </summary>
        public static string iniPath = Application.StartupPath + @"\AltaVo.ini";

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        public FRMainFrame()
        {
            this.IsMdiContainer = true;
            this.Text = "内窥镜拍照";
            this.Size = new System.Drawing.Size(1024, 720);
            MenuStrip menu = new MenuStrip();
            menu.Items.Add("内窥镜拍照", null, delegate { new FrmVideo(this).Show(); });
            menu.Items.Add("内窥镜拍照EM2800", null, delegate { new FrmVideoEM2800(this).Show(); });
            menu.Items.Add("内窥镜拍照GH701", null, delegate { new FrmVideoGH701(this).Show(); });
            this.MainMenuStrip = menu;
            this.Controls.Add(menu);
            SelectIndex = new IniFile(iniPath).IniReadValue("select", "index");
        }
    }
}
