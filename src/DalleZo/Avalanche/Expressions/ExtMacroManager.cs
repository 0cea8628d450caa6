/*
 * Keeps three macro layers and exposes one merged view of them for lookup, listing, categories and
 * search. System macros come from an HttpDownloader, user macros from a config file, and workspace
 * macros from a workspace stream. Every change goes through fireChanged, which rebuilds the merged
 * set before raising Changed. On a name clash the user macro beats the workspace one, which beats
 * the system one, and the losers stay in their own layer flagged as masked. Add and Delete only
 * touch the user and workspace layers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Expressions
{
	public delegate void MacroManagerEvent(MacroManager source);

	public class MacroManager : IDisposable, ISymbolCategoryProvider
	{
		/// <summary>
		/// Built on first use of the type. Building it starts the system download, loads the user
		/// file and registers with SymbolCategoryRegistry.
		/// </summary>
		public static readonly MacroManager Instance = new MacroManager();

		/// <summary>
		/// Rebuilt from scratch by merge. Most public reads use this set, but ContainsUser and
		/// Search read the user layer instead.
		/// </summary>
		private MacroRecordSet myMergedMacros = new MacroRecordSet();

		/// <summary>
		/// Null until a workspace stream holds a Macros node, and null again after
		/// ClearWorkspaceMacros.
		/// </summary>
		private MacroRecordSet myWorkspaceMacros = null;
		
		/// <summary>
		/// Created by loadUserMacros during construction and never set back to null in this class.
		/// </summary>
		private MacroRecordSet myUserMacros = null;
		private const string USER_MACROS_FILE_NAME = "UserExpShortcuts.xml";

		private MacroRecordSet mySystemMacros = null;
		private HttpDownloader mySystemMacrosDownloader = null;
		private const string SYSTEM_MACROS_URL_PRODUCTION = @"http://download.example/workstation/ExpShortcuts/SystemExpShortcuts.xml";
		private const string SYSTEM_MACROS_URL_DEBUG = @"http://buildserver.example/ExpShortcuts/SystemExpShortcuts.xml";
		private const string SYSTEM_MACROS_URL = SYSTEM_MACROS_URL_PRODUCTION;

		public MacroManager()
		{
			initSystemMacrosDownload();
			loadUserMacros();
			SymbolCategoryRegistry.Instance.Register(this);
		}
		
		/// <summary>
		/// Reverses the constructor, so no further system content arrives.
		/// </summary>
		public void Dispose()
		{
			SymbolCategoryRegistry.Instance.Unregister(this);
			deinitSystemMacrosDownload();
		}

		public event MacroManagerEvent Changed;

		public int Count
		{get{return myMergedMacros.Count;}}

		public MacroRecord this[string macroName]
		{get{return myMergedMacros[macroName];}}

		public string[] Names
		{get{return myMergedMacros.SortedNames;}}

		public MacroRecord[] Records
		{get{return myMergedMacros.SortedRecords;}}
		
		public bool Contains(string macroName)
		{return myMergedMacros.Contains(macroName);}

		/// <summary>
		/// A name held only by the workspace or system layer gives false.
		/// </summary>
		public bool ContainsUser(string macroName)
		{
			if ( myUserMacros == null )
				return false;
			else
				return myUserMacros.Contains(macroName);
		}

		/// <summary>
		/// Replaces any user macro of the same name. After the merge it masks any workspace or
		/// system macro with that name.
		/// </summary>
		public void Add(MacroRecord macro)
		{
			if ( myUserMacros == null )
				return;
			myUserMacros.Add(macro);
			fireChanged();
		}

		/// <summary>
		/// Removes from the user layer if the name is there, otherwise from the workspace layer. A
		/// name held only by the system layer is never removed and raises no event. Deleting a
		/// masking record lets the masked one show again.
		/// </summary>
		public void Delete(MacroRecord macro)
		{
			if ( !myMergedMacros.Contains(macro.Name) )
				return;
			
			if ( myUserMacros != null && myUserMacros.Contains(macro.Name) )
			{
				myUserMacros.Remove(macro.Name);
				fireChanged();
				return;
			}

			if ( myWorkspaceMacros != null && myWorkspaceMacros.Contains(macro.Name) )
			{
				myWorkspaceMacros.Remove(macro.Name);
				fireChanged();
			}
		}
		
		/// <summary>
		/// Loads the most recently saved user macros from the user macros file.
		/// </summary>
		public void LoadUserMacros()
		{
			// If the file yields null, the current user macros stay.
			loadUserMacros();
			fireChanged();
		}
		
		/// <summary>
		/// Saves all current user macros to the user macros file.
		/// </summary>
		public void SaveUserMacros()
		{
			string xml = (myUserMacros != null) ? myUserMacros.Xml : "";
			TextConfigRW.Save(xml, USER_MACROS_FILE_NAME);
		}
		
		public void LoadWorkspaceMacros(IFormatter formatter, Stream stream)
		{
			loadWorkspaceMacros(formatter, stream);
			fireChanged();
		}

		public void SaveWorkspaceMacros(IFormatter formatter, Stream stream)
		{
			saveWorkspaceMacros(formatter, stream);
		}
		
		public void ClearWorkspaceMacros()
		{
			// System macros that this layer masked reappear after the re-merge.
			myWorkspaceMacros = null;
			fireChanged();
		}

		/// <summary>
		/// Updates all macro 'Expression's to make sure they adhere to the latest grammar rules.
		/// 
		/// This function updates all macro expressions - including system.
		/// </summary>
		public void Update()
		{Update(new SymbolValidityChecker_Generic());}
		
		/// <summary>
		/// Updates all macro 'Expression's to make sure they adhere to the latest grammar rules,
		/// using the given symbol validity checker.
		/// </summary>
		public void Update(SymbolValidityChecker svc)
		{
			// Every record is rewritten in place, masked ones included, and Changed is raised once
			// at the end.
			if ( mySystemMacros != null )
			{
				foreach ( MacroRecord m in mySystemMacros.Records )
				{
					updateMacro(m, svc);
				}
			}
			if ( myUserMacros != null )
			{
				foreach ( MacroRecord m in myUserMacros.Records )
				{
					updateMacro(m, svc);
				}
			}
			if ( myWorkspaceMacros != null )
			{
				foreach ( MacroRecord m in myWorkspaceMacros.Records )
				{
					updateMacro(m, svc);
				}
			}
			fireChanged();
		}
		
		public string[] Categories
		{get{return myMergedMacros.Categories;}}
		
		public string[] ExtCategories
		{get{return myMergedMacros.SortedExtCategories;}}

		public string[] GetCategories()
		{return myMergedMacros.ExtCategories;}

		public MacroRecord[] GetRecordsForCategories(string[] categories)
		{return myMergedMacros.GetRecordsForCategories(categories);}

		private void updateMacro(MacroRecord macro, SymbolValidityChecker svc)
		{
			macro.Expression = ExpressionLexer.UpdateExpression(macro.Expression, svc);
		}
		
		private void merge()
		{
			// Loop order sets precedence, because the first layer to add a name keeps it. Example:
			// with 'tax' in the user and system layers, the user record stays with MasksOther
			// true, and the system record is left out with IsMasked true.
			myMergedMacros.Clear();
			if ( myUserMacros != null )
			{
				foreach ( MacroRecord macro in myUserMacros.Records )
				{
					macro.IsMasked = false;
					macro.MasksOther = false;
					macro.IsUserMacro = true;
					myMergedMacros.Add(macro);
				}
			}
			if ( myWorkspaceMacros != null )
			{
				foreach ( MacroRecord macro in myWorkspaceMacros.Records )
				{
					macro.IsWorkspaceMacro = true;
					// Here existing can only be a user macro, since workspace names are unique
					// within their own set.
					MacroRecord existing = myMergedMacros[macro.Name];
					if ( existing == null )
					{
						macro.IsMasked = false;
						macro.MasksOther = false;
						myMergedMacros.Add(macro);
					}
					else
					{
						macro.IsMasked = true;
						macro.MasksOther = false;
						existing.MasksOther = true;
					}
				}
			}
			if ( mySystemMacros != null )
			{
				foreach ( MacroRecord macro in mySystemMacros.Records )
				{
					macro.IsSystemMacro = true;
					MacroRecord existing = myMergedMacros[macro.Name];
					if ( existing == null )
					{
						macro.IsMasked = false;
						macro.MasksOther = false;
						myMergedMacros.Add(macro);
					}
					else
					{
						macro.IsMasked = true;
						macro.MasksOther = false;
						existing.MasksOther = true;
					}
				}
			}
		}

		private void initSystemMacrosDownload()
		{
			if ( mySystemMacrosDownloader == null )
			{
				// Handlers are attached before Refresh so the first fetch's content reaches
				// loadSystemMacros.
				mySystemMacrosDownloader = new HttpDownloader(SYSTEM_MACROS_URL, CommonRouteMap.GetRouteMap());
				mySystemMacrosDownloader.ContentChangedEvent += new HttpDownloaderEventHandler(mySystemMacrosDownloader_ContentChangedEvent);
				mySystemMacrosDownloader.StatusChangedEvent += new HttpDownloaderEventHandler(mySystemMacrosDownloader_StatusChangedEvent);
			}
			mySystemMacrosDownloader.Refresh();
		}

		private void deinitSystemMacrosDownload()
		{
			if ( mySystemMacrosDownloader != null )
			{
				mySystemMacrosDownloader.ContentChangedEvent -= new HttpDownloaderEventHandler(mySystemMacrosDownloader_ContentChangedEvent);
				mySystemMacrosDownloader.StatusChangedEvent -= new HttpDownloaderEventHandler(mySystemMacrosDownloader_StatusChangedEvent);
				mySystemMacrosDownloader.Dispose();
				mySystemMacrosDownloader = null;
			}
		}
		
		private void mySystemMacrosDownloader_ContentChangedEvent(HttpDownloader source)
		{
			// Each content change replaces the whole system layer and raises Changed.
			loadSystemMacros(source.DownloadedContentAsString);
		}
		
		private void mySystemMacrosDownloader_StatusChangedEvent(HttpDownloader source)
		{
		}

		private void loadSystemMacros(string xml)
		{
			if ( mySystemMacros == null )
				mySystemMacros = new MacroRecordSet();
			mySystemMacros.Xml = xml;
			fireChanged();
		}
		
		private void loadUserMacros()
		{
			if ( myUserMacros == null )
				myUserMacros = new MacroRecordSet();
			
			// Null leaves the current user macros as they are; any other text replaces them.
			string xml = TextConfigRW.Load(USER_MACROS_FILE_NAME);
			if ( xml != null )
				myUserMacros.Xml = xml;
		}

		private void loadWorkspaceMacros(IFormatter formatter, Stream stream)
		{
			// Exceptions are swallowed, so a failed read is never reported to the caller.
			try
			{
				// We serialize old-style MacroCollections (an XmlSerializable type) so as
				// to avoid the security issues associated with BinarySerializable objects.
				// That said, we need to ask this MC to convert itself to a new MRS.  Note
				// MCs cannot have categories and all imported MCs are categorized as
				// unnamed.  This is what we want.
				HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
				if ( adapter.PeekNodeName() == "Macros" )
				{
					MacroCollection mc = (MacroCollection)adapter.Deserialize();
					if ( myWorkspaceMacros == null )
						myWorkspaceMacros = new MacroRecordSet();
					// Added to existing workspace macros, not replacing them. Names and
					// expressions arrive upper-cased, as MacroCollection stores them.
					myWorkspaceMacros.AddCollection(mc);
					fireChanged();
				}
				// Else if no Macros nodes exist, leave this workspace MRS[C] null.
			}
			catch
			{
			}
		}

		private void saveWorkspaceMacros(IFormatter formatter, Stream stream)
		{
			//Since workspace macros are in the old format (an older version where workspace macros
			//were saved), we need to serialize out in the older format to avoid security issues.
			//That also means we need to convert the new MacroRecords to old format Macros
			
			//Use 'myWorkspaceMacros' as the source - not the merged collection because at this point
			//the only workspace macros that get saved are the macros that the user explicitly opted
			//to save with a given workspace.
			try
			{
				// Nothing is written for an empty layer, which matches loading leaving it null.
				// The legacy form keeps only the upper-cased name and expression, so a save and
				// reload returns upper-case macros without categories.
				if ( myWorkspaceMacros != null && myWorkspaceMacros.Count > 0 )
				{
					HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
					adapter.Serialize(myWorkspaceMacros.GenerateLegacyMacroCollection(), "Macros");
				}
				// Else just don't save any Macros nodes.
			}
			catch
			{
			}
		}
		
		private void fireChanged()
		{
			// Merge runs first so handlers read the updated view.
			merge();
			if ( Changed != null )
				Changed(this);
		}

		public void Import(string xml, MacroConflictResolverDelegate conflictResolver)
		{
			var userImports = new MacroRecordSet(xml);
			Import(userImports, conflictResolver);
		}
		
		public void Import(MacroRecordSet expressionShortcuts, MacroConflictResolverDelegate conflictResolver)
		{
			// current is a snapshot taken before any import, so it does not change during the
			// loop.
			var current = Records.ToDictionary(es => es.Name);
			var imported = expressionShortcuts.Records.ToDictionary(es => es.Name);

			// Every Add or Delete re-merges and raises Changed, so one import can raise many
			// events.
			foreach ( KeyValuePair<string, MacroRecord> importedPair in imported )
			{
				if ( current.ContainsKey(importedPair.Key) )
				{
					// we already have an expression shortcut with this name so
					// we have to handle this conflict somehow

					ExpressionShortcutConflictSolution solution =
						conflictResolver(current[importedPair.Key], importedPair.Value);
					// Cancel returns at once and keeps the imports already made. AddRenamed adds
					// the imported record as given, replacing any user macro of that name.
					switch ( solution )
					{
						case ExpressionShortcutConflictSolution.Discard:
							// noop; we already have this expression shortcut;
							// ignore this one
							break;
						case ExpressionShortcutConflictSolution.Cancel:
							// we should definitely stop this operation
							return;
						case ExpressionShortcutConflictSolution.AddRenamed:
							Add(importedPair.Value);
							break;
						case ExpressionShortcutConflictSolution.Overwrite:
							// For a system-only name Delete does nothing, and the added user macro
							// masks the system one instead.
							Delete(current[importedPair.Key]);
							Add(importedPair.Value);
							break;
					}
				}
				else
				{
					// new expression shortcut; simply add
					Add(importedPair.Value);
				}
			}
		}

		/// <summary>
		/// Searches the user layer only, case-insensitively. A null or empty term returns every
		/// user macro sorted by name. Otherwise names starting with the term go to has, names
		/// containing it elsewhere go to prefixMatches, and description-only matches go to
		/// infixMatches.
		/// </summary>
		public List<MacroRecord> Search(string term)
		{
			if ( string.IsNullOrEmpty(term) )
				return myUserMacros.SortedRecords.ToList();

			var has = new List<MacroRecord>();
			var prefixMatches = new List<MacroRecord>();
			var infixMatches = new List<MacroRecord>();

			foreach ( MacroRecord macro in myUserMacros.Records )
			{
				if ( macro.Name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0 )
				{
					if ( macro.Name.StartsWith(term, StringComparison.OrdinalIgnoreCase) )
						has.Add(macro);
					else
						prefixMatches.Add(macro);
				}
				else if ( macro.Description.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0 )
					infixMatches.Add(macro);
			}

			// sort name matches by proportion
			var orderedHas = has.OrderBy(s => s.Name.Length / (double)term.Length);
			var orderedPrefixMatches = prefixMatches.OrderBy(s => s.Name.Length / (double)term.Length);
			// Each name group is ordered by name length over term length, so closer matches lead.
			// For term 'ab', 'abs' scores 1.5 and 'abcdef' scores 3.0. Description matches follow
			// unsorted.
			var result = orderedHas.Concat(orderedPrefixMatches).Concat(infixMatches);
			return result.ToList();
		}
	}
}
