/*
 * Parses one story-body reply from the server and hands it to the kit for dispatch. There are two
 * layouts. Protocol 7 carries an ID, a skipped flag, a final flag and the text. Protocol 17
 * carries only the ID and the text, and is marked incremental. Any other number throws
 * ServerProblemException.
 */
namespace DalleZo.Avalanche.QuantumKitSuite
{
	using System ;
	using System.IO ;
    using DalleZo.Avalanche.KitSupport;
    using DalleZo.Avalanche.Utility.News ;
	using DalleZo.Utility ;

    internal sealed class QuantumNewsBodyUpdate : MDSNewsBodyUpdate
    {
        public QuantumNewsBodyUpdate( QuantumKit session )
        {
            Param.check( session != null ) ;

            mySession = session ;
        }

        public override void Read(BinaryReader inStream)
        {
            int protocol = QuantumReader.ReadInt32(inStream) ;
            switch ( protocol )
            {
	            case 7: // one-time
		            string id = QuantumReader.ReadString(inStream);
		            // The ID arrives as a decimal string, and Convert.ToUInt64 throws if it is not
		            // a valid unsigned number.
		            myStoryID = new UniqueNewsStoryID( System.Convert.ToUInt64(id) ) ;
		            // Read only to move the stream past this value; it is not stored.
		            QuantumReader.ReadBool(inStream);
		            myIsFinal = QuantumReader.ReadBool(inStream);
		            myText = QuantumReader.ReadString(inStream);
                    myIsIncremental = false ;
		            break ;
	            case 17: // incremental
		            string incrementalid = QuantumReader.ReadString(inStream);
		            myStoryID = new UniqueNewsStoryID( System.Convert.ToUInt64(incrementalid) ) ;
		            myText = QuantumReader.ReadString(inStream);
                    myIsIncremental = true ;
		            break ;
	            default:
		            throw new ServerProblemException( "QuantumNewsBodyUpdate: wrong protocol number " + protocol + ". " ) ;
            }
        }

        public override void Run()
        {
			mySession.DispatchNewsBodyUpdate( this ) ;
        }

        #region Data

        QuantumKit mySession ;

        #endregion          // Data
    }
}
