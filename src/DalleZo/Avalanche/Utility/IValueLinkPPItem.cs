/*
 * Pairs an original string with its processed form, plus ready and error flags and a change event.
 */
#region Using directives

using System;

using DalleZo.Avalanche.Utility;

#endregion

namespace DalleZo.Avalanche.Utility
{
	public interface IValueLinkPPItem : IDisposable
	{
		String OriginalString { get; }
		String ProcessedString { get; }

		bool IsReady { get; }
		bool IsError { get; }
		
		event ValueLinkPPItemEventHandler Changed;
	}
}
