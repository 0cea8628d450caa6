/*
 * Holds the call-or-index data for each FunctionCallOrIndexedAccess node in a Hashtable keyed by
 * the node object, so the vector-call extraction phase can look it up.
 */
using System.Collections;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
	/// <summary>
	/// Maps FunctionCallOrIndexedAccess objects to their FunctionCallOrIndexedAccessData object.
	/// </summary>
	public class FunctionCallOrIndexedAccessDataMap {
		public FunctionCallOrIndexedAccessData this[FunctionCallOrIndexedAccess key] {
			get {
				// A node that was never stored yields null, so its entry must be set before
				// callers read IsFunctionCall.
				return (FunctionCallOrIndexedAccessData) myMap[key];
			}
			set {
				Param.NotNull (key, value);
				myMap [key] = value;
			}
		}
		
		private Hashtable myMap = new Hashtable();
	}
}
