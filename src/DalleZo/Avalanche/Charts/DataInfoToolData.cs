using System;


namespace DalleZo.Avalanche.Charts
{

/// <summary>
/// This class stores information about the current data.  It is used to synchronzie multiple data displays.
/// </summary>
    public class DataInfoToolData
    {

        public void Set(LayerGroup layerGroup, DateTime dateTime, DateTime date, double price)
        {
            // Determines if any of the variables have changed
            bool layerGroupChanged = (layerGroup != myLayerGroup);
            bool changedDate = (dateTime != myTime) || (date != myDate);
            // A NaN price never equals itself, so while it stays NaN every call counts as a price
            // change and raises the event.
            bool changedPrice = (price != myPrice);

            // Set the variables
            myLayerGroup = layerGroup;
            // Values are stored before the event so handlers read the new ones through the
            // properties.
            myTime = dateTime;
            myDate = date;
            myPrice = price;

            // Raise an event if there was a change
            if (layerGroupChanged || changedDate || changedPrice)
            {
                // The local copy stops a handler removed after the null check from causing a null
                // call.
                var modified = DataChanged;
                if (modified != null)
                    modified(layerGroupChanged, changedDate, changedPrice);
            }
        }

        public LayerGroup LayerGroup
        {
            get { return myLayerGroup; }
        }

        public DateTime Date
        {
            get { return myDate; }
        }
        public DateTime Time
        {
            get { return myTime; }
        }

        public double Price
        {
            get { return myPrice; }
        }

        /// <summary>
        /// Reports all three parts as changed, whatever is stored.
        /// </summary>
        public void ForceDataChanged()
        {
            var modified = DataChanged;
            if (modified != null)
                modified(true, true, true);
        }

        //==========================
        // Private

        public event DataInfoToolDataChanged DataChanged;

        DateTime myTime = Value.UndefinedDateTime;
        DateTime myDate = Value.UndefinedDateTime;
        double myPrice = double.NaN;
        LayerGroup myLayerGroup = null;
    }
}
