/*
 * Lets modules register service factories; it offers no way to resolve them.
 */
using System;

namespace EnCore
{
	public interface ICompositionBatch
	{
		void Replace<T>(Func<T> factory);
	}
}
