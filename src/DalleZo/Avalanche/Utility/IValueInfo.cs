/*
 * Describes a value by an ErgonomicName, a live format and a time zone offset, plus a snapshot
 * mode, a refresh call and a change event.
 */
#region Using directives


using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

#endregion

namespace DalleZo.Avalanche.Utility
{
	public delegate void ValueInfoChangedHandler(IValueInfo info);

	public interface IValueInfo
	{
		ErgonomicName ErgonomicName { get; }
		LiveFormatDef LiveFormatDef { get; }
		TimeZoneOffset TimeZoneOffset { get; }
		
		event ValueInfoChangedHandler ValueInfoChangedEvent;

		bool IsSnapshot { get; set; }
		void Refresh();
	}
}
