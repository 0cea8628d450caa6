/*
 * Callback signature that receives the IValueLinkPPItem that changed.
 */
#region Using directives


using DalleZo.Avalanche.Utility;

#endregion

namespace DalleZo.Avalanche.Utility
{
	public delegate void ValueLinkPPItemEventHandler(IValueLinkPPItem source);
}
