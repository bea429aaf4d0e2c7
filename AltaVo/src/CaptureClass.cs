using System.Windows.Forms;
using DirectX.Capture;

namespace CaptureVideo
{
    /// <summary>
    /// 视频采集: the capture forms' wrapper over DirectX.Capture.
    /// </summary>
    public class CaptureClass
    {
        private Capture capture = null;
        private PictureBox preview = null;

        /// <summary>
        /// 获取视频输入设备
        /// </summary>
        public Filter[] GetDriversFilter()
        {
            return new Filters().VideoInputDevices;
        }

        /// <summary>
        /// 预览: a running preview is replaced by the new one.
        /// </summary>
        public void PriViewVideo(PictureBox box, Filter videoDevice, Capture.FrameCapHandler handler)
        {
            StopPriViewVideo();
            CDispose();
            capture = new Capture(videoDevice);
            capture.FrameCaptured += handler;
            preview = box;
            capture.PreviewWindow = box;
        }

        /// <summary>
        /// 拍照: the handler gets the current frame on the UI thread.
        /// </summary>
        public void GetImage()
        {
            if (preview.InvokeRequired)
                preview.Invoke(new MethodInvoker(GetImage));
            else
                capture.GrabFrame();
        }

        public void StopPriViewVideo()
        {
            if (capture != null) capture.PreviewWindow = null;
        }

        public void Stop()
        {
            if (capture != null) capture.Stop();
        }

        public void CDispose()
        {
            if (capture != null) capture.Dispose();
            capture = null;
        }
    }
}
