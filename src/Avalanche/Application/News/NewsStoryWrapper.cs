/*
 * Gives read-only typed access to a NewsStory's standard fields by casting each raw field value.
 * Time, story number and real ID are value types, so their getters throw when the field is null,
 * and the paired Is…Defined checks guard them. String fields simply return null when absent.
 * WrappedID builds an identifier from NEWS_ID only, never from STORY_NUM.
 */
using System;

using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;

namespace Avalanche.Application.News
{
	public class NewsStoryWrapper
	{
		#region Construction
		public NewsStoryWrapper(NewsStory story)
		{
			UnderlyingStory = story;
		}
		#endregion
		#region Properties
		#region UnderlyingStory
		private NewsStory myUnderlyingStory;
		public NewsStory UnderlyingStory
		{
			get { return myUnderlyingStory; }
			set { myUnderlyingStory = value; }
		}
		#endregion
		#region Time
		public bool IsTimeDefined
		{
			get { return (myUnderlyingStory[StandardNewsFields.TIME] != null); }
		}
		public DateTime Time
		{
			// Unboxing a null field throws, so call IsTimeDefined first.
			get { return (DateTime) myUnderlyingStory[StandardNewsFields.TIME]; }
		}
		#endregion
		#region Headline
		public string Headline
		{
			get { return (string) myUnderlyingStory[StandardNewsFields.HEADLINE]; }
		}
		#endregion
		#region Service
		public string Service
		{
			get { return (string) myUnderlyingStory[StandardNewsFields.SERVICE]; }
		}
		#endregion
		#region Category
		public string Category
		{
			get { return (string) myUnderlyingStory[StandardNewsFields.CATEGORY]; }
		}
		#endregion
		#region WrappedID
		public bool IsStoryNumberDefined
		{
			get { return (myUnderlyingStory[StandardNewsFields.STORY_NUM] != null); }
		}
		public ulong StoryNumber
		{
			// Throws when STORY_NUM is null; guard with IsStoryNumberDefined.
			get { return (ulong) myUnderlyingStory[StandardNewsFields.STORY_NUM]; }
		}
		public bool IsRealIDDefined
		{
			get { return (myUnderlyingStory[StandardNewsFields.NEWS_ID] != null); }
		}
		public ulong RealID
		{
			get { return (ulong) myUnderlyingStory[StandardNewsFields.NEWS_ID]; }
		}

		public NewsStoryID WrappedID
		{
			get
			{
				// Without this check, reading RealID on a story lacking NEWS_ID would throw, so
				// this returns null instead.
				if (IsRealIDDefined)
				{
					return new UniqueNewsStoryID(RealID);
				}
				return null;
			}
		}
		#endregion
		#endregion
	}
}
