// Stand-in for Xamarin.Essentials: the device's network profiles and the app's version.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Essentials
{
    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public static class Connectivity
    {
        // The device is on WiFi; the host or a test can take it away
        public static IEnumerable<ConnectionProfile> ConnectionProfiles { get; set; } = new[] { ConnectionProfile.WiFi };
    }

    public static class VersionTracking
    {
        // The version of the app that asks
        public static string CurrentVersion
        {
            // Unlike Xamarin.Essentials, this gives the calling assembly's two-part version, not
            // the installed app's.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Assembly.GetCallingAssembly().GetName().Version.ToString(2);
        }
    }
}
