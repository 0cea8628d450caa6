using System;
using System.IO;


namespace DalleZo.Avalanche.QuantumKitSuite{



    /*--------------------------------------------------------------*/

    public enum UpdateType { UPDATETYPE_NONE=-1,UPDATETYPE_CLEAR=0,UPDATETYPE_NEW=1,UPDATETYPE_REFRESH=2,UPDATETYPE_DELETE=3 };
    /// <summary>
    /// Internal codes for the message kinds the server sends; updates run 0 through 10, answers
    /// to requests are 0xFF (the header byte the sign-in's enablements answer has too); the values
    /// are written out so that renaming or reordering members cannot shift them.
    /// </summary>
    internal enum UpdateCode
    {
        PRICE =0,
        NEWS =1,
        NEWS_BODY=2,
        PRICE_CORRECTION=3,
        NEWS_INFO=4,
        TIME=5,
        SYMBOL_EXPIRATION=6,
        TIME_ZONE_OFFSET_CHANGE=7,
        GLOBAL_SYNC = 8,
        ALTERNATE_LOGIN_DISCONNECT = 9,
        NEWS_SERVER_UP_DOWN = 10,
        SUBSCRIPTION_RESULTS = 0xFF,
    }

    /*--------------------------------------------------------------*/

    internal delegate void CorrectionHandler(QuantumCorrection update);
    internal delegate void UpdateHandler(QuantumUpdate update);
    internal delegate void ResponseErrorDelegate(Exception e);
    /// <summary>
    /// Receives the stream holding a server response; the handler reads the response fields from
    /// it.
    /// </summary>
    internal delegate void ResponseHandlerDelegate(BinaryReader inStream);
    /// <summary>
    /// Writes one request to the outgoing stream, together with the sequence number assigned to
    /// that request.
    /// </summary>
    internal delegate void RequesterDelegate(BinaryWriter outStream, int sequence);
    internal delegate void ServerConnectionFunction(ServerConnection c);


    /*--------------------------------------------------------------*/

    /**
     * This interface describes how to bind implementing classes to recieve
     * notification when connection conditions change.
     */
    internal interface ServerConnectionListener
    {
        void OnServerConnectionEstablished(ServerConnection whichConnection);
        void OnServerConnectionTerminated(ServerConnection whichConnection);
        /// <summary>
        /// Called with the exception that made a connection attempt fail.
        /// </summary>
        void OnConnectionAttemptFailed(ServerConnection whichConnection, Exception e);
        void OnSocketActivity(ServerConnection connection);
    }


    /*--------------------------------------------------------------*/

    /**
     * For objects that are time sensitive with respect to the quantum bar clock.
     */
    internal interface SeriesElement
    {
        DateTime GetDateTime();
    }

    /// <summary>
    /// A series element whose time can be changed after creation.
    /// </summary>
    internal interface AdjustableTimeSeriesElement : SeriesElement
    {
        void SetDateTime(DateTime t);

    }

    /*--------------------------------------------------------------*/

    /**
     * Provides a convenient way to expose a collection of item series elements.  
     * Useful for Snapping on the chart.
     */
    internal interface QuantumSeriesCollection
    {
        int Length { get; }
        /// <summary>
        /// Gives the time of the element at a position from zero up to Length minus one.
        /// </summary>
        DateTime GetTimeFor(int index);
    }

}
