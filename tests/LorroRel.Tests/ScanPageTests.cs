/*
 * Drives the Scan page's send button through the Terminal. A complete record goes to the server as
 * one semicolon-separated message; its reply is toasted and the form is cleared. Incomplete
 * records are refused with an alert and nothing is sent. The ID-only option asks before sending,
 * and a reply containing Error is shown as an alert instead of a toast.
 */
using Xamarin.Forms;
using Xunit;

namespace LorroRel.Tests
{
    public class ScanPageTests
    {
        [Fact]
        public void SendSendsTheRecordShowsTheAnswerAndClearsTheForm()
        {
            using var terminal = new Terminal();
            terminal.Go("Scan");

            terminal.Send("JK", "Doe", "8001015009087");

            // The fields in order are initials, surname and ID, then two empty fields, then the
            // seeded device name and number, the serial the app generated, and 0 for ENTRY.
            var record = $"JK;Doe;8001015009087;;;Demo Scan;1;{terminal.Properties["DeviceSerial_Store"]};0";
            Assert.Equal(record, Assert.Single(terminal.Received));
            Assert.Equal("OK " + record, Assert.Single(terminal.Toasts));
            Assert.Equal("", terminal.Find<Entry>("txt_ID").Text);
            Assert.Equal("", terminal.Find<Entry>("txt_Surname").Text);
        }

        [Fact]
        public void ExitSwitchStoresExitAndFlagsTheRecord()
        {
            using var terminal = new Terminal();
            terminal.Go("Scan");

            terminal.Find<Switch>("sw_direction").IsToggled = true;
            terminal.Send("JK", "Doe", "8001015009087");

            // The switch changes the stored direction and the label to EXIT, and the record ends
            // in 1 instead of 0.
            Assert.Equal("EXIT", terminal.Properties["Direction_Store"]);
            Assert.Equal("EXIT", terminal.Find<Label>("lbl_Direction").Text);
            Assert.EndsWith(";1", Assert.Single(terminal.Received));
        }

        /// <summary>
        /// The three rows are a missing ID, a missing registration while RegisEnforce_Store is
        /// "true", and missing initials.
        /// </summary>
        [Theory]
        [InlineData("JK", "Doe", "", "false", "Send Error: Must be valid ID")]
        [InlineData("JK", "Doe", "8001015009087", "true", "Send Error: Vehicle license must be scanned")]
        [InlineData("", "Doe", "8001015009087", "false", "Send Error:  Name/Initials and Surname Required")]
        public void SendRefusesAnIncompleteRecord(string initials, string surname, string id, string regisEnforce, string alert)
        {
            using var terminal = new Terminal();
            terminal.Properties["RegisEnforce_Store"] = regisEnforce;
            terminal.Go("Scan");

            terminal.Send(initials, surname, id);

            // Alerts are matched by prefix only, as title ": " message. The refusal message may go
            // on after the text given.
            Assert.StartsWith(alert, Assert.Single(terminal.Alerts));
            Assert.Empty(terminal.Received);
        }

        [Fact]
        public void SendIdOnlyAsksFirstThenSendsNoName()
        {
            using var terminal = new Terminal();
            terminal.Properties["SendIdOnly_Store"] = "true";
            terminal.Go("Scan");
            // The first confirmation gets "no" and sends nothing. The second comes from tapping
            // send again with the form unchanged.
            terminal.Answers.Enqueue("no");

            terminal.Send("", "", "8001015009087");
            Assert.Empty(terminal.Received);

            terminal.Answers.Enqueue("yes");
            terminal.Find<Button>("btn_send").SendClicked();

            Assert.Equal(new[] { "Send Data: Do you want to send ID only?", "Send Data: Do you want to send ID only?" }, terminal.Alerts);
            // With no name given, the record carries fixed placeholder text for the initials and
            // surname.
            Assert.StartsWith("No Name;No Surname;8001015009087;", Assert.Single(terminal.Received));
        }

        [Fact]
        public void AnAnswerHoldingErrorShowsAsAnAlert()
        {
            using var terminal = new Terminal();
            // Every message, PW| included, gets this reply.
            terminal.Reply = message => "Error: visitor refused";
            terminal.Go("Scan");

            terminal.Send("JK", "Doe", "8001015009087");

            // The alert title is "Error!" and its message is the raw reply.
            Assert.Equal("Error!: Error: visitor refused", Assert.Single(terminal.Alerts));
            Assert.Empty(terminal.Toasts);
        }
    }
}
