/*
 * Wraps a service labelValue as read-only Name and Value. Subclasses can change
 * ToSerializationString, which by default joins the two with a pipe.
 */
using System.Xml.Serialization;

using DalleZo.Avalanche.ExtDataKitSuite.DataDirectService;


namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public abstract class LabelValue
	{
		private readonly labelValue myLabelValue;

		public LabelValue(labelValue val)
		{
			myLabelValue = val;
		}

		public LabelValue(string name, string value)
			: this(new labelValue { label = name, value = value})
		{
		}

		public string Name
		{
			get
			{
				return myLabelValue.label;
			}
		}

		public string Value
		{
			get
			{
				return myLabelValue.value;
			}
		}

		public override string ToString()
		{
			return myLabelValue.label;
		}

		public labelValue ToLabelValue()
		{
			return myLabelValue;
		}

        public virtual string ToSerializationString()
        {
            // Name "Region" and value "EU" give "Region|EU".
            return string.Format("{0}|{1}", Name, Value);
        }
	}
}
