/*
 * A latitude and longitude pair. In default(Location), _defined is false, so Undefined marks a
 * struct that no constructor filled.
 */
namespace EnCore
{
	public struct Location
	{
		readonly bool _defined;

		public Location(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
			_defined = true;
		}

		public double Latitude { get; }

		public double Longitude { get; }

		public bool Undefined { get { return !_defined; } }
	}
}
