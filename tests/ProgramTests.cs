/*
 * Tests that device detection answers Wacom_STU only when a USB device of vendor 056a is listed,
 * and otherwise Windows_API. Also tests that Program.WriteLog writes to the dated CGPDF log in the
 * startup folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TalnoNor.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void DetectDeviceAnswersWacomStuOnlyForVendor056a()
        {
            string usb = LogTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(usb, "1-1"));
            File.WriteAllText(Path.Combine(usb, "1-1", "idVendor"), "046d\n");
            // Points the pad lookup at the temporary folder, whose only device so far has vendor
            // 046d, which is not counted as a pad.
            Environment.SetEnvironmentVariable("WGSSSTU_USB_PATH", usb);
            try
            {
                Assert.Equal("{\"Device\":\"Windows_API\"}", ZalreVo.DetectDevice());
                Directory.CreateDirectory(Path.Combine(usb, "1-2"));
                File.WriteAllText(Path.Combine(usb, "1-2", "idVendor"), "056a\n");
                Assert.Equal("{\"Device\":\"Wacom_STU\"}", ZalreVo.DetectDevice());
            }
            finally
            {
                // Resetting the variable sends later lookups back to the default USB device list.
                Environment.SetEnvironmentVariable("WGSSSTU_USB_PATH", null);
            }
        }

        [Fact]
        public void WriteLogGoesToTheDatedLogInTheStartupFolder()
        {
            string message = Guid.NewGuid().ToString();
            // Per the assertion, the number and caller are written before the message as "12
            // (Caller), ".
            Program.WriteLog(Log.Mode.LogMode.ERROR, message, 12, "Caller");

            string file = Path.Combine(Application.StartupPath, "CGPDF_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("[ERROR]   12 (Caller), " + message, File.ReadAllText(file));
        }
    }
}
