/*
 * Defines the callback signature that takes a sender object and DisconnectEventArgs.
 */
namespace DDELib
{
	public delegate void DisconnectEventHandler(object sender,DisconnectEventArgs e);
}
