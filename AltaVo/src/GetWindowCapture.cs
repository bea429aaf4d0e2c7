using System;
using System.Runtime.InteropServices;

namespace AltaVo
{
    public class GetWindowCapture
    {
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string className, string windowName);
    }
}
