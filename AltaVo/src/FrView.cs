using System.Drawing;
using System.Windows.Forms;

namespace AltaVo
{
    /// <summary>
    /// 图片预览: one photo, shown as an MDI child of the main frame.
    /// </summary>
    public class FrView : Form
    {
        public FrView(Image img)
        {
            PictureBox box = new PictureBox();
            box.Dock = DockStyle.Fill;
            box.SizeMode = PictureBoxSizeMode.Zoom;
            box.Image = img;
            this.Controls.Add(box);
            this.ClientSize = new Size(400, 300);
        }
    }
}
