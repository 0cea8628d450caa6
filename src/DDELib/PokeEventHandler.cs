/*
 * Defines the callback signature that takes a sender object and PokeEventArgs.
 */
namespace DDELib
{
	public delegate void PokeEventHandler(object sender, PokeEventArgs e);
}
