/*
 * A disposable status source that carries a value, its creation string, a snapshot mode, a refresh
 * call and a value change event.
 */
#region Using directives

using System;

using DalleZo.Avalanche;

#endregion

namespace DalleZo.Avalanche.Utility
{
    public delegate void ValueChangedEventHandler(IValueLink link);

	public interface IValueLink : StatusSource, IDisposable
	{
		Object Value { get; }
		event ValueChangedEventHandler ValueChangedEvent;

		String CreationString { get; }

		bool IsSnapshot { get; set; }
		void Refresh();
	}
}
