// Stand-in for the Android platform (Mono.Android), which cannot run on these machines: only the members
// that EnCore calls, and a device whose location providers the example and the tests play with test-provider calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Java.Interop
{
	public interface IJavaPeerable : IDisposable
	{
	}
}

namespace Java.Lang
{
	public class Object : Java.Interop.IJavaPeerable
	{
		public Object()
		{
		}

		public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer,
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public sealed class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new Looper();

		// No thread here prepares a looper of its own.
		public static Looper MyLooper()
		{
			return null;
		}
	}
}

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string LocationService = "location";

		public Java.Lang.Object GetSystemService(string name)
		{
			// Any other name gives null here, whereas Android returns the matching system service.
			return name == LocationService ? new Android.Locations.LocationManager() : null;
		}
	}
}

namespace Android.App
{
	public class Application
	{
		public static Android.Content.Context Context { get; } = new Android.Content.Context();
	}
}

namespace Android.Locations
{
	public enum Availability
	{
		OutOfService,
		Available = 2,
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider)
		{
		}

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public float Accuracy { get; set; }
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string PassiveProvider = "passive";

		// The device, shared by every manager: its providers with their enabled state, and the listeners on each.
		static readonly Dictionary<string, bool> _providers = new Dictionary<string, bool> { { PassiveProvider, true } };
		static readonly List<(string Provider, ILocationListener Listener)> _listeners = new List<(string, ILocationListener)>();

		public IList<string> GetProviders(bool enabledOnly)
		{
			lock (_listeners)
			{
				return _providers.Where(p => p.Value || !enabledOnly).Select(p => p.Key).ToList();
			}
		}

		public bool IsProviderEnabled(string provider)
		{
			lock (_listeners)
			{
				return _providers.TryGetValue(provider, out var enabled) && enabled;
			}
		}

		/// <summary>
		/// The times, distance and looper are ignored here: listeners hear every fix at once, on
		/// the caller's thread. Android throttles updates and calls back on the looper's thread.
		/// </summary>
		public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener, Android.OS.Looper looper)
		{
			lock (_listeners)
			{
				_listeners.Add((provider, listener));
			}
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (_listeners)
			{
				_listeners.RemoveAll(l => l.Listener == listener);
			}
		}

		/// <summary>
		/// Android throws unless the provider was first added as a test provider; here any name is
		/// simply created.
		/// </summary>
		public void SetTestProviderEnabled(string provider, bool enabled)
		{
			lock (_listeners)
			{
				_providers[provider] = enabled;
			}
			foreach (var listener in ListenersOf(provider))
			{
				if (enabled)
				{
					listener.OnProviderEnabled(provider);
				}
				else
				{
					listener.OnProviderDisabled(provider);
				}
			}
		}

		public void SetTestProviderLocation(string provider, Location location)
		{
			foreach (var listener in ListenersOf(provider))
			{
				listener.OnLocationChanged(location);
			}
		}

		public void RemoveTestProvider(string provider)
		{
			lock (_listeners)
			{
				_providers.Remove(provider);
				_listeners.RemoveAll(l => l.Provider == provider);
			}
		}

		static ILocationListener[] ListenersOf(string provider)
		{
			lock (_listeners)
			{
				return _listeners.Where(l => l.Provider == provider).Select(l => l.Listener).ToArray();
			}
		}
	}
}

namespace _Microsoft.Android.Resource.Designer
{
	// The Android build generates this from the app's resources.
	public class Resource
	{
	}
}
