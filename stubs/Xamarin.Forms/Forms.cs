// Stand-in for Xamarin.Forms: the elements, pages, Shell and Application that LorroRel uses, with nothing drawn.
// Alerts and prompts go to the platform through Xamarin.Forms.Internals.Alerts.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }

    public class Application
    {
        public Application() => Current = this;
        public static Application Current { get; private set; }
        /// <summary>
        /// A plain in-memory dictionary here, so nothing survives a restart, while Xamarin.Forms
        /// saves Properties and loads them again on the next start.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public Page MainPage { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
    }

    public class ResourceDictionary : Dictionary<string, object> { }

    [ContentProperty("Setters")]
    public class Style
    {
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public class Setter
    {
        public string Property { get; set; }
        public string Value { get; set; }
    }

    public class VisualElement
    {
        public string StyleId { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
    }

    public class View : VisualElement { }

    public class Page : VisualElement
    {
        internal readonly Dictionary<string, object> names = new Dictionary<string, object>();

        protected virtual void OnAppearing() { }
        public void SendAppearing() => OnAppearing();
        public T FindByName<T>(string name) => names.TryGetValue(name, out var element) ? (T)element : default;

        public Task DisplayAlert(string title, string message, string cancel)
        {
            Alerts.Show(title, message, false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The accept and cancel texts are ignored here, while Xamarin.Forms shows them as the two
        /// buttons.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            Task.FromResult(string.Equals(Alerts.Show(title, message, true), "yes", StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Ignores the button texts, placeholder, maxLength, keyboard and initialValue, which
        /// Xamarin.Forms shows or applies in the prompt.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept, string cancel, string placeholder, int maxLength, object keyboard, string initialValue) =>
            Task.FromResult(Alerts.Show(title, message, true));
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public View Content { get; set; }
    }

    public class Shell : Page
    {
        ShellContent currentItem;
        public static Shell Current => Application.Current?.MainPage as Shell;
        /// <summary>
        /// Setting this opens or closes nothing here, unlike Xamarin.Forms, which shows or hides
        /// the flyout.
        /// </summary>
        public bool FlyoutIsPresented { get; set; }
        public IList<ShellContent> Items { get; } = new List<ShellContent>();

        // Choosing an item shows its page, made the first time, and the page appears
        public ShellContent CurrentItem
        {
            get => currentItem;
            set { currentItem = value; CurrentPage.SendAppearing(); }
        }

        public Page CurrentPage => (Page)(currentItem.Content ??= currentItem.ContentTemplate.CreateContent());
    }

    public class ShellContent
    {
        public string Title { get; set; }
        public DataTemplate ContentTemplate { get; set; }
        public object Content { get; set; }
    }

    public class DataTemplate
    {
        readonly Type type;
        public DataTemplate(Type type) => this.type = type;
        public object CreateContent() => Activator.CreateInstance(type);
    }

    [ContentProperty("Content")]
    public class ContentView : View
    {
        public View Content { get; set; }
    }

    public class ScrollView : ContentView { }

    [ContentProperty("Children")]
    public class StackLayout : View
    {
        public IList<View> Children { get; } = new List<View>();
    }

    public class Label : View
    {
        public string Text { get; set; }
    }

    public class Image : View { }

    public class InputView : View
    {
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public bool IsReadOnly { get; set; }
    }

    public class Entry : InputView { }

    public class Editor : InputView { }

    public class Button : View
    {
        public string Text { get; set; }
        public Style Style { get; set; }
        public event EventHandler Clicked;
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Switch : View
    {
        bool isToggled;
        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled
        {
            get => isToggled;
            set { if (isToggled == value) return; isToggled = value; Toggled?.Invoke(this, new ToggledEventArgs(value)); }
        }
    }

    public class CheckBox : View
    {
        bool isChecked;
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        public bool IsChecked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value)); }
        }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }
}

namespace Xamarin.Forms.Internals
{
    // The platform's side of alerts and prompts, set by the device stand-in or a test: (title, message, asks) gives
    // the answer; asks is true for a two-button alert ("yes" accepts) or a prompt (the text), and null cancels
    public static class Alerts
    {
        public static Func<string, string, bool, string> Show = (title, message, asks) => null;
    }
}
