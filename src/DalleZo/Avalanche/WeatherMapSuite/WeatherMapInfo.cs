/*
 * Holds a catalog of weather maps. Each map record carries its category, enablement code, URL,
 * default size, refresh time, the name of its key and a collection of overlays.
 * WeatherMapInfoCollection stores map records by name in insertion order and owns a separate key
 * collection. BuildMapKeyRecords joins the two by looking up each map's Key text, so it must run
 * after both are filled. Overlay collections keep their records sorted by layer, and the IsEqualTo
 * methods chain from map to overlay collection to overlay.
 */
using System;
using System.Collections;
using System.Drawing;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	#region WeatherMapKeyInfoRecord
    class WeatherMapKeyInfoRecord
	{
		public readonly string Name;		
		public readonly string Url;
		public Size    DefaultSize;

		public WeatherMapKeyInfoRecord(string name, string url, Size defaultSize)
		{
			Name = name;          					
			Url =	url;
			DefaultSize = defaultSize;
		}

		public bool IsValid
		{
			get {return Name != null  && Url != null; }
		}
	}
	#endregion
	
	#region WeatherMapKeyInfoCollection
    /// <summary>
    /// Indexes key records by name in a Hashtable, whose string keys match case-sensitively, and
    /// keeps a parallel list in insertion order for access by position.
    /// </summary>
    class WeatherMapKeyInfoCollection
	{
		Hashtable myHashByName = new Hashtable();
		ArrayList myOriginalOrderAL = new ArrayList();
		public bool Contains(string name)
		{
			return myHashByName.Contains(name);
		}
		/// <summary>
		/// A duplicate name is refused and leaves both containers untouched, so the table and the
		/// list stay in step.
		/// </summary>
		public bool Add(WeatherMapKeyInfoRecord rec)
		{
			if(Contains(rec.Name))
				return false;
			myHashByName.Add(rec.Name, rec);
			myOriginalOrderAL.Add(rec);
			return true;
		}

        public bool Remove(string name)
        {
            WeatherMapKeyInfoRecord r = this[name];
            if (r == null)
                return false;

            myHashByName.Remove(name);
            myOriginalOrderAL.Remove(r);

            return true;
        }

		public WeatherMapKeyInfoRecord this[string name]
		{
			get { return myHashByName[name] as WeatherMapKeyInfoRecord; }
			// Stores under the given name rather than value.Name, and appends to the end of the
			// order list, so replacing an entry moves it to the last position.
			set 
            {
                if (Contains(name))
                    Remove(name);

                myHashByName[name] = value;
                myOriginalOrderAL.Add(value);
            }
		}
		public WeatherMapKeyInfoRecord this[int index]
		{
			get { return myOriginalOrderAL[index] as WeatherMapKeyInfoRecord; }
		}
		public int Count
		{
			get { return myHashByName.Count; }
		}
	}
	#endregion

	#region WeatherMapOverlayInfoRecord	
    class WeatherMapOverlayInfoRecord
	{
		public readonly bool	 IsMandatory;
		public readonly string   Name;		
		public readonly string	 Url;
		public readonly int		 Layer;
		public readonly int		 SkipTopPixels;
		public readonly int		 RefreshIntervalMs;

        public WeatherMapOverlayInfoRecord(string name, string url, int layer, int refreshIntervalInMinutes, int skipTopPixels, bool isMandatory)
		{
			Name = name; 
			Url = url; 
			Layer = layer;
			// Converts minutes to milliseconds: 5 minutes gives 300000. Above 35791 minutes, the
			// product exceeds the range of int.
			RefreshIntervalMs = refreshIntervalInMinutes * 60 * 1000;
			SkipTopPixels = skipTopPixels;
			IsMandatory = isMandatory;
		}

        /// <summary>
        /// SkipTopPixels and IsMandatory are not compared, so records differing only in those count
        /// as equal.
        /// </summary>
        public bool IsEqualTo(WeatherMapOverlayInfoRecord other)
        {
            return
                Name      == other.Name &&
                Url       == other.Url &&
                Layer     == other.Layer &&
                RefreshIntervalMs == other.RefreshIntervalMs;
        }

        /// <summary>
        /// Orders by ascending Layer; both arguments must be overlay records, since a null from the
        /// as cast is dereferenced.
        /// </summary>
        internal class LayerComparer : IComparer
        {
            public static LayerComparer Instance = new LayerComparer();

            public int Compare(object x, object y)
            {
                WeatherMapOverlayInfoRecord olx = x as WeatherMapOverlayInfoRecord;
                WeatherMapOverlayInfoRecord oly = y as WeatherMapOverlayInfoRecord;
                if (olx.Layer > oly.Layer)
                    return 1;
                else if (olx.Layer == oly.Layer)
                    return 0;
                else
                    return -1;                
            }            
        }
	}
