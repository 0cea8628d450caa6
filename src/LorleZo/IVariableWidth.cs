/*
 * Exposes minimum and maximum widths, raising an event when the minimum changes.
 */
using System;

namespace LorleZo {
	public interface IVariableWidth
	{
		int MinWidth {get;}
		int MaxWidth {get;}

		event EventHandler MinWidthChanged;
	}
}
