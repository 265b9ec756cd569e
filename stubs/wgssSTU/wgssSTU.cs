// Stand-in for wgssSTU, the signature pad maker's SDK interop, which no registry serves.
// UsbDevices really lists the attached pads: the USB devices of vendor id 056a in the system's
// USB device list (sysfs, or the folder named by the WGSSSTU_USB_PATH setting). Tablet is a plain
// stand-in of the pad itself: a device is not rebuilt, so it never connects.
using System;
using System.Collections.Generic;
using System.IO;

namespace wgssSTU
{
    /// <summary>One attached pad, handed to Tablet.Connect.</summary>
    public class UsbDevice
    {
    }

    public class UsbDevices : List<UsbDevice>
    {
        public UsbDevices()
        {
            string root = Environment.GetEnvironmentVariable("WGSSSTU_USB_PATH");
            if (string.IsNullOrEmpty(root))
            {
                root = "/sys/bus/usb/devices";
            }
            if (!Directory.Exists(root))
            {
                return;
            }
            foreach (string device in Directory.GetDirectories(root))
            {
                string vendor = Path.Combine(device, "idVendor");
                if (File.Exists(vendor) && string.Compare(File.ReadAllText(vendor).Trim(), "056a", true) == 0)
                {
                    Add(new UsbDevice());
                }
            }
        }
    }

    /// <summary>One pen report of the pad: position and pressure in pad units, pen down or up.</summary>
    public class PenDataEventArgs : EventArgs
    {
        public int X { get; }
        public int Y { get; }
        public int Pressure { get; }
        public bool Down { get; }
    }

    /// <summary>
    /// Plain stand-in of the pad: there is no pad driver here, so Connect always fails, the size
    /// and pressure range stay 0 and no pen report is ever raised.
    /// </summary>
    public class Tablet
    {
        public int MaxX { get; }
        public int MaxY { get; }
        public int MaxPressure { get; }

        public event EventHandler<PenDataEventArgs> PenData
        {
            add { }
            remove { }
        }

        public bool Connect(UsbDevice Device)
        {
            return false;
        }

        public void Disconnect()
        {
        }
    }
}
