using DalleZo.Avalanche.News;

namespace DalleZo.MultiKitHandlers
{
// represents the body of a story from MK

internal class MKNewsBody : NewsBody
{
	private string myText;

	public MKNewsBody(string text)
	{
		// Null text is stored as empty so Text never returns null.
		if (text != null)
			myText = text;
		else
			myText = "";
	}

	//## INTERFACE IMPLEMENTATIONS

	// NewsBody

	public string Text
	{
		get
		{
			return myText;
		}
	}
}


}
