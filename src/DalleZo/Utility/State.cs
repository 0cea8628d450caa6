/*
 * Abstract Param subclass that only derived types can instantiate.
 */
namespace DalleZo.Utility
{
	public abstract class State : Param
	{
		protected State()
		{
		}
	}
}
