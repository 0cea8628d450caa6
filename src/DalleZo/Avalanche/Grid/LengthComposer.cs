/*
 * Keeps an ordered list of lengths and turns it into positions. The first item starts at
 * PositionOffset plus the header length, or plus one grid line width when there is no header. Each
 * later item starts after the previous length plus one grid line. Callers use external indices,
 * and IndexOffset is subtracted to reach the list slot. GroupLengths cuts one list into several
 * such composers, one per band under a length limit.
 */
namespace DalleZo.Avalanche.Grid
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	
	public class LengthComposer
	{
		private int myHeaderLength = 0 ;
		private int myGridLinesWidth = 0 ;

		/// <summary>
		/// IndexOffset is the external index of the first stored length, so a band holding items
		/// from 5 onward still answers Position(5).
		/// </summary>
		private int myPositionOffset = 0 ;
		private int myIndexOffset = 0 ;

		private ArrayList myLengths = new ArrayList() ;

		public LengthComposer()
		{
		}

		public LengthComposer( int positionOffset, int indexOffset, int headerLength, int gridLinesWidth, int[] lengths )
		{
			PositionOffset = positionOffset ;
			IndexOffset = indexOffset ;
			HeaderLength = headerLength ;
			GridLinesWidth = gridLinesWidth ;
			if( lengths != null )
				AddRange( lengths ) ;
		}

		public LengthComposer Clone()
		{
			return new LengthComposer( PositionOffset, IndexOffset, HeaderLength, GridLinesWidth, GetLengths() ) ;
		}

		public int PositionOffset
		{
			get{ return myPositionOffset ; }
			set{ myPositionOffset = value ; }
		}

		public int IndexOffset
		{
			get{ return myIndexOffset ; }
			set{ myIndexOffset = value ; }
		}

		public int HeaderLength
		{
			get{ return myHeaderLength ; }
			set{ myHeaderLength = value ; }
		}

		public int GridLinesWidth
		{
			get{ return myGridLinesWidth ; }
			set{ myGridLinesWidth = value ; }
		}

		public int Count
		{
			get{ return myLengths.Count ; }
		}

		public void Add( int length )
		{
			myLengths.Add( length ) ;
		}

		public void AddRange( int[] lengths )
		{
			myLengths.AddRange( lengths ) ;
		}

		public void RemoveAt( int index )
		{
			int iInternalIndex = InternalIndex( index ) ;

			myLengths.RemoveAt( iInternalIndex ) ;
		}

		public void RemoveLast()
		{
			myLengths.RemoveAt( myLengths.Count - 1 ) ;
		}

		public void Clear()
		{
			myLengths.Clear() ;
		}

		public int GetStartingPosition()
		{
			return myPositionOffset + ( myHeaderLength > 0? myHeaderLength: myGridLinesWidth ) ;
		}

		public int Position( int index )
		{
			int iInternalIndex = InternalIndex( index ) ;

			int iPosition = GetStartingPosition() ;
			for( int i = 0 ; i < iInternalIndex ; i++ )
				iPosition += Length( ExternalIndex( i ) ) + GridLinesWidth ;

			return iPosition ;
		}

		public int Length( int index )
		{
			int iInternalIndex = InternalIndex( index ) ;

			return (int)myLengths[iInternalIndex] ;
		}

		public int TotalLength
		{
			// Position one past the last item, less the offset; in the example above 102 - 10 =
			// 92, the header plus both lengths with their lines.
			get{ return Position( ExternalIndex( Count ) ) - myPositionOffset ; }
		}

		public int[] GetPositions()
		{
			// Count + 1 entries: each item's start plus the end after the last, read by list slot
			// without the index offset.
			int[] positions = new int[Count + 1] ;

			positions[0] = GetStartingPosition() ;
			for( int i = 1 ; i <= Count ; i++ )
				positions[i] = positions[i-1] + (int)myLengths[i-1] + GridLinesWidth ;

			return positions ;
		}

		public int[] GetLengths()
		{
			int[] lengths = new int[Count] ;

			myLengths.CopyTo( lengths ) ;

			return lengths ;
		}

		private int InternalIndex( int extIndex )
		{
			return extIndex - myIndexOffset ;
		}

		private int ExternalIndex( int intIndex )
		{
			return intIndex + myIndexOffset ;
		}

		public static LengthComposer[] GroupLengths( int positionOffset, int headerLength, bool repeatHeader,
			int gridLinesWidth, int[] lengths, int groupLength )
		{
			ArrayList bandComposers = new ArrayList() ;

			LengthComposer bandComposer = new LengthComposer( positionOffset, 0, headerLength, gridLinesWidth, null ) ;
			for( int i = 0 ; i < lengths.Length ; i++ )
			{
				int iLength = lengths[i] ;

				bandComposer.Add( iLength ) ;

				if( bandComposer.Count > 1 && bandComposer.TotalLength > groupLength )
				{
					bandComposer.RemoveLast() ;
					bandComposers.Add( bandComposer ) ;
					// Later bands begin at external index i and, unless repeatHeader, start after
					// one grid line instead of the header.
					bandComposer = new LengthComposer( positionOffset, i, repeatHeader? headerLength: 0, gridLinesWidth, null ) ;
					bandComposer.Add( iLength ) ;
				}
			}
			bandComposers.Add( bandComposer ) ;
	
			LengthComposer[] groupedLengths = new LengthComposer[bandComposers.Count] ;

			bandComposers.CopyTo( groupedLengths ) ;

			return groupedLengths ;
		}
	}
}
