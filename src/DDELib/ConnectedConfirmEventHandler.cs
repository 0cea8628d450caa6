/*
 * Defines the callback signature that takes a sender object and ConnectedConfirmEventArgs.
 */
namespace DDELib
{
	public delegate void ConnectedConfirmEventHandler(object sender, ConnectedConfirmEventArgs e);
}
