/*
 * Describes what the news server offers: the standard news fields, the category and service
 * attributes, and the values behind them. Each value loads lazily on first request. Services come
 * from GetNewsServices and categories from GenerateNewsCategories. The category XML is parsed once
 * from an embedded resource and then cached. The indexer dispatches on the attribute and returns
 * null for any attribute it does not handle.
 */
using System;
namespace DalleZo.Avalanche.ESignalKitSuite
{
	using DalleZo.Avalanche.Logging;
	using DalleZo.Avalanche.Application;
	using DalleZo.Avalanche.Common;
	using DalleZo.Avalanche.Symbol;
	using DalleZo.Avalanche.News;
	using DalleZo.Avalanche.Metadata;
	using DalleZo.Avalanche.SymbolSearch;
	using DalleZo.Avalanche.Utility;

	using DalleZo.Windows.Forms.Utility;

	using System.Xml;
	using System.IO;

	public partial class ESignalNewsServerInfo : NewsServerInfo
	{
		private object[] myServices;
		private ESignalNewsCategory[] myCategories;
		private String[] myCategoriesList;
		private String[] mySubCategoriesList;
		private XmlDocument myCategoriesAsXML;
		private ESignalKit myKit;

		public ESignalNewsServerInfo(ESignalKit kit) : base()
		{
			myKit = kit;
			// Null services make the first SERVICE_EXT lookup fetch them.
			myServices = null;
		}

		public virtual NewsField[] Fields
		{
			get
			{
				return StandardNewsFields.AsArray();
			}
		}
		public virtual NewsAttribute[] Attributes
		{
			get
			{
				// CATEGORY_XML is not listed here, although the indexer answers it.
				return new NewsAttribute[] { StandardNewsAttributes.CATEGORY, StandardNewsAttributes.SERVICE_EXT };
			}
		}
		public virtual object[] this[NewsAttribute attribute]
		{
			get
			{
				if (attribute == StandardNewsAttributes.SERVICE_EXT)
				{
					// An empty result counts as not loaded, so an empty fetch is retried on every
					// lookup instead of being cached.
					if (((myServices == null)) || (myServices.Length == 0))
					{
						myServices = GetNewsServices();
					}
					return myServices;
				}
				if (attribute == StandardNewsAttributes.CATEGORY)
				{
					if (myCategories == null) { GenerateNewsCategories(); }
					// The check is on myCategories, but the value returned is myCategoriesList, so
					// this relies on GenerateNewsCategories filling the list as well.
					return myCategoriesList;
				}
				if (attribute == StandardNewsAttributes.CATEGORY_XML)
				{
					if (myCategoriesAsXML == null)
					{
						// Reading the property loads and caches the document in myCategoriesAsXML;
						// the local itself is never used.
						XmlDocument tmpDoc = NewsCategoriesAsXML;
					}
					// The document is wrapped in a one-element array to fit the indexer's object[]
					// result.
					return new object[] { myCategoriesAsXML };
				}
				return null;
			}
		}
		internal ESignalNewsCategory[] NewsCategories
		{
			get
			{
				if (myCategories == null) { GenerateNewsCategories(); }
				return myCategories;
			}
		}
		internal String[] NewsSubCategoriesList
		{
			get
			{
				if (myCategories == null) { GenerateNewsCategories(); }
				return mySubCategoriesList;
			}
		}

		internal XmlDocument NewsCategoriesAsXML
		{
			get
			{
				if (myCategoriesAsXML == null)
				{
					Stream stream = global::AvalancheResources.AvalancheXMLs.ESignalNewsCategories;
					myCategoriesAsXML = new XmlDocument();
					myCategoriesAsXML.Load(stream);
					// The stream is needed only for parsing; the cached XmlDocument keeps the
					// loaded content after the stream is closed.
					stream.Close();
				}
				return myCategoriesAsXML;
			}
		}

		public virtual event NewsInfoReceivedDelegate newsInfoReceivedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				__newsInfoReceivedEvent = (NewsInfoReceivedDelegate)System.Delegate.Combine(__newsInfoReceivedEvent, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				__newsInfoReceivedEvent = (NewsInfoReceivedDelegate)System.Delegate.Remove(__newsInfoReceivedEvent, value);
			}
		}

		protected void raise_newsInfoReceivedEvent(NewsServerInfo i1, EventArgs i2)
		{
			// The delegate is copied to a local before the null check, so a concurrent remove
			// cannot null it between the check and the call.
			NewsInfoReceivedDelegate handler = __newsInfoReceivedEvent;
			if (handler != null)
			{
				handler(i1, i2);
			}
		}

		private NewsInfoReceivedDelegate __newsInfoReceivedEvent;
	}
}
