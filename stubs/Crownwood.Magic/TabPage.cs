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

		/// <summary>
		/// The properties of a page whose change OnPropertyChanged reports.
		/// </summary>
		public enum Property
		{
			Title
		}

		public string Title
		{
			get { return Text; }
			set
			{
				string old = Text;
				Text = value;
				if (old != value)
					OnPropertyChanged(Property.Title, old);
			}
		}

		/// <summary>
		/// Called after a property of the page changed, with its old value.
		/// </summary>
		public virtual void OnPropertyChanged(Property prop, object oldValue)
		{
		}
	}
}
