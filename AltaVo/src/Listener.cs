using Interop.hhdusbmcLib;

namespace AltaVo
{
    /// <summary>
    /// 设备按钮: watches the data the connected USB device sends and asks the form for a photo on
    /// each press of the camera button.
    /// </summary>
    public class Listener
    {
        private FrmVideo form;

        public Listener(FrmVideo frm, Interop.hhdusbmcLib.Monitoring monitor)
        {
            form = frm;
            monitor.OnData += new _IMonitoringEvents_OnDataEventHandler(OnData);
        }

        /// <summary>
        /// USB Video Class status packet: bStatusType 2 (streaming interface), bEvent 0 (button),
        /// bValue 1 (pressed). timer1 takes the photo.
        /// </summary>
        private void OnData(byte[] data)
        {
            if (data != null && data.Length >= 4 && (data[0] & 0x0F) == 2 && data[2] == 0 && data[3] == 1)
                form.NeedSplash = true;
        }
    }
}
