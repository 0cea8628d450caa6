/*
 * Takes toolbars leaving a rebar and finds the rebar for a screen point.
 */
using System.Drawing;

namespace LorleZo {
	public interface IRebarContainer
	{
		void ToolbarGoesOut(Rebar rebar, Toolbar toolbar);
		Rebar GetDockingRebar (Point toolbarScreenPt);
	}
}
