/*
 * Holds the single selected object and raises SelectionChanged with the old and new objects
 * whenever a different reference is assigned.
 */
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource {
	//-------------------------------------------------------------------------

	//-------------------------------------------------------------------------
	public class SelectionManager {
		[NonSerializedEvent]
		public event SelectionChanged SelectionChanged;

		//---------------------------------------------------------------------
		private object mySelectedObject;

		//---------------------------------------------------------------------
		public object SelectedObject {
			get { return mySelectedObject; }
			set {
				// The comparison is by reference, so a distinct but equal object still raises the
				// event, while reassigning the same object does not.
				if (value != mySelectedObject) {
					object oldSelectedObject = mySelectedObject;
					
					mySelectedObject = value;
					
					if (SelectionChanged != null)
						SelectionChanged(oldSelectedObject, mySelectedObject);
				}
			}
		}
	}   
}
