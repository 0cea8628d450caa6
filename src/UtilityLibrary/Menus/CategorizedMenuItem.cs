using System;
using System.Windows.Forms;
using System.Collections;
using DalleZo.Utility.CrashReporting;

namespace UtilityLibrary.Menus {
	/// <summary>
	/// A menu item that records, per categorization key, which category it belongs to and the name
	/// it shows there. The click handler is held here rather than attached to the Click event, so
	/// OnClick decides how it runs.
	/// </summary>
	public class CategorizedMenuItem : System.Windows.Forms.MenuItem {
		EventHandler myEventHandler;
		Hashtable myCategories = new Hashtable();
		Hashtable myNames = new Hashtable();

		public CategorizedMenuItem (string text, EventHandler onClick) : base(text) {
			myEventHandler = onClick;
		}

		public CategorizedMenuItem (string text) : base(text) {}

		public CategorizedMenuItem (string text, bool enabled) : this(text) {
			Enabled = enabled;
		}

		///<summary>
		///Places this as a menu item into the given category for the given categorization with a name different than the one it was constructed with.
		///</summary>
		public void Categorize (object categorization,string categoryName,string menuItemName) {
			// Calling again with the same categorization replaces the earlier category and name
			// for it.
			myCategories[categorization] = categoryName;
			myNames   [categorization] = menuItemName;
		}

		///<summary>
		///Places this as a menu item into the given category for the given categorization.
		///</summary>
		public void Categorize (object categorization,string categoryName) {
			Categorize(categorization,categoryName,Text);
		}

		public string GetCategoryName (object categorization) {
			// Returns null for a categorization this item was never categorized under.
			return (string)myCategories[categorization];
		}

		public string GetMenuItemName (object categorization) {
			return (string)myNames[categorization];
		}

		public EventHandler EventHandler {
			get {return myEventHandler;}
			set {myEventHandler=value;}
		}

		/// <summary>
		/// Click event subscribers are not raised, because base.OnClick is not called; only the
		/// stored handler runs.
		/// </summary>
		protected override void OnClick(EventArgs e) {
			if (myEventHandler != null) {
				try {
					// Exceptions from the handler go to the crash reporter and do not propagate
					// out of the click.
					myEventHandler.DynamicInvoke(new object[]{this,e});
				} catch (Exception exc) {
					CrashReporter.Instance.ProblemReport(exc);
				}
			}
		}
	}
}
