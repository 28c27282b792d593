/*
 * Lets the user view and change the scan server's IP and port, which are kept as strings in
 * Application.Current.Properties under IP_Store and Port_Store. Each time the page appears, it
 * fills both entries from there. Save writes both entries back and then opens the flyout menu.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorroRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Connection_Page : ContentPage
    {
        public Connection_Page()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //**********  READ STORED IP AND PORT AND DISPLAY IN CONNECTION PAGE  *********//
            txt_IP.Text = Application.Current.Properties["IP_Store"] as string;
            txt_Port.Text = Application.Current.Properties["Port_Store"] as string;
        }

        void Save_Clicked(object sender, EventArgs e)
        {
            //**********  UPDATE SCAN SERVER IP AND PORT   *********//
            Application.Current.Properties["IP_Store"] = txt_IP.Text;
            Application.Current.Properties["Port_Store"] = txt_Port.Text;

            //**********  OPEN FLYOUT MENU  *********//
            Shell.Current.FlyoutIsPresented = true;
        }
    }
}
