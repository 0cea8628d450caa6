/*
 * Holds the currently selected chart object and notifies subscribers, giving them the old and the
 * new selection whenever it changes.
 */
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Charts
{
	public class SelectionManager
	{
		private SelectionChanged mySelectionChanged;
		private object mySelectedObject;
		public object SelectedObject
		{
			get
			{
				return mySelectedObject;
			}
			set
			{
				// The comparison is by reference and only an actual change raises the event;
				// setting null deselects, and the handler receives the old object.
				if (value != mySelectedObject)
				{
					object doDeselect = mySelectedObject;
					mySelectedObject = value;
					if (mySelectionChanged != null)
					{
						mySelectionChanged(doDeselect, mySelectedObject);
					}
				}
			}
		}
        [NonSerializedEvent]
		public event SelectionChanged SelectionChanged {add{mySelectionChanged += value;}remove{mySelectionChanged -= value;}}
	}
}
