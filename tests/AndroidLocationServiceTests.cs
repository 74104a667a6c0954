using System;
using Android.Locations;
using Xunit;

namespace EnCore
{
	public class AndroidLocationServiceTests : IDisposable
	{
		readonly LocationManager _device = new LocationManager();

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
			Assert.Same(service, batch.Resolve<ILocationService>());
		}
	}
}
