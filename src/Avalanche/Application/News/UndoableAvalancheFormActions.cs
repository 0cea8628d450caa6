/*
 * Undoable changes to news windows, written in two styles. The ReversibleFormAction classes get
 * the form only when Do or Undo is called. They act only if that form is the expected window type,
 * and they record the window's old value inside Do, so Undo depends on an earlier Do on the same
 * window. The UserAction/UndoAction classes keep their NewsWindow from construction.
 * PerformUserAction applies the change and returns the same object as its undo step;
 * PerformUndoAction reverses it and returns the same object again as the redo step.
 */
using System;
using System.Xml.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using static DalleZo.Avalanche.PlugIn.AvalancheFormFactory;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;
using DalleZo.Avalanche.PlugIn;

namespace Avalanche.Application.News
{
    /// <summary>
    /// Replaces the story shown in a NewsBodyWindow. Any other form type passed to Do or Undo is
    /// left untouched.
    /// </summary>
    [Serializable]
	public class OnNewsStoryChanged : ReversibleFormAction {
		NewsStory myStory;
		NewsStory myOldStory;
	
		public OnNewsStoryChanged( NewsStory story )
		{
			myStory = story;
		}
		
		public void Do( AvalancheForm form )
		{
			NewsBodyWindow nbw = form as NewsBodyWindow;
			if ( nbw is NewsBodyWindow ) {
				// The previous story is recorded here. If Do never ran, or the window had no
				// story, Undo finds null and throws ReversibleActionException.
				myOldStory = nbw.Story;
				nbw.Story = myStory;
			}
		}
	
		public void Undo( AvalancheForm form )
		{
			NewsBodyWindow nbw = form as NewsBodyWindow;
			if ( nbw is NewsBodyWindow ) {
				if ( myOldStory == null )
					throw new ReversibleActionException();
				nbw.Story = myOldStory;
			}
		}
	}
	
	
	//	Defines a reversible action to be performed on a NewsList window
	[Serializable]	
	public class OnColumnsChanged : ReversibleFormAction {
		NewsListColumn[] myNewColumns = null;
		NewsListColumn[] myOldColumns = null;
		
		public OnColumnsChanged( NewsListColumn[] newColumns )
		{
			myNewColumns = newColumns;
		}
		
		public void Do( AvalancheForm form )
		{
			NewsWindow nlw = form as NewsWindow;
			if ( nlw is NewsWindow ) {			
				// Same rule as the story action: Undo throws if no old column set was captured
				// here.
				myOldColumns = nlw.Columns;
				nlw.Columns = myNewColumns;
			}
		}
		
		public void Undo( AvalancheForm form )
		{
			NewsWindow nlw = form as NewsWindow;
			if ( nlw is NewsWindow ) {			
				if ( myOldColumns == null )
					throw new ReversibleActionException();
				nlw.Columns = myOldColumns;
			}
		}
	}
	
	
	/// <summary>
	/// Swaps the filter list of a NewsWindow, using the same capture-in-Do, null-checked-Undo
	/// pattern.
	/// </summary>
	[Serializable]
	public class OnNewsFilterListChanged : ReversibleFormAction
	{
		NewsFilterList myNewFilterList = null;
		NewsFilterList myOldFilterList = null;
		
		public OnNewsFilterListChanged( NewsFilterList newFilterList )
		{
			myNewFilterList = newFilterList;
		}
		
		public void Do( AvalancheForm form )
		{
			NewsWindow nlw = form as NewsWindow;
			if ( nlw is NewsWindow ) {			
				myOldFilterList = nlw.NewsFilterList;
				nlw.NewsFilterList = myNewFilterList;
			}
		}
		
		public void Undo( AvalancheForm form )
		{
			NewsWindow nlw = form as NewsWindow;
			if ( nlw is NewsWindow ) {			
				if ( myOldFilterList == null )
					throw new ReversibleActionException();
				nlw.NewsFilterList = myOldFilterList;
			}
		}
	}
	
	
	//	Defines a reversible action to be performed on a NewsList window
	[Serializable]	
	public class OnShowScrollbarsChanged : ReversibleFormAction {
		bool myShowScrollbars = true;
		/// <summary>
		/// Unlike the reference-typed actions, Undo has no guard here. Undo without a prior Do sets
		/// ShowScrollbars to this initial true.
		/// </summary>
		bool myOldShowScrollbars = true;
	
