/*
 * A location subscription that can be paused, resumed, and disposed to stop.
 */
using System;

namespace EnCore
{
	public interface ILocationListener : IDisposable
	{
		event Action LocationChanged;

		Location Location { get; }

		void PauseListening();

		void ResumeListening();
	}
}
