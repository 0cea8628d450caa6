/*
 * Holds the saved layout state of the alerts form: column tags, column ratio arrays, sorting
 * column and direction for each grid, and a sorting switch. SAlertsFormData carries only four
 * ratio arrays, and its CreateDefault fills them. The AlertsFormProperties constructor that takes
 * that struct copies those array references in and supplies the condition grid ratios itself.
 * AlertsFormProperties does its own binary serialization: GetObjectData writes every field under a
 * fixed key and the serialization constructor reads the same keys back, so the two key lists must
 * stay in step.
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Avalanche.Alerts;
using DalleZo.Avalanche.ExpressionFunctions;
namespace DalleZo.Avalanche.Alerts {
	/// <summary>
	/// A default-constructed instance has all four arrays null, so CreateDefault is the way to get
	/// usable values; it has no condition grid ratios at all.
	/// </summary>
	[Serializable()]
	public struct SAlertsFormData {
		public double[] PriceGridRatios;
		public double[] NewsGridRatios;
		public double[] TimeGridRatios;
		public double[] LogGridRatios;

		/// <summary>
		/// Each default array has as many entries as the matching column tag array in
		/// AlertsFormProperties (8 for price, 7 for news, 6 for time, 2 for log), and the values
		/// equal that class's field initializers.
		/// </summary>
		public static SAlertsFormData CreateDefault() {
			SAlertsFormData result = new SAlertsFormData();
			result.PriceGridRatios = new double[] {10, 15, 10, 12, 10, 10, 12, 12};
			result.NewsGridRatios  = new double[] {10, 20, 12, 10, 10, 15, 15};
			result.TimeGridRatios  = new double[] {10, 12, 12, 12, 20, 15};
			result.LogGridRatios   = new double[] {10, 40};
			
			return result;
		}
	}

	/// <summary>
	/// Field initializers run before every constructor, including the serialization one, which then
	/// overwrites every field from the stream; only ChangeSortingEnabled falls back to true when
	/// its entry is absent.
	/// </summary>
	[Serializable()]
	public class AlertsFormProperties : System.Runtime.Serialization.ISerializable {
		/// <summary>
		/// -1 is the default for each grid, a value below any column index.
		/// </summary>
		public int PriceGridSortingColumn = -1;
		public int ConditionGridSortingColumn = -1;
		public int NewsGridSortingColumn = -1;
		public int TimeGridSortingColumn = -1;
		public int LogGridSortingColumn  = -1;

		public bool PriceGridSortAscending = true;
		public bool ConditionGridSortAscending = true;
		public bool NewsGridSortAscending = true;
		public bool TimeGridSortAscending = true;
		public bool LogGridSortAscending = true;

		/// <summary>
		/// Each ratio array lines up one to one with the column tag array of the same grid below,
		/// e.g. PriceGridRatios has 8 entries for the 8 PriceGridColumns tags, so changing one
		/// without the other breaks that pairing.
		/// </summary>
		public double[] PriceGridRatios = new double[] {10, 15, 10, 12, 10, 10, 12, 12};
		public double[] ConditionGridRatios = new double[] {10, 55, 12, 12};
		public double[] NewsGridRatios  = new double[] {10, 20, 12, 10, 10, 15, 15};
		public double[] TimeGridRatios  = new double[] {10, 12, 12, 12, 20, 15};
		public double[] LogGridRatios   = new double[] {10, 40};

		public bool ChangeSortingEnabled = true;

		/// <summary>
		/// These are internal, but GetObjectData writes them and the serialization constructor
		/// reads them back, so saved column orders replace these defaults.
		/// </summary>
		internal AlertsFieldTags[] PriceGridColumns     = {AlertsFieldTags.FldEnabled, AlertsFieldTags.FldSymbol, AlertsFieldTags.FldField, AlertsFieldTags.FldCurrentValue, AlertsFieldTags.FldAbove, AlertsFieldTags.FldBelow, AlertsFieldTags.FldNote, AlertsFieldTags.FldEMailSubject};
		internal AlertsFieldTags[] ConditionGridColumns = {AlertsFieldTags.FldEnabled, AlertsFieldTags.FldExpression, AlertsFieldTags.FldNote, AlertsFieldTags.FldEMailSubject};
		internal AlertsFieldTags[] NewsGridColumns      = {AlertsFieldTags.FldEnabled, AlertsFieldTags.FldKeywords, AlertsFieldTags.FldService, AlertsFieldTags.FldStoryID, AlertsFieldTags.FldAutoPrint, AlertsFieldTags.FldNote, AlertsFieldTags.FldEMailSubject};
		internal AlertsFieldTags[] TimeGridColumns      = {AlertsFieldTags.FldEnabled, AlertsFieldTags.FldTime, AlertsFieldTags.FldDay, AlertsFieldTags.FldDate, AlertsFieldTags.FldNote, AlertsFieldTags.FldEMailSubject};
		internal AlertsFieldTags[] LogGridColumns       = {AlertsFieldTags.FldLogTime, AlertsFieldTags.FldLogMessage};

		public AlertsFormProperties() {}

		/// <summary>
		/// Assigns the struct's array references directly, so the struct and this object share the
		/// same arrays; a struct made with new SAlertsFormData() leaves these fields null. Column
		/// tags and sorting fields keep their initializer values.
		/// </summary>
		public AlertsFormProperties(SAlertsFormData formData) {
			PriceGridRatios = formData.PriceGridRatios;
			ConditionGridRatios = new double[] {10, 55, 12, 12};
			NewsGridRatios = formData.NewsGridRatios;
			TimeGridRatios = formData.TimeGridRatios;
			LogGridRatios = formData.LogGridRatios;
		}

		/// <summary>
		/// Every key except ChangeSortingEnabled is required: SerializationInfo throws
		/// SerializationException for a missing key, and this constructor then fails.
		/// </summary>
		public AlertsFormProperties(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			PriceGridColumns     = (AlertsFieldTags[]) info.GetValue("PriceGridColumns",     typeof(AlertsFieldTags[]));
			ConditionGridColumns = (AlertsFieldTags[]) info.GetValue("ConditionGridColumns", typeof(AlertsFieldTags[]));
			NewsGridColumns      = (AlertsFieldTags[]) info.GetValue("NewsGridColumns",      typeof(AlertsFieldTags[]));
			TimeGridColumns      = (AlertsFieldTags[]) info.GetValue("TimeGridColumns",      typeof(AlertsFieldTags[]));
			LogGridColumns       = (AlertsFieldTags[]) info.GetValue("LogGridColumns",       typeof(AlertsFieldTags[]));
			PriceGridRatios      = (double[]) info.GetValue("PriceGridRatios",     typeof(double[]));
			ConditionGridRatios  = (double[]) info.GetValue("ConditionGridRatios", typeof(double[]));
			NewsGridRatios       = (double[]) info.GetValue("NewsGridRatios",      typeof(double[]));
			TimeGridRatios       = (double[]) info.GetValue("TimeGridRatios",      typeof(double[]));
			LogGridRatios        = (double[]) info.GetValue("LogGridRatios",       typeof(double[]));
			PriceGridSortingColumn     = info.GetInt32("PriceGridSortingColumn");
			PriceGridSortAscending     = info.GetBoolean("PriceGridSortAscending");
			ConditionGridSortingColumn = info.GetInt32("ConditionGridSortingColumn");
			ConditionGridSortAscending = info.GetBoolean("ConditionGridSortAscending");
			NewsGridSortingColumn      = info.GetInt32("NewsGridSortingColumn");
			NewsGridSortAscending      = info.GetBoolean("NewsGridSortAscending");
			TimeGridSortingColumn      = info.GetInt32("TimeGridSortingColumn");
			TimeGridSortAscending      = info.GetBoolean("TimeGridSortAscending");
			LogGridSortingColumn       = info.GetInt32("LogGridSortingColumn");
			LogGridSortAscending       = info.GetBoolean("LogGridSortAscending");
			// A stream with no ChangeSortingEnabled entry makes GetBoolean throw; the catch falls
			// back to true, the same value as the field default.
			try {
				ChangeSortingEnabled = info.GetBoolean("ChangeSortingEnabled");
			} catch {
				ChangeSortingEnabled = true;
			}
		}

		/// <summary>
		/// Writes the same 21 keys the serialization constructor reads. A key added here needs a
		/// matching read there, and that read must tolerate a missing entry, as
		/// ChangeSortingEnabled does, if streams without the key must still load.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			info.AddValue("PriceGridColumns",     PriceGridColumns);
			info.AddValue("ConditionGridColumns", ConditionGridColumns);
			info.AddValue("NewsGridColumns",      NewsGridColumns);
			info.AddValue("TimeGridColumns",      TimeGridColumns);
			info.AddValue("LogGridColumns",       LogGridColumns);
			info.AddValue("PriceGridRatios",      PriceGridRatios);
			info.AddValue("ConditionGridRatios",  ConditionGridRatios);
			info.AddValue("NewsGridRatios",       NewsGridRatios);
			info.AddValue("TimeGridRatios",       TimeGridRatios);
			info.AddValue("LogGridRatios",        LogGridRatios);
			info.AddValue("PriceGridSortingColumn",     PriceGridSortingColumn);
			info.AddValue("PriceGridSortAscending",     PriceGridSortAscending);
			info.AddValue("ConditionGridSortingColumn", ConditionGridSortingColumn);
			info.AddValue("ConditionGridSortAscending", ConditionGridSortAscending);
			info.AddValue("NewsGridSortingColumn",      NewsGridSortingColumn);
			info.AddValue("NewsGridSortAscending",      NewsGridSortAscending);
			info.AddValue("TimeGridSortingColumn",      TimeGridSortingColumn);
			info.AddValue("TimeGridSortAscending",      TimeGridSortAscending);
			info.AddValue("LogGridSortingColumn",       LogGridSortingColumn);
			info.AddValue("LogGridSortAscending",       LogGridSortAscending);
			info.AddValue("ChangeSortingEnabled",       ChangeSortingEnabled);

		}
	}
}
