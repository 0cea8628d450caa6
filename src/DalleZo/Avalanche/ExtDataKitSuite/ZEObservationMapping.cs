/*
 * Pairs an observation with a record field name and tells bound views when either changes. Setting
 * Observation or FieldName raises PropertyChanged for the derived DisplayObservation or
 * DisplayField, which give an empty string in place of null. Serialization appends the field name
 * after the observation's own tab-separated text.
 */
using System;
using System.ComponentModel;

namespace DalleZo.Avalanche.ExtDataKitSuite {
	public class ZEObservationMapping : INotifyPropertyChanged {
		private ZEDataObservation myObservation;
		private string myFieldName;

		public ZEDataObservation Observation {
			get { return myObservation; }
			set {
				myObservation = value;
				// The event names the Display property that views read, not Observation itself.
				OnPropertyChanged("DisplayObservation");
			}
		}

		public string DisplayObservation {
			get {
				if (Observation == null) {
					return string.Empty;
				}
				return Observation.Name;
			}
		}

		public string FieldName {
			get { return myFieldName; }
			set {
				myFieldName = value;
				OnPropertyChanged("DisplayField");
			}
		}

		public string DisplayField {
			get {
				if (FieldName == null) {
					return string.Empty;
				}
				return FieldName;
			}
		}

		public ZEObservationMapping(ZEDataObservation observation, string recordFieldName = null) {
			Observation = observation;
			FieldName = recordFieldName;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public string ToSerializationString() {
			// A null FieldName is written as an empty field, so it parses back as an empty string,
			// not null.
			return string.Format("{0}\t{1}", Observation.ToSerializationString(), FieldName);
		}

		public static ZEObservationMapping Parse(string text) {
			string[] parts = text.Split('\t');
			// Six tab fields are expected: five from the observation (its head plus four
			// data-information fields) and the field name last.
			if (parts.Length != 6) {
				return null;
			}
			ZEDataObservation observation = ZEDataObservation.Parse(parts[0] + "\t" + parts[1] + "\t" + parts[2] + "\t" + parts[3] + "\t" + parts[4]);
			string fieldName = parts[5];
			ZEObservationMapping retVal = new ZEObservationMapping(observation, fieldName);
			return retVal;
		}

        public override bool Equals(object obj) {
            if (!(obj is ZEObservationMapping)) {
                return false;
            }
            ZEObservationMapping om = obj as ZEObservationMapping;
            // Mappings match on observation Key and field name, ignoring the observation's name
            // and other data.
            return (myObservation.Key == om.Observation.Key && myFieldName == om.myFieldName);
        }
        public override int GetHashCode(){
            // Throws when Observation is null.
            return myObservation.Key.GetHashCode() + (myFieldName == null ? 0 : myFieldName.GetHashCode());
        }
    }
}
