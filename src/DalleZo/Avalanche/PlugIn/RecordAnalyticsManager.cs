/*
 * Keeps a process-wide registry of analytics templates over a base kit. It serves either plain
 * base records or AnalyticsRecordProxy wrappers, chosen by parsing the symbol name. BaseKit must
 * be set first: its setter resets the base and combined field sets and builds the proxy kit, and
 * AddTemplateInstance rejects every template while no base kit is present. Templates are keyed by
 * upper-cased name, so lookups ignore case. Template settings round-trip through a nested
 * HierarchicalXmlFormatter, and quick-set menus remember the records they were built for so their
 * click handlers can apply a template to them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
		
namespace DalleZo.Avalanche.PlugIn
{
	public class RecordAnalyticsManager : IDisposable, RecordFacet, SymbolValidityCheckerFactory
	{
		static RecordAnalyticsManager()
		{}

		private RecordAnalyticsManager()
		{}

		/// <summary>
		/// Disposes each registered template and the base kit, then clears the singleton reference
		/// so the next Instance access builds a new, empty manager.
		/// </summary>
		public void Dispose()
		{	
			foreach (object o in myTemplateMap.Values)
			{
				RecordAnalyticsTemplate template = o as RecordAnalyticsTemplate;
				template.Dispose();
			}
			
			myTemplateMap.Clear();

			if (myBaseKit != null)
			{
				myBaseKit.Dispose();
				myBaseKit = null;
			}
			
			ourInstance = null;
		}

		private void AddTemplateInstance(RecordAnalyticsTemplate template)
		{
			if (template == null)
			{
				return;
			}
			
			if (myBaseKit == null)
			{
				return;
			}
			
			// Duplicates are checked by upper-cased name, so "Alpha" and "ALPHA" count as the same
			// template and only the first one added is kept.
			if (myTemplateMap.Contains(template.Name.ToUpper()))
			{
				return;
			}
	
			// A template is accepted only if every field it reads already exists among the base
			// kit's fields. This is also why the combined set can skip input fields: they are
			// already there through the base set.
			if (!myBaseRecordFields.ContainsAll(template.InputRecordFields))
			{
				return;
			}

			myTemplateMap.Add(template.Name.ToUpper(), template);
			
			myInputRecordFields.AddRange(template.InputRecordFields);
			myOutputRecordFields.AddRange(template.OutputRecordFields);
			
			// The first template accepted becomes the default unless a default is already set.
			if (myDefaultTemplateName == null)
			{
				myDefaultTemplateName = template.Name;
			}
		}

		public void AddTemplateInstances(ArrayList templates)
		{
			// The common analytics fields become output fields even when no template is accepted.
			// Output fields are copied into the combined set only after the loop, so the combined
			// set ends up as the base fields plus every output field, including the common ones.
			myOutputRecordFields.AddRange(CommonAnalyticsRecordFields.AsArray());

			foreach (object o in templates)
			{
				AddTemplateInstance(o as RecordAnalyticsTemplate);
			}
			
			myCombinedRecordFields.AddRange(myOutputRecordFields.GetFields());
		}

		/// <summary>
		/// These fields count as base fields, so IsBaseRecordField and IsAnalyticsRecordField
		/// change their answers for them.
		/// </summary>
		public void AddCCSFields(RecordField[] fields)
		{
			myBaseRecordFields.AddRange(fields);
			myCombinedRecordFields.AddRange(fields);
		}

		public void RemoveCCSFields(RecordField[] fields)
		{
			myBaseRecordFields.RemoveRange(fields);
			myCombinedRecordFields.RemoveRange(fields);
		}
		
		public bool IsLoadedAnalytics(string analyticsName)
		{
			return myTemplateMap.Contains(analyticsName.ToUpper());
		}

		public Record GetBaseRecordFor(SymbolName sym, bool isSnapshot)
		{
			return BaseRecordFacet.GetRecordFor(sym, isSnapshot);
		}

		public AnalyticsRecordProxy GetAnalyticsRecordProxyFor(SymbolName sym, bool isSnapshot, string analyticsName)
		{
			// An unknown or null name gives no template; the base record is then wrapped in a
			// proxy with no analytics, so this case still returns a proxy.
			RecordAnalyticsTemplate template = this[analyticsName];

			if (template != null)
			{
				return template.GetAnalyticsRecordProxyFor(sym, isSnapshot);
			}
			else
			{
				// return the base record instead
				Record rec = GetBaseRecordFor(sym, isSnapshot);
				return new AnalyticsRecordProxy(rec, null);
			}
		}

		public AnalyticsRecordProxy GetAnalyticsRecordProxyFor(SymbolName sym, bool isSnapshot, string analyticsName, string[] analyticsParams)
		{
			AnalyticsRecordProxy analyticsProxy = GetAnalyticsRecordProxyFor(sym,isSnapshot,analyticsName);
			// On a rejected signature the proxy's reference is released and null is returned, so
			// callers of this overload must handle null; the reason text is discarded.
			if ( ! analyticsProxy.ImportSignature(analyticsName,analyticsParams,out string reason) )
			{
				analyticsProxy.DecrementRefCount();
				analyticsProxy = null;
			}

			return analyticsProxy;
		}

		public Record GetRecordFor(SymbolName sym)
		{
			return GetRecordFor(sym, false);
		}

		public Record GetRecordFor(SymbolName sym, bool isSnapshot)
		{
			string sig = sym.Value;
			AnalyticsSignatureParser parser = new AnalyticsSignatureParser(sig);
			// Names that do not parse as an analytics signature go straight to the base facet. An
			// empty analytics name selects the default template, which falls back to a plain
			// wrapped base record when no default is set.
			if ( ! parser.ExtractRecordSignature(out string symbol,out string analyticsName,out string[] analyticsParams) )
			{
				return GetBaseRecordFor(sym, isSnapshot);
			}

			if ( analyticsName.Length == 0 )
			{
				return GetAnalyticsRecordProxyFor(sym,isSnapshot,DefaultTemplateName);
			}
			else if ( analyticsParams.Length == 0 )
			{
				// A named template without parameters uses the template's own settings. With
				// parameters, the signature is imported and the result may be null.
				return GetAnalyticsRecordProxyFor(new SymbolName(symbol),isSnapshot,analyticsName);
			}
			else
			{
				return GetAnalyticsRecordProxyFor(new SymbolName(symbol),isSnapshot,analyticsName,analyticsParams);
			}
		}

		public Record GetHistoricRecordFor(SymbolName sym, DateTime forWhen, Aggregation ag, bool exactTime)
		{
			return BaseRecordFacet.GetHistoricRecordFor(sym, forWhen, ag, exactTime);
		}

		public RecordField[] GetFields()
		{
			return CombinedRecordFields;
		}

		public bool ThrottleRecordUpdates
		{
			get
			{
				return BaseRecordFacet.ThrottleRecordUpdates;
			}

			set
			{
				BaseRecordFacet.ThrottleRecordUpdates = value;
			}
		}
		#region Templates

		public string[] TemplateNames
		{
			get
			{
				ArrayList names = new ArrayList();
				
				foreach (object o in myTemplateMap.Values)
				{
					RecordAnalyticsTemplate template = o as RecordAnalyticsTemplate;
					if (template != null)
					{
						names.Add(template.Name);
					}
				}
			
				// Order follows the Hashtable's enumeration, which is unspecified, so callers that
				// show names sort them first.
				return (string[])names.ToArray(typeof(string));
			}
		}
		
		private string[] TemplateNamesWithEmptyTemplate
		{
			get
			{
				ArrayList names = new ArrayList();
				// The "(none)" entry stands for no analytics. Clicking it stores or applies that
				// text as a name, which finds no template unless one has that name.
				names.Add("(none)");
				names.AddRange(TemplateNames);
				return (string[])names.ToArray(typeof(string));
			}
		}

		public RecordAnalyticsTemplate[] Templates
		{
			get
			{
				RecordAnalyticsTemplate[] templates = new RecordAnalyticsTemplate[myTemplateMap.Values.Count];
				myTemplateMap.Values.CopyTo(templates,0);
				return templates;
			}
		}
		
		public string DefaultTemplateName
		{
			get
			{
				return myDefaultTemplateName;
			}

			set
			{
				myDefaultTemplateName = value;
			}
		}
		
		public RecordAnalyticsTemplate DefaultTemplate
		{
			get
			{
				return this[DefaultTemplateName];
			}
		}
		
		public RecordAnalyticsTemplate this [string templateName]
		{
			get 
			{
				if (templateName == null)
				{
					return null;
				}
				
				// Keys are upper-cased on insert, so upper-casing here makes lookups
				// case-insensitive; a missing key yields null from the Hashtable rather than
				// throwing.
				return myTemplateMap[templateName.ToUpper()] as RecordAnalyticsTemplate;
			}
		}
		
		public void SaveTemplatesData(IFormatter formatter, Stream stream)
		{
			HierarchicalXmlFormatter innerFmt = new HierarchicalXmlFormatter();
			innerFmt.BeginWrite("RecordAnalyticsTemplatesData");
			// A null default is written as an empty string and read back as null in
			// SetTemplatesData. The write order (default, count, then one Template block per
			// template) must match the read order.
			innerFmt.Serialize(myDefaultTemplateName == null ? "" : myDefaultTemplateName, "DefaultTemplate");

			innerFmt.Serialize(myTemplateMap.Count, "Count");
			foreach (RecordAnalyticsTemplate template in myTemplateMap.Values)
			{
				innerFmt.BeginWriteBlock("Template");
				innerFmt.Serialize(template.Name, "Name");
				template.SerializeTemplateData(innerFmt, innerFmt.WriteStream);
				innerFmt.EndWriteBlock();
			}
			innerFmt.EndWrite();
			// The whole inner document is handed to the outer formatter as one object, which
			// LoadTemplatesData later reads back unchanged.
			formatter.Serialize(stream, innerFmt);
		}

		public HierarchicalXmlFormatter LoadTemplatesData(IFormatter formatter, Stream stream)
		{
			return (HierarchicalXmlFormatter)formatter.Deserialize(stream);
		}

		public void SetTemplatesData(HierarchicalXmlFormatter innerFmt)
		{
			if (innerFmt != null)
			{
				innerFmt.BeginRead();
				// Values are read in the order they were written. The count is consumed to stay in
				// step, while the loop itself runs until no Template block remains.
				myDefaultTemplateName = (string)innerFmt.Deserialize();
				if (myDefaultTemplateName.Length == 0)
				{
					myDefaultTemplateName = null;
				}
				int count = (int)innerFmt.Deserialize();
				string blockName;
				int position;
				while ( innerFmt.BeginReadBlock(out blockName, out position) )
				{
					string name = (string)innerFmt.Deserialize();
					RecordAnalyticsTemplate template = this[name];
					// Data for a name with no loaded template is skipped, so templates must be
					// added before this call. The default name is restored even when no such
					// template is loaded, in which case DefaultTemplate is null.
					if (template != null)
					{
						template.DeserializeTemplateData(innerFmt, innerFmt.ReadStream);
					}
					
					innerFmt.EndReadBlock(position);
				}

				innerFmt.EndRead();
			}
		}
		#endregion

		public RecordField[] InputRecordFields
		{
			get
			{
				return myInputRecordFields.GetFields();
			}
		}

		public RecordField[] OutputRecordFields
		{
			get
			{
				return myOutputRecordFields.GetFields();
			}
		}
		
		public RecordField[] BaseRecordFields
		{
			get
			{
				return myBaseRecordFields.GetFields();
			}
		}
		
		public RecordField[] CombinedRecordFields
		{
			get
			{
				return myCombinedRecordFields.GetFields();
			}
		}

		public RecordField GetFieldByName(string fldName)
		{
			return myCombinedRecordFields[fldName];
		}
		
		public bool IsBaseRecordField(RecordField fld)
		{
			return myBaseRecordFields.Contains(fld);
		}
		
		public bool IsAnalyticsRecordField(RecordField fld)
		{
			// A field counts as an analytics field when it is in the combined set but not the base
			// set, which by construction means an output field.
			return !IsBaseRecordField(fld) && myCombinedRecordFields.Contains(fld);
		}
		
		public bool IsBaseRecordField(string fldName)
		{
			return myBaseRecordFields.Contains(fldName);
		}

		public bool IsAnalyticsRecordField(string fldName)
		{
			return !IsBaseRecordField(fldName) && myCombinedRecordFields.Contains(fldName);
		}

		public string GetAnalyticsNameFor(Record rec)
		{
			AnalyticsRecordProxy proxy = rec as AnalyticsRecordProxy;
			if (proxy == null)
			{
				return "";
			}

			return proxy.RecordAnalyticsName;
		}

		public void SetAnalyticsNameFor(Record rec, string analyticsName)
		{
			AnalyticsRecordProxy proxy = rec as AnalyticsRecordProxy;
			if (proxy != null)
			{
				proxy.RecordAnalyticsName = analyticsName;
			}
		}

		/// <summary>
		/// Returns an array of objects representing the Record's Analytics parameters.
		/// </summary>
		public object[] GetParameterValuesFor(Record rec)
		{
			Param.NotNull(rec);
			if (rec == null)
			{
				return new object[0];
			}
			
			AnalyticsRecordProxy proxy = rec as AnalyticsRecordProxy;
			if (proxy == null)
			{
				return new object[0];
			}

			return proxy.ParameterValues;
		}
		
		public string GetSignatureFor(Record rec)
		{
			Param.NotNull(rec);
			if (rec == null)
			{
				return "";
			}
			
			AnalyticsRecordProxy proxy = rec as AnalyticsRecordProxy;
			if (proxy == null)
			{
				// A plain record's signature is just its normalized symbol; a proxy exports its
				// full analytics signature.
				return ((SymbolName)rec.ReadField(StandardRecordFields.SYMBOL)).Normalized;
			}
			
			return proxy.ExportSignature();
		}
		
		public void SetSignatureFor(Record rec, string analyticsSignature)
		{
			AnalyticsRecordProxy proxy = rec as AnalyticsRecordProxy;
			if (proxy != null)
			{
				proxy.ImportSignature(analyticsSignature, out _);
			}
		}
		
		public AnalyticsRecordProxy CreateRecordFromSignature(string signature, bool isSnapshot)
		{
			AnalyticsSignatureParser parser = new AnalyticsSignatureParser(signature);
			// Unlike GetRecordFor, a string without an analytics signature yields null instead of
			// a base record.
			if ( ! parser.ExtractRecordSignature(out string symbol, out string analyticsName, out string[] analyticsParams) )
			{
				return null;
			}

			return GetAnalyticsRecordProxyFor(new SymbolName(symbol), isSnapshot, analyticsName, analyticsParams);
		}
		
		#region Quick Set Methods
		
		public MenuItem[] GetQuickSetDefaultRecordAnalyticsMenuItems()
		{
			return GetQuickSetRecordAnalyticsMenuItems(myDefaultTemplateName, new EventHandler(QuickSetDefaultRecordAnalyticsHandler));
		}

		public MenuItem[] GetQuickSetRecordAnalyticsMenuItems(Record[] records)
		{
			ArrayList analyticsRecords = new ArrayList();
			
			// Figure out the check state of the menu items
			// If all the selected items have the same analytics, check that item
			// If all the items have no analytics, check the zero item
			// If the items have different analytics, don't check anything
			string unanimousChoice = null;
			
			foreach (Record rec in records)
			{
				AnalyticsRecordProxy analyticsRecord = Instrument.ExtractAnalyticsRecordProxy(rec);
				if (analyticsRecord == null)
				{
					continue;
				}
				
				analyticsRecords.Add(analyticsRecord);
				
				// A proxy with no analytics contributes an empty name, which later checks the
				// first item. Differing names set the marker "*", which matches no item, so
				// nothing is checked. Example: A and A checks A; A and B checks nothing.
				string name = analyticsRecord.RecordAnalytics != null ? analyticsRecord.RecordAnalytics.Name : "";
				if (unanimousChoice == null)
				{
					unanimousChoice = name; 
					continue;
				}
				else if (unanimousChoice != name)
				{
					unanimousChoice = "*";
				}
			}
			
			if (analyticsRecords.Count == 0)
			{
				return new MenuItem[0];
			}
			
			if (unanimousChoice == null)
			{
				unanimousChoice = "*";
			}

			// The proxies are kept until the next call because QuickSetRecordAnalyticsHandler
			// receives only the menu item and needs to know which records to change.
			myQuickSetAnalyticsRecords = (AnalyticsRecordProxy[]) analyticsRecords.ToArray(typeof(AnalyticsRecordProxy));
			
			return GetQuickSetRecordAnalyticsMenuItems(unanimousChoice, new EventHandler(QuickSetRecordAnalyticsHandler));
		}
		
		public MenuItem[] GetQuickSetRecordAnalyticsMenuItems(string checkedTemplateName, EventHandler menuEventHandler)
		{
			string[] templateNames = TemplateNamesWithEmptyTemplate;
			Array.Sort(templateNames);

			MenuItem[] mi = new MenuItem[templateNames.Length];
			for (int i = 0; i < mi.Length; i++)
			{
				mi[i] = new MenuItem(templateNames[i], menuEventHandler);
				bool isChecked = templateNames[i] == checkedTemplateName;
				mi[i].Checked = isChecked;
			}
			
			// Matching above is case-sensitive, unlike the template indexer. A null or empty name
			// also checks the first sorted item.
			if (checkedTemplateName == null)
			{
				mi[0].Checked = true;
			}
			else if (checkedTemplateName.Length == 0)
			{
				mi[0].Checked = true;
			}
			
			return mi;
		}
		
		private void QuickSetDefaultRecordAnalyticsHandler(object sender, EventArgs e)
		{
			MenuItem mi = (MenuItem)sender;
			DefaultTemplateName = mi.Text;
		}

		private void QuickSetRecordAnalyticsHandler(object sender, EventArgs e)
		{
			if (myQuickSetAnalyticsRecords == null)
			{
				return;
			}
			
			MenuItem mi = (MenuItem)sender;
			string templateName = mi.Text;
			
			RecordAnalyticsTemplate template = this[templateName];
			
			foreach (AnalyticsRecordProxy proxy in myQuickSetAnalyticsRecords)
			{
				if (template != null)
				{
					// A name that finds no template, such as "(none)", clears the analytics on
					// each remembered proxy instead.
					template.SetAnalyticsFor(proxy);
				}
				else
				{
					proxy.RecordAnalytics = null;
				}
			}
		}
		
		private void EditDefaultAnalyticsParametersHandler(object sender, EventArgs e)
		{
			MenuItem mi = (MenuItem)sender;
			string templateName = mi.Text;
			RecordAnalyticsTemplate template = this[templateName];
			template.EditDefaultAnalyticParameters(Form.ActiveForm);
		}
		
		public MenuItem[] GetEditDefaultAnalyticsParametersMenuItems()
		{
			string[] templateNames = TemplateNames;
			Array.Sort(templateNames);
			
			MenuItem[] mi = new MenuItem[templateNames.Length];
			for (int i = 0; i < mi.Length; i++)
			{
				string templateName = templateNames[i];
				RecordAnalyticsTemplate template = this[templateName];
				mi[i] = new MenuItem(templateName, new EventHandler(EditDefaultAnalyticsParametersHandler));
				
				// Items are disabled for templates without editable parameters, so the handler is
				// reached only for templates that have them.
				bool enabled = template != null && template.HasEditableAnalyticParameters();
				mi[i].Enabled = enabled;
			}
			
			return mi;
		}
		#endregion
		
		public static RecordAnalyticsManager Instance
		{
			get 
			{ 
				if (ourInstance == null)
				{
					ourInstance = new RecordAnalyticsManager();
				}
				return ourInstance; 
			}
		}
		
		public static void Shutdown()
		{
			if (ourInstance != null)
			{
				ourInstance.Dispose();
				ourInstance = null;
			}
		}
		
		public Kit BaseKit
		{
			get
			{
				return myBaseKit;
			}
			
			set
			{
				// Setting the base kit discards any fields added before it, including template
				// outputs and fields from AddCCSFields. It also replaces the base kit used by
				// every proxy from RecordAnalyticsKitFactory.
				myBaseKit = value;
				myBaseRecordFacet = myBaseKit as RecordFacet;
				RecordField[] fields = myBaseRecordFacet.GetFields();
				myBaseRecordFields.Clear();
				myBaseRecordFields.AddRange(fields);
				myCombinedRecordFields.Clear();
				myCombinedRecordFields.AddRange(fields);
				myAnalyticsKit = RecordAnalyticsKitFactory.Create(myBaseKit);
				myWorkdayCheckerFacet = myBaseKit as IWorkdayCheckerFacet;
			}
		}

		public Kit AnalyticsKit
		{
			get
			{
				return myAnalyticsKit;
			}
		}
		
		public RecordFacet BaseRecordFacet
		{
			get
			{
				return myBaseRecordFacet;
			}
		}
		
		public SymbolValidityChecker GetSymbolValidityChecker()
		{
			SymbolValidityCheckerFactory factory = myBaseKit as SymbolValidityCheckerFactory;
			if (factory == null)
			{
				return new SymbolValidityChecker_None();
			}
			else
			{
				// The base kit's checker is wrapped so analytics parts are removed before symbols
				// are checked; with no base factory, SymbolValidityChecker_None is used.
				return new SymbolValidityChecker_RecordAnalytics(factory.GetSymbolValidityChecker());
			}
		}

		public IWorkdayChecker GetWorkdayCheckerFor(SymbolName symbolName)
		{
			if (myWorkdayCheckerFacet != null)
			{
				// Any exception from the base facet is swallowed and the fallback checker built
				// with true is returned instead, as it is when the base kit has no such facet.
				try
				{
					return myWorkdayCheckerFacet.GetWorkdayCheckerFor(symbolName);
				}
				catch
				{}
			}

			return new WorkdayCheckerImpl(true);
		}
		
		/// <summary>
		/// Set by each call to the records overload of GetQuickSetRecordAnalyticsMenuItems and read
		/// when one of its items is clicked.
		/// </summary>
		private AnalyticsRecordProxy[] myQuickSetAnalyticsRecords;
		
		/// <summary>
		/// Maps upper-cased template names to RecordAnalyticsTemplate instances.
		/// </summary>
		private Hashtable myTemplateMap = new Hashtable();
		private string myDefaultTemplateName;

		private FieldDictionary myBaseRecordFields = new FieldDictionary();
		private FieldDictionary myInputRecordFields = new FieldDictionary();
		private FieldDictionary myOutputRecordFields = new FieldDictionary();
		private FieldDictionary myCombinedRecordFields = new FieldDictionary(); // A union of the above 3 field dictionaries

		private static RecordAnalyticsManager ourInstance;
		private Kit myBaseKit;
		private Kit myAnalyticsKit;
		private RecordFacet myBaseRecordFacet;
		private IWorkdayCheckerFacet myWorkdayCheckerFacet;
	}
	
	class SymbolValidityChecker_RecordAnalytics : SymbolValidityChecker
	{
		public SymbolValidityChecker_RecordAnalytics(SymbolValidityChecker inner)
		{
			myInner = inner;
		}

		public bool IsValidSymbolBeginning(string s)
		{
			// If stripping changed nothing, s is treated as a partly typed symbol. If an analytics
			// part was removed, the symbol before it must be complete, so the full validity test
			// is used.
			string symbol = AnalyticsSignatureParser.StripAnalyticsFromSymbolName(s);
			if (symbol == s)
			{
				return myInner.IsValidSymbolBeginning(symbol);
			}
			else
			{
				return myInner.IsValidSymbol(symbol);
			}
		}

		public bool IsValidSymbol(string s)
		{
			string symbol = AnalyticsSignatureParser.StripAnalyticsFromSymbolName(s);
			return myInner.IsValidSymbol(symbol);
		}
		
		private SymbolValidityChecker myInner;
	}
}
