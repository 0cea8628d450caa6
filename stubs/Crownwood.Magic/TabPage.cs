// Stand-in for the Crownwood Magic TabPage: a WinForms TabPage whose caption is called Title.
namespace Crownwood.Magic.Controls
{
	/// <summary>
	/// A page of the tab control; Title is the text shown on its tab.
	/// </summary>
	public class TabPage: System.Windows.Forms.TabPage
	{
		public TabPage()
		{
		}

		public TabPage(string title)
			: base(title)
		{
		}

		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}
	}
}
