// Stand-in for the Crownwood Magic TwoPagesEvent delegate: a page dragged from one tab index to another.
namespace Crownwood.Magic.Controls
{
	public delegate void TwoPagesEvent(TabControl ctrl, int from, int to);
}
