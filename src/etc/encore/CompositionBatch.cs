/*
 * Maps each type to one lazy factory: Replace overwrites any earlier entry, Resolve builds the
 * service once and reuses it, and an unregistered type throws.
 */
using System;
using System.Collections.Generic;

namespace EnCore
{
	public class CompositionBatch : ICompositionBatch
	{
		readonly Dictionary<Type, Lazy<object>> _services = new Dictionary<Type, Lazy<object>>();

		public void Replace<T>(Func<T> factory)
		{
			_services[typeof(T)] = new Lazy<object>(() => factory());
		}

		public T Resolve<T>()
		{
			return (T)_services[typeof(T)].Value;
		}
	}
}
