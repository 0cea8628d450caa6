/*
 * Exposes a FormatDefinition, a flag for whether it is available, and an event that passes the
 * source when it changes.
 */
#region Using directives

using System;
using DalleZo.Avalanche;

#endregion

namespace DalleZo.Avalanche.Utility
{
	public delegate void FormatDefChangedEventHandler(IFormatDefSource source);
	
	public interface IFormatDefSource
	{
		Boolean IsFormatDefAvailable { get; }
		FormatDefinition FormatDef { get; }
		
		event FormatDefChangedEventHandler FormatDefChangedEvent;
	}
}
