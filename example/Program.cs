/*
 * Runs the location service on this device. Each argument "latitude,longitude,accuracy" becomes a
 * gps fix, and the LocationChanged handler prints it. A final request with a 100 timeout then
 * prints the last known location.
 */
using System;
using System.Globalization;
using Android.Locations;
using EnCore;

namespace Example
{
	// An app on EnCore: registers the location module and follows the position on the stand-in device.
	class Program
	{
		static void Main(string[] args)
		{
			// Invariant culture makes the parsing and printing below use '.' for decimals,
			// whatever the machine's locale is.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			var device = new LocationManager();
			device.SetTestProviderEnabled("gps", true);

			var batch = new CompositionBatch();
			new AndroidLocationModule().RegisterServices(batch);
			var service = batch.Resolve<ILocationService>();
			Console.WriteLine($"State: {service.State}");
			service.LocationChanged += () =>
			{
				Console.WriteLine($"Location: {service.Location.Latitude}, {service.Location.Longitude} ({service.Accuracy} m) at {service.LastLocationUpdateTime}");
			};

			foreach (var arg in args)
			{
				var fix = arg.Split(',');
				device.SetTestProviderLocation("gps", new Android.Locations.Location("gps")
				{
					Latitude = double.Parse(fix[0]),
					Longitude = double.Parse(fix[1]),
					Accuracy = float.Parse(fix[2]),
				});
			}

			var location = service.TryGetLocation(100).Result;
			Console.WriteLine($"TryGetLocation: {location.Latitude}, {location.Longitude}");
		}
	}
}
