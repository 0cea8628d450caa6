/*
 * Assigns each object a numeric id equal to its list position and maps ids back. The object
 * indexer compares by reference and appends any unseen object, so reading it can grow the map.
 */
using System ;
using System.Collections ;

namespace DalleZo.Avalanche.Utility {
	[Serializable]
	public class ObjectToIdAndBackMapImpl : ObjectToIdMap, IdToObjectMap {
		
		private readonly ArrayList myObjects;

		public ObjectToIdAndBackMapImpl(object[] array)  {
			myObjects = new ArrayList(array) ;
		}
		
		public ObjectToIdAndBackMapImpl()  {
			myObjects = new ArrayList() ;
		}
		
		public int this[object o] {
			get {
				int top = myObjects.Count ;
				for (int i = 0 ; i < top ; i++) {
					if (myObjects[i] == o) return i ;
				}
				return myObjects.Add(o) ;
			}
		}
		
		public object this[int id] {
			get {
				return myObjects[id] ;
			}
		}
	
		public object[] ToArray() {
			return myObjects.ToArray() ;
		}
	}
}
