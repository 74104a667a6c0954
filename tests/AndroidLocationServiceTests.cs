/*
 * Tests the Android location service that the module registers. The tests drive the device through
 * its test-provider calls and read State, Location, Accuracy and the events back. Every
 * LocationManager shares static provider and listener lists, so a provider set in one test would
 * leak into the next; Dispose therefore removes gps and network after each test. Each test
 * resolves a fresh service through Resolve, sends fixes with Fix and counts LocationChanged calls
 * in _fixes through Count.
 */
using System;
using System.Threading.Tasks;
using Android.Locations;
using Xunit;

namespace EnCore
{
	public class AndroidLocationServiceTests : IDisposable
	{
		/// <summary>
		/// A new manager is only a handle on the shared device, so these test-provider calls reach
		/// the same listeners the service registered.
		/// </summary>
		readonly LocationManager _device = new LocationManager();
		int _fixes;

		static ILocationService Resolve()
		{
			var batch = new CompositionBatch();
			new AndroidLocationModule().RegisterServices(batch);
			return batch.Resolve<ILocationService>();
		}

		/// <summary>
		/// Longitude is the negated latitude, so Fix("gps", 1, 80) sends (1, -1) at 80 m, and one
		/// number checks both coordinates.
		/// </summary>
		void Fix(string provider, double latitude, float accuracy)
		{
			_device.SetTestProviderLocation(provider, new Android.Locations.Location(provider) { Latitude = latitude, Longitude = -latitude, Accuracy = accuracy });
		}

		void Count()
		{
			_fixes++;
		}

		public void Dispose()
		{
			_device.RemoveTestProvider("gps");
			_device.RemoveTestProvider("network");
		}

		[Fact]
		public void ModuleReplacesTheLocationServiceWithOneAndroidLocationService()
		{
			var batch = new CompositionBatch();
			batch.Replace<ILocationService>(() => null);
			new AndroidLocationModule().RegisterServices(batch);
			var service = batch.Resolve<ILocationService>();
			Assert.IsType<AndroidLocationService>(service);
			// Replace overwrote the earlier null factory, and the second Resolve gives the same
			// instance because the batch keeps one Lazy per type.
			Assert.Same(service, batch.Resolve<ILocationService>());
		}

		[Fact]
		public void StateFollowsTheProvidersWhileListening()
		{
			// With only passive on the device the state is AgreementsNeeded; once gps exists but
			// is disabled, it is Disabled.
			Assert.Equal(LocationServiceState.LocationServicesAgreementsNeeded, Resolve().State);
			_device.SetTestProviderEnabled("gps", false);
			var service = Resolve();
			Assert.Equal(LocationServiceState.LocationServicesDisabled, service.State);
			var changes = 0;
			service.StateChanged += () => changes++;
			// The test subscribes before toggling gps, since the state is expected to follow the
			// providers while the service listens.
			service.LocationChanged += Count;
			_device.SetTestProviderEnabled("gps", true);
			Assert.Equal(LocationServiceState.LocationServicesEnabled, service.State);
			_device.SetTestProviderEnabled("gps", false);
			Assert.Equal(LocationServiceState.LocationServicesDisabled, service.State);
			// Two changes: Disabled to Enabled, then back to Disabled.
			Assert.Equal(2, changes);
			service.LocationChanged -= Count;
		}

		[Fact]
		public void StateFollowsProviderStatusButIgnoresPassive()
		{
			_device.SetTestProviderEnabled("gps", false);
			var service = Resolve();
			using var listener = service.CreateListener();
			// The cast works because the created listener also implements Android's listener
			// interface, so the test can call its callbacks directly.
			var android = (Android.Locations.ILocationListener)listener;
			// "network" comes after the listener started, so only its status tells the service.
			_device.SetTestProviderEnabled("network", true);
			// Enabling passive must not count, so the state stays Disabled.
			android.OnProviderEnabled(LocationManager.PassiveProvider);
			Assert.Equal(LocationServiceState.LocationServicesDisabled, service.State);
			android.OnStatusChanged("network", Availability.Available, null);
			Assert.Equal(LocationServiceState.LocationServicesEnabled, service.State);
			// The listener is not registered on network, so disabling it on the device sends no
			// callback; passive's disabling is ignored too, so the state stays Enabled until the
			// OutOfService status.
			_device.SetTestProviderEnabled("network", false);
			android.OnProviderDisabled(LocationManager.PassiveProvider);
			Assert.Equal(LocationServiceState.LocationServicesEnabled, service.State);
			android.OnStatusChanged("network", Availability.OutOfService, null);
			Assert.Equal(LocationServiceState.LocationServicesDisabled, service.State);
		}

		[Fact]
		public void LocationChangedFollowsAcceptedFixesOnEveryProviderButPassive()
		{
			_device.SetTestProviderEnabled("gps", true);
			_device.SetTestProviderEnabled("network", true);
			var service = Resolve();
			service.LocationChanged += Count;
			var start = DateTime.Now;
			Fix("gps", 1, 80);
			Assert.Equal(1, service.Location.Latitude);
			Assert.Equal(-1, service.Location.Longitude);
			Assert.Equal(80, service.Accuracy);
			Assert.InRange(service.LastLocationUpdateTime, start, DateTime.Now);
			// The gps fix at 51 m and the passive fix are both expected to be dropped, leaving
			// latitude 1. The network fix at 50 m is accepted, so _fixes ends at 2.
			Fix("gps", 2, 51);
			Fix(LocationManager.PassiveProvider, 3, 1);
			Assert.Equal(1, service.Location.Latitude);
			Fix("network", 4, 50);
			Assert.Equal(4, service.Location.Latitude);
			Assert.Equal(50, service.Accuracy);
			Assert.Equal(2, _fixes);
			service.LocationChanged -= Count;
			// After unsubscribing, later fixes are expected not to update Location, so latitude
			// stays 4.
			Fix("gps", 5, 1);
			Assert.Equal(4, service.Location.Latitude);
		}

		[Fact]
		public void ListenerFollowsFixesUntilPausedOrDisposed()
		{
			_device.SetTestProviderEnabled("gps", true);
			var listener = Resolve().CreateListener();
			listener.LocationChanged += Count;
			Fix("gps", 1, 10);
			Assert.Equal(1, listener.Location.Latitude);
			listener.PauseListening();
			Fix("gps", 2, 10);
			listener.ResumeListening();
			Fix("gps", 3, 10);
			Assert.Equal(3, listener.Location.Latitude);
			listener.Dispose();
			Fix("gps", 4, 10);
			// Count ran for fixes 1 and 3 only: fix 2 came while paused and fix 4 after Dispose.
			Assert.Equal(2, _fixes);
		}

		[Fact]
		public async Task TryGetLocationGivesTheNextFixElseTheLastKnownAfterTheTimeout()
		{
			_device.SetTestProviderEnabled("gps", true);
			var service = Resolve();
			// No fix has come yet, so the request times out with an undefined Location.
			Assert.True((await service.TryGetLocation(10)).Undefined);
			var request = service.TryGetLocation(60000);
			Fix("gps", 1, 10);
			// WhenAny against a 10 s delay checks that the 60000 request finished early because of
			// the fix, not because of its timeout.
			Assert.Same(request, await Task.WhenAny(request, Task.Delay(10000)));
			Assert.Equal(1, (await request).Latitude);
			// With the fix now known, a request that times out returns it as the last known
			// location.
			Assert.Equal(1, (await service.TryGetLocation(10)).Latitude);
		}
	}
}
