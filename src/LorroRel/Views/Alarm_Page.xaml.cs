/*
 * A page that shows the device's Android ID and talks to a TCP server at the IP and port held in
 * the application properties. Each time the page appears, it tests whether that server accepts a
 * connection within one second, and it keeps the first client that connects in the shared
 * Connection.Instance. Each of the three buttons puts a short ASCII command in SendBT and then
 * calls Send_Connect_request, which reads that field. Send_Connect_request sends the command,
 * reads one reply and shows it as an alert or a toast.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using LorroRel.Models;
using Android.Widget;
using Xamarin.Essentials;

namespace LorroRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Alarm_Page : ContentPage
    {
        /// <summary>
        /// This holds the command for the next send. A button handler sets it just before
        /// Send_Connect_request reads it.
        /// </summary>
        string SendBT;
        /// <summary>
        /// This holds the last reply, decoded from at most 256 bytes.
        /// </summary>
        string Received;
        private Android.Content.Context context = Android.App.Application.Context;

        public Alarm_Page()
        {
            InitializeComponent();
            lbl_serial.Text = "Serial No:" + Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            // The same Android ID is also stored in the application properties under
            // "DeviceSerial_Store".
            Xamarin.Forms.Application.Current.Properties["DeviceSerial_Store"] = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The connection test runs every time the page appears, not only the first time.
            try_connection();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so failures are reported only
        /// through the alerts inside it.
        /// </summary>
        public async void try_connection()
        {
            string ip = Application.Current.Properties["IP_Store"] as string;
            string port = Application.Current.Properties["Port_Store"] as string;

            try
            {
                TcpClient client = new TcpClient();
                // Convert.ToInt32 turns a null port string into 0.
                IAsyncResult ar = client.BeginConnect(ip, Convert.ToInt32(port), null, null);

                // The connect gets at most one second. On timeout the method alerts and returns
                // without storing the client.
                if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1f)))
                {
                    await DisplayAlert("Connection Error", "No communication with Scan server", "Ok");
                    return;
                }

                // EndConnect throws if the connect failed, and control then moves to the catch
                // below.
                client.EndConnect(ar);
                // Only the first client that connects is kept, and clients from later tests are
                // not stored.
                if (Connection.Instance.client == null)
                {
                    Connection.Instance.client = client;
                }
            }
            catch(Exception e)
            {
                await DisplayAlert("Connection Error!", "Can not connect to Scan Server\nCheck WiFi connection and make sure Scan Server IP address is correct", "Ok");
            }
        }

        private async void Send_Connect_request()
        {
            var profiles = Connectivity.ConnectionProfiles;
            try
            {
                string ip = Application.Current.Properties["IP_Store"] as string;
                string port = Application.Current.Properties["Port_Store"] as string;
                // The command is sent only when a WiFi profile is present. Otherwise the alert
                // further down is shown.
                if (profiles.Contains(ConnectionProfile.WiFi))
                {
                    TcpClient client = new TcpClient();
                    client.Connect(ip, Convert.ToInt32(port));
                    NetworkStream stream = client.GetStream();

                    try
                    {
                        client = Connection.Instance.client;
                        string message = SendBT;
                        // For example, "BT1|" becomes 4 bytes.
                        Byte[] sendData = System.Text.Encoding.ASCII.GetBytes(message);
                        stream.Write(sendData, 0, sendData.Length);
                        Byte[] receiveData = new byte[256];
                        // A single Read is done, so the reply is whatever arrives first, up to 256
                        // bytes.
                        int bytes = stream.Read(receiveData, 0, receiveData.Length);
                        Received = Encoding.ASCII.GetString(receiveData, 0, bytes);

                        // A reply containing "Error" anywhere is shown as an alert, and any other
                        // reply is shown as a styled toast.
                        if (Received.Contains("Error"))
                        {
                            await DisplayAlert("Error!", Received, "Ok");
                        }

                        else
                        {

                            Toast t = Toast.MakeText(context, Received, ToastLength.Long);
                            var view = t.View;

                            t.View.Background.SetColorFilter(Android.Graphics.Color.ParseColor("#D74A49"), Android.Graphics.PorterDuff.Mode.SrcIn);
                            var text = (Android.Widget.TextView)view.FindViewById(Android.Resource.Id.Message);
                            Android.Graphics.Typeface font = Android.Graphics.Typeface.Create("customfont", Android.Graphics.TypefaceStyle.Bold);
                            text.Typeface = font;
                            text.SetTextColor(Android.Graphics.Color.ParseColor("#FFFFFFFF"));
                            // The toast is placed at the top of the screen, offset 370 down.
                            t.SetGravity(Android.Views.GravityFlags.Top, 0, 370);
                            t.Show();
                        }
                    }
                    catch
                    {
                        // Any exception during sending, receiving or styling the toast ends up
                        // here.
                        await DisplayAlert("Error", "Network not connected", "Ok");
                    }
                    // Both streams are closed whichever branch ran.
                    stream.Close();
                    client.Close();
                }
                else
                {
                    await DisplayAlert("Error", "No WIFI connection\r\nMake sure device is connected to the WIFI network", "Ok");
                }
            }
            catch(Exception f)
            {
                // Failures outside the inner try show the exception text and then run the
                // connection test again.
                await DisplayAlert("Error", "xxx" + f.ToString(), "Ok");
                try_connection();
            }
        }

       
        private void bt1_Clicked(object sender, System.EventArgs e)
        {
            // String.Format with no arguments just returns the literal.
            SendBT = String.Format("BT1|");
            Send_Connect_request();
        }

        private void bt2_Clicked(object sender, System.EventArgs e)
        {
            SendBT = String.Format("BT2|");
            Send_Connect_request();
        }

        private void bt3_Clicked(object sender, System.EventArgs e)
        {
            SendBT = String.Format("BT3|");
            Send_Connect_request();
        }
    }
}
