/*
 * Defines the callback signature that takes a sender object and ExecuteEventArgs.
 */
namespace DDELib
{
	public delegate void ExecuteEventHandler(object sender, ExecuteEventArgs e);
}
