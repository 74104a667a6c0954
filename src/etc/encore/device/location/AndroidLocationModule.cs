/*
 * Registers AndroidLocationService as the composition's ILocationService, replacing any earlier
 * registration.
 */
using System;

namespace EnCore
{
	public sealed class AndroidLocationModule : Module
	{
		public override void RegisterServices(ICompositionBatch batch)
		{
			batch.Replace<ILocationService>(() => new AndroidLocationService());
		}
	}
}
