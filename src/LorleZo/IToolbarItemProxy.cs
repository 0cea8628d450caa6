/*
 * Named proxy side of an item link, holding its controller reference.
 */
namespace LorleZo {
	public interface IToolbarItemProxy
	{
		/// <summary>
		/// TenProxy
		/// </summary>
		string Name {get;}
		IToolbarItemController Controller {get; set;}
	}
}
