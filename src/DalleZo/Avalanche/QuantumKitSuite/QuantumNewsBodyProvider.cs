/*
 * Supplies the body text of news stories and fetches it from the server when no copy is at hand.
 * GetBodyFor looks on the story itself, then in the kit's story cache, then on stories already
 * awaiting a reply. If all three fail, it records the story as a weak reference, submits a request
 * and returns null for now. The response handler parses the reply into a QuantumNewsBodyUpdate and
 * runs it through the kit. ApplyUpdate fills in the body of each tracked story with a matching ID
 * that still lacks one. Because the entries are weak, tracked stories can be collected, and Clear
 * prunes those along with answered ones.
 */
namespace DalleZo.Avalanche.QuantumKitSuite
{
    using System;
    using System.IO;
	using System.Collections ;
	using DalleZo.Avalanche.KitSupport ;
	using DalleZo.Avalanche.News ;
	using DalleZo.Avalanche.Utility.News ;

	internal class QuantumNewsBodyProvider
	{

		#region Construction

		public QuantumNewsBodyProvider( QuantumKit kit )
		{
			myKit = kit ;
		}
		#endregion			// Construction

		#region Implementation

		/// <summary>
		/// Returns null for any story that is not an MDSNewsStory. At every step, a body made only
		/// of whitespace counts as missing.
		/// </summary>
		public NewsBody GetBodyFor( NewsStory story )
		{

			MDSNewsStory mdsStory = story as MDSNewsStory ;
			if ( mdsStory == null )
			{
				return null ;
			}

			if ( mdsStory.Body != null && mdsStory.Body.Text.Trim().Length > 0 )
			{
				return mdsStory.Body ;
			}

			// Check whether we have a cache with this story's body

			NewsStory cachedStory = myKit.GetNewsStoryFor( mdsStory.ID ) ;
			if ( cachedStory != null && cachedStory.Body != null && cachedStory.Body.Text.Trim().Length > 0 )
			{
				return cachedStory.Body ;
			}

			// If the requested story has already been requested,
			// but the request has not yet been filled, return
			// the result of that request.
			object[] requestArray = mySentRequests.ToArray() ;
			foreach ( WeakReference weakRef in requestArray )
			{
				if ( weakRef == null || weakRef.Target == null )
				{
					continue ;
				}

				MDSNewsStory candidate = ( MDSNewsStory ) weakRef.Target ;
				if ( ( UniqueNewsStoryID ) mdsStory.ID != ( UniqueNewsStoryID ) candidate.ID )
				{
					continue ;
				}

				if ( candidate.Body != null && candidate.Body.Text.Trim().Length > 0 )
				{
					return candidate.Body ;
				}
			}

			// If not, save the request for future reference
			// and request the story.
			AddRequest( mdsStory ) ;
			RequestBodyFor( mdsStory ) ;

			return null ;
		}

		/// <summary>
		/// After a reconnect, drops dead or answered entries first. It then re-sends a request for
		/// each tracked story that has an ID but still no body, including stories queued while the
		/// connection was down.
		/// </summary>
		public void OnServerConnectionEstablished()
		{
			Clear() ;
			object[] requestArray = mySentRequests.ToArray() ;

			foreach ( WeakReference weakRef in requestArray )
			{
				if ( weakRef == null || weakRef.Target == null )
				{
					continue ;
				}

				MDSNewsStory story = ( MDSNewsStory ) weakRef.Target ;
				if ( story.ID == null )
				{
					continue ;
				}

				if ( story.Body == null )
				{
					RequestBodyFor( story ) ;
				}
			}
		}

		public void OnServerConnectionTerminated()
		{
		}

		/// <summary>
		/// Stories that already have a body are left untouched, so a later reply for the same ID
		/// does not overwrite it.
		/// </summary>
		internal void ApplyUpdate( QuantumNewsBodyUpdate update )
		{
			object[] requestArray = mySentRequests.ToArray() ;

			foreach ( WeakReference weakRef in requestArray )
			{
				if ( weakRef == null || weakRef.Target == null )
				{
					continue ;
				}

				MDSNewsStory story = ( MDSNewsStory ) weakRef.Target ;
				if ( ( UniqueNewsStoryID ) story.ID != ( UniqueNewsStoryID ) update.ID )
				{
					continue ;
				}

				if ( story.Body == null )
				{
					story.ApplyUpdate( update ) ;
				}
			}	
		}

		#endregion			// Implementation

		#region Helpers

		/// <summary>
		/// Captures the story ID so that the connection can call MyRequester later with its own
		/// stream and sequence number.
		/// </summary>
		private class MyRequesterWrap
		{
			public MyRequesterWrap( NewsStoryID storyID )
			{
				myStoryID = storyID ;
			}
			
			public void MyRequester( BinaryWriter outStream, int sequence )
			{
				string cmdString = "jmaf?news&t=d&i=" + myStoryID + "&w=a" ;
				CommandPackager.SendCommand( outStream, cmdString, sequence ) ;
			}

			private NewsStoryID myStoryID ;
		} ;
	  
		private void MyResponseHandler( BinaryReader inStream )
		{
			int protocol = QuantumReader.ReadInt32( inStream ) ;
			// The reply must start with protocol number 6, and anything else throws. The update's
			// own Read then parses the rest of the stream.
			if ( protocol != 6 )
			{
				throw new ServerProblemException( "QuantumNewsStory: unexpected protocol number" ) ;
			}

			QuantumNewsBodyUpdate update = new QuantumNewsBodyUpdate( myKit ) ;
			update.Read( inStream ) ;
			update.Run() ;
		}

		private void Clear()
		{
			object[] requestArray = mySentRequests.ToArray() ;

			// Iterates a snapshot taken with ToArray, so entries can be removed from
			// mySentRequests inside the loop.
			foreach ( WeakReference weakRef in requestArray )
			{
				if ( weakRef != null && weakRef.Target != null )
				{
					MDSNewsStory story = ( MDSNewsStory ) weakRef.Target ;
					// An entry is dropped when its story was collected, already has a body, or has
					// no ID to request it by.
					if ( story.Body != null || story.ID == null )
					{
						mySentRequests.Remove( weakRef ) ;
					}
				}
				else
				{
					mySentRequests.Remove( weakRef ) ;
				}
			}
		}

		private void AddRequest( MDSNewsStory story )
		{
			Clear() ;

			mySentRequests.Add( new WeakReference( story ) ) ;
		}

		private void RequestBodyFor( MDSNewsStory story )
		{
			mySentRequests.Add( new WeakReference( story ) ) ;
			// While disconnected nothing is sent; the entry stays in the list and
			// OnServerConnectionEstablished sends the request later.
			if ( myKit.IsConnected() )
			{
				myKit.GetServerConnection().Submit( new RequesterDelegate( new MyRequesterWrap( story.ID ).MyRequester ), new ResponseHandlerDelegate( MyResponseHandler ) ) ;
			}
		}

		#endregion			// Helpers

		#region Data
		QuantumKit myKit ;
		ArrayList mySentRequests = new ArrayList() ;
		#endregion
	}
}
