/*
 * A test harness that runs LorroRel against a listener of its own. Each Terminal listens on a free
 * loopback port and seeds the app's properties with that port and demo device values. It routes
 * the static alert and toast hooks into its lists. Tests then Go to a flyout page, Find controls
 * by name, and Send or Scan, while every message the listener reads is recorded and answered
 * through Reply. Tests run one at a time across the assembly because those hooks are static and
 * each Terminal replaces them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorroRel.Tests
{
    // LorroRel running as on the device, its settings pointed at a Scan Server listener of the test's own on 127.0.0.1,
    // with the messages that listener got, the alerts and toasts shown, and the answers queued for prompts
    public sealed class Terminal : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Received = new List<string>(), Alerts = new List<string>(), Toasts = new List<string>();
        public readonly Queue<string> Answers = new Queue<string>();
        /// <summary>
        /// By default PW| gets 12345, matching the seeded PW_Store, and any other message is echoed
        /// after "OK ". A test may swap this, and a null return resets the connection.
        /// </summary>
        public Func<string, string> Reply = message => message == "PW|" ? "12345" : "OK " + message;
        public readonly Shell Shell;

        public Terminal(bool listening = true)
        {
            listener.Start();
            // The real port, read after Start, goes into Port_Store so the app connects here.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // When not listening, the port is known but closed, so the app's connect is refused.
            if (listening)
                Task.Run(Serve);
            else
                listener.Stop();
            // The hooks are set before App is built, so alerts and toasts from then on land in
            // this Terminal's lists.
            Xamarin.Forms.Internals.Alerts.Show = (title, message, asks) =>
            {
                Alerts.Add(title + ": " + message);
                // Only a prompt or question, with asks set, takes a queued answer. With the queue
                // empty it gets null, as a cancel would.
                return asks && Answers.Count > 0 ? Answers.Dequeue() : null;
            };
            Android.Widget.Toast.Shown = Toasts.Add;
            var app = new App();
            // Tests change these entries through Properties before calling Go.
            foreach (var (key, value) in new[] { ("IP_Store", "127.0.0.1"), ("Port_Store", Port.ToString()), ("DeviceNo_Store", "1"),
                ("DeviceName_Store", "Demo Scan"), ("Direction_Store", "ENTRY"), ("SendIdOnly_Store", "false"), ("RegisEnforce_Store", "false"), ("PW_Store", "12345") })
                app.Properties[key] = value;
            Shell = (Shell)app.MainPage;
        }

        public int Port { get; }
        public IDictionary<string, object> Properties => Application.Current.Properties;

        public Page Go(string title)
        {
            // First throws if no flyout item has the title.
            Shell.CurrentItem = Shell.Items.First(item => item.Title == title);
            return Shell.CurrentPage;
        }

        /// <summary>
        /// Names resolve only on the page shown now, so Go must come first.
        /// </summary>
        public T Find<T>(string name) => Shell.CurrentPage.FindByName<T>(name);

        // The Scan page's form filled in and sent
        public void Send(string initials, string surname, string id)
        {
            Find<Entry>("txt_Initials").Text = initials;
            Find<Entry>("txt_Surname").Text = surname;
            Find<Entry>("txt_ID").Text = id;
            Find<Button>("btn_send").SendClicked();
        }

        // The Newland scanner's broadcast of a code
        public void Scan(string code) =>
            Android.App.Application.Context.SendBroadcast(new Android.Content.Intent("nlscan.action.SCANNER_RESULT").PutExtra("SCAN_BARCODE1", code));

        async Task Serve()
        {
            while (true)
            {
                // Each accepted client is handled on its own task, so the accept loop keeps
                // running.
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using var stream = client.GetStream();
                    var data = new byte[1024];
                    // One read of up to 1024 bytes is taken as the whole message. A count of 0
                    // means the app closed without sending.
                    int count = await stream.ReadAsync(data);
                    if (count == 0)
                        return;
                    var message = Encoding.ASCII.GetString(data, 0, count);
                    // Locked because handlers run on pool threads while the test may read
                    // Received.
                    lock (Received)
                        Received.Add(message);
                    var reply = Reply(message);
                    if (reply == null)
                    {
                        // no answer: the connection is reset, so the app's read fails
                        client.Client.Close(0);
                        return;
                    }
                    // The stream is disposed when the handler ends, so each connection carries one
                    // message and one answer.
                    stream.Write(Encoding.ASCII.GetBytes(reply));
                });
            }
        }

        /// <summary>
        /// Stopping the listener makes Serve's pending accept fail, which ends its loop.
        /// </summary>
        public void Dispose() => listener.Stop();
    }
}
