/*
 * Parses one news collection update with protocol 5 from the server into ADD or REMOVE items, then
 * dispatches it through the kit. A header gives the collection ID and a type code: 0 means add, 3
 * means remove, and any other code throws ServerProblemException. An add carries a count of
 * stories, each a list of name and value strings mapped onto MDSNewsFields. A remove carries a
 * single story ID.
 */
namespace DalleZo.Avalanche.QuantumKitSuite
{
	using System ;
	using System.IO ;
	using System.Diagnostics ;

	using DalleZo.Avalanche.KitSupport ;
	using DalleZo.Avalanche.News ;

	using DalleZo.Avalanche.Utility ;
	using DalleZo.Avalanche.Utility.News;

	using DalleZo.Utility ;

	internal sealed class QuantumNewsUpdate : MDSNewsCollectionUpdate
	{

		#region Construction

		public QuantumNewsUpdate( QuantumKit kit, bool initialUpdate )
			: base( initialUpdate )
		{
			mySession = kit ;
		}
		#endregion			// Construction

		#region Implementation
		public override void Read( BinaryReader inStream )
		{
			int protocol = QuantumReader.ReadInt32( inStream ) ;
			if ( protocol != 5 )
			{
				throw new ServerProblemException( "QuantumNewsUpdate: Wrong protocol number " + protocol + ". " ) ;
			}

			string id = QuantumReader.ReadString( inStream ) ;
			myCollectionID = System.Convert.ToUInt64( id ) ;

            int typeInt = QuantumReader.ReadInt32(inStream);

			// Placeholder value only; the switch below either replaces it or throws.
			NewsUpdateType updateType = ( NewsUpdateType ) 0 ;

            switch (typeInt)
            {
              case 0:
                updateType = NewsUpdateType.ADD;
                break;
              case 3:
                updateType = NewsUpdateType.REMOVE;
                break;
              default:
                throw new ServerProblemException( "QuantumNewsUpdate: Wrong update type " + typeInt + ". " ) ;
            }

			switch ( updateType ) 
            {
				case NewsUpdateType.ADD:
                    int count = QuantumReader.ReadInt32( inStream ) ;
                    for ( int i = 0 ; i < count ; ++ i )
					{
						int fieldCount = QuantumReader.ReadInt32(inStream) ;
						MDSNewsStory story = new MDSNewsStory( mySession ) ;
                        for ( int j = 0 ; j < fieldCount ; ++ j )
						{
							string fieldName = QuantumReader.ReadString(inStream) ;
							NewsField field = MDSNewsFields.InputToField( fieldName ) ;
							// The value is read before the unknown-field check, so the stream
							// stays aligned even when the field is skipped.
							string valueString = QuantumReader.ReadString(inStream) ;

							if ( field == null )
							{
								continue ;
							}

							if ( field.ValueType == typeof( string ) )
							{
								story[field] = valueString ;
								continue ;
							}

							if ( field.ValueType == typeof ( UInt64 ) )
							{
								story[field] = System.Convert.ToUInt64( valueString ) ;
								continue ;
							}

							if ( field.ValueType == typeof( DateTime ) )
							{
								// Times arrive as whole seconds added to the DateTime built from
								// 1970, 1, 1, and are parsed as Int32, so "86400" gives one day
								// after that base. Fields of any type other than string, UInt64 or
								// DateTime are dropped.
								story[field] = new DateTime( 1970, 1, 1 ) + TimeSpan.FromSeconds( System.Convert.ToInt32( valueString ) ) ;
								continue ;
							}
						}

						// Current QuantumKit never reports if the story is hot or not
						// Mark hot according to category
						if ( story[ StandardNewsFields.CATEGORY ] != null )
						{
							// HOT is set only when a category is present. It is true when the
							// category contains "Flash" with matching case.
							string cat = story[ StandardNewsFields.CATEGORY ] as string ;
							story[ StandardNewsFields.HOT ] = ( cat != null && cat.IndexOf( "Flash" ) >= 0 ) ;
						}

						// A story without an ID is written to the trace and discarded rather than
						// added.
						if ( story.ID != null )
						{
							AddItem( story, NewsUpdateType.ADD, null ) ;
						}
						else
						{
							Trace.WriteLine( "QuantumKit: Received a story with no ID from the server. This story will be ignored." ) ;
						}
					}
                    break;
				case NewsUpdateType.REMOVE:
					string id2ToRemove = QuantumReader.ReadString( inStream ) ;
					UInt64 id2 = System.Convert.ToUInt64( id2ToRemove ) ;

					AddItem( null, NewsUpdateType.REMOVE, new UniqueNewsStoryID( id2 ) ) ;
                    break ;
			}
		}

		public override void Run()
		{
			mySession.DispatchNewsUpdate( this ) ;
		}

		/// <summary>
		/// Both updates must be QuantumNewsUpdate instances from the same kit, otherwise
		/// Param.Check fails before any merging.
		/// </summary>
		public override void Append( NewsCollectionUpdate other )
		{
			QuantumNewsUpdate otherUpdate = other as QuantumNewsUpdate ;
			Param.Check( otherUpdate != null ) ;
			Param.Check( otherUpdate.mySession == mySession ) ;

			base.Append( other ) ;
		}

		#endregion			// Implementation

		#region Data
		QuantumKit mySession ;
		#endregion
	}
}
