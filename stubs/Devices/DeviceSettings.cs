// Stand-in helper: the cameras, USB devices and the device button of the capture and USB
// monitor stand-ins come from a plain settings file and a trigger file, as there is no hardware.
using System;
using System.IO;
using System.Linq;

namespace DirectX.Capture
{
    public static class DeviceSettings
    {
        /// <summary>
        /// The settings file: STUB_DEVICES, else devices.txt beside the program. One device a
        /// line, fields split by '|': "camera|name|moniker" or
        /// "usb|key|name|location|manufacturer|present".
        /// </summary>
        public static string[][] Read(string kind)
        {
            string file = Environment.GetEnvironmentVariable("STUB_DEVICES")
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.txt");
            if (!File.Exists(file)) return new string[0][];
            return File.ReadAllLines(file).Select(l => l.Split('|'))
                .Where(p => p[0].Trim() == kind).ToArray();
        }

        /// <summary>
        /// One press of the device button: the trigger file (STUB_BUTTON, else
        /// /tmp/endoscope-button) exists; it is consumed, so each press counts once.
        /// </summary>
        public static bool ButtonPressed()
        {
            string file = Environment.GetEnvironmentVariable("STUB_BUTTON") ?? "/tmp/endoscope-button";
            if (!File.Exists(file)) return false;
            try { File.Delete(file); } catch (IOException) { return false; }
            return true;
        }
    }
}
