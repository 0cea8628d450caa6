/*
 * Declares the contracts for a client connection and its three roles: subscriber, monitor and
 * publisher, plus the event delegate types they raise. Each role interface extends
 * IRtdActiveClientCLR, so every role shares the connection events, version query and IsConnected
 * flag. A subscriber sends subscribe, unsubscribe and refresh requests and receives values, status
 * and errors per subscription handle. A publisher gets the matching requests as events and answers
 * with SendValue, SendStatus or SendError for the same handle.
 */
using System;

namespace RtdLib_CLR
{
    #region IRtdActiveClientCLR
    /// <summary>
    /// Base contract shared by all three roles; it extends IDisposable.
    /// </summary>
    public interface IRtdActiveClientCLR : IDisposable
    {
        event RtdEvConnected EvConnected;
        event RtdEvDisconnected EvDisconnected;
        /// <summary>
        /// The client version comes back as one int, while the server version is split into high
        /// and low parts.
        /// </summary>
        bool GetVersionInfo([System.Runtime.InteropServices.Out] out int clientVersion, [System.Runtime.InteropServices.Out] out int serverVersionHigh, [System.Runtime.InteropServices.Out] out int serverVersionLow);
        bool IsConnected { get; }
    }
    #endregion

    #region IRtdActiveSubscriberCLR
    public interface IRtdActiveSubscriberCLR : IRtdActiveClientCLR
    {
        event RtdEvValue EvValue;
        event RtdEvStatus EvStatus;
        event RtdEvError EvError;
        /// <summary>
        /// The caller supplies subsHandle, and the same handle keys EvValue, EvStatus and EvError
        /// here and the publisher's SendValue, SendStatus and SendError.
        /// </summary>
        bool SendSubscribeRq(uint subsHandle, string subsTopic);
        bool SendUnsubscribeRq(uint subsHandle);
        bool SendUnsubscribeAllRq();
        /// <summary>
        /// Refresh comes in three forms: a chosen set of handles, one handle, or all of them.
        /// </summary>
        bool SendRefreshRq(uint[] subsHandleArray);
        bool SendRefreshOneRq(uint subsHandle);
        bool SendRefreshAllRq();
    }
    #endregion

    #region IRtdActiveMonitorCLR
    public interface IRtdActiveMonitorCLR : IRtdActiveClientCLR
    {
        event RtdEvMonitorRp EvMonitorRp;
        event RtdEvTopicInsert EvTopicInsert;
        event RtdEvTopicRemove EvTopicRemove;
        event RtdEvTopicValue EvTopicValue;
        event RtdEvClientConnect EvClientConnect;
        event RtdEvClientDisconnect EvClientDisconnect;
        /// <summary>
        /// The six flags pair a snapshot with ongoing updates for each of three lists: topics,
        /// values and clients.
        /// </summary>
        bool SendMonitorRq(bool topicListSnapshot, bool topicListUpdates, bool valueListSnapshot, bool valueListUpdates, bool clientListSnapshot, bool clientListUpdates);
        bool ClearMonitorRq();
    }
    #endregion

    #region IRtdActivePublisherCLR
    public interface IRtdActivePublisherCLR : IRtdActiveClientCLR
    {
        event RtdEvSubscribeRq EvSubscribeRq;
        event RtdEvUnsubscribeRq EvUnsubscribeRq;
        event RtdEvUnsubscribeAllRq EvUnsubscribeAllRq;
        event RtdEvRefreshRq EvRefreshRq;
        /// <summary>
        /// Typed overloads cover common value kinds, and the RtdVariantCLR overload carries any
        /// other value.
        /// </summary>
        bool SendValue(uint subsHandle, DateTime value);
        bool SendValue(uint subsHandle, string value);
        bool SendValue(uint subsHandle, bool value);
        bool SendValue(uint subsHandle, double value);
        bool SendValue(uint subsHandle, long value);
        bool SendValue(uint subsHandle, int value);
        bool SendValue(uint subsHandle, RtdVariantCLR value);
        bool SendStatus(uint subsHandle, string statusText);
        bool SendError(uint subsHandle, string errorText);
    }
    #endregion

    #region Delegates
    /// <summary>
    /// Every delegate takes the raising client as its first argument, so one handler can serve
    /// several clients.
    /// </summary>
    public delegate void RtdEvClientConnect(RtdActiveClientCLR source, ushort connHandle, bool isPublisher, bool isSubscriber, string clientID, string clientName);
    public delegate void RtdEvClientDisconnect(RtdActiveClientCLR source, ushort connHandle, string reason);
    public delegate void RtdEvConnected(RtdActiveClientCLR source);
    public delegate void RtdEvDisconnected(RtdActiveClientCLR source, string reason);
    public delegate void RtdEvError(RtdActiveClientCLR source, uint subsHandle, string errorText);
    public delegate void RtdEvMonitorRp(RtdActiveClientCLR source, uint topicCount, uint clientCount);
    public delegate void RtdEvRefreshRq(RtdActiveClientCLR source, uint[] subsHandleArray);
    public delegate void RtdEvStatus(RtdActiveClientCLR source, uint subsHandle, string statusText);
    public delegate void RtdEvSubscribeRq(RtdActiveClientCLR source, uint subsHandle, string topic);
    /// <summary>
    /// Topic events are keyed by topicHandle, which is separate from the subscription handles.
    /// </summary>
    public delegate void RtdEvTopicInsert(RtdActiveClientCLR source, uint topicHandle, string topic);
    public delegate void RtdEvTopicRemove(RtdActiveClientCLR source, uint topicHandle);
    public delegate void RtdEvTopicValue(RtdActiveClientCLR source, uint topicHandle, RtdVariantCLR value);
    public delegate void RtdEvUnsubscribeAllRq(RtdActiveClientCLR source);
    public delegate void RtdEvUnsubscribeRq(RtdActiveClientCLR source, uint subsHandle);
    public delegate void RtdEvValue(RtdActiveClientCLR source, uint subsHandle, RtdVariantCLR value);
    #endregion
}
