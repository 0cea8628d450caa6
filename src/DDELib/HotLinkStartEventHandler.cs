/*
 * Defines the callback signature that takes a sender object and HotLinkStartEventArgs.
 */
namespace DDELib
{
	public delegate void HotLinkStartEventHandler(object sender, HotLinkStartEventArgs e);
}