#endregion  
	#region WeatherMapOverlayInfoRecordCollection
    class WeatherMapOverlayInfoRecordCollection
	{
		string     myMapName;
        ArrayList  myOverlays;
                
        public WeatherMapOverlayInfoRecordCollection(string mapName)
		{
			myMapName = mapName;
			myOverlays = new ArrayList();		        
		}

		public string MapName { get {return myMapName;	}	}		
		public bool   Contains(string name)
		{						
			foreach (WeatherMapOverlayInfoRecord overlayRec in myOverlays)
				if (overlayRec.Name == name)
					return true;
			return false;
		}
        /// <summary>
        /// Names match case-sensitively. The list is re-sorted after every add, so positions follow
        /// layer order rather than insertion order. Because ArrayList.Sort is not stable, overlays
        /// sharing a layer can change places.
        /// </summary>
        public bool Add(WeatherMapOverlayInfoRecord overlay)
        {
            if (Contains(overlay.Name))            
                return false;
            
            myOverlays.Add(overlay);
            myOverlays.Sort(WeatherMapOverlayInfoRecord.LayerComparer.Instance);
            return true;
        }

		public bool IsEmpty{get{return myOverlays.Count == 0;}}
		public int Count {get {return myOverlays.Count;}	}
        public string[] Names 
        {
            get
            {
                ArrayList names = new ArrayList();
                foreach (WeatherMapOverlayInfoRecord overlayRec in myOverlays)
                    names.Add(overlayRec.Name);
                return (string[]) names.ToArray(typeof(string));
            }
        }
		
		/// <summary>
		/// Parallel to Names and to the int indexer: entry i belongs to the i-th overlay in layer
		/// order.
		/// </summary>
		public bool[]  IsMandatory
		{
			get 
            {
				bool[] ret = new bool[myOverlays.Count];
				for(int i = 0; i<myOverlays.Count; ++i)
					ret[i] = ((WeatherMapOverlayInfoRecord)myOverlays[i]).IsMandatory;
				return ret;				
            }
		}

		public WeatherMapOverlayInfoRecord this[int index]
        {
            get{ return myOverlays[index] as WeatherMapOverlayInfoRecord; }
        }

        public WeatherMapOverlayInfoRecord this[string name]
        {
            get 
            {
				foreach (WeatherMapOverlayInfoRecord overlayRec in myOverlays)
					if (overlayRec.Name == name)
						return overlayRec;
				return null;                    
            }
        }

        /// <summary>
        /// Compares position by position after the layer sort, so both collections must hold equal
        /// overlays at the same positions; other must not be null.
        /// </summary>
        public bool IsEqualTo(WeatherMapOverlayInfoRecordCollection other)
        {
            if (this.MapName != other.MapName)
                return false;

            if (this.Count != other.Count)
                return false;

            for (int i = 0; i < Count; i++)
                if (!this[i].IsEqualTo(other[i]))
                    return false;

            return true;
        }
	}
