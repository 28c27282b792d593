/*
 * Checks that the Connection page fills in the stored port, and that a saved address and port send
 * later records to that server.
 */
using Xamarin.Forms;
using Xunit;

namespace LorroRel.Tests
{
    public class ConnectionPageTests
    {
        [Fact]
        public void SavedAddressAndPortTakeTheRecordToThatServer()
        {
            using var terminal = new Terminal();
            // Port 0 is not the listener's port, so seeing it shows the field comes from the
            // stored value.
            terminal.Properties["Port_Store"] = "0";
            terminal.Go("Connection");
            Assert.Equal("0", terminal.Find<Entry>("txt_Port").Text);

            terminal.Find<Entry>("txt_IP").Text = "127.0.0.1";
            terminal.Find<Entry>("txt_Port").Text = terminal.Port.ToString();
            terminal.Find<Button>("Save").SendClicked();
            Assert.True(terminal.Shell.FlyoutIsPresented);

            terminal.Go("Scan");
            terminal.Send("JK", "Doe", "8001015009087");

            // The record reaches the test's listener only because Save stored its real port.
            Assert.StartsWith("JK;Doe;8001015009087;", Assert.Single(terminal.Received));
        }
    }
}