		public OnShowScrollbarsChanged( bool showScrollbars )
		{
			myShowScrollbars = showScrollbars;
		}
	
		public void Do( AvalancheForm form )
		{
			NewsWindow nlw = form as NewsWindow;
			if ( nlw is NewsWindow ) {
				myOldShowScrollbars = nlw.ShowScrollbars;
				nlw.ShowScrollbars = myShowScrollbars;
			}
		}	

		public void Undo( AvalancheForm form )
		{
			NewsWindow nlw = form as NewsWindow;
			if ( nlw is NewsWindow ) {
				nlw.ShowScrollbars = myOldShowScrollbars;
			}
		}
	}
	
	
	//	Defines a reversible action to be performed on a NewsList window
	[Serializable]	
	public class OnSortChanged : ReversibleFormAction {
		bool myIsAscending;
		/// <summary>
		/// With no prior Do, this stays false, so Undo would set IsAscending to false.
		/// </summary>
		bool myOldIsAscending;
	
		public OnSortChanged( bool isAscending )
		{
			myIsAscending = isAscending;
		}
	
		public void Do( AvalancheForm form )
		{
			NewsWindow nlw = form as NewsWindow;
			if ( nlw is NewsWindow ) {			
				myOldIsAscending = nlw.IsAscending;
				nlw.IsAscending = myIsAscending;
			}
		}	

		public void Undo( AvalancheForm form )
		{
			NewsWindow nlw = form as NewsWindow;
			if ( nlw is NewsWindow ) {
				nlw.IsAscending = myOldIsAscending;
			}
		}
	}
	
	
	//	Represents a user action to apply new properties to a tab page.
	[Serializable]
	public class ChangeNewsPropertiesAction : UserAction, UndoAction 
	{
		[SerializeReferenceOnly]
		NewsWindow 		myForm;
		
		int 			myPageIndex;
		NewsPropertiesExt		myNewProps;
		NewsPropertiesExt		myOldProps;
		NewsPropertiesExt		myOldDefaultProps;
		bool 			myChangeDefaults;
	
		public ChangeNewsPropertiesAction( NewsWindow form, int pageIndex, NewsPropertiesExt newprops, bool useAsDefault )
		{
			myForm = form;
			myPageIndex = pageIndex;
			// Snapshots are cloned at construction, so later edits to the caller's object or to
			// the page do not change what Do and Undo apply.
			myNewProps = newprops.Clone();
			myOldProps = form.Pages[pageIndex].Properties.Clone();
			// The old defaults are captured even when useAsDefault is false; they are only written
			// back when myChangeDefaults is set.
			myOldDefaultProps = form.DefaultProperties.Clone();
			myChangeDefaults = useAsDefault;
		}
	
		
		public string GetActionName()
		{
			return "Change News Window Properties";
		}
		

		public UndoAction PerformUserAction()
		{
			PageData pd = myForm.Pages[ myPageIndex ];
			// A fresh clone is handed to the page on each redo, so the stored snapshot itself
			// never becomes the page's live properties object.
			pd.Properties = myNewProps.Clone();
			// Properties are assigned first and then applied, and the toolbar is refreshed after
			// that, so the toolbar reflects the new page state.
			pd.ApplyProperties();
			myForm.UpdateToolbar();
			if ( myChangeDefaults ) {
				myForm.DefaultProperties = myNewProps.Clone();
			}
			return this;
		}	
	

		public UserAction PerformUndoAction()
		{
			PageData pd = myForm.Pages[ myPageIndex ];
			pd.Properties = myOldProps.Clone();
			pd.ApplyProperties();
			myForm.UpdateToolbar();
			if ( myChangeDefaults ) {
				myForm.DefaultProperties = myOldDefaultProps.Clone();
			}
			return this;
		}
	}
	
	
	[Serializable]
	public class ChangeActiveTabAction : UserAction, UndoAction 
	{
		/// <summary>
		/// Both indexes come from the caller; the action never reads the active tab itself.
		/// </summary>
		int myOldTabIndex;
		int myNewTabIndex;
		
		[SerializeReferenceOnly]
		NewsWindow myForm;
	
		public ChangeActiveTabAction( NewsWindow form, int oldTabIndex, int newTabIndex )
		{
			myForm = form;
			myOldTabIndex = oldTabIndex;
			myNewTabIndex = newTabIndex;
		}
	
		
		public string GetActionName()
		{
			return "Change Active Tab";
		}
		

