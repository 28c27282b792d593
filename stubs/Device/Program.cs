// Stand-in for the Newland Android terminal: it loads the device's stored properties from the JSON file named on its
// command line, starts LorroRel on the Shell's first page and prints each page shown; then it reads commands, one a line:
//   go <flyout title>   type <x:Name> <text>   tap <x:Name>   scan <file>   quit
// A two-button alert or a prompt takes the next line as its answer (yes/no, or the text; an empty line cancels).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Xamarin.Forms;

Xamarin.Forms.Internals.Alerts.Show = (title, message, asks) =>
{
    Console.WriteLine($"ALERT {title}: {message.ReplaceLineEndings(" ")}");
    return asks && Console.ReadLine() is { Length: > 0 } answer ? answer : null;
};
Android.Widget.Toast.Shown = text => Console.WriteLine("TOAST " + text);

var app = new LorroRel.App();
foreach (var property in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(args[0])))
    app.Properties[property.Key] = property.Value;
var shell = (Shell)app.MainPage;
shell.CurrentItem = shell.Items[0];
Print();

while (Console.ReadLine() is string line && line != "quit")
{
    var words = line.Split(' ', 3);
    var rest = words.Length > 1 ? line[(words[0].Length + 1)..] : "";
    var shown = Walk(shell.CurrentPage).ToList();
    var element = words.Length > 1 ? shown.FirstOrDefault(e => e.StyleId == words[1]) : null;
    switch (words[0])
    {
        case "go" when shell.Items.FirstOrDefault(item => item.Title == rest) is ShellContent item:
            shell.FlyoutIsPresented = false;
            shell.CurrentItem = item;
            break;
        case "type" when element is InputView { IsEnabled: true, IsReadOnly: false } input:
            input.Text = words.Length > 2 ? words[2] : "";
            break;
        case "tap" when element is Button { IsEnabled: true } button:
            button.SendClicked();
            break;
        case "tap" when element is Switch { IsEnabled: true } toggle:
            toggle.IsToggled = !toggle.IsToggled;
            break;
        case "tap" when element is CheckBox { IsEnabled: true } box:
            box.IsChecked = !box.IsChecked;
            break;
        case "scan" when File.Exists(rest):
            var intent = new Android.Content.Intent("nlscan.action.SCANNER_RESULT");
            intent.PutExtra("SCAN_BARCODE1", Encoding.Latin1.GetString(File.ReadAllBytes(rest)));
            Android.App.Application.Context.SendBroadcast(intent);
            break;
        default:
            Console.WriteLine("? " + line + " (not on this page, disabled, or no such command)");
            continue;
    }
    Print();
}

// The page shown: its visible labels, entries, buttons, switches and check boxes, and the flyout when it is open
void Print()
{
    Console.WriteLine($"== {shell.CurrentItem.Title} ==");
    foreach (var element in Walk(shell.CurrentPage))
    {
        var state = element.IsEnabled ? "" : " (disabled)";
        var text = element switch
        {
            Label label => label.Text,
            InputView input => $"{input.StyleId}: {input.Text} [{input.Placeholder}]{state}{(input.IsReadOnly ? " (read-only)" : "")}",
            Button button => $"[{button.Text}] {button.StyleId}{state}",
            Switch toggle => $"{toggle.StyleId}: {(toggle.IsToggled ? "on" : "off")}{state}",
            CheckBox box => $"{box.StyleId}: {(box.IsChecked ? "[x]" : "[ ]")}{state}",
            _ => null
        };
        if (text != null)
            Console.WriteLine("  " + text);
    }
    if (shell.FlyoutIsPresented)
        Console.WriteLine("FLYOUT: " + string.Join(" | ", shell.Items.Select(item => item.Title)));
}

static IEnumerable<VisualElement> Walk(VisualElement element)
{
    if (element == null || !element.IsVisible)
        yield break;
    yield return element;
    var children = element switch
    {
        StackLayout layout => layout.Children,
        ContentView view => new[] { view.Content },
        ContentPage page => new[] { page.Content },
        _ => Array.Empty<View>()
    };
    foreach (var child in children)
        foreach (var shown in Walk(child))
            yield return shown;
}
