/*
 * Holds a news window's settings in two parts, table settings and story window settings, both
 * created by the constructor so neither starts out null; Clone builds a separate copy from the
 * parts' own Clone methods.
 */
using System;
using System.Xml.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace Avalanche.Application.News
{
	[Serializable]
	public class NewsProperties
	{
		private NewsTableProperties2		myNewsTableProperties;
		private NewsStoryWindowProperties	myNewsStoryWindowProperties;

		public NewsProperties()
		{
			myNewsTableProperties = new NewsTableProperties2();
			myNewsStoryWindowProperties = new NewsStoryWindowProperties();
		}

		public NewsTableProperties2 TableProperties { get{return myNewsTableProperties;} }
		public NewsStoryWindowProperties NewsStoryWindowProperties { get{return myNewsStoryWindowProperties;} }

		/// <summary>
		/// Both parts are cloned, so the copy shares no table or story window settings with this
		/// object.
		/// </summary>
		public object Clone()
		{
			// The constructor's default parts are replaced by the clones on the next two lines.
			NewsProperties newProps = new NewsProperties();
			newProps.myNewsTableProperties = (NewsTableProperties2)myNewsTableProperties.Clone();
			newProps.myNewsStoryWindowProperties = (NewsStoryWindowProperties)myNewsStoryWindowProperties.Clone();

			return newProps;
		}
	}
}
