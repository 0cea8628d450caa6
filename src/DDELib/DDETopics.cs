/*
 * Keeps an ordered collection of DDETopic objects and a parallel list of topic names that stay
 * index-aligned, with each add and remove applied to both lists. Topics are built from a name,
 * attached from a native pointer, or added ready-made. Removal and Clear dispose topics before
 * dropping them. Exists combines a name lookup in the names list with an item lookup in that
 * topic's DDEItems collection.
 */
using System;
using System.Collections;

namespace DDELib
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DDETopics : System.IDisposable
	{
		private ArrayList myTopics;
		private ArrayList myTopicNames;
		/// <summary>
		/// Zero means no handle is set, so AddTopic(string) then uses the name-only DDETopic
		/// constructor.
		/// </summary>
		private int myDDEHandle;
		private DDETopic myDDETopic;

		// build the class
		public DDETopics()
		{
			myDDEHandle = 0;
			myTopics = new ArrayList();
			myTopicNames = new ArrayList();
		}

		public DDETopics(int DDEhandle)
		{
			myDDEHandle = DDEhandle;
			myTopics = new ArrayList();
			myTopicNames = new ArrayList();
		}

		public void AddTopic(string locTopicName)
		{
			if(myDDEHandle != 0)
			{
				myDDETopic = new DDETopic(locTopicName,myDDEHandle);
			}
			else
			{
				myDDETopic = new DDETopic(locTopicName);
			}
			myTopics.Add(myDDETopic);
			myTopicNames.Add(locTopicName);
		}
        public void AddTopic(IntPtr TopicPtr)
		{
			myDDETopic = new DDETopic();
			// The stored name comes from the topic after Attach rather than from the caller.
			myDDETopic.Attach(TopicPtr, myDDEHandle);
			myTopics.Add(myDDETopic);
			myTopicNames.Add(myDDETopic.TopicName);
		}
		public void AddTopic(DDETopic TopicDDE)
		{
			myTopics.Add(TopicDDE);
			myTopicNames.Add(TopicDDE.TopicName);
		}

		/// <summary>
		/// An index outside the list skips the dispose, and RemoveAt then throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void RemoveTopic(int index)
		{
			IEnumerator myTopicsEnum = myTopics.GetEnumerator();

			int i = 0;

			
			myTopicsEnum.Reset();
			while(myTopicsEnum.MoveNext())
			{
				if(i == index)
				{
					DDETopic myDDETopic1;
					myDDETopic1 = (DDETopic) myTopicsEnum.Current;
					myDDETopic1.Dispose();
					break;
				}
				i++;
			}




			myTopics.RemoveAt(index);
			myTopicNames.RemoveAt(index);
		}

		public void Clear()
		{
			IEnumerator myTopicsEnum = myTopics.GetEnumerator();
			
			myTopicsEnum.Reset();
			while(myTopicsEnum.MoveNext())
			{
				DDETopic myDDETopic1 = (DDETopic) myTopicsEnum.Current;
				myDDETopic1.Dispose();
			}
			myTopics.Clear();
			myTopicNames.Clear();
		}

		/// <summary>
		/// Returns the first topic whose name matches, or null when none does because index stays
		/// -1.
		/// </summary>
		public DDETopic Topic(string locTopicName)
		{
			IEnumerator myTopicsEnum = myTopics.GetEnumerator();
			int i = -1;
			int index = -1;
			
			myTopicsEnum.Reset();
			while(myTopicsEnum.MoveNext())
			{
				i++;
				DDETopic locTopic = (DDETopic) myTopicsEnum.Current;
				if(locTopic.TopicName == locTopicName)
				{
					index = i;
					break;
				}
			}

			if(index >= 0 & index < myTopics.Count)
			{
				return (DDETopic) myTopics[index];
			}
			else
			{
				return null;
			}
		}
		public DDETopic Topic(int Index)
		{
			if(Index >= 0 & Index < myTopics.Count)
			{
				return (DDETopic) myTopics[Index];
			}
			else
			{
				return null;
			}
		}

		public int TopicCount
		{
			get
			{
				return myTopics.Count;
			}
		}

		/// <summary>
		/// True only when the topic name is in the names list and that topic also holds an item
		/// with the given name; an existing topic without the item gives false.
		/// </summary>
		public Boolean Exists(string TopicName, string ItemName)
		{
			Boolean locBool = false;
			int index;
			index = myTopicNames.IndexOf(TopicName);
			if(index >= 0)
			{
				if(Topic(TopicName).TopicItems.Item(ItemName) != null)
				{
					locBool = true;
				}
			}
			return locBool;
		}

		public int DDEHandle
		{
			get
			{
				return myDDEHandle;
			}
			// This re-attaches every topic on each assignment, even when the value is unchanged.
			set
			{
				myDDEHandle = value;
				IEnumerator myTopicsEnum = myTopics.GetEnumerator();
				myTopicsEnum.Reset();
				while(myTopicsEnum.MoveNext())
				{
					DDETopic locTopic = (DDETopic) myTopicsEnum.Current;
					locTopic.AttachToHandle(myDDEHandle);
				}
			}
		}
		/// <summary>
		/// Going through Clear means every held topic is disposed too.
		/// </summary>
		public void Dispose()
		{
			//clean up do not let objects hang around
			Clear();
			System.GC.SuppressFinalize(this);
		}

	}
}