		public UndoAction PerformUserAction()
		{
			myForm.SetActiveTab( myNewTabIndex );
			return this;
		}
	

		public UserAction PerformUndoAction()
		{
			myForm.SetActiveTab( myOldTabIndex );
			return this;
		}
	}
	
	
	[Serializable]
	public class RenameTabPageAction : UserAction, UndoAction 
	{
		string myOldName;
		string myNewName;
		
		[SerializeReferenceOnly]
		NewsWindow myForm;
	
		public RenameTabPageAction( NewsWindow form, string oldName, string newName )
		{
			myForm = form;
			myOldName = oldName;
			myNewName = newName;
		}
	
		
		public string GetActionName()
		{
			return "Rename Tab";
		}
		

		public UndoAction PerformUserAction()
		{
			// SetSheetName receives no page index, so the window decides which sheet is renamed at
			// the time of each call.
			myForm.SetSheetName( myNewName );
			return this;
		}
	

		public UserAction PerformUndoAction()
		{
			myForm.SetSheetName( myOldName );
			return this;
		}
	}
	
	
	//	Represents a user action to delete a tab page.
	[Serializable]
	public class DeleteTabPageAction : UserAction, UndoAction 
	{
		PackagedObjects myPackagedPage;
		int myPageIndex;
		
		[SerializeReferenceOnly]
		NewsWindow myForm;
	
		public DeleteTabPageAction( NewsWindow form, int pageIndex )
		{
			myForm = form;
			myPageIndex = pageIndex;
		}
	
		
		public string GetActionName()
		{
			return "Delete Tab";
		}
		

		public UndoAction PerformUserAction()
		{
			// The page is packaged before deletion, and again on every redo, so the snapshot
			// matches the page at that moment.
			myPackagedPage = UndoBuffer.Get.Serialize( myForm.Pages[ myPageIndex ] );
			myForm.DeletePageAt( myPageIndex );
			return this;
		}	
	

		public UserAction PerformUndoAction()
		{
			// Deserializing yields a new PageData that goes back into the same index. That index
			// must still be valid after any other changes to Pages.
			PageData pd = (PageData)UndoBuffer.Get.Deserialize( myPackagedPage );
			myForm.InsertPageAt( pd, myPageIndex );
			return this;
		}
	}
	
	
	//	Represents a user action to create a new tab page.
	[Serializable]
	public class CreateNewTabPageAction : UserAction, UndoAction 
	{
		[SerializeReferenceOnly]
		NewsWindow myForm;
		int myPrevTabIndex;
	
		public CreateNewTabPageAction( NewsWindow form )
		{
			myForm = form;
			// The tab to return to is taken when the action is built, not when it is performed.
			myPrevTabIndex = myForm.ActiveTab;
		}
		
		
		public string GetActionName()
		{
			return "Add New Tab";
		}
		

		public UndoAction PerformUserAction()
		{
			myForm.CreateNewTabPage();
			return this;
		}

		public UserAction PerformUndoAction()
		{
			// Undo deletes the last entry in Pages and treats it as the page this action created.
			// For example, with 3 pages it removes index 2.
			myForm.DeletePageAt( myForm.Pages.Length-1 );
			myForm.DecNewTabPageCounter();	//	Go back to name it again the next time round
			myForm.ActiveTab = myPrevTabIndex;
			return this;
		}
	}
	
	
	/// <summary>
	/// Creates a named tab from a given filter; the name and filter are fixed at construction and
	/// reused on every redo.
	/// </summary>
	[Serializable]
	public class CreateNewTabPageFromFilterAction : UserAction, UndoAction 
	{
		[SerializeReferenceOnly]
		NewsWindow 	myForm;
		string 			myPageName;
		NewsFilter 	myFilter;
		
		public CreateNewTabPageFromFilterAction( NewsWindow form, string pageName, NewsFilter filter )
		{
			myForm = form;
			myPageName = pageName;
			myFilter = filter;
		}
		
		
		public string GetActionName()
		{
			return "Add New Tab";
		}
		

		public UndoAction PerformUserAction()
		{
			myForm.CreateNewTabPage( myPageName, myFilter );
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.DeletePageAt( myForm.Pages.Length-1 );
			// Unlike CreateNewTabPageAction, this undo does not restore the previously active tab.
			myForm.DecNewTabPageCounter();	//	Go back to name it again the next time round
			return this;
		}
	}
}
