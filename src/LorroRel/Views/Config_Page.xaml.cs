/*
 * Shows and edits the device settings kept in Application.Current.Properties: device name, device
 * number, ENTRY/EXIT direction and two "true"/"false" flags. OnAppearing loads the stored values
 * into the controls, locks every editable control and starts a TCP check against the stored Scan
 * Server IP and port. If that check connects, Send_Connect_request sends "PW|" to the server and
 * stores the reply as the configuration password. ask_PasswordAsync then prompts for the password,
 * and only a match unlocks the controls and the Save button. All state passes through string
 * entries in Properties rather than fields.
 */
using System;
using System.Linq;
using System.Text;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorroRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Config_Page : ContentPage
    {
        string ReceivedPW;

        public Config_Page()
        {
            // InitializeComponent must run first, because lbl_serial and the other named controls
            // are created from the XAML here.
            InitializeComponent ();

            //DISPLAY SERIAL NUMBER OF THE DEVICE 
            lbl_serial.Text = "Serial No:" + Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            // The Android ID is stored as DeviceSerial_Store whenever the page is built, so the
            // serial is set before the user ever saves.
            Application.Current.Properties["DeviceSerial_Store"] = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Properties is a string-keyed dictionary, so reading a key that was never stored
            // throws. The catch below then shows the configuration alert and skips the remaining
            // loads, such as the flags when DeviceName_Store is missing.
            try
            {
                //**********  READ STORED PROPERTIES AND DISPLAY IN DEVICE CONFIG PAGE  *********//
                if (!string.IsNullOrEmpty(Application.Current.Properties["DeviceName_Store"] as string))
                {
                    txt_DeviceName.Text = Application.Current.Properties["DeviceName_Store"] as string;
                }

                if (!string.IsNullOrEmpty(Application.Current.Properties["DeviceNo_Store"] as string))
                {
                    txt_DeviceNo.Text = Application.Current.Properties["DeviceNo_Store"] as string;
                }

                // With no stored direction, "ENTRY" is saved as the default and the switch keeps
                // its XAML state.
                if (string.IsNullOrEmpty(Application.Current.Properties["Direction_Store"] as string))
                {
                    Application.Current.Properties["Direction_Store"] = "ENTRY";
                }
                
                else
                {
                   // Only the exact string "EXIT" turns the switch on; any other non-empty value
                   // shows ENTRY.
                   if (Application.Current.Properties["Direction_Store"] as string == "EXIT")
                   {
                        sw_direction.IsToggled = true;
                   }

                   else
                   {
                        sw_direction.IsToggled = false;
                   }
                }

                // Any non-empty value other than "true" is rewritten as "false", so the flag is
                // always stored as "true" or "false" after this block.
                if (!string.IsNullOrEmpty(Application.Current.Properties["RegisEnforce_Store"] as string))
                {
                    if (Application.Current.Properties["RegisEnforce_Store"] as string == "true")
                    {
                        Application.Current.Properties["RegisEnforce_Store"] = "true";
                        chk_Reg_enforce.IsChecked = true;
                    }
                    else
                    {
                        Application.Current.Properties["RegisEnforce_Store"] = "false";
                        chk_Reg_enforce.IsChecked = false;
                    }
                }
                
                else
                {
                    Application.Current.Properties["RegisEnforce_Store"] = "false";
                    chk_Reg_enforce.IsChecked = false;
                }

                // Same normalisation as the registration flag: missing, empty or unknown values
                // become "false".
                if (!string.IsNullOrEmpty(Application.Current.Properties["SendIdOnly_Store"] as string))
                {
                    if (Application.Current.Properties["SendIdOnly_Store"] as string == "true")
                    {
                        Application.Current.Properties["SendIdOnly_Store"] = "true";
                        chk_ID_Only.IsChecked = true;
                    }
                    else
                    {
                        Application.Current.Properties["SendIdOnly_Store"] = "false";
                        chk_ID_Only.IsChecked = false;
                    }
                }
                else
                {
                    Application.Current.Properties["SendIdOnly_Store"] = "false";
                    chk_ID_Only.IsChecked = false;
                }
            }

            catch
            {
                 DisplayAlert("Error", "Device configuration must be\ncompleted to continue", "Ok");
            }
            
            //**********  INCREASE CHECKBOX SIZE /VISIBILTY   *********//
            chk_Reg_enforce.ScaleX = 1.1;
            chk_Reg_enforce.ScaleY = 1.1;
            chk_ID_Only.ScaleX = 1.1;
            chk_ID_Only.ScaleY = 1.1;
            // The controls are locked on every appearance, even after an earlier correct password;
            // only ask_PasswordAsync unlocks them again.
            txt_DeviceName.IsEnabled = false;
            txt_DeviceNo.IsEnabled = false;
            chk_ID_Only.IsEnabled = false;
            chk_Reg_enforce.IsEnabled = false;
            Save.IsVisible = false;
            
            //********** TRY TCP CONNECTION AND REQUEST FOR CONFIG PW   *********//
            try_connectionAsync();
        }

        /// <summary>
        /// Save writes the two text fields and the Android ID. The flags are written again from the
        /// checkboxes, although their change handlers already store them on each toggle.
        /// </summary>
        void Save_Clicked(object sender, EventArgs e)
        {
            //**********  UPDATE DEVICE CONFIG INFO   *********//
            Application.Current.Properties["DeviceNo_Store"] = txt_DeviceNo.Text;
            Application.Current.Properties["DeviceName_Store"] = txt_DeviceName.Text;
            Application.Current.Properties["DeviceSerial_Store"] = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);

            if (chk_Reg_enforce.IsChecked)
            {
                Application.Current.Properties["RegisEnforce_Store"] = "true";
            }
            else
            {
                Application.Current.Properties["RegisEnforce_Store"] = "false";
            }

            if (chk_ID_Only.IsChecked)
            {
                Application.Current.Properties["SendIdOnly_Store"] = "true";
            }
            else
            {
                Application.Current.Properties["SendIdOnly_Store"] = "false";
            }

            //**********  OPEN FLYOUT MENU  *********//
            Shell.Current.FlyoutIsPresented = true;
           
        }

        /// <summary>
        /// The direction is stored as soon as the switch changes, without pressing Save.
        /// </summary>
        void sw_OnSwitch(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            if (sw_direction.IsToggled)
            {
                Application.Current.Properties["Direction_Store"] = "EXIT";
            }

            else
            {
                Application.Current.Properties["Direction_Store"] = "ENTRY";
            }
        }

        /// <summary>
        /// The stored value follows the checkbox at once: checked gives "true", unchecked "false".
        /// </summary>
        void OnCheckBoxCheckedChanged(Object sender, CheckedChangedEventArgs e)
        {
            if (chk_Reg_enforce.IsChecked)
            {
                Application.Current.Properties["RegisEnforce_Store"] = "true";
            }
            else
            {
                Application.Current.Properties["RegisEnforce_Store"] = "false";
            }
        }

        void CheckedChanged_IDOnly(Object sender, CheckedChangedEventArgs e)
        {
            if (chk_ID_Only.IsChecked)
            {
                Application.Current.Properties["SendIdOnly_Store"] = "true";
            }
            else
            {
                Application.Current.Properties["SendIdOnly_Store"] = "false";
            }
        }


        /// <summary>
        /// This is an async void method, so OnAppearing does not wait for it; the alerts and the
        /// password prompt appear after the page is shown.
        /// </summary>
        public async void try_connectionAsync()
        {
            //********** READ STORED IP AND PORT   *********//
            string SavedIPStore = Application.Current.Properties["IP_Store"] as string;
            string SavedPortStore = Application.Current.Properties["Port_Store"] as string;

            try
            {
                // ********** TRY TCP CONNECTION  *********//
                System.Net.Sockets.TcpClient client_conn = new System.Net.Sockets.TcpClient();
                // Convert.ToInt32 turns a missing port (null) into 0, while a non-numeric port
                // throws FormatException, which goes to the catch below. A null IP also fails here
                // and ends in the same alert.
                IAsyncResult result = client_conn.BeginConnect(SavedIPStore, Convert.ToInt32(SavedPortStore), null, null);
                // The connect attempt gets one second; if it is not done by then, only the alert
                // is shown and no password request follows.
                if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1)))
                {
                    await DisplayAlert("Connection Error", "No communication with Scan server", "Ok");
                }
                else
                {
                    client_conn.EndConnect(result);
                    // Only the first connected client is kept on the shared Connection instance;
                    // later connections leave the stored one in place.
                    if (Models.Connection.Instance.client == null)
                    {
                        Models.Connection.Instance.client = client_conn;
                    }

                    // Called without await, so any error inside Send_Connect_request is handled by
                    // its own catch blocks and never reaches the catch here.
                    Send_Connect_request();
                }
            }

            //********** DISPLAY ERROR MESSAGE, CANNOT CONNET TO SCAN SERVER   *********//
            catch (Exception ex)
            {
                await DisplayAlert("Connection Error!", "Can not connect to Scan Server\nCheck WiFi connection and make sure Scan Server IP address is correct", "Ok");
            }
        }

        private async void Send_Connect_request()
        {
            var current = Connectivity.ConnectionProfiles;

            try
            {
                //********** READ STORED IP AND PORT   *********//
                string SavedIPStore = Application.Current.Properties["IP_Store"] as string;
                string SavedPortStore = Application.Current.Properties["Port_Store"] as string;

                // The password request is sent only when WiFi is among the active connection
                // profiles; on mobile data alone only the WiFi alert appears.
                if (current.Contains(ConnectionProfile.WiFi))
                {
                    //********** TRY TCP CONNECTION   *********//
                    System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
                    // If this blocking connect fails, the outer catch shows the exception text and
                    // the password prompt is never shown.
                    client.Connect(SavedIPStore, Convert.ToInt32(SavedPortStore));
                    System.Net.Sockets.NetworkStream stream = client.GetStream();

                    try
                    {
                        client = Models.Connection.Instance.client;
                        // The request is the ASCII text "PW|"; the server's reply to it is taken
                        // as the password.
                        string data = "PW|";

                        //********** SEND PW REQUEST TO SCAN SERVER   *********//
                        Byte[] data2 = System.Text.Encoding.ASCII.GetBytes(data);
                        stream.Write(data2, 0, data2.Length);

                        //********** RECEIVE SCAN SERVER REPLY   *********//
                        Byte[] bytesReceived = new Byte[256];
                        // A single Read of up to 256 bytes is taken as the whole reply. For
                        // example, a 6-byte reply gives bytes = 6, and only those 6 bytes are
                        // decoded below.
                        int bytes = stream.Read(bytesReceived, 0, bytesReceived.Length);

                        //********** STORE RECEIVED PASSWORD   *********//
                        Application.Current.Properties["PW_Store"] = System.Text.Encoding.ASCII.GetString(bytesReceived, 0, bytes);
                    }
                    
                    //********** DISPLAY ERROR MESSAGE IF NO RESPONSE FROM SCAN SERVER   *********//
                    catch
                    {
                        await DisplayAlert("Error", "Network not connected", "Ok");
                    }
                    
                    stream.Close();
                    client.Close();

                    // The prompt runs after the exchange even when it failed, comparing against
                    // whatever PW_Store already holds.
                    ask_PasswordAsync();
                }

                else
                {
                    await DisplayAlert("Error", "No WIFI connection\r\nMake sure device is connected to the WIFI network", "Ok");
                }
            }

            catch (Exception ex)
            {
                await DisplayAlert("Error", "xxx"+ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Returns null when PW_Store was never stored, and in that case no entered text can match.
        /// </summary>
        private async void ask_PasswordAsync()
        {
            //********** READ STORED PASSWORD   *********//
            string Stored_PW = Application.Current.Properties.ContainsKey("PW_Store") ? Application.Current.Properties["PW_Store"] as string : null;
            
            //********** ASK PASSWORD FOR USER CONFIG   *********//
            string Entered_PW = await DisplayPromptAsync("Password", "Enter password to change values","OK","Cancel", null, -1, null, "");

            //********** DISAPLE DEVICE CONFIG IF PW INCORRECT OR CANCEL   *********//
            if (string.IsNullOrEmpty(Entered_PW))
            {
                // Cancel or an empty entry leaves the controls locked and ends the prompt loop.
                txt_DeviceName.IsEnabled = false;
                txt_DeviceNo.IsEnabled = false;
                chk_ID_Only.IsEnabled = false;
                chk_Reg_enforce.IsEnabled = false;
                Save.IsVisible = false;
            }
            else
            {
                //********** ALLOW DEVICE CONFIG IF PW CORRECT   *********//
                if (Entered_PW == Stored_PW)
                {
                    txt_DeviceName.IsEnabled = true;
                    txt_DeviceNo.IsEnabled = true;
                    chk_ID_Only.IsEnabled = true;
                    chk_Reg_enforce.IsEnabled = true;
                    Save.IsVisible = true;
                }

                else
                {
                    await DisplayAlert("Error", "Incorrect password!", "Ok");
                    // A wrong password re-prompts by calling itself; the loop ends only on a
                    // match, on Cancel or on an empty entry.
                    ask_PasswordAsync();
                }
            }
        }
    }
}
