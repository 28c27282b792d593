/*
 * Checks that each of the Alarm page's three trigger buttons sends its own code to the server and
 * toasts the reply.
 */
using Xamarin.Forms;
using Xunit;

namespace LorroRel.Tests
{
    public class AlarmPageTests
    {
        [Fact]
        public void TriggersSendTheirCodeAndShowTheAnswer()
        {
            using var terminal = new Terminal();
            terminal.Go("Alarm");

            foreach (var button in new[] { "btn_1", "btn_2", "btn_3" })
                terminal.Find<Button>(button).SendClicked();

            // The default Reply answers every non-password message with "OK " before it, so the
            // toasts echo the codes in button order.
            Assert.Equal(new[] { "BT1|", "BT2|", "BT3|" }, terminal.Received);
            Assert.Equal(new[] { "OK BT1|", "OK BT2|", "OK BT3|" }, terminal.Toasts);
        }
    }
}
