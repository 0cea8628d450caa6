/*
 * Holds fixed catalogs for symbol lookup: the three search modes, the instrument types keyed by a
 * short code, and the exchanges read from an embedded XML resource. eSSearchBy and
 * eSInstrumentType are closed sets of static instances. Their All arrays drive every lookup, each
 * a linear scan that returns the first exact match or null. eSExchangeManager.Instance loads the
 * XML once and turns each exchangeGroup element into an eSExchangeGroup, whose eSExchange entries
 * come from eSExchange.Create. It then flattens all groups into Exchanges for the name and code
 * queries.
 */
namespace DalleZo.Avalanche.ESignalKitSuite
{
	//-----------------------------------------------
	internal class eSSearchBy
	{
		public static readonly eSSearchBy SymbolName    = new eSSearchBy("Symbol Name", "http://ss.esignal.com/ISearchSymbol.jsp", "Symbol");
		public static readonly eSSearchBy CompanyName    = new eSSearchBy("Company Name", "http://ss.esignal.com/ISearchCompany.jsp", "Company");
		public static readonly eSSearchBy CUSIP    = new eSSearchBy("CUSIP", "http://ss.esignal.com/ISearchCUSIP.jsp", "CUSIP");

		/// <summary>
		/// The order here sets the order GetSearchByDescriptions returns and the order every lookup
		/// scans.
		/// </summary>
		public static readonly eSSearchBy[] All
			= new eSSearchBy[]{SymbolName, CompanyName, CUSIP};

		public readonly string Description;
        public readonly string Url;
        public readonly string ParamName;
		
		private eSSearchBy(string description, string url, string paramName)
		{
			Description = description;
            Url         = url;
            ParamName   = paramName;
		}
		
		/// <summary>
		/// Descriptions come back in All order, ready to fill a choice list that FindByDescription
		/// can map back.
		/// </summary>
		public static string[] GetSearchByDescriptions()
		{
			System.Collections.ArrayList arr = new System.Collections.ArrayList();
			foreach (eSSearchBy item in All)
			{
				arr.Add(item.Description);
			}
			return (string[])arr.ToArray(typeof(string));
		}
		
		/// <summary>
		/// Returns null when no description matches exactly, case included.
		/// </summary>
		public static string GetUrlFor(string description)
		{
			eSSearchBy searchBy = FindByDescription(description);
			if (searchBy == null)
			{
				return null;
			}
			else
			{
				return searchBy.Url;
			}
		}

		/// <summary>
		/// Comparison is case-sensitive string equality. A null description finds nothing, because
		/// every entry has a non-null Description.
		/// </summary>
		public static eSSearchBy FindByDescription(string description)
		{
			foreach (eSSearchBy item in All)
				if (item.Description == description)
					return item;
			return null;
		}
		
		public static eSSearchBy FindByUrl(string url)
		{
			foreach (eSSearchBy item in All)
				if (item.Url == url)
					return item;
			return null;
		}
	}
	
	//-----------------------------------------------
	internal class eSInstrumentType
	{
		public static readonly eSInstrumentType UNDEFINED       = new eSInstrumentType("?","Undefined");
		public static readonly eSInstrumentType CurrencyOption  = new eSInstrumentType("J", "Currency Option", true);
		public static readonly eSInstrumentType Future          = new eSInstrumentType("H", "Future");
		public static readonly eSInstrumentType FutureOption    = new eSInstrumentType("I", "Future Option", true);
		public static readonly eSInstrumentType Index           = new eSInstrumentType("A", "Index");
		public static readonly eSInstrumentType MoneyFund       = new eSInstrumentType("L", "Money Fund");
		public static readonly eSInstrumentType MutualFund      = new eSInstrumentType("K", "Mutual Fund");
		public static readonly eSInstrumentType Stock           = new eSInstrumentType("B", "Stock");
		public static readonly eSInstrumentType StockOption     = new eSInstrumentType("G", "Stock Option", true);

		public static readonly eSInstrumentType Forex			= new eSInstrumentType("1", "Forex");
		public static readonly eSInstrumentType GarvinBonds = new eSInstrumentType("2", "Garvin Bond");
		public static readonly eSInstrumentType Spread = new eSInstrumentType("Y", "Spread");


