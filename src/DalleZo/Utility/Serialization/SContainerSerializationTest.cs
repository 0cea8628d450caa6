/*
 * Builds a struct holding a three-item ArrayList and a three-entry Hashtable, writes it with
 * HierarchicalXmlFormatter and reads it back. Attributes on each field select list or dictionary
 * serialization.
 */
using System;
using System.Collections;

namespace DalleZo.Utility.Serialization {
	[Serializable]
	public struct SContainerSerializationTest {

		[SerializeAsIList]
		public ArrayList List;

		[SerializeAsIDictionary]
		public Hashtable Dict;

        /// <summary>
        /// A struct cannot declare a parameterless constructor here, so the unused bool argument
        /// selects this one.
        /// </summary>
        private SContainerSerializationTest(Boolean dummy) {
            List = new ArrayList();
            List.Add(2);
            List.Add(3);
            List.Add(4);

            Dict = new Hashtable();
            Dict.Add(2, "2");
            Dict.Add(3, "3");
            Dict.Add(4, "4");
        }

		public static SContainerSerializationTest Get() {
			return new SContainerSerializationTest(true);
        }

		public static void Execute() {
			SContainerSerializationTest original = Get();
			HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
			// Each write or read is bracketed by its own Begin and End call on the same formatter.
			formatter.BeginWrite();
			formatter.Serialize(original);
			formatter.EndWrite();

			formatter.BeginRead();
			SContainerSerializationTest obj = (SContainerSerializationTest)formatter.Deserialize();
			formatter.EndRead();
		}
	}
}
