/*
 * Exposes a last time with its time zone offset, a flag for whether it is available, and an event
 * that passes the source when they change.
 */
#region Using directives

using System;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

#endregion

namespace DalleZo.Avalanche.Utility
{
	public delegate void LastTimeChangedEventHandler(ILastTimeSource source);

	public interface ILastTimeSource
	{
		Boolean IsLastTimeAvailable { get; }
		DateTime LastTime { get; }
		TimeZoneOffset LastTimeZoneOffset { get; }

		event LastTimeChangedEventHandler LastTimeChangedEvent;
	}
}
