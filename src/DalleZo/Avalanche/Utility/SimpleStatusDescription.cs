/*
 * Wraps a fixed text that ToString returns. The text is either given directly or taken from one of
 * three status codes.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Utility {
	[Serializable]
	public class SimpleStatusDescription : StatusDescription {
		private string myDescription;
		public SimpleStatusDescription(string description) {
			myDescription = description;
		}

		public SimpleStatusDescription(StatusCode status) {
			// Only Ok, Downloading and Error are accepted, and each maps to a fixed word.
			Param.Check(status == StatusCode.Ok || status == StatusCode.Downloading || status == StatusCode.Error);
			switch (status) {
				case StatusCode.Ok:
					myDescription = "OK";
					break;
				case StatusCode.Error:
					myDescription = "Error";
					break;
				case StatusCode.Downloading:
					myDescription = "Downloading";
					break;
			}
		}

		public override string ToString() {
			return myDescription;
		}
	}
}
