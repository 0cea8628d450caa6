/*
 * Defines the callback signature that takes a sender object and HotLinkStopEventArgs.
 */
namespace DDELib
{
	public delegate void HotLinkStopEventHandler(object sender, HotLinkStopEventArgs e);
}
