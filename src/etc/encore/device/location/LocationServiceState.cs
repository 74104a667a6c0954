/*
 * Overall state of the device's location providers, as the service reports it.
 */
namespace EnCore
{
	public enum LocationServiceState
	{
		LocationServicesAgreementsNeeded,
		LocationServicesDisabled,
		LocationServicesEnabled,
	}
}
