// Stand-in for the Crownwood Magic tab page collection: the WinForms page collection typed to
// Crownwood.Magic.Controls.TabPage, found by index or by title.
using System.Collections;

namespace Crownwood.Magic.Controls
{
	/// <summary>
	/// The pages of a TabControl, in tab order.
	/// </summary>
	public class TabPageCollection: IEnumerable
	{
		private readonly System.Windows.Forms.TabControl.TabPageCollection myPages;

		internal TabPageCollection(System.Windows.Forms.TabControl.TabPageCollection pages)
		{
			myPages = pages;
		}

		public int Count
		{
			get { return myPages.Count; }
		}

		public TabPage this[int index]
		{
			get { return (TabPage)myPages[index]; }
		}

		/// <summary>
		/// The first page whose Title is title, or null.
		/// </summary>
		public TabPage this[string title]
		{
			get
			{
				foreach (TabPage page in myPages)
				{
					if (page.Title == title)
						return page;
				}
				return null;
			}
		}

		public void Add(TabPage page)
		{
			myPages.Add(page);
		}

		public void Insert(int index, TabPage page)
		{
			myPages.Insert(index, page);
		}

		public void Remove(TabPage page)
		{
			myPages.Remove(page);
		}

		public void RemoveAt(int index)
		{
			myPages.RemoveAt(index);
		}

		public int IndexOf(TabPage page)
		{
			return myPages.IndexOf(page);
		}

		public IEnumerator GetEnumerator()
		{
			return myPages.GetEnumerator();
		}
	}
}
