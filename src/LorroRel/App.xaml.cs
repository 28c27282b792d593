/*
 * Loads the app's XAML, then makes AppShell the root page.
 */
using Xamarin.Forms;

namespace LorroRel
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new AppShell();
        }
    }
}
