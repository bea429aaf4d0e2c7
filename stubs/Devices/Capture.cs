// Stand-in for the capture library DirectX.Capture and a camera: the video input devices come
// from the settings file (DeviceSettings), and a preview draws generated frames.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DirectX.Capture
{
    public class Filter
    {
        public Filter(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }
        public string Name { get; private set; }
        public string MonikerString { get; private set; }
    }

    public class Filters
    {
        public Filter[] VideoInputDevices
        {
            get { return DeviceSettings.Read("camera").Select(p => new Filter(p[1].Trim(), p[2].Trim())).ToArray(); }
        }
    }

    public class Capture : IDisposable
    {
        public delegate void FrameCapHandler(PictureBox pic);
        /// <summary>Raised by GrabFrame with a PictureBox holding a copy of the current frame.</summary>
        public event FrameCapHandler FrameCaptured;

        private readonly Filter videoDevice;
        private readonly Timer timer = new Timer();
        private PictureBox previewWindow;
        private Bitmap frame;
        private int frameNumber;

        public Capture(Filter videoDevice)
        {
            if (videoDevice == null) throw new ArgumentNullException("videoDevice");
            this.videoDevice = videoDevice;
            timer.Interval = 200;
            timer.Tick += delegate { DrawFrame(); };
        }

        /// <summary>Setting a control starts the preview into it; null ends it.</summary>
        public PictureBox PreviewWindow
        {
            get { return previewWindow; }
            set
            {
                if (previewWindow != null) previewWindow.Image = null;
                previewWindow = value;
                timer.Enabled = value != null;
                if (value != null) DrawFrame();
            }
        }

        private void DrawFrame()
        {
            frameNumber++;
            Bitmap next = new Bitmap(Math.Max(previewWindow.Width, 64), Math.Max(previewWindow.Height, 48));
            using (Graphics g = Graphics.FromImage(next))
            {
                g.Clear(Color.FromArgb((frameNumber * 7) % 256, (frameNumber * 13) % 256, 128));
                g.DrawString(videoDevice.Name + "\n#" + frameNumber + "\n" + DateTime.Now.ToString("HH:mm:ss.f"),
                    SystemFonts.DefaultFont, Brushes.White, 4, 4);
            }
            previewWindow.Image = next;
            if (frame != null) frame.Dispose();
            frame = next;
        }

        /// <summary>Hands the current frame on; without a running preview the image is null.</summary>
        public void GrabFrame()
        {
            PictureBox pic = new PictureBox();
            if (frame != null && timer.Enabled) pic.Image = new Bitmap(frame);
            if (FrameCaptured != null) FrameCaptured(pic);
        }

        public void Stop()
        {
            timer.Enabled = false;
        }

        public void Dispose()
        {
            Stop();
            timer.Dispose();
            if (frame != null) frame.Dispose();
            frame = null;
        }
    }
}
