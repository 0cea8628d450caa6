using DalleZo.Avalanche.News;

namespace DalleZo.MultiKitHandlers
{
// represents the body of a story from a kit that is not present

internal class KitNotPresentStoryBody : NewsBody
{
	private string myKitPrefix = null;

	/// <summary>
	/// The prefix only appears in the placeholder text; null gives empty brackets.
	/// </summary>
	public KitNotPresentStoryBody(string kitPrefix)
	{
		myKitPrefix = kitPrefix;
	}

	//## INTERFACE IMPLEMENTATIONS

	// NewsBody

	public string Text
	{
		get
		{
			return "Unable to get story: kit ["+myKitPrefix+"] not present";
		}
	}
}


}
