/*
 * Defines a callback signature taking RegisterEventArgs, the same argument type
 * RegisterEventHandler uses.
 */
namespace DDELib
{
	public delegate void UnRegisterEventHandler(object sender, RegisterEventArgs e);
}
