/*
 * Defines the callback signature that takes a sender object and ConnectedEventArgs.
 */
namespace DDELib
{
	public delegate void ConnectedEventHandler(object sender, ConnectedEventArgs e);
}
