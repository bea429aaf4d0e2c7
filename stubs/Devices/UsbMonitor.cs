// Stand-in for the COM component Interop.hhdusbmcLib (a commercial USB monitoring control): the
// devices come from the settings file (DeviceSettings); a connected Monitoring sends a USB Video
// Class button packet, press then release, for each press of the stand-in button. Its licence
// always refuses.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using DirectX.Capture;

namespace Interop.hhdusbmcLib
{
    [Guid("2C0B0E5A-6F0B-4B8E-9C2B-1D6E3F7A9B01")]
    public interface _IUsbMonitorEvents
    {
        void OnChange();
    }

    public class Device
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Manufacturer { get; set; }
        public bool Present { get; set; }
    }

    public interface UsbMonitor
    {
        void InstallLicense(string path);
        Monitoring CreateMonitor();
        Device[] Devices { get; }
    }

    public delegate void _IMonitoringEvents_OnDataEventHandler(byte[] data);

    public interface Monitoring
    {
        event _IMonitoringEvents_OnDataEventHandler OnData;
        void Connect(Device device, bool exclusive);
        void Disconnect();
    }

    public class UsbMonitorClass : UsbMonitor, IConnectionPointContainer, IConnectionPoint
    {
        private int cookies;

        public void InstallLicense(string path)
        {
            throw new COMException("the licence stand-in refuses every licence");
        }

        public Monitoring CreateMonitor()
        {
            return new MonitoringClass();
        }

        public Device[] Devices
        {
            get
            {
                return DeviceSettings.Read("usb").Select(p => new Device
                {
                    Key = p[1].Trim(), Name = p[2].Trim(), Location = p[3].Trim(),
                    Manufacturer = p[4].Trim(), Present = bool.Parse(p[5].Trim())
                }).ToArray();
            }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_IUsbMonitorEvents).GUID) throw new COMException("no such connection point", unchecked((int)0x80040200));
            ppCP = this;
        }

        /// <summary>The stand-in's device list is a file, so it never raises OnChange.</summary>
        public void Advise(object pUnkSink, out int pdwCookie)
        {
            if (!(pUnkSink is _IUsbMonitorEvents)) throw new InvalidCastException();
            pdwCookie = Interlocked.Increment(ref cookies);
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }
        public void GetConnectionInterface(out Guid pIID) { pIID = typeof(_IUsbMonitorEvents).GUID; }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = this; }
        public void Unadvise(int dwCookie) { }
        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotSupportedException(); }
    }

    public class MonitoringClass : Monitoring
    {
        // USB Video Class status packet: bStatusType 2 (streaming interface), bOriginator 1,
        // bEvent 0 (button), bValue 1 pressed / 0 released.
        private static readonly byte[] Press = { 2, 1, 0, 1 };
        private static readonly byte[] Release = { 2, 1, 0, 0 };
        private volatile bool connected;

        public event _IMonitoringEvents_OnDataEventHandler OnData;

        public void Connect(Device device, bool exclusive)
        {
            if (device == null || !device.Present) throw new COMException("device not present");
            connected = true;
            Thread watch = new Thread(() =>
            {
                while (connected)
                {
                    if (DeviceSettings.ButtonPressed())
                    {
                        Send(Press);
                        Send(Release);
                    }
                    Thread.Sleep(50);
                }
            });
            watch.IsBackground = true;
            watch.Start();
        }

        private void Send(byte[] data)
        {
            _IMonitoringEvents_OnDataEventHandler handler = OnData;
            if (connected && handler != null) handler((byte[])data.Clone());
        }

        public void Disconnect()
        {
            connected = false;
        }
    }
}
