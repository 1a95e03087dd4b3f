// Stand-in for Xamarin.Essentials' Browser, Email and Geolocation (written from TorreVia's calls): what
// the app hands to the phone's browser or mail app is kept (LastOpenedUri, LastMessage) for the phone
// stand-in to show; the phone's position comes from TORREVIA_LOCATION ("latitude,longitude").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public static class Browser
    {
        /// <summary>The last address the app opened in the browser.</summary>
        public static Uri LastOpenedUri { get; private set; }

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            LastOpenedUri = uri ?? throw new ArgumentNullException(nameof(uri));
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        /// <summary>The last e-mail the app opened in the mail app.</summary>
        public static EmailMessage LastMessage { get; private set; }

        public static Task ComposeAsync(EmailMessage message)
        {
            LastMessage = message ?? throw new ArgumentNullException(nameof(message));
            return Task.CompletedTask;
        }
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }
        public TimeSpan Timeout { get; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public static class Geolocation
    {
        /// <summary>The position from TORREVIA_LOCATION; null (no fix) when it is not set.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var setting = Environment.GetEnvironmentVariable("TORREVIA_LOCATION");
            if (string.IsNullOrEmpty(setting)) return Task.FromResult<Location>(null);
            var parts = setting.Split(',');
            if (parts.Length != 2) throw new FormatException("TORREVIA_LOCATION must be \"latitude,longitude\".");
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }
}
