using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche.News;

namespace Avalanche.Application.News
{
	/// <summary>
	/// One tab of a news window: its name, display settings, the filter of the stories it lists,
	/// and its scrollbar and sort choices. The tab page and the news panel showing it are built by
	/// the window and are not saved; a saved page gets new ones when it is inserted again.
	/// </summary>
	[Serializable]
	public class PageData : ISerializable
	{
		private string myName;
		private NewsPropertiesExt myProperties;
		private NewsFilter myFilter;
		private bool myShowScrollbars = true;
		private bool myIsAscending;
		[NonSerialized]
		private TabPage myTabPage;
		[NonSerialized]
		private NewsPanel myPanel;

		public PageData(string name, NewsPropertiesExt properties, NewsFilter filter)
		{
			myName = name;
			myProperties = properties;
			myFilter = filter;
		}

		protected PageData(SerializationInfo info, StreamingContext context)
		{
			myName = info.GetString("Name");
			myProperties = (NewsPropertiesExt)info.GetValue("Properties", typeof(NewsPropertiesExt));
			myFilter = (NewsFilter)info.GetValue("Filter", typeof(NewsFilter));
			myShowScrollbars = info.GetBoolean("ShowScrollbars");
			myIsAscending = info.GetBoolean("IsAscending");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", Name);
			info.AddValue("Properties", myProperties);
			info.AddValue("Filter", myFilter);
			info.AddValue("ShowScrollbars", ShowScrollbars);
			info.AddValue("IsAscending", IsAscending);
		}

		public string Name
		{
			get { return myName; }
			set
			{
				myName = value;
				if (myTabPage != null)
					myTabPage.Text = value;
			}
		}

		public NewsPropertiesExt Properties
		{
			get { return myProperties; }
			set { myProperties = value; }
		}

		public NewsFilter Filter
		{
			get { return myFilter; }
			set
			{
				myFilter = value;
				if (myPanel != null && value != null)
					myPanel.SetNewsCollection(value);
			}
		}

		public bool ShowScrollbars
		{
			get { return myPanel != null ? myPanel.ShowScrollbars : myShowScrollbars; }
			set
			{
				myShowScrollbars = value;
				if (myPanel != null)
					myPanel.ShowScrollbars = value;
			}
		}

		public bool IsAscending
		{
			get { return myPanel != null ? myPanel.IsAscending : myIsAscending; }
			set
			{
				myIsAscending = value;
				if (myPanel != null)
					myPanel.IsAscending = value;
			}
		}

		public TabPage TabPage
		{
			get { return myTabPage; }
			set { myTabPage = value; }
		}

		/// <summary>
		/// The panel showing the page; attaching one hands it the page's settings and filter.
		/// </summary>
		public NewsPanel Panel
		{
			get { return myPanel; }
			set
			{
				myPanel = value;
				if (myPanel != null)
				{
					myPanel.ShowScrollbars = myShowScrollbars;
					myPanel.IsAscending = myIsAscending;
					if (myFilter != null)
						myPanel.SetNewsCollection(myFilter);
				}
			}
		}

		/// <summary>
		/// Shows the current Properties on the page's panel.
		/// </summary>
		public void ApplyProperties()
		{
			if (myPanel != null)
				myPanel.SetViewProperties(myProperties);
		}
	}
}
