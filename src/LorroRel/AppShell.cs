/*
 * Builds the app's flyout menu from four titled entries, in the order added. Each entry holds its
 * page's type in a DataTemplate, so a page is made only when its entry is first chosen.
 * Connection_Page opens this flyout again after saving.
 */
using LorroRel.Views;
using Xamarin.Forms;

namespace LorroRel
{
    //**********  FLYOUT MENU OF THE APP'S PAGES  *********//
    public class AppShell : Shell
    {
        public AppShell()
        {
            Items.Add(new ShellContent { Title = "Scan", ContentTemplate = new DataTemplate(typeof(VisScan_Page)) });
            Items.Add(new ShellContent { Title = "Device Configuration", ContentTemplate = new DataTemplate(typeof(Config_Page)) });
            Items.Add(new ShellContent { Title = "Connection", ContentTemplate = new DataTemplate(typeof(Connection_Page)) });
            Items.Add(new ShellContent { Title = "Alarm", ContentTemplate = new DataTemplate(typeof(Alarm_Page)) });
        }
    }
}
