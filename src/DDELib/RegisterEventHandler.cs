/*
 * Defines the callback signature that takes a sender object and RegisterEventArgs.
 */
namespace DDELib
{
	public delegate void RegisterEventHandler(object sender, RegisterEventArgs e);
}
