/*
 * Reports device position and location-service availability through Android's LocationManager.
 * Subscribing to LocationChanged lazily creates one shared listener that requests updates from
 * every non-passive provider, and removing the last handler disposes it, which stops those
 * updates. Each listener copies incoming fixes into the service's last location and update time,
 * then raises its own event and the service's handlers. TryGetLocation uses a separate one-shot
 * listener raced against a timeout. Provider enable, disable and status callbacks recompute the
 * service state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using System.Linq;
using Java.Interop;

namespace EnCore
{
	public class AndroidLocationService : ILocationService
	{
		/// <summary>
		/// Once any location is stored, fixes whose reported accuracy exceeds this are dropped; the
		/// same value also serves as the minimum distance between updates.
		/// </summary>
		readonly double _desiredAccuracy;

		public AndroidLocationService(double desiredAccuracy = 50, long updateFrequencyInMilliseconds = 5000)
		{
			_desiredAccuracy = desiredAccuracy;
			_minTime = updateFrequencyInMilliseconds;
			_minDistance = (float)desiredAccuracy;

			// Passing null makes the state check fetch and dispose its own LocationManager;
			// nothing can be subscribed yet, so this only seeds _state.
			UpdateServiceState(null);
		}

		Location _lastKnownLocation;
		LocationServiceState _state;
		DateTime _lastLocationUpdateTime;
		ILocationListener _listener;
		Action _handler;
		long _minTime;
		float _minDistance;

		public LocationServiceState State { get { return _state; } }

		public event Action StateChanged;

		public double Accuracy { get; private set; }

		/// <summary>
		/// The first subscriber creates the shared listener, which starts provider updates at once.
		/// </summary>
		public event Action LocationChanged
		{
			add
			{
				if (_listener == null)
				{
					_listener = CreateListener();
				}

				_handler += value;
			}
			remove
			{
				_handler -= value;
				if (_handler == null)
				{
					if (_listener != null)
					{
						_listener.Dispose();
						_listener = null;
					}
				}
			}
		}

		public ILocationListener CreateListener()
		{
			return new LocationListener(this);
		}

		/// <summary>
		/// Whichever task finishes first, the continuation reads the service's stored Location and
		/// then cancels, so the losing side releases its listener. With timeout 3000 and no fix,
		/// the result is whatever Location already held.
		/// </summary>
		public Task<Location> TryGetLocation(int timeout)
		{
			var cts = new CancellationTokenSource();
			var cancel = cts.Token;

			var requestTask = LocationWhenPossible(cancel);
			var timeoutTask = Task.Delay(timeout, cancel);
			return Task<Location>.Factory.ContinueWhenAny(
				new[] { requestTask, timeoutTask }, task =>
				{
					var result = Location;
					cts.Cancel();
					return result;
				});
		}

		/// <summary>
		/// The temporary listener starts its own provider updates; completion comes either from its
		/// first fix or from cancellation, and both paths dispose it.
		/// </summary>
		Task LocationWhenPossible(CancellationToken cancel)
		{
			var tcs = new TaskCompletionSource<Location>();
			var listener = CreateListener();

			Action locationChanged = null;
			locationChanged = () =>
			{
				LocationChanged -= locationChanged;
				var result = listener.Location;

				listener.Dispose();
				tcs.TrySetResult(result);
			};
			listener.LocationChanged += locationChanged;

			cancel.Register(() =>
			{
				listener.LocationChanged -= locationChanged;
				listener.Dispose();
				tcs.TrySetCanceled();
			});

			return tcs.Task;
		}

		public Location Location { get { return _lastKnownLocation; } }

		public DateTime LastLocationUpdateTime { get { return _lastLocationUpdateTime; } }

		/// <summary>
		/// StateChanged fires only when the recomputed state differs from the stored one.
		/// </summary>
		void UpdateServiceState(LocationManager manager)
		{
			var newState = ConvertAuthorizationStatus(manager);
			if (_state != newState)
			{
				_state = newState;
				StateChanged?.Invoke();
			}
		}

		/// <summary>
		/// Only a manager created here is disposed in the finally, never one passed in. The passive
		/// provider is ignored. Example: gps and network listed but both off gives
		/// LocationServicesDisabled, and an empty list gives LocationServicesAgreementsNeeded.
		/// </summary>
		LocationServiceState ConvertAuthorizationStatus(LocationManager manager)
		{
			var created = false;
			if (manager == null)
			{
				manager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
				created = true;
			}

			try
			{
				var names = manager.GetProviders(enabledOnly: false).Where(s => s != LocationManager.PassiveProvider).ToArray();
				if (names.Length == 0)
				{
					return LocationServiceState.LocationServicesAgreementsNeeded;
				}

				var enabled = names.Any(manager.IsProviderEnabled);
				if (!enabled)
				{
					return LocationServiceState.LocationServicesDisabled;
				}

				return LocationServiceState.LocationServicesEnabled;
			}
			finally
			{
				if (created)
				{
					manager.Dispose();
				}
			}
		}

		/// <summary>
		/// Each instance owns its own provider registration; the handle constructor lets the
		/// runtime wrap an existing Java object.
		/// </summary>
		class LocationListener : Java.Lang.Object, ILocationListener, Android.Locations.ILocationListener
		{
			AndroidLocationService _service;
			Location _lastKnownLocation;
			LocationManager _manager;
			IList<string> _providers;
			bool _paused;

			public LocationListener(AndroidLocationService service)
			{
				_service = service;
				StartGeolocatorListening();
			}

			protected LocationListener()
			{
			}

			public LocationListener(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
			{
			}

			public event Action LocationChanged;

			public Location Location { get { return _lastKnownLocation; } }

			public void PauseListening()
			{
				if (_paused)
				{
					return;
				}

				_paused = true;
				StopGeolocatorListening();
			}

			public void ResumeListening()
			{
				if (!_paused)
				{
					return;
				}

				_paused = false;
				StartGeolocatorListening();
			}

			/// <summary>
			/// The null check makes repeated starts no-ops. When no usable provider exists,
			/// _manager stays null so later stop or resume calls do nothing. Updates arrive on the
			/// calling thread's looper, or on the main looper for threads without one.
			/// </summary>
			void StartGeolocatorListening()
			{
				if (_manager != null)
					return;

				_manager = GetManager();
				_service.UpdateServiceState(_manager);
				if (_service.State == LocationServiceState.LocationServicesAgreementsNeeded)
				{
					_manager = null;
					return;
				}

				var looper = Looper.MyLooper() ?? Looper.MainLooper;
				for (var i = 0; i < _providers.Count; i++)
				{
					_manager?.RequestLocationUpdates(_providers[i], _service._minTime, _service._minDistance, this, looper);
				}
			}

			void StopGeolocatorListening()
			{
				if (_manager == null)
					return;

				for (var i = 0; i < _providers.Count; i++)
				{
					_manager?.RemoveUpdates(this);
				}

				_manager = null;
			}

			LocationManager GetManager()
			{
				var manager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
				_providers = manager.GetProviders(enabledOnly: false).Where(s => s != LocationManager.PassiveProvider).ToArray();

				return manager;
			}

			/// <summary>
			/// Instances built without a service, through the protected or handle constructors,
			/// ignore fixes.
			/// </summary>
			void OnLocationChanged(Location location)
			{
				if (_service == null)
				{
					return;
				}

				_lastKnownLocation = location;
				_service._lastKnownLocation = location;
				_service._lastLocationUpdateTime = DateTime.Now;

				LocationChanged?.Invoke();
				_service._handler?.Invoke();
			}

			/// <summary>
			/// Provider updates are removed only on explicit disposal, not on the finalizer path.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					StopGeolocatorListening();
				}
				base.Dispose(disposing);
			}

			#region ILocationListener

			/// <summary>
			/// The first fix is always accepted. After that, with desired accuracy 50, a fix
			/// reporting 120 is discarded. Coordinates are copied before the Java object is
			/// disposed.
			/// </summary>
			void Android.Locations.ILocationListener.OnLocationChanged(Android.Locations.Location location)
			{
				if (!_lastKnownLocation.Undefined && location.Accuracy > _service._desiredAccuracy)
				{
					location.Dispose();
					return;
				}
				
				_service.Accuracy = location.Accuracy;
				var temp = new Location(location.Latitude, location.Longitude);
				location.Dispose();
				OnLocationChanged(temp);
			}
			void Android.Locations.ILocationListener.OnProviderDisabled(string provider)
			{
				if (provider == LocationManager.PassiveProvider)
				{
					return;
				}

				_service.UpdateServiceState(_manager);
			}
			void Android.Locations.ILocationListener.OnProviderEnabled(string provider)
			{
				if (provider == LocationManager.PassiveProvider)
				{
					return;
				}

				_service.UpdateServiceState(_manager);
			}

			/// <summary>
			/// Available and OutOfService both just recompute the service state; other statuses are
			/// ignored.
			/// </summary>
			void Android.Locations.ILocationListener.OnStatusChanged(string provider, Availability status, Bundle extras)
			{
				switch (status)
				{
					case Availability.Available:
						(this as Android.Locations.ILocationListener).OnProviderEnabled(provider);
						break;

					case Availability.OutOfService:
						(this as Android.Locations.ILocationListener).OnProviderDisabled(provider);
						break;
				}
			}

			#endregion
		}
	}
}
