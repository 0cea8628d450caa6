using System;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.PlugIn;
using static DalleZo.Avalanche.PlugIn.AvalancheFormFactory;

namespace Avalanche.Application.News
{
	/// <summary>
	/// Shows the stories of another filter on the active page of a news window. On any other form,
	/// both Do and Undo do nothing.
	/// </summary>
	[Serializable]
	public class OnNewsCollectionChanged : ReversibleFormAction
	{
		NewsFilter myFilter;
		NewsFilter myOldFilter;

		public OnNewsCollectionChanged(NewsFilter filter)
		{
			myFilter = filter;
		}

		public void Do(AvalancheForm form)
		{
			NewsWindow nlw = form as NewsWindow;
			if (nlw != null)
			{
				myOldFilter = nlw.NewsFilter;
				nlw.NewsFilter = myFilter;
			}
		}

		public void Undo(AvalancheForm form)
		{
			NewsWindow nlw = form as NewsWindow;
			if (nlw != null)
			{
				if (myOldFilter == null)
					throw new ReversibleActionException();
				nlw.NewsFilter = myOldFilter;
			}
		}
	}
}