		/// <summary>
		/// UNDEFINED is left out, so FindByCode("?") and FindByName("Undefined") return null rather
		/// than UNDEFINED.
		/// </summary>
		public static readonly eSInstrumentType[] All
			= new eSInstrumentType[] {CurrencyOption, Future, FutureOption, Index, MoneyFund, MutualFund, Stock, StockOption, Forex, GarvinBonds, Spread};

		public readonly string Name;
		public readonly string Code;
		/// <summary>
		/// True only for the three entries created through the three-argument constructor with
		/// true.
		/// </summary>
		public readonly bool IsOption;
		
		private eSInstrumentType(string code, string name) : this(code, name, false)
		{
		}
		private eSInstrumentType(string code, string name, bool isOption)
		{
			Name = name;
			Code = code;
			IsOption = isOption;
		}
		
		public static eSInstrumentType FindByName(string name)
		{
			foreach (eSInstrumentType item in All)
			{
				if (item.Name == name)
				{
					return item;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Codes are compared exactly and case-sensitively; the first entry in All with that code
		/// wins, and null comes back on a miss.
		/// </summary>
		public static eSInstrumentType FindByCode(string code)
		{
			foreach (eSInstrumentType item in All)
			{
				if (item.Code == code)
				{
					return item;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns the display name, so instances show their Name when bound to lists or
		/// concatenated.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
	
	//-----------------------------------------------
	internal class eSExchange
	{
		public readonly string Name;
		public readonly string Code;

		/// <summary>
		/// Keeps the code text whole, unlike Create, which splits a comma list into one instance
		/// per code.
		/// </summary>
		internal eSExchange(System.Xml.XmlNode xmlNode)
		{
			ParseXmlNode(xmlNode, out Code, out Name);
		}

		internal eSExchange(string name, string code)
		{
			Name = name;
			Code = code;
		}

		/// <summary>
		/// Reads only direct child elements, and the last name or code element wins if one appears
		/// twice. Returns false when either is absent, leaving that value null.
		/// </summary>
		private static bool ParseXmlNode(System.Xml.XmlNode xmlNode, out string code, out string name)
		{
			name = null;
			code = null;
			foreach (System.Xml.XmlNode node in xmlNode.ChildNodes)
			{
				if (node.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (node.Name == "name")
					{
						name = node.InnerText;
					}
					else if (node.Name == "code")
					{
						code = node.InnerText;
					}
				}
			}
			return name != null && code != null;
		}

		/// <summary>
		/// One exchange element can stand for several codes. Name N with code text "X, Y" gives two
		/// instances, (N, "X") and (N, "Y"). A node lacking either part yields an empty array
		/// rather than null.
		/// </summary>
		internal static eSExchange[] Create(System.Xml.XmlNode xmlNode)
		{
			string name;
			string codes;
			if (! ParseXmlNode(xmlNode, out codes, out name))
			{
				return new eSExchange[0];
			}
			else
			{
				string[] codeArr = codes.Split(',');
				System.Collections.ArrayList arr = new System.Collections.ArrayList();
				foreach (string code in codeArr)
				{
					arr.Add(new eSExchange(name, code.Trim()));
				}
				return (eSExchange[])arr.ToArray(typeof(eSExchange));
			}
		}
	}
	//-----------------------------------------------
	internal class eSExchangeGroup
	{
		public readonly string Name;
		/// <summary>
		/// Raw text of the instrumentTypeMask element, null when absent; it is stored here but not
		/// parsed.
		/// </summary>
		public readonly string TypeMask;
		public readonly eSExchange[] Exchanges;
		
		internal eSExchangeGroup(System.Xml.XmlNode xmlNode)
		{
			string name = null;
			string typeMask = null;

			System.Collections.ArrayList arr = new System.Collections.ArrayList();

			foreach (System.Xml.XmlNode node in xmlNode.ChildNodes)
			{
				if (node.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (node.Name == "name")
					{
						name = node.InnerText;
					}
					else if (node.Name == "instrumentTypeMask")
					{
						typeMask = node.InnerText;
					}
					else if (node.Name == "exchanges")
					{
						// Every child of exchanges goes through Create. Text or comment nodes have
						// no name or code children, so they add nothing.
						foreach (System.Xml.XmlNode childNode in node.ChildNodes)
						{
							arr.AddRange(eSExchange.Create(childNode));
						}
					}
				}
			}
			// Name and TypeMask stay null if their elements are missing.
			Name = name;
			TypeMask = typeMask;
			Exchanges = (eSExchange[])arr.ToArray(typeof(eSExchange));
		}
	}

	//-----------------------------------------------
	internal class eSExchangeManager
	{
		/// <summary>
		/// Built by the static initializer on first use of the type, so the resource is read once
		/// per application domain.
		/// </summary>
		public static readonly eSExchangeManager Instance = new eSExchangeManager();

		public readonly eSExchange[] Exchanges;
		public readonly eSExchangeGroup[] ExchangeGroups;

		private eSExchangeManager()
		{
			// The resource must be embedded under exactly this name. Otherwise
			// GetManifestResourceStream returns null, Load throws, and type initialization fails.
			System.IO.Stream stream = System.Reflection.Assembly.GetAssembly(typeof(eSExchangeManager)).GetManifestResourceStream("DalleZo.Avalanche.ESignalKitSuite.eSignalExchanges.xml");
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
			xmlDocument.Load(stream);
			stream.Close();
			System.Collections.ArrayList groupArr = new System.Collections.ArrayList();
			// Two layouts are accepted: groups wrapped in an exchangeGroups element, or
			// exchangeGroup elements at the top level. After the first wrapper is read, the loop
			// stops.
			foreach (System.Xml.XmlNode lev0Node in xmlDocument.ChildNodes)
			{
				if (lev0Node.NodeType == System.Xml.XmlNodeType.Element && lev0Node.Name == "exchangeGroups")
				{
					foreach (System.Xml.XmlNode lev1Node in lev0Node.ChildNodes)
					{
						if (lev1Node.NodeType == System.Xml.XmlNodeType.Element && lev1Node.Name == "exchangeGroup")
						{
							groupArr.Add(new eSExchangeGroup(lev1Node));
						}
					}
					break;
				}
				else if (lev0Node.NodeType == System.Xml.XmlNodeType.Element && lev0Node.Name == "exchangeGroup")
				{
					groupArr.Add(new eSExchangeGroup(lev0Node));
				}
			}
			ExchangeGroups = (eSExchangeGroup[])groupArr.ToArray(typeof(eSExchangeGroup));

			// Concatenated in group order without removing duplicates, so an exchange listed in
			// two groups appears twice here.
			System.Collections.ArrayList exchArr = new System.Collections.ArrayList();
			foreach (eSExchangeGroup exchangeGroup in ExchangeGroups)
			{
				exchArr.AddRange(exchangeGroup.Exchanges);
			}
			Exchanges = (eSExchange[])exchArr.ToArray(typeof(eSExchange));
		}

		public void PrintExchangesByCode()
		{
			string[] names;
			foreach (string code in this.GetExchangeCodes())
			{
				names = this.GetExchangeNamesForCode(code);
				foreach (string name in names)
				{
				}
			}
		}

		public void PrintExchangesByName()
		{
			string[] codes;
			foreach (string name in this.GetExchangeNames())
			{
				codes = this.GetExchangeCodesForName(name);
				string s = name + ":" + "\n    " + string.Join(", ", codes);
			}
		}

		public void PrintExchangeGroups()
		{
			string csExchCodes;
			foreach (eSExchangeGroup exchangeGroup in this.ExchangeGroups)
			{
				csExchCodes = "";
				foreach (eSExchange item in exchangeGroup.Exchanges){ csExchCodes += item.Code + ";";}
			}
		}

		/// <summary>
		/// Group names in file order, with duplicates and null names kept.
		/// </summary>
		public string[] GetExchangeGroupNames()
		{
			System.Collections.ArrayList arr = new System.Collections.ArrayList();
			foreach (eSExchangeGroup exchangeGroup in this.ExchangeGroups)
			{
				arr.Add(exchangeGroup.Name);
			}
			return (string[])arr.ToArray(typeof(string));
		}

		/// <summary>
		/// Names are made distinct through a linear Contains check, then sorted by ArrayList's
		/// default comparer. The result is therefore in culture-aware order, not file order.
		/// </summary>
		public string[] GetExchangeNames()
		{
			System.Collections.Specialized.StringCollection strColl = new System.Collections.Specialized.StringCollection();
			foreach (eSExchange exchange in this.Exchanges)
			{
				if (! strColl.Contains(exchange.Name))
				{
					strColl.Add(exchange.Name);
				}
			}
			System.Collections.ArrayList arr = new System.Collections.ArrayList(strColl);
			arr.Sort();
			return (string[])arr.ToArray(typeof(string));
		}
		
		public string[] GetExchangeCodes()
		{
			System.Collections.Specialized.StringCollection strColl = new System.Collections.Specialized.StringCollection();
			foreach (eSExchange exchange in this.Exchanges)
			{
				if (! strColl.Contains(exchange.Code))
				{
					strColl.Add(exchange.Code);
				}
			}
			System.Collections.ArrayList arr = new System.Collections.ArrayList(strColl);
			arr.Sort();
			return (string[])arr.ToArray(typeof(string));
		}
		
		/// <summary>
		/// Only the first group with this exact name is used; an unknown name gives an empty array.
		/// </summary>
		public string[] GetExchangeNamesForGroup(string groupName)
		{
			eSExchangeGroup group = null;
			foreach (eSExchangeGroup item in this.ExchangeGroups)
			{
				if (item.Name == groupName)
				{
					group = item;
					break;
				}
			}
			if (group == null)
			{
				return new string[0];
			}
			else
			{
				// Deduplicates within the group only, then sorts like GetExchangeNames.
				System.Collections.Specialized.StringCollection strColl = new System.Collections.Specialized.StringCollection();
				foreach (eSExchange exchange in group.Exchanges)
				{
					if (! strColl.Contains(exchange.Name))
					{
						strColl.Add(exchange.Name);
					}
				}
				System.Collections.ArrayList arr = new System.Collections.ArrayList(strColl);
				arr.Sort();
				return (string[])arr.ToArray(typeof(string));
			}
		}
		
		public string[] GetExchangeCodesForGroup(string groupName)
		{
			eSExchangeGroup group = null;
			foreach (eSExchangeGroup item in this.ExchangeGroups)
			{
				if (item.Name == groupName)
				{
					group = item;
					break;
				}
			}
			if (group == null)
			{
				return new string[0];
			}
			else
			{
				System.Collections.Specialized.StringCollection strColl = new System.Collections.Specialized.StringCollection();
				foreach (eSExchange exchange in group.Exchanges)
				{
					if (! strColl.Contains(exchange.Code))
					{
						strColl.Add(exchange.Code);
					}
				}
				System.Collections.ArrayList arr = new System.Collections.ArrayList(strColl);
				arr.Sort();
				return (string[])arr.ToArray(typeof(string));
			}
		}
		
		/// <summary>
		/// Unlike the other queries, this keeps duplicates, so a name listed under the same code in
		/// two groups appears twice.
		/// </summary>
		public string[] GetExchangeNamesForCode(string code)
		{
			System.Collections.Specialized.StringCollection strColl = new System.Collections.Specialized.StringCollection();
			foreach (eSExchange item in this.Exchanges)
			{
				if (item.Code == code)
				{
					strColl.Add(item.Name);
				}
			}
			System.Collections.ArrayList arr = new System.Collections.ArrayList(strColl);
			arr.Sort();
			return (string[])arr.ToArray(typeof(string));
		}
		
		public string[] GetExchangeCodesForName(string name)
		{
			// Null or empty names short-circuit to an empty array. Every entry built by Create has
			// a non-null name, so the loop could not match them anyway.
			if (name == null || name.Length == 0)
			{
				return new string[0];
			}
			else
			{
				System.Collections.Specialized.StringCollection strColl = new System.Collections.Specialized.StringCollection();
				foreach (eSExchange item in this.Exchanges)
				{
					if (item.Name == name)
					{
						strColl.Add(item.Code);
					}
				}
				System.Collections.ArrayList arr = new System.Collections.ArrayList(strColl);
				arr.Sort();
				return (string[])arr.ToArray(typeof(string));
			}
		}
	}
}
