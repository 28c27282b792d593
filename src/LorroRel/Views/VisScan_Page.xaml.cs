/*
 * Reads barcode broadcasts on an Android device, turns them into identity fields and sends them to
 * a TCP scan server. A broadcast receiver registered in the constructor raises
 * ScanReceiver.TriggerScan, and TriggerScan_Event reads ScanReceiver.scanResult_ASCII, picks one
 * parser by the data's shape and fills the entry boxes. Settings live in
 * Application.Current.Properties: OnAppearing seeds and checks them, the direction switch writes
 * Direction_Store, and SendMessage reads them to build a semicolon-separated record.
 * try_connection tests the server with a one-second connect and leaves the result in
 * bool_tryConnect_success, which the send button checks before calling SendMessage. After a reply
 * is shown, Clear_Fields resets the boxes and the shared scan buffers for the next scan.
 */
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Sockets;
using LorroRel.Models;
using System.Linq;
using System.IO;
using System;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.Text;
using Android.Provider;
using Xamarin.Forms.Internals;

namespace LorroRel.Views
{
    [Android.Content.BroadcastReceiver(Enabled = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisScan_Page : ContentPage
    {
        #region XAMARIN FORMS

        #region MAIN VARIABLES
        /// <summary>
        /// Runs on each appearance. Seeds defaults only when IP_Store is absent, so a stored
        /// configuration is not overwritten. It then copies device name, number and direction into
        /// the UI, fills blank flags with "false", records the Android ID, and starts a connection
        /// test marked as the startup one.
        /// </summary>
        protected override void OnAppearing() //Is called when page is opened
        {

            // The single IP_Store check stands for the whole settings set; if IP_Store exists but
            // another key does not, the Properties indexer below throws KeyNotFoundException,
            // which the catch turns into the "Device Error" alert.
            if (!Application.Current.Properties.ContainsKey("IP_Store"))
            {
                Application.Current.Properties["IP_Store"] = "192.168.0.1";
                Application.Current.Properties["Port_Store"] = "4321";
                Application.Current.Properties["DeviceNo_Store"] = "1";
                Application.Current.Properties["DeviceName_Store"] = "Demo Scan";
                Application.Current.Properties["Direction_Store"] = "ENTRY";
                Application.Current.Properties["SendIdOnly_Store"] = "false";
                Application.Current.Properties["RegisEnforce_Store"] = "false";
                Application.Current.Properties["PW_Store"] = "12345";
            }

            base.OnAppearing();

            try
            {
                if (!string.IsNullOrEmpty(Application.Current.Properties["DeviceNo_Store"] as string) && !string.IsNullOrEmpty(Application.Current.Properties["DeviceName_Store"] as string))
                {
                    txt_DeviceName.Text = Application.Current.Properties["DeviceName_Store"] as string;
                    lbl_DeviceNo.Text = Application.Current.Properties["DeviceNo_Store"] as string;
                }
                else
                {
                    DisplayAlert("Error", "Configure device name and number\nin the Device onfiguration page.", "Ok");
                }

                // Only the exact string "EXIT" turns the switch on; any other non-empty value is
                // shown as it is with the switch off, and an empty value is reset to "ENTRY".
                if (!string.IsNullOrEmpty(Application.Current.Properties["Direction_Store"] as string))
                {
                    lbl_Direction.Text = Application.Current.Properties["Direction_Store"] as string;
                    if ((Application.Current.Properties["Direction_Store"] as string) == "EXIT")
                    {
                        sw_direction.IsToggled = true;
                    }
                    else
                    {
                        sw_direction.IsToggled = false;
                    }
                }
                else
                {
                    lbl_Direction.Text = "ENTRY";
                    Application.Current.Properties["Direction_Store"] = "ENTRY";
                    sw_direction.IsToggled = false;
                }

                // Both flags are compared later against the literal strings "true" and "false", so
                // a blank value is replaced with "false" here.
                if (string.IsNullOrEmpty(Application.Current.Properties["RegisEnforce_Store"] as string))
                {
                    Application.Current.Properties["RegisEnforce_Store"] = "false";
                }

                if (string.IsNullOrEmpty(Application.Current.Properties["SendIdOnly_Store"] as string))
                {
                    Application.Current.Properties["SendIdOnly_Store"] = "false";
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Device Error\nMake sure device is configured in Device Configuration menu - " + ex.Message, "Ok");
            }

            // Stored again on every appearance; SendMessage appends it as the eighth field of each
            // record.
            Application.Current.Properties["DeviceSerial_Store"] = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
             
            // With this flag set, the following try_connection stores its client in
            // Connection.Instance.client even when one is already stored.
            bool_startup_Check = true;
            try_connection();
        }

        /// <summary>
        /// Only broadcasts with this action reach receiver once the constructor registers it.
        /// </summary>
        private IntentFilter m_filter = new IntentFilter("nlscan.action.SCANNER_RESULT");

        readonly ScanReceiver receiver = new ScanReceiver();
        Context context = Android.App.Application.Context;
        

        /// <summary>
        /// Filled by ASCIItoHEX as uppercase hex pairs and read by Convert_Scan; Clear_Fields
        /// empties it, so the scan button only re-decodes a card that has not been sent yet.
        /// </summary>
        string HEX_data;
        string ASCII_data;
        /// <summary>
        /// The digit at hex index 12 of the last decoded card, set by Convert_Scan.
        /// </summary>
        int extraNib_Value;
        /// <summary>
        /// bool_startup_Check is true from OnAppearing until the next successful try_connection;
        /// bool_tryConnect_success carries the result of the last connect test to btn_sendClicked.
        /// </summary>
        bool bool_startup_Check = false;
        bool bool_tryConnect_success = false;

        string ReceivedData;
        string currentVersion = VersionTracking.CurrentVersion;
        bool emptyFields;
        /// <summary>
        /// "0" for entry and "1" for exit; SendMessage recomputes it from Direction_Store before
        /// each send and sends it as the last field.
        /// </summary>
        string direction_Mode = "0";

        /// <summary>
        /// Returns true only when the key exists and maps to expectedValue; a missing key gives
        /// false instead of an exception. Example: with {"a": 1}, ("a", 1) gives true, ("a", 2)
        /// false and ("b", 1) false.
        /// </summary>
        public bool ContainsKeyValue(Dictionary<string, int> dictionary, string expectedKey, int expectedValue)
        {
            int actualValue;
            if (!dictionary.TryGetValue(expectedKey, out actualValue))
            {
                return false;
            }
            return actualValue == expectedValue;
        }

        /// <summary>
        /// Each constructed page adds its handler to the static ScanReceiver.TriggerScan event and
        /// registers the receiver with the application context for the scanner action.
        /// </summary>
        public VisScan_Page()
        {
            InitializeComponent();

            ScanReceiver.TriggerScan += TriggerScan_Event; 

            context.RegisterReceiver(receiver, m_filter);

            lbl_version.Text = "Version: " + currentVersion + " - Device No:";
        }
        #endregion

        #region BUTTON EVENTS

        void btn_sendClicked(object sender, EventArgs e)
        {
            try
            {
                // A missing IP_Store or Port_Store key throws here and lands in the catch with the
                // connection alert.
                if (string.IsNullOrEmpty(Application.Current.Properties["IP_Store"] as string) || string.IsNullOrEmpty(Application.Current.Properties["Port_Store"] as string))
                {
                    DisplayAlert("Error", "Server address and port number must be configured\nin the connection page.","Ok");
                }
                else
                {
                    try_connection(); 

                    // This check works because try_connection, an async void method, runs
                    // synchronously up to its first await and on success sets the flag to true
                    // without awaiting anything; on failure the flag stays false. Resetting it
                    // before SendMessage makes every press test the connection again.
                    if (bool_tryConnect_success)
                    {
                        bool_tryConnect_success = false;
                        SendMessage();
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Connection Error", "Server IP address and port number must be configured"
                    +"in the Connection page. - " + ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Re-runs the decoder on HEX_data, which clears all five entry boxes first; after a send
        /// HEX_data is empty, so the press only clears them.
        /// </summary>
        void btn_scanClicked(object sender, EventArgs e)
        {
            
            Convert_Scan();
        }

        #endregion

        #region TRIGGER SCAN EVENT

        /// <summary>
        /// Handles each scanner broadcast. The parser is chosen by testing the raw text in a fixed
        /// order: leading '%' licence, first three characters numeric, hex of characters 4 to 6
        /// equal to "480100", presence of "|RSA|", length under 20, and otherwise the hex-decoded
        /// card path. Earlier tests win, so a compact QR string that starts with three digits is
        /// taken as a plain ID.
        /// </summary>
        public void TriggerScan_Event()
        {
            // A null result is treated as empty text, which falls through to the short-text branch
            // and blanks txt_ID.
            string x = ScanReceiver.scanResult_ASCII ?? ""; 
            string hex_indi = x.Length >= 7 ? ASCIItoHEX_string(x.Substring(4, 3)) : ""; //Barcode type must be first element of barcode #barcodedata

            // Single characters with codes 0xD7 and 0xF7, used below as field delimiters.
            string D7 = hexToASCII("D7");
            string F7 = hexToASCII("F7");

            string x_indi = x.Length > 0 ? x.Substring(0, 1) : "";

            bool bool_numericCheck, bool_compCheck;
            int x_int;

            // int.TryParse accepts a leading sign or spaces, so "123ABC" passes via "123" and
            // "-12abc" via "-12"; text shorter than three characters is parsed whole.
            bool_numericCheck = int.TryParse(x.Length >= 3 ? x.Substring(0, 3) : x, out x_int);
            bool_compCheck = x.Contains("|RSA|");
            
            if (x_indi == "%") //EP LICENCE HANDLER
            {
                // The licence text lies between the sixth and seventh '%'. Example: in
                // "%a%b%c%d%e%LIC1%f" these are at 10 and 15, so the substring starts at 11 with
                // length 4, giving "LIC1". Fewer than seven '%' leaves txt_Licence unchanged.
                int endIndexOf_B = GetIndex(x, '%', 6);

                int endIndexOf_R = GetIndex(x, '%', 7);

                if (endIndexOf_B >= 0 && endIndexOf_R > endIndexOf_B)
                {
                    string licence_Result = x.Substring(endIndexOf_B + 1, endIndexOf_R - endIndexOf_B - 1);

                    txt_Licence.Text = licence_Result;
                }
                
            }
            else if (bool_numericCheck) // TEXTBOX FORMAT
            {
                // Digit-led data is taken whole as the ID, and the expiry box receives the scan
                // time.
                txt_ID.Text = x;
                txt_Expiry.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            }
            else if (hex_indi == "480100") //NAMIBIAN ID
            {   
                lbl_Country.Text = "Namibian Citizen";

                // Surname runs from index 13 to the first F7, initials follow it up to the second
                // F7, and the ID starts after the second D7 past that point and ends at the next
                // F7. Each IndexOf in the chain yields -1 once an earlier delimiter is missing.
                int firstIndexOf_F7 = x.IndexOf(F7);
                int endIndexOf_F7 = firstIndexOf_F7 >= 0 ? x.IndexOf(F7, (firstIndexOf_F7 + 1)) : -1;
                int firstIndexOf_D7 = endIndexOf_F7 >= 0 ? x.IndexOf(D7, (endIndexOf_F7 + 1)) : -1;
                int endIndexOf_D7 = firstIndexOf_D7 >= 0 ? x.IndexOf(D7, (firstIndexOf_D7 + 1)) : -1;

                // Guards every Substring below: the first F7 must be at index 13 or later, the
                // initials length must not be negative, and a character must follow the second D7.
                // Any failure leaves the boxes unchanged.
                if (firstIndexOf_F7 < 13 || endIndexOf_F7 < firstIndexOf_F7 + 2 || endIndexOf_D7 < 0 || endIndexOf_D7 + 1 >= x.Length)
                {
                    return;
                }

                txt_Surname.Text = x.Substring(13, (firstIndexOf_F7 - 13));
                // The length subtracts 2, so the character just before the second F7 is left out;
                // with F7 at 20 and 25 the initials are indices 21 to 23.
                txt_Initials.Text = x.Substring((firstIndexOf_F7 + 1), (endIndexOf_F7 - firstIndexOf_F7 - 2));
                // Uses the culture's default format, unlike the fixed pattern in the other
                // branches.
                txt_Expiry.Text = DateTime.Now.ToString();

                // Two D7 characters in a row mark a card with no ID; SendMessage rejects the fixed
                // text set here.
                if (x.Substring((endIndexOf_D7 + 1), 1) == D7)
                {
                    txt_ID.Text = "ID not available";                                                                     //ID not available CHECK
                }
                else
                {
                    // If no F7 follows, txt_ID keeps its previous text.
                    int endIndexOf_ID = x.IndexOf(F7, (endIndexOf_D7 + 1));
                    if (endIndexOf_ID > endIndexOf_D7)
                    {
                        txt_ID.Text = x.Substring((endIndexOf_D7 + 1), (endIndexOf_ID - endIndexOf_D7 - 1));
                    }
                }

            }
            else if (bool_compCheck) // COMPACT 40 QR CODE DATA SCANNED - 40 MAXIMUM
            {
                // Surname is before the first '|', initials between the first and second, ID
                // between the fourth and fifth. Example: "DOE|J|RSA|X|7701|D" has pipes at 3, 5,
                // 9, 11 and 16, giving "DOE", "J" and "7701".
                int first_Value = x.IndexOf('|');
                int first_R = x.IndexOf('|', (first_Value + 1));
                int first_S = x.IndexOf('|', (first_R + 1));
                int first_A = x.IndexOf('|', (first_S + 1));
                int first_Dev = x.IndexOf('|', (first_A + 1));

                // With fewer than five pipes some IndexOf returns -1, which these ordering checks
                // catch before any Substring runs.
                if (first_Value < 0 || first_R <= first_Value || first_S <= first_R || first_A <= first_S || first_Dev <= first_A)
                {
                    return;
                }

                txt_Surname.Text = x.Substring(0, first_Value);
                txt_Initials.Text = x.Substring(first_Value + 1, first_R - first_Value - 1);
                txt_ID.Text = x.Substring(first_A + 1, (first_Dev - first_A - 1));
                txt_Expiry.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

            }
            else if (!(bool_numericCheck) & !(bool_compCheck) & (x.Length < 20))
            {
                // Any other text shorter than 20 characters becomes the ID unchanged.
                txt_ID.Text = x;
                txt_Expiry.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            }
            else // SA ID CARD SCANNED
            {
                // Converts the raw text into HEX_data and decodes it; Convert_Scan clears the
                // boxes first, so a failed decode leaves them empty while the label still changes.
                // Text only reaches here non-null and at least 20 characters long.
                ASCIItoHEX();
                Convert_Scan();
                 lbl_Country.Text = "South African Citizen";
                 
            }

        }

        #endregion

        #region SENDING

        /// <summary>
        /// Validates the boxes, then over WiFi opens a new TCP connection, writes one record and
        /// reads one reply. Checks run in order: ID present and not "ID not available", licence
        /// present when RegisEnforce_Store is "true", then names. Missing names pass only after the
        /// user confirms an ID-only send with SendIdOnly_Store "true"; with "false" the send stops,
        /// and any other value matches neither branch so sending continues.
        /// </summary>
        [Obsolete]
        public async void SendMessage()
        {
            if(string.IsNullOrEmpty(txt_Initials.Text) || string.IsNullOrEmpty(txt_Surname.Text))
            {
                emptyFields = true;
            }
            else
            {
                emptyFields = false;
            }
            //ID CHECKS
            if(string.IsNullOrEmpty(txt_ID.Text) || txt_ID.Text == "ID not available")
            {
                await DisplayAlert("Send Error", "Must be valid ID\nScan ID number or enter unique ID number", "Ok");
                return;
            }
            else if (Application.Current.Properties["RegisEnforce_Store"] as string == "true" && string.IsNullOrEmpty(txt_Licence.Text)) 
            {
                await DisplayAlert("Send Error", "Vehicle license must be scanned\nScan vehicle license before sending", "Ok");
                return;
            }

            if(emptyFields && (Application.Current.Properties["SendIdOnly_Store"] as string == "true") )
            {
                var result = await DisplayAlert("Send Data", "Do you want to send ID only?", "Yes", "No");
                if (result == true)
                {
                    txt_Initials.Text = "No Name";
                    txt_Surname.Text = "No Surname";
                    txt_Expiry.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                }
                else
                {
                    return;
                }
            }
            else if(emptyFields && (Application.Current.Properties["SendIdOnly_Store"] as string == "false"))
            {
                await DisplayAlert("Send Error", " Name/Initials and Surname Required", "Ok");
                return;
            }
            



            // Only the WiFi profile is accepted; a device connected through another profile alone
            // gets the "No WIFI" alert.
            if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi)) //Checking for WIFI network connection
            {
                try
                {
                    if ((Application.Current.Properties["Direction_Store"] as string) == "EXIT")
                    {
                        direction_Mode = "1";
                    }
                    else
                    {
                        direction_Mode = "0";
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", "1----" + ex.Message, "Ok");
                }

                try
                {
                    // A missing key throws here and is caught by the outer catch, which reports
                    // the server as unreachable.
                    string serverIP = Application.Current.Properties["IP_Store"] as string;
                    string serverPort = Application.Current.Properties["Port_Store"] as string;

                    string devSerial = Application.Current.Properties["DeviceSerial_Store"] as string;

                    if (string.IsNullOrEmpty(serverIP) || string.IsNullOrEmpty(serverPort))
                    {
                        await DisplayAlert("Error", "No connection with server", "Ok");
                        return;
                    }
                    else
                    {
                        //Sending scan data
                        try
                        {
                            TcpClient client = new TcpClient();
                            // A non-numeric port makes Convert.ToInt32 throw, which the bare catch
                            // below treats like a connect failure. Connect blocks the calling
                            // thread until it succeeds or fails.
                            client.Connect(serverIP, Convert.ToInt32(serverPort));

                            NetworkStream stream = client.GetStream();
                            client = Connection.Instance.client;

                            // Nine fields joined by ';': initials, surname, ID, expiry, licence,
                            // device name, device number, device serial, direction. Encoding.ASCII
                            // turns any character above 127 into '?'.
                            string message = txt_Initials.Text + ";" + txt_Surname.Text + ";" + txt_ID.Text +
                                            ";" + txt_Expiry.Text + ";" + txt_Licence.Text + ";" + txt_DeviceName.Text +
                                            ";" + lbl_DeviceNo.Text + ";" + devSerial + ";" + direction_Mode;

                            var data = Encoding.ASCII.GetBytes(message);
                            stream.Write(data, 0, data.Length);

                            data = new byte[256];
                            // One Read call keeps at most 256 bytes of the reply. If the server
                            // closes without replying, bytes is 0 and ReceivedData is empty, which
                            // goes on to be shown as an empty toast.
                            int bytes = stream.Read(data, 0, data.Length);

                            ReceivedData = Encoding.ASCII.GetString(data, 0, bytes);

                            stream.Close();
                            client.Close();

                        }
                        catch
                        {
                            // Any failure while connecting, writing or reading ends the send here
                            // with a new connection test; the boxes keep their text so the user
                            // can retry.
                            await DisplayAlert("Error", "Network not connected", "Ok");
                            try_connection();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", "Can not connect to Scan Server\nMake sure Scan Server IP address is correct", "Ok");
                    return;
                }
                try
                {
                // A reply containing "Error" is shown as an alert, any other as a toast;
                // Clear_Fields runs after either, so the boxes are emptied even after an error
                // reply.
                if (ReceivedData.Contains("Error"))
                {
                    await DisplayAlert("Error!", ReceivedData, "Ok");
                }
                else
                {

                    // An exception while styling the toast skips Clear_Fields and is reported by
                    // the catch below with the "3----" prefix.
                    Toast simpleToast = Toast.MakeText(context, ReceivedData, ToastLength.Long);
                            var view = simpleToast.View;
                        //Gets the actual oval background of the Toast then sets the colour filter
                            simpleToast.View.Background.SetColorFilter(
                                    Android.Graphics.Color.ParseColor("#D74A49"), Android.Graphics.PorterDuff.Mode.SrcIn);

                        //Gets the TextView from the ToastTemplate and sets font size, colour, etc
                            TextView text = (TextView)view.FindViewById(Android.Resource.Id.Message);
                            Android.Graphics.Typeface tf = Android.Graphics.Typeface.Create("customfont", Android.Graphics.TypefaceStyle.Bold);
                            text.Typeface = tf;
                            text.SetTextColor(Android.Graphics.Color.ParseColor("#FFFFFFFF"));
                            // Placed near the top with a 350-pixel vertical offset.
                            simpleToast.SetGravity(Android.Views.GravityFlags.Top, 0, 350);

                            simpleToast.Show();
                }

                
                    Clear_Fields(); //Clear scan when successfull
                }

                catch(Exception ex)
                {
                    await DisplayAlert("Error", "3----" + ex.Message, "Ok");
                }
            }
            else
            {
                await DisplayAlert("Error", "No WIFI connection\r\nMake sure device is connected to the WIFI network", "Ok");
            }
        }

        /// <summary>
        /// Tests whether the server accepts a TCP connection within one second; BeginConnect plus
        /// WaitOne blocks the caller for up to that second. A timeout shows an alert and sets the
        /// flag false, while a bad address or port throws and shows the other alert. On success the
        /// client is stored in Connection.Instance.client on the startup call or when none is
        /// stored; otherwise the stored client is left as it is.
        /// </summary>
        public async void try_connection()
        {

            string serverIP = Application.Current.Properties["IP_Store"] as string;
            string serverPort = Application.Current.Properties["Port_Store"] as string;

            try
            {

                TcpClient client = new TcpClient();

                var result = client.BeginConnect(serverIP, Convert.ToInt32(serverPort), null, null);

                var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1));

                if (!success)
                {
                    await DisplayAlert("Connection Error", "No communication with Scan server", "Ok");
                    bool_tryConnect_success = false;
                    return;
                }

                client.EndConnect(result);

                
                bool_tryConnect_success = true;

                if (bool_startup_Check)
                {
                    bool_startup_Check = false;
                    Connection.Instance.client = client;
                }
                else if (Connection.Instance.client == null)
                {
                    Connection.Instance.client = client;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Connection Error!", "Can not connect to Scan Server\nCheck WiFi connection and make sure Scan Server IP address is correct", "Ok");
            }
        }
        #endregion

        #region HELPER METHODS
        /// <summary>
        /// Converts the whole scanner result to uppercase hex, two digits per character, into
        /// HEX_data for Convert_Scan. It throws if scanResult_ASCII is null.
        /// </summary>
        void ASCIItoHEX()
        {
            char[] charValues = ScanReceiver.scanResult_ASCII.ToCharArray();
            string hexOutput = "";
            foreach (char _eachChar in charValues)
            {
                // Get the integral value of the character.
                int value = Convert.ToInt32(_eachChar);
                // Convert the decimal value to a hexadecimal value in string form.
                hexOutput += String.Format("{0:X2}", value);
            }

            HEX_data = hexOutput;
        }

        /// <summary>
        /// Decodes a card held in HEX_data. The five boxes are cleared first and each guard returns
        /// early, so any failed step leaves them empty. The hex digit at index 12 sets
        /// Class_LicDecode.bigPositive before MainDecoding runs: 0 to 8 gives true, while 9, a
        /// letter or any non-digit gives false. Example: "0123456789AB7..." has '7' there, so it is
        /// true.
        /// </summary>
        void Convert_Scan()
        {
            txt_Initials.Text = "";
            txt_Surname.Text = "";
            txt_ID.Text = "";
            txt_Licence.Text = "";
            txt_Expiry.Text = "";

            string data_hex = HEX_data;

            if (string.IsNullOrEmpty(data_hex) || data_hex.Length < 13)
            {
                return;
            }

            string extraNib = data_hex.Substring(12, 1);
            extraNib_Value = 0;

            if (int.TryParse(extraNib, out extraNib_Value))
            {
                if (extraNib_Value < 9)
                {
                    Class_LicDecode.bigPositive = true;
                }
                else
                {
                    Class_LicDecode.bigPositive = false;
                }
            }
            else
            {
                Class_LicDecode.bigPositive = false;
            }

            // The result is read as hex pairs; an empty result ends decoding.
            string results = Class_LicDecode.MainDecoding(data_hex);

            if (string.IsNullOrEmpty(results))
            {
                return;
            }

            ASCII_data = hexToASCII(results);

            // At least 210 characters are needed so the 200-character window starting at index 10
            // fits.
            if (ASCII_data.Length < 210)
            {
                return;
            }

            string trimASCII = ASCII_data.Substring(10, 200);

            List<int> marker_locations = new List<int>();
            marker_locations.Clear();
            // Collects every '?' position in the window in ascending order; the fields sit between
            // these markers.
            int marker_location = trimASCII.IndexOf('?');
            while (marker_location > -1)
            {
                marker_locations.Add(marker_location);
                marker_location = trimASCII.IndexOf('?', (marker_location + 1));
            }

            // Requires 12 markers and 13 characters after the twelfth. Surname lies between the
            // fourth and fifth markers, initials between the fifth and sixth, and the ID is the 13
            // characters after the twelfth; with the fourth and fifth at 3 and 9 the surname is
            // indices 4 to 8.
            if (marker_locations.Count < 12 || marker_locations[11] + 1 + 13 > trimASCII.Length)
            {
                return;
            }

            txt_Surname.Text = trimASCII.Substring(marker_locations[3] + 1, (marker_locations[4] - marker_locations[3] - 1));
            txt_Initials.Text = trimASCII.Substring(marker_locations[4] + 1, (marker_locations[5] - marker_locations[4] - 1));
            txt_ID.Text = trimASCII.Substring(marker_locations[11] + 1, 13);
            txt_Expiry.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
        }

        /// <summary>
        /// Reads two characters at a time as a base-16 value and appends it as one char; a trailing
        /// odd character is ignored, so "41424" gives "AB". A pair that is not hex makes
        /// Convert.ToInt32 throw FormatException.
        /// </summary>
        public static string hexToASCII(string hex)
        {
            // initialize the ASCII code string as empty.
            string ascii = "";
            for (int i = 0; i + 1 < hex.Length; i += 2)
            {
                // extract two characters from hex string
                string part = hex.Substring(i, 2);

                // change it into base 16 and
                // typecast as the character
                char ch = (char)Convert.ToInt32(part, 16);

                // add this char to final ASCII string
                ascii = ascii + ch;
            }
            return ascii;
        }

        /// <summary>
        /// Counts from 1, so n = 1 finds the first match. Example: "%a%b" with '%' and n = 2
        /// returns 2; fewer than n matches, or n of 0 or less, returns -1.
        /// </summary>
        public int GetIndex(string s, char t, int n)            // Get the index of the nth appearance of a char in a string
        {
            int count = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == t)
                {
                    count++;
                    if (count == n)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Does the same as ASCIItoHEX but returns the text: "AB" gives "4142". X2 only sets a
        /// minimum width, so characters above 0xFF give more digits and three of them can never
        /// equal a six-digit code.
        /// </summary>
        string ASCIItoHEX_string(string ascii_str)
        {
            char[] charValues = ascii_str.ToCharArray();
            string hexOutput = "";
            foreach (char _eachChar in charValues)
            {
                // Get the integral value of the character.
                int value = Convert.ToInt32(_eachChar);
                // Convert the decimal value to a hexadecimal value in string form.
                hexOutput += String.Format("{0:X2}", value);
            }
            return hexOutput;
        }
        #endregion
        #endregion

        #region DEVICE FUNCTION SPECIFIC METHODS
        /// <summary>
        /// Returns the model alone when it already starts with the manufacturer, so "Maker" with
        /// "Maker Z1" and "Maker" with "Z1" both give "Maker Z1". StartsWith here is case-sensitive
        /// and culture-sensitive.
        /// </summary>
        public static string getDeviceName()
        {
            string Manufacturer = Android.OS.Build.Manufacturer;
            string Model = Android.OS.Build.Model;
            if (Model.StartsWith(Manufacturer))
                return Model;

            return Manufacturer + " " + Model;
        }
        #endregion

        #region ENTRY CLEAR FUNCTION
        /// <summary>
        /// Also resets HEX_data and the shared ScanReceiver.scanResult_ASCII, so a scan button
        /// press after a send finds no data to decode.
        /// </summary>
        void Clear_Fields()
        {
            txt_Initials.Text = "";
            txt_Surname.Text = "";
            txt_ID.Text = "";
            txt_Expiry.Text = "";
            txt_Licence.Text = "";
            HEX_data = "";
            lbl_Country.Text = "CALLAREL-Scan";
            ScanReceiver.scanResult_ASCII = "";

            txt_ScanInfo.Text = "";

        }
        #endregion

        #region ENTRY/EXIT SWITCH

        /// <summary>
        /// Stores "EXIT" or "ENTRY" in Direction_Store and mirrors it to the label; SendMessage
        /// turns that into "1" or "0". OnAppearing's IsToggled assignment can run this handler as
        /// well.
        /// </summary>
        private void sw_OnSwitch(object sender, ToggledEventArgs e)
        {
            if(sw_direction.IsToggled == true)
            {
                Application.Current.Properties["Direction_Store"] = "EXIT";

                lbl_Direction.Text = Application.Current.Properties["Direction_Store"] as string;
            }
            else
            {
                Application.Current.Properties["Direction_Store"] = "ENTRY";

                lbl_Direction.Text = Application.Current.Properties["Direction_Store"] as string;
            }

            
        }
        #endregion
    }
}
