/*
 * Defines the callback signature that takes a sender object and RequestDataEventArgs.
 */
namespace DDELib
{
	public delegate void RequestDataEventHandler(object sender, RequestDataEventArgs e);
}
