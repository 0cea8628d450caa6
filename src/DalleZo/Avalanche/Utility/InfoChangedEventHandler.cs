/*
 * Callback signature that receives the IValueLink whose information changed.
 */
#region Using directives

using DalleZo.Avalanche;

#endregion

namespace DalleZo.Avalanche.Utility
{
	public delegate void InfoChangedEventHandler(IValueLink link);
}
