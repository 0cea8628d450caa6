/*
 * Holds one news story's headline, service, symbols, categories, time and locator-based ID,
 * together with a body that fills in separately and whose updates are relayed as story-updated
 * events. It serializes the locator string in place of the ID object, and disposing the story
 * disposes the body.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// Description of ESignalNewsStory.
	/// </summary>
	internal partial class ESignalNewsStory : RefCountedStatusSource, NewsStory, ISerializable
	{
		private ESignalKit myKit;
		
		private ESignalNewsStoryID myStoryID;
		
		private string myHeadline;
		
		private string mySource;
		
		private string mySymbols;
		
		private string myCategories;
		
		private DateTime myTime;
		
		private ESignalNewsBody myBody;
		
		private static DateTime ourTimeConversionOffset;
		
		public string KitPrefix{ get{return "ES";}}
		
		public object this[NewsField field] 
		{ 
			get
			{
				// Fields are read only; any field not listed yields null, and the setter ignores
				// values.
				if (field == StandardNewsFields.HEADLINE) return myHeadline;
				if (field == StandardNewsFields.SERVICE) return mySource;
				if (field == StandardNewsFields.SYMBOL) return mySymbols;
				if (field == StandardNewsFields.CATEGORY) return myCategories;
				if (field == StandardNewsFields.TIME) return myTime;
				if (field == StandardNewsFields.NEWS_ID) return myStoryID;
				// The source is the kit, as for the other kits' stories.
				if (field == StandardNewsFields.SOURCE) return KitPrefix;
				return null;
			}
			set{}
		}
		
		public NewsStoryID ID{ get{ return myStoryID;}}

		public NewsBody Body{ get{ return myBody;}}

		public bool IsBodyComplete
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// A missing body counts as incomplete.
				int v;
				ESignalNewsBody newsBody = myBody;
				if (newsBody != null && newsBody.IsComplete)
				{
					v = 1;
				}
				else
				{
					v = 0;
				}
				return v != 0;
			}
		}
		
		public string Headline{ get{ return myHeadline;}}
		
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The ID is stored as its locator string, or null when no ID is set.
			info.AddValue("locator", myStoryID == null ? null : myStoryID.Locator);
			info.AddValue("headline", myHeadline);
			info.AddValue("source", mySource);
			info.AddValue("symbols", mySymbols);
			info.AddValue("categories", myCategories);
			info.AddValue("time", myTime);
		}

		internal void SetKit(ESignalKit kit) 
		{
			myKit = kit;
		}

		/// <summary>
		/// Disposing the body also makes it report its removal to its kit.
		/// </summary>
		protected override void dispose() 
		{
			ESignalNewsBody value = myBody;
			if (value != null)
			{
				value.Dispose();
				myBody = null;
			}
		}

		/// <summary>
		/// Relays body updates as story updates with empty event arguments.
		/// </summary>
		private void OnBodyUpdated() 
		{
			if (newsStoryUpdatedEvent != null)
			{
				newsStoryUpdatedEvent(this, new EventArgs());
			}
		}

		public event NewsStoryUpdatedDelegate newsStoryUpdatedEvent;
		
		/// <summary>
		/// The offset is the Unix epoch, 1970-01-01.
		/// </summary>
		static ESignalNewsStory()
		{
			DateTime kDateTime = new DateTime(1970, 1, 1);
			ourTimeConversionOffset = kDateTime;
		}

	}
}
