/*
 * Holds a non-null string and raises StringChanged, passing itself, whenever the value is set to a
 * different string; setting an equal value raises nothing.
 */
namespace DalleZo.Avalanche.Utility {

	using System;
	using DalleZo.Utility;

	public class StringWithListener {

		#region Event

		public event StringChangedEvent StringChanged {
			add { dp += value; }
			remove { dp -= value; }
		}

		#endregion
		
		#region Properties/fields

		private StringChangedEvent dp;

		private string myString;

		#endregion

		#region Construction

		public StringWithListener(string s) {
			Param.check(s != null);
			myString = s;
		}

		#endregion

		#region Properties

		public string String {
			get { return myString; }
			set {
				Param.check(value!=null);
				if (!value.Equals (myString)) {
					myString = value;
					if (dp != null)
						dp(this);
				}
			}
		}

		#endregion
	}
}
