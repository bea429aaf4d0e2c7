using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace RALRORA.PayMent.FQA
{
    /// <summary>
    /// 牙分期申请: logs in to the installment platform and applies for the charge given at start.
    /// </summary>
    public class Form1 : Form
    {
        private TextBox txtUser;
        private TextBox txtPass;
        private Button btnAsk;
        private int sfid;

        public Form1(string sfid)
        {
            this.sfid = Convert.ToInt32(sfid);
            string url = PayMentBLL.ReadLocInfo("BaseUrl", Application.StartupPath + @"\db.ini");
            if (url != "") PayMentBLL.BaseUrl = url;
            InitializeComponent();
        }

        private void btnAsk_Click(object sender, EventArgs e)
        {
            JObject login = PayMentBLL.Login(txtUser.Text.Trim(), txtPass.Text);
            if (login == null) return;
            if (PayMentBLL.Ask(login, sfid)) this.Close();
        }

        private void InitializeComponent()
        {
            Label lblUser = new Label();
            Label lblPass = new Label();
            this.txtUser = new TextBox();
            this.txtPass = new TextBox();
            this.btnAsk = new Button();
            lblUser.Text = "用户名";
            lblUser.Location = new System.Drawing.Point(20, 23);
            lblUser.Size = new System.Drawing.Size(60, 20);
            lblPass.Text = "密码";
            lblPass.Location = new System.Drawing.Point(20, 58);
            lblPass.Size = new System.Drawing.Size(60, 20);
            this.txtUser.Name = "txtUser";
            this.txtUser.Location = new System.Drawing.Point(90, 20);
            this.txtUser.Size = new System.Drawing.Size(180, 21);
            this.txtPass.Name = "txtPass";
            this.txtPass.Location = new System.Drawing.Point(90, 55);
            this.txtPass.Size = new System.Drawing.Size(180, 21);
            this.txtPass.PasswordChar = '*';
            this.btnAsk.Name = "btnAsk";
            this.btnAsk.Text = "申请分期";
            this.btnAsk.Location = new System.Drawing.Point(90, 92);
            this.btnAsk.Size = new System.Drawing.Size(110, 30);
            this.btnAsk.Click += new EventHandler(this.btnAsk_Click);
            this.AcceptButton = this.btnAsk;
            this.ClientSize = new System.Drawing.Size(300, 140);
            this.Controls.AddRange(new Control[] { lblUser, this.txtUser, lblPass, this.txtPass, this.btnAsk });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Text = "牙分期申请 收费号 " + sfid;
        }
    }
}
