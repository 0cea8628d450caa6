/*
 * Defines the callback signature that takes a sender object and HotLinkRequestDataEventArgs.
 */
namespace DDELib
{
	public delegate void HotLinkRequestDataEventHandler(object sender, HotLinkRequestDataEventArgs e);
}
