/*
 * Device location service: provider state, the last accepted fix with its accuracy and time,
 * change events, one-shot requests and separate listeners.
 */
using System;
using System.Threading.Tasks;

namespace EnCore
{
	public interface ILocationService
	{
		LocationServiceState State { get; }

		event Action StateChanged;

		double Accuracy { get; }

		event Action LocationChanged;

		ILocationListener CreateListener();

		Task<Location> TryGetLocation(int timeout);

		Location Location { get; }

		DateTime LastLocationUpdateTime { get; }
	}
}
