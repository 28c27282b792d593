/*
 * Checks what opening the Scan page does on start. It shows the stored device, creates and stores
 * a serial when none is stored, and connects the shared client. When nothing listens, it shows one
 * connection alert instead.
 */
using LorroRel.Models;
using Xamarin.Forms;
using Xunit;

namespace LorroRel.Tests
{
    public class StartTests
    {
        [Fact]
        public void ScanPageShowsTheDeviceAndConnects()
        {
            using var terminal = new Terminal();
            // Without a stored serial, the page must make one and store it.
            terminal.Properties.Remove("DeviceSerial_Store");

            terminal.Go("Scan");

            Assert.Equal("Demo Scan", terminal.Find<Entry>("txt_DeviceName").Text);
            Assert.Equal("1", terminal.Find<Label>("lbl_DeviceNo").Text);
            Assert.Equal("ENTRY", terminal.Find<Label>("lbl_Direction").Text);
            Assert.Matches(@"^Version: \d+\.\d+ - Device No:$", terminal.Find<Label>("lbl_version").Text);
            Assert.False(string.IsNullOrEmpty(terminal.Properties["DeviceSerial_Store"] as string));
            // The shared client in Connection.Instance is the one the page opened.
            Assert.True(Connection.Instance.client.Connected);
            Assert.Empty(terminal.Alerts);
        }

        [Fact]
        public void ScanPageWarnsWhenTheServerIsDown()
        {
            // listening: false stops the listener, so the connection to its port is refused.
            using var terminal = new Terminal(listening: false);

            terminal.Go("Scan");

            Assert.StartsWith("Connection Error", Assert.Single(terminal.Alerts));
        }
    }
}