#endregion 
    #region MapInfoRecord
    /// <summary>
    /// Name, Category, EnablementCode, Url and RefreshGMT are fixed at construction, while
    /// DefaultSize, Key, KeyRecord and Overlays can be replaced later. The constructor leaves
    /// KeyRecord null until WeatherMapInfoCollection.BuildMapKeyRecords fills it.
    /// </summary>
    class WeatherMapInfoRecord
	{
		public readonly string Name;		
		public readonly string Category;
		public readonly string EnablementCode;
		public readonly string Url;
		public Size    DefaultSize;
		public readonly string RefreshGMT;
		public string Key;
		public WeatherMapKeyInfoRecord KeyRecord;
		public WeatherMapOverlayInfoRecordCollection Overlays;
                
		public WeatherMapInfoRecord(string name, string category, string enablementCode, string url, Size defaultSize, string refreshGMT, string key, WeatherMapOverlayInfoRecordCollection overlays)
		{
			Name = name;
			Category = category;
			EnablementCode = enablementCode;															
			Url = url;
			DefaultSize = defaultSize;
			RefreshGMT = refreshGMT;
			Key = key;
			Overlays = overlays;
		}

        /// <summary>
        /// Name is compared ignoring case, by upper-casing with the current culture; all other
        /// strings are compared exactly, and Key and KeyRecord are not compared.
        /// </summary>
        public bool IsEqualTo(WeatherMapInfoRecord other)
        {
            return 
                Name.ToUpper() == other.Name.ToUpper() &&
                Category == other.Category &&
                EnablementCode == other.EnablementCode &&
                Url == other.Url &&
                DefaultSize.Equals(other.DefaultSize) &&
                RefreshGMT == other.RefreshGMT &&
                isEqualOverlay(other);
        }   
     
        private bool isEqualOverlay(WeatherMapInfoRecord other)
        {
            // The same reference, including both null, counts as equal; exactly one null does not.
            if (this.Overlays == other.Overlays)
                return true;
            else if (this.Overlays == null || other.Overlays == null)
                return false;
            else 
                return Overlays.IsEqualTo(other.Overlays);
        }
                   
		public bool IsValid
		{
			// RefreshGMT, Key and Overlays may be null in a valid record.
			get {return Name != null && Category != null && EnablementCode != null && Url != null;}		
		}

		public bool HasKeyRecord
		{
			get { return KeyRecord != null; }
		}

		public bool HasOverlays 
		{ 
			get { return Overlays != null && ! Overlays.IsEmpty; } 
		}
	}
    #endregion

    #region WeatherMapInfoCollection
    class WeatherMapInfoCollection
    {
        /// <summary>
        /// Filled separately from the maps; a map refers to its key only by the Key string until
        /// BuildMapKeyRecords runs.
        /// </summary>
        public readonly WeatherMapKeyInfoCollection Keys = new WeatherMapKeyInfoCollection();

        Hashtable myHashByName = new Hashtable();
        ArrayList myOriginalOrderAL = new ArrayList();		

        public bool Contains(string name)
        {
            return myHashByName.Contains(name);
        }
        public bool Add(WeatherMapInfoRecord r)
        {
            if (Contains(r.Name))            
                return false;
				                
            myHashByName.Add(r.Name, r);                        
            myOriginalOrderAL.Add(r);            
            return true;
        }

        public bool Remove(string name)
        {
            if (!Contains(name))
                return false;
            
            // ArrayList.Remove uses Equals, which the record does not override, so it removes the
            // very instance found in the table.
            WeatherMapInfoRecord r = myHashByName[name] as WeatherMapInfoRecord;
            myHashByName.Remove(name);
            myOriginalOrderAL.Remove(r);
            return true;            
        }
        public WeatherMapInfoRecord this[string name]
        {
            get { return myHashByName[name] as WeatherMapInfoRecord; }
            // Unlike the key collection, the record is re-added under value.Name, not name. If
            // those differ and value.Name already exists, Add refuses the record and only the
            // removal takes effect.
            set 
            { 
                if(Contains(name))
                Remove(name);
                Add(value);                
            }
        }		
		public int Count
		{
			get {return myOriginalOrderAL.Count;}
		}

		public WeatherMapInfoRecord GetRecordAt(int index)
		{
			return myOriginalOrderAL[index] as WeatherMapInfoRecord;
		}
		public string[] GetAllNames()
		{
			int c = myOriginalOrderAL.Count;
			string[] ret = new string[c];
			for(int i=0;i<c; ++i)
			{
				ret[i] = GetRecordAt(i).Name;
			}
			return ret;
		}

		/// <summary>
		/// Returns distinct categories in order of first appearance, matched case-sensitively:
		/// "Radar" and "radar" both appear, yet GetAllNamesForCategory treats them as one and
		/// returns the same names for each.
		/// </summary>
		public string[] GetAllCategories()
		{
			ArrayList catAL = new ArrayList();
			int c = myOriginalOrderAL.Count;
			for(int i=0;i<c; ++i)
			{				
				WeatherMapInfoRecord r = GetRecordAt(i);
				if (!catAL.Contains(r.Category))
					catAL.Add(r.Category); 
			}
			return (string[]) catAL.ToArray(typeof(string));
		}
		
		public string[] GetAllNamesForCategory(string categoryName)
		{
			ArrayList names = new ArrayList();

			int c = myOriginalOrderAL.Count;
			for (int i=0; i<c; ++i)
			{
				WeatherMapInfoRecord r = GetRecordAt(i);
				// Matches case-insensitively using the current culture; a record with a null
				// Category throws here.
				if (r.Category.ToUpper()==categoryName.ToUpper())
					names.Add(r.Name);
			}
			return (string[]) names.ToArray(typeof(string));
		}

		public void BuildMapKeyRecords()
		{
			// A Key with no matching key record, like a null Key, leaves KeyRecord null. Later
			// changes to Keys are not reflected until this runs again.
			foreach (WeatherMapInfoRecord r in myOriginalOrderAL)			
				r.KeyRecord = r.Key != null  ?  Keys[r.Key]  :  null;				
		}
    }    
    #endregion
}
