/*
 * Tests the Device Configuration page's password gate. The password the app reads from the server
 * unlocks the fields, and Save writes them to the app properties. A wrong answer asks again.
 * Cancelling, or failing to read the password at all, leaves every field locked and Save hidden.
 */
using Xamarin.Forms;
using Xunit;

namespace LorroRel.Tests
{
    public class ConfigPageTests
    {
        [Fact]
        public void ServerPasswordUnlocksAndSaveStoresTheDevice()
        {
            using var terminal = new Terminal();
            // The server's password, 54321, differs from the stored 12345, so the unlock below
            // shows the page checked the answer against the PW| reply.
            terminal.Reply = message => message == "PW|" ? "54321" : "OK";
            // The Scan page is visited first because it is the page StartTests shows connecting
            // the shared client.
            terminal.Go("Scan");
            terminal.Answers.Enqueue("54321");

            terminal.Go("Device Configuration");
            // Opening the page sends exactly one message, the password request.
            Assert.Equal("PW|", Assert.Single(terminal.Received));
            Assert.True(terminal.Find<Entry>("txt_DeviceName").IsEnabled);
            Assert.True(terminal.Find<CheckBox>("chk_ID_Only").IsEnabled);
            terminal.Find<Entry>("txt_DeviceName").Text = "Gate A";
            terminal.Find<Entry>("txt_DeviceNo").Text = "7";
            terminal.Find<CheckBox>("chk_Reg_enforce").IsChecked = true;
            terminal.Find<Button>("Save").SendClicked();

            // Save ends by opening the flyout.
            Assert.True(terminal.Shell.FlyoutIsPresented);
            Assert.Equal("Gate A", terminal.Properties["DeviceName_Store"]);
            Assert.Equal("7", terminal.Properties["DeviceNo_Store"]);
            Assert.Equal("true", terminal.Properties["RegisEnforce_Store"]);
            // The check boxes are stored as the strings "true" and "false". The ID-only box was
            // not ticked.
            Assert.Equal("false", terminal.Properties["SendIdOnly_Store"]);
            terminal.Go("Scan");
            // The Scan page reads the saved name and number back.
            Assert.Equal("Gate A", terminal.Find<Entry>("txt_DeviceName").Text);
            Assert.Equal("7", terminal.Find<Label>("lbl_DeviceNo").Text);
        }

        [Fact]
        public void WrongPasswordAsksAgainAndCancelLeavesAllLocked()
        {
            using var terminal = new Terminal();
            terminal.Answers.Enqueue("54321");

            terminal.Go("Device Configuration");

            var prompt = "Password: Enter password to change values";
            // The default Reply gives 12345, so 54321 is refused and the prompt repeats. The
            // second prompt finds the answer queue empty and gets null, which leaves the page
            // locked.
            Assert.Equal(new[] { prompt, "Error: Incorrect password!", prompt }, terminal.Alerts);
            Assert.False(terminal.Find<Entry>("txt_DeviceNo").IsEnabled);
            Assert.False(terminal.Find<CheckBox>("chk_Reg_enforce").IsEnabled);
            Assert.False(terminal.Find<Button>("Save").IsVisible);
        }

        [Fact]
        public void FailedReadWithNoStoredPasswordStillAsksAndUnlocksNothing()
        {
            // A null Reply makes the listener reset the connection, so the app's password read
            // fails.
            using var terminal = new Terminal { Reply = message => null };
            // With PW_Store removed, even 12345, the value the other tests store, is refused
            // below.
            terminal.Properties.Remove("PW_Store");
            terminal.Answers.Enqueue("12345");

            terminal.Go("Device Configuration");

            var prompt = "Password: Enter password to change values";
            // The network error comes first, then the same pattern as above: prompt, refusal,
            // prompt.
            Assert.Equal(new[] { "Error: Network not connected", prompt, "Error: Incorrect password!", prompt }, terminal.Alerts);
            Assert.False(terminal.Find<Entry>("txt_DeviceName").IsEnabled);
            Assert.False(terminal.Find<Button>("Save").IsVisible);
        }
    }
}
