// Small working replacement of the SetDisplayFrequency helper, which NuGet does not serve.
// It sets every display attached to the desktop to the highest refresh rate it offers at its
// current resolution and colour depth, through user32.
using System;
using System.Runtime.InteropServices;

namespace SetDisplayFrequency
{
    public static class SetMaxDisplayFrequency
    {
        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x1;
        private const int DM_DISPLAYFREQUENCY = 0x400000;
        private const int CDS_UPDATEREGISTRY = 0x1;
        private const int DISP_CHANGE_SUCCESSFUL = 0;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplayDevices(string lpDevice, int iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, int dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, int dwflags, IntPtr lParam);

        public static void SetAllDisplayToMaxFrequency()
        {
            DISPLAY_DEVICE device = new DISPLAY_DEVICE();
            device.cb = Marshal.SizeOf(device);

            for (int deviceIndex = 0; EnumDisplayDevices(null, deviceIndex, ref device, 0); deviceIndex++)
            {
                if ((device.StateFlags & DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) != 0)
                {
                    SetDisplayToMaxFrequency(device.DeviceName);
                }
                device.cb = Marshal.SizeOf(device);
            }
        }

        private static void SetDisplayToMaxFrequency(string deviceName)
        {
            DEVMODE current = new DEVMODE();
            current.dmSize = (short)Marshal.SizeOf(current);
            if (!EnumDisplaySettings(deviceName, ENUM_CURRENT_SETTINGS, ref current))
            {
                Console.WriteLine($"Could not read the current settings of {deviceName}");
                return;
            }

            // The highest frequency among the modes of the current resolution and colour depth
            int maxFrequency = current.dmDisplayFrequency;
            DEVMODE mode = new DEVMODE();
            mode.dmSize = (short)Marshal.SizeOf(mode);
            for (int modeIndex = 0; EnumDisplaySettings(deviceName, modeIndex, ref mode); modeIndex++)
            {
                if (mode.dmPelsWidth == current.dmPelsWidth && mode.dmPelsHeight == current.dmPelsHeight &&
                    mode.dmBitsPerPel == current.dmBitsPerPel && mode.dmDisplayFrequency > maxFrequency)
                {
                    maxFrequency = mode.dmDisplayFrequency;
                }
            }

            if (maxFrequency == current.dmDisplayFrequency)
            {
                return;
            }

            current.dmDisplayFrequency = maxFrequency;
            current.dmFields = DM_DISPLAYFREQUENCY;
            int result = ChangeDisplaySettingsEx(deviceName, ref current, IntPtr.Zero, CDS_UPDATEREGISTRY, IntPtr.Zero);
            if (result != DISP_CHANGE_SUCCESSFUL)
            {
                Console.WriteLine($"Could not set {deviceName} to {maxFrequency} Hz, result {result}");
            }
        }
    }
}
