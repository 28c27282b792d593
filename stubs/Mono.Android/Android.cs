// Stand-in for the Android API of Mono.Android: the app's context with its broadcasts, the device's id, and
// toasts, whose text goes to the device's screen through Toast.Shown (the device stand-in prints it, a test reads it).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Android.App
{
    public static class Application
    {
        public static Content.Context Context { get; } = new Content.Context();
    }
}

namespace Android.Content
{
    public class ContentResolver { }

    public class Context
    {
        readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            // Always returns null here, while Android returns the first matching sticky intent, if
            // there is one.
            receivers.Add((receiver, filter));
            return null;
        }

        public void SendBroadcast(Intent intent)
        {
            // Calls matching receivers at once on the caller's thread and matches on one action
            // only, whereas Android delivers broadcasts asynchronously and its filters can also
            // match categories and data.
            foreach (var (receiver, filter) in receivers.ToArray())
                if (filter.Action == intent.Action)
                    receiver.OnReceive(this, intent);
        }
    }

    public class Intent
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        public Intent(string action) => Action = action;
        public string Action { get; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }

    public class IntentFilter
    {
        public IntentFilter(string action) => Action = action;
        public string Action { get; }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            // A stable id of this machine, in the form of an Android id
            public static string GetString(Content.ContentResolver resolver, string name) =>
                Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)), 0, 8).ToLowerInvariant();
        }
    }
}

namespace Android.OS
{
    public static class Build
    {
        public const string Manufacturer = "Newland";
        public const string Model = "Newland stand-in";
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public int Argb;
        /// <summary>
        /// A six-digit string gives an alpha of zero here, while Android makes it opaque, and color
        /// names are not accepted.
        /// </summary>
        public static Color ParseColor(string colorString) => new Color { Argb = (int)Convert.ToUInt32(colorString.TrimStart('#'), 16) };
    }

    public static class PorterDuff
    {
        public enum Mode { SrcIn }
    }

    public enum TypefaceStyle { Normal, Bold }

    public class Typeface
    {
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface();
    }

    public class Drawable
    {
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags { Top = 48 }

    public class View
    {
        internal readonly Dictionary<int, View> children = new Dictionary<int, View>();
        public Graphics.Drawable Background { get; } = new Graphics.Drawable();
        /// <summary>
        /// Searches only direct children, while Android also checks the view itself and every
        /// descendant.
        /// </summary>
        public View FindViewById(int id) => children.TryGetValue(id, out var view) ? view : null;
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Message = 16908299;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class TextView : Views.View
    {
        public string Text { get; set; }
        public Graphics.Typeface Typeface { get; set; }
        public void SetTextColor(Graphics.Color color) { }
    }

    public class Toast
    {
        public static Action<string> Shown = text => { };
        readonly TextView message = new TextView();

        public Views.View View { get; } = new Views.View();

        public static Toast MakeText(Content.Context context, string text, ToastLength duration)
        {
            var toast = new Toast();
            toast.message.Text = text;
            toast.View.children[Resource.Id.Message] = toast.message;
            return toast;
        }

        public void SetGravity(Views.GravityFlags gravity, int xOffset, int yOffset) { }
        public void Show() => Shown(message.Text);
    }
}
