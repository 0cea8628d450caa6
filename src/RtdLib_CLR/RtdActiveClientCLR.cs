/*
 * Wraps an RtdClientCLR connection in a background worker thread that connects, waits for incoming
 * messages and dispatches each one by type to overridable On* hooks, which in turn fire the public
 * events. Events travel OnX, then fireEvX, then raise_EvX. When an invoke control is set and the
 * caller is not on its thread, fireEvX re-enters itself through Control.Invoke so handlers run on
 * that control's thread. Outgoing Send* calls and the handling of a server disconnect request
 * share myLockingObject, so a send never overlaps the disconnect. Dispose stops the worker thread
 * before it disconnects and disposes the client, so the thread is no longer reading from the
 * client when it is released.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace RtdLib_CLR
{

public partial class RtdActiveClientCLR: IRtdActiveClientCLR, IRtdActiveSubscriberCLR, IRtdActivePublisherCLR, IRtdActiveMonitorCLR
{

/// <summary>
/// Shared fallback control that the first constructor copies into each new instance at construction
/// time. Changing it later leaves existing instances unchanged. Null means events are raised on the
/// worker thread.
/// </summary>
private static Control ourDefaultEventInvokeControl = null;

/// <summary>
/// Underlying connection. It is created in the constructors and set to null by disposeResources,
/// after which no method of this class may use it.
/// </summary>
private RtdClientCLR myClient;
/// <summary>
/// Set to true only after Connect succeeds in checkConnection, and cleared by procDisconnectRq or
/// disposeResources. Every Send* method returns false while it is false.
/// </summary>
private bool myIsClientConnected;
private Thread myWorkerThread;
/// <summary>
/// Set by stopWorkerThread just before it joins the worker thread.
/// </summary>
private bool myWorkerThreadStopRequested;
/// <summary>
/// Control whose thread runs the event handlers. If it is null, handlers run on whichever thread
/// calls the fire method, normally the worker thread.
/// </summary>
private Control myEventInvokeControl;
/// <summary>
/// Serializes outgoing requests, the version query and the disconnect step in procDisconnectRq, so
/// a send cannot run while the worker thread is disconnecting the client.
/// </summary>
private Object myLockingObject;


/// <summary>
/// The lock object and stop flag are assigned before Start because the new thread may use them at
/// once. The connection itself is made later on that thread, so IsConnected is still false when the
/// constructor returns, and EvConnected can fire as soon as the thread connects.
/// </summary>
public RtdActiveClientCLR(string sid, string name, bool isPublisher)
{
  myClient= new RtdClientCLR(sid, name, isPublisher, true);
  myEventInvokeControl= ourDefaultEventInvokeControl;
  myLockingObject= new Object();
  myWorkerThreadStopRequested= false;
  myWorkerThread= new Thread(this.workerThreadLoop);
  myWorkerThread.Start();
}


/// <summary>
/// Same as the first constructor, but events are marshalled through the given control instead of
/// the shared default. Passing null raises events on the worker thread.
/// </summary>
public RtdActiveClientCLR(string sid, string name, bool isPublisher, Control eventInvokeControl)
{
  myClient= new RtdClientCLR(sid, name, isPublisher, true);
  myEventInvokeControl= eventInvokeControl;
  myLockingObject= new Object();
  myWorkerThreadStopRequested= false;
  myWorkerThread= new Thread(this.workerThreadLoop);
  myWorkerThread.Start();
}


/// <summary>
/// Order matters here. The worker thread is stopped first (waiting up to 5000 ms) so it no longer
/// touches myClient. Then the client is disconnected with the reason "Disposing", and finally it is
/// disposed and cleared.
/// </summary>
private void disposeResources()
{
  stopWorkerThread(5000);
  if(myIsClientConnected)
    {
    myClient.Disconnect("Disposing");
    myIsClientConnected= false;
    }
  if(myClient!=null)
    {
    myClient.Dispose();
    myClient= null;
    }
}


/// <summary>
/// Read without the lock, so the answer can be out of date by the time a Send call runs; each Send
/// method checks again while holding the lock.
/// </summary>
public bool IsConnected
{
  get { return myIsClientConnected; }
}


/// <summary>
/// When not connected, all three out values are -1 and the method returns false. Otherwise it
/// returns the client's three values and true.
/// </summary>
public bool GetVersionInfo(out int clientVersion, out int serverVersionHigh, out int serverVersionLow)
{
  // Enter and Exit are paired through try/finally, so the lock is released even if the client call
  // throws; every method below follows the same pattern.
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(IsConnected)
      {
      clientVersion= myClient.GetClientVersion();
      serverVersionHigh= myClient.GetServerVersionHigh();
      serverVersionLow= myClient.GetServerVersionLow();
      return true;
      }
    else
      {
      clientVersion= -1;
      serverVersionHigh= -1;
      serverVersionLow= -1;
      return false;
      }
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


/// <summary>
/// Like every Send method here, it returns false without touching the client when not connected,
/// and otherwise returns whatever the client reports.
/// </summary>
public bool SendSubscribeRq(UInt32 subsHandle, string subsTopic)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendSubscribeRq(subsHandle, subsTopic);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendUnsubscribeRq(UInt32 subsHandle)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendUnsubscribeRq(subsHandle);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendUnsubscribeAllRq()
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendUnsubscribeAllRq();
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


/// <summary>
/// The array is passed to the client exactly as given; no copy or check is made here.
/// </summary>
public bool SendRefreshRq(UInt32[] subsHandleArray)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendRefreshRq(subsHandleArray);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendRefreshOneRq(UInt32 subsHandle)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendRefreshOneRq(subsHandle);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendRefreshAllRq()
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendRefreshAllRq();
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendValue(UInt32 subsHandle, DateTime value)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendValue(subsHandle, value);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendValue(UInt32 subsHandle, string value)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendValue(subsHandle, value);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendValue(UInt32 subsHandle, bool value)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendValue(subsHandle, value);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendValue(UInt32 subsHandle, double value)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendValue(subsHandle, value);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendValue(UInt32 subsHandle, Int64 value)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendValue(subsHandle, value);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendValue(UInt32 subsHandle, Int32 value)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendValue(subsHandle, value);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendValue(UInt32 subsHandle, RtdVariantCLR value)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendValue(subsHandle, value);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendStatus(UInt32 subsHandle, string statusText)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendStatus(subsHandle, statusText);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


public bool SendError(UInt32 subsHandle, string errorText)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendError(subsHandle, errorText);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


/// <summary>
/// Unlike the other send methods this one is virtual, so a subclass can replace it.
/// </summary>
public virtual bool SendSetDefaultPublisherRq(string publisherID)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendSetDefaultPublisherRq(publisherID);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


/// <summary>
/// The six flags are forwarded unchanged and in the same order to the client.
/// </summary>
public bool SendMonitorRq
  (bool topicListSnapshot, bool topicListUpdates, bool valueListSnapshot, bool valueListUpdates,
  bool clientListSnapshot, bool clientListUpdates)
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.SendMonitorRq(topicListSnapshot, topicListUpdates, valueListSnapshot, valueListUpdates,
      clientListSnapshot, clientListUpdates);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


/// <summary>
/// Forwards to the client's ClearMonitorRq under the same lock and connection check as the send
/// methods.
/// </summary>
public bool ClearMonitorRq()
{
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    if(!IsConnected) return false;
    return myClient.ClearMonitorRq();
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
}


/// <summary>
/// Each event below has a virtual raise_ method that calls the handlers only when at least one is
/// attached, so a subclass can intercept or suppress any event.
/// </summary>
public virtual event RtdEvConnected EvConnected;


protected virtual void raise_EvConnected(RtdActiveClientCLR source)
  {
  if(EvConnected!=null) EvConnected(source);
  }


public virtual event RtdEvDisconnected EvDisconnected;


protected virtual void raise_EvDisconnected(RtdActiveClientCLR source, string reason)
  {
  if(EvDisconnected!=null) EvDisconnected(source, reason);
  }


public virtual event RtdEvValue EvValue;


protected virtual void raise_EvValue(RtdActiveClientCLR source, UInt32 subsHandle, RtdVariantCLR value)
  {
  if(EvValue!=null) EvValue(source, subsHandle, value);
  }


public virtual event RtdEvStatus EvStatus;


protected virtual void raise_EvStatus(RtdActiveClientCLR source, UInt32 subsHandle, string statusText)
  {
  if(EvStatus!=null) EvStatus(source, subsHandle, statusText);
  }


public virtual event RtdEvError EvError;


protected virtual void raise_EvError(RtdActiveClientCLR source, UInt32 subsHandle, string errorText)
  {
  if(EvError!=null) EvError(source, subsHandle, errorText);
  }


public virtual event RtdEvSubscribeRq EvSubscribeRq;


protected virtual void raise_EvSubscribeRq(RtdActiveClientCLR source, UInt32 subsHandle, string topic)
  {
  if(EvSubscribeRq!=null) EvSubscribeRq(source, subsHandle, topic);
  }


public virtual event RtdEvUnsubscribeRq EvUnsubscribeRq;


protected virtual void raise_EvUnsubscribeRq(RtdActiveClientCLR source, UInt32 subsHandle)
  {
  if(EvUnsubscribeRq!=null) EvUnsubscribeRq(source, subsHandle);
  }


public virtual event RtdEvRefreshRq EvRefreshRq;


protected virtual void raise_EvRefreshRq(RtdActiveClientCLR source, UInt32[] subsHandleArray)
  {
  if(EvRefreshRq!=null) EvRefreshRq(source, subsHandleArray);
  }


public virtual event RtdEvUnsubscribeAllRq EvUnsubscribeAllRq;


protected virtual void raise_EvUnsubscribeAllRq(RtdActiveClientCLR source)
  {
  if(EvUnsubscribeAllRq!=null) EvUnsubscribeAllRq(source);
  }


public virtual event RtdEvMonitorRp EvMonitorRp;


protected virtual void raise_EvMonitorRp(RtdActiveClientCLR source, UInt32 topicCount, UInt32 clientCount)
  {
  if(EvMonitorRp!=null) EvMonitorRp(source, topicCount, clientCount);
  }


public virtual event RtdEvTopicInsert EvTopicInsert;


protected virtual void raise_EvTopicInsert(RtdActiveClientCLR source, UInt32 topicHandle, string topic)
  {
  if(EvTopicInsert!=null) EvTopicInsert(source, topicHandle, topic);
  }


public virtual event RtdEvTopicRemove EvTopicRemove;


protected virtual void raise_EvTopicRemove(RtdActiveClientCLR source, UInt32 topicHandle)
  {
  if(EvTopicRemove!=null) EvTopicRemove(source, topicHandle);
  }


public virtual event RtdEvTopicValue EvTopicValue;


protected virtual void raise_EvTopicValue(RtdActiveClientCLR source, UInt32 topicHandle, RtdVariantCLR value)
  {
  if(EvTopicValue!=null) EvTopicValue(source, topicHandle, value);
  }


public virtual event RtdEvClientConnect EvClientConnect;


protected virtual void raise_EvClientConnect
  (RtdActiveClientCLR source, UInt16 connHandle, bool isPublisher, bool isSubscriber, string clientID, string clientName)
  {
  if(EvClientConnect!=null) EvClientConnect(source, connHandle, isPublisher, isSubscriber, clientID, clientName);
  }


public virtual event RtdEvClientDisconnect EvClientDisconnect;


protected virtual void raise_EvClientDisconnect(RtdActiveClientCLR source, UInt16 connHandle, string reason)
  {
  if(EvClientDisconnect!=null) EvClientDisconnect(source, connHandle, reason);
  }


/// <summary>
/// The On* hooks are called from the message loop on the worker thread. An override that does not
/// call the base version stops the matching event from firing.
/// </summary>
protected virtual void OnConnected() { fireEvConnected(this); }


protected virtual void OnDisconnected(string reason) { fireEvDisconnected(this, reason); }


protected virtual void OnValue(UInt32 subsHandle, RtdVariantCLR value)
  { fireEvValue(this, subsHandle, value); }


protected virtual void OnStatus(UInt32 subsHandle, string statusText)
  { fireEvStatus(this, subsHandle, statusText); }


protected virtual void OnError(UInt32 subsHandle, string errorText)
  { fireEvError(this, subsHandle, errorText); }


protected virtual void OnSubscribeRq(UInt32 subsHandle, string topic)
  { fireEvSubscribeRq(this, subsHandle, topic); }


protected virtual void OnUnsubscribeRq(UInt32 subsHandle)
  { fireEvUnsubscribeRq(this, subsHandle); }


protected virtual void OnUnsubscribeAllRq()
  { fireEvUnsubscribeAllRq(this); }


protected virtual void OnRefreshRq(UInt32[] subsHandleArray)
  { fireEvRefreshRq(this, subsHandleArray); }


protected virtual void OnMonitorRp(UInt32 topicCount, UInt32 clientCount)
  { fireEvMonitorRp(this, topicCount, clientCount); }


protected virtual void OnTopicInsert(UInt32 topicHandle, string topic)
  { fireEvTopicInsert(this, topicHandle, topic); }


protected virtual void OnTopicRemove(UInt32 topicHandle)
  { fireEvTopicRemove(this, topicHandle); }


protected virtual void OnTopicValue(UInt32 topicHandle, RtdVariantCLR value)
  { fireEvTopicValue(this, topicHandle, value); }


protected virtual void OnClientConnect(UInt16 connHandle, bool isPublisher, bool isSubscriber,
  string clientID, string clientName)
  {
  fireEvClientConnect(this, connHandle, isPublisher, isSubscriber, clientID, clientName);
  }


protected virtual void OnClientDisconnect(UInt16 connHandle, string reason)
  { fireEvClientDisconnect(this, connHandle, reason); }


/// <summary>
/// If a control is set and this call is not on its thread, the method passes itself to
/// Control.Invoke. On the control's thread InvokeRequired is false, so that second pass reaches
/// raise_EvConnected. Invoke is synchronous, so the worker thread waits until the handlers finish
/// before it reads the next message.
/// </summary>
private void fireEvConnected(RtdActiveClientCLR source)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvConnected(this.fireEvConnected), new object[] {source});
    return;
    }
  }
raise_EvConnected(source);
}


/// <summary>
/// Same marshalling as fireEvConnected; the reason string travels in the Invoke argument array.
/// </summary>
private void fireEvDisconnected(RtdActiveClientCLR source, string reason)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvDisconnected(this.fireEvDisconnected), new object[] {source, reason});
    return;
    }
  }
raise_EvDisconnected(source, reason);
}


/// <summary>
/// Same pattern. The argument array order must match the RtdEvValue delegate parameters, or Invoke
/// fails at run time.
/// </summary>
private void fireEvValue(RtdActiveClientCLR source, UInt32 subsHandle, RtdVariantCLR value)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvValue(this.fireEvValue), new object[] {source, subsHandle, value});
    return;
    }
  }
raise_EvValue(source, subsHandle, value);
}


private void fireEvStatus(RtdActiveClientCLR source, UInt32 subsHandle, string statusText)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvStatus(this.fireEvStatus), new object[] {source, subsHandle, statusText});
    return;
    }
  }
raise_EvStatus(source, subsHandle, statusText);
}


private void fireEvError(RtdActiveClientCLR source, UInt32 subsHandle, string errorText)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvError(this.fireEvError), new object[] {source, subsHandle, errorText});
    return;
    }
  }
raise_EvError(source, subsHandle, errorText);
}


private void fireEvSubscribeRq(RtdActiveClientCLR source, UInt32 subsHandle, string topic)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvSubscribeRq(this.fireEvSubscribeRq), new object[] {source, subsHandle, topic});
    return;
    }
  }
raise_EvSubscribeRq(source, subsHandle, topic);
}


private void fireEvUnsubscribeRq(RtdActiveClientCLR source, UInt32 subsHandle)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvUnsubscribeRq(this.fireEvUnsubscribeRq), new object[] {source, subsHandle});
    return;
    }
  }
raise_EvUnsubscribeRq(source, subsHandle);
}


private void fireEvUnsubscribeAllRq(RtdActiveClientCLR source)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvUnsubscribeAllRq(this.fireEvUnsubscribeAllRq), new object[] {source});
    return;
    }
  }
raise_EvUnsubscribeAllRq(source);
}


/// <summary>
/// The handle array passes through Invoke by reference, so handlers on the control's thread see the
/// same array the client returned.
/// </summary>
private void fireEvRefreshRq(RtdActiveClientCLR source, UInt32[] subsHandleArray)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvRefreshRq(this.fireEvRefreshRq), new object[] {source, subsHandleArray});
    return;
    }
  }
raise_EvRefreshRq(source, subsHandleArray);
}


private void fireEvMonitorRp(RtdActiveClientCLR source, UInt32 topicCount, UInt32 clientCount)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvMonitorRp(this.fireEvMonitorRp), new object[] {source, topicCount, clientCount});
    return;
    }
  }
raise_EvMonitorRp(source, topicCount, clientCount);
}


private void fireEvTopicInsert(RtdActiveClientCLR source, UInt32 topicHandle, string topic)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvTopicInsert(this.fireEvTopicInsert), new object[] {source, topicHandle, topic});
    return;
    }
  }
raise_EvTopicInsert(source, topicHandle, topic);
}


private void fireEvTopicRemove(RtdActiveClientCLR source, UInt32 topicHandle)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvTopicRemove(this.fireEvTopicRemove), new object[] {source, topicHandle});
    return;
    }
  }
raise_EvTopicRemove(source, topicHandle);
}


private void fireEvTopicValue(RtdActiveClientCLR source, UInt32 topicHandle, RtdVariantCLR value)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvTopicValue(this.fireEvTopicValue), new object[] {source, topicHandle, value});
    return;
    }
  }
raise_EvTopicValue(source, topicHandle, value);
}


/// <summary>
/// The six values are boxed into the argument array in delegate order; a mismatch in count or type
/// would only show up at run time.
/// </summary>
private void fireEvClientConnect(RtdActiveClientCLR source, UInt16 connHandle, bool isPublisher,
  bool isSubscriber, string clientID, string clientName)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvClientConnect(this.fireEvClientConnect),
      new object[] {source, connHandle, isPublisher, isSubscriber, clientID, clientName});
    return;
    }
  }
raise_EvClientConnect(source, connHandle, isPublisher, isSubscriber, clientID, clientName);
}


private void fireEvClientDisconnect(RtdActiveClientCLR source, UInt16 connHandle, string reason)
{
if(myEventInvokeControl!=null)
  {
  if(myEventInvokeControl.InvokeRequired)
    {
    myEventInvokeControl.Invoke(new RtdEvClientDisconnect(this.fireEvClientDisconnect),
      new object[] {source, connHandle, reason});
    return;
    }
  }
raise_EvClientDisconnect(source, connHandle, reason);
}


/// <summary>
/// The flag is cleared under the lock before Disconnect, so any Send call waiting on the lock then
/// sees false. EvDisconnected is raised only after the lock is released, so a handler running on
/// the control's thread can call a Send method without waiting on a lock held by the worker thread,
/// which is itself blocked in Invoke.
/// </summary>
private void procDisconnectRq()
{
string reason= null;
if(myClient.RecvDisconnectRq(out reason))
  {
  System.Threading.Monitor.Enter(myLockingObject);
  try
    {
    myIsClientConnected= false;
    myClient.Disconnect(reason);
    }
  finally
    {
    System.Threading.Monitor.Exit(myLockingObject);
    }
  OnDisconnected(reason);
  }
}


/// <summary>
/// Answers a heartbeat by sending back the same id it received.
/// </summary>
private void procHeartbeatRq()
{
UInt32 heartbeatId;
if(myClient.RecvHeartbeatRq(out heartbeatId))
  myClient.SendHeartbeat(heartbeatId);
}


/// <summary>
/// Each proc method raises its hook only if the matching Recv call reports success; a failed read
/// raises no event.
/// </summary>
private void procValue()
{
UInt32 subsHandle;
RtdVariantCLR value= null;
if(myClient.RecvValue(out subsHandle, out value))
  OnValue(subsHandle, value);
}


private void procStatus()
{
UInt32 subsHandle;
string statusText= null;
if(myClient.RecvStatus(out subsHandle, out statusText))
  OnStatus(subsHandle, statusText);
}


private void procError()
{
UInt32 subsHandle;
string errorText= null;
if(myClient.RecvError(out subsHandle, out errorText))
  OnError(subsHandle, errorText);
}


private void procSubscribeRq()
{
UInt32 subsHandle;
string topic= null;
if(myClient.RecvSubscribeRq(out subsHandle, out topic))
  OnSubscribeRq(subsHandle, topic);
}


private void procUnsubscribeRq()
{
UInt32 subsHandle;
if(myClient.RecvUnsubscribeRq(out subsHandle))
  OnUnsubscribeRq(subsHandle);
}


private void procUnsubscribeAllRq()
{
if(myClient.RecvUnsubscribeAllRq())
  OnUnsubscribeAllRq();
}


private void procRefreshRq()
{
UInt32[] subsHandleArray= null;
if(myClient.RecvRefreshRq(out subsHandleArray))
  OnRefreshRq(subsHandleArray);
}


private void procMonitorRp()
{
UInt32 topicCount, clientCount;
if(myClient.RecvMonitorRp(out clientCount, out topicCount))
  OnMonitorRp(clientCount, topicCount);
}


private void procTopicInsert()
{
UInt32 topicHandle;
string topic= null;
if(myClient.RecvTopicInsert(out topicHandle, out topic))
  OnTopicInsert(topicHandle, topic);
}


private void procTopicRemove()
{
UInt32 topicHandle;
if(myClient.RecvTopicRemove(out topicHandle))
  OnTopicRemove(topicHandle);
}


private void procTopicValue()
{
UInt32 topicHandle;
RtdVariantCLR value= null;
if(myClient.RecvTopicValue(out topicHandle, out value))
  OnTopicValue(topicHandle, value);
}


private void procClientConnect()
{
bool isPublisher, isSubscriber;
UInt16 connHandle;
string clientID= null, clientName= null;
if(myClient.RecvClientConnect(out connHandle, out isPublisher, out isSubscriber,
  out clientID, out clientName))
  OnClientConnect(connHandle, isPublisher, isSubscriber, clientID, clientName);
}


private void procClientDisconnect()
{
UInt16 connHandle;
string reason= null;
if(myClient.RecvClientDisconnect(out connHandle, out reason))
  OnClientDisconnect(connHandle, reason);
}


/// <summary>
/// Consumes the current message without looking at it.
/// </summary>
private void procOtherMsg()
{
myClient.Skip();
}


/// <summary>
/// Reads every message that is ready. Each pass checks the message type in a fixed order, consumes
/// exactly one message and repeats while CanRecv stays true. If nothing can be read, it returns at
/// once.
/// </summary>
private void workerThreadProcMessages()
{
UInt32 subsHandle, heartbeatId;
RtdVariantCLR value= null;
string statusText= null, errorText= null, topic= null;

// The local variables declared above are used only by the inline branches; the later branches use
// the proc methods, which declare their own.
if(myClient.CanRecv())
  {
  do
    {
    // The disconnect request is checked first and ends the method at once, because the client has
    // been disconnected and must not be read from again. Any messages after it stay unread.
    if(myClient.IsDisconnectRq())
      {
      procDisconnectRq();
      return;
      }
    else if(myClient.IsHeartbeatRq())
      {
      // Same as procHeartbeatRq, written inline.
      if(myClient.RecvHeartbeatRq(out heartbeatId))
        myClient.SendHeartbeat(heartbeatId);
      } 
    else if(myClient.IsValue())
      {
      if(myClient.RecvValue(out subsHandle, out value))
        OnValue(subsHandle, value);
      }
    else if(myClient.IsStatus())
      {
      if(myClient.RecvStatus(out subsHandle, out statusText))
        OnStatus(subsHandle, statusText);
      }
    else if(myClient.IsError())
      {
      if(myClient.RecvError(out subsHandle, out errorText))
        OnError(subsHandle, errorText);
      }
    else if(myClient.IsSubscribeRq())
      {
      if(myClient.RecvSubscribeRq(out subsHandle, out topic))
        OnSubscribeRq(subsHandle, topic);
      }
    else if(myClient.IsUnsubscribeRq())
      {
      if(myClient.RecvUnsubscribeRq(out subsHandle))
        OnUnsubscribeRq(subsHandle);
      }
    else if(myClient.IsUnsubscribeAllRq())
      { procUnsubscribeAllRq(); }
    else if(myClient.IsRefreshRq())
      { procRefreshRq(); }
    else if(myClient.IsMonitorRp())
      { procMonitorRp(); }
    else if(myClient.IsTopicInsert())
      { procTopicInsert(); }
    else if(myClient.IsTopicRemove())
      { procTopicRemove(); }
    else if(myClient.IsTopicValue())
      { procTopicValue(); }
    else if(myClient.IsClientConnect())
      { procClientConnect(); }
    else if(myClient.IsClientDisconnect())
      { procClientDisconnect(); }
    else
      {
      // Skip consumes the unrecognised message so the next pass of the loop looks at the following
      // one.
      myClient.Skip();
      }
    } while(myClient.CanRecv());
  }
}


/// <summary>
/// Returns false when no control is set, matching how the fire methods decide to raise directly.
/// </summary>
private bool isEventInvokeRequired()
{
if(myEventInvokeControl!=null) return myEventInvokeControl.InvokeRequired;
return false;
}


/// <summary>
/// Tries Connect, passing 1000, only while not connected, and fires EvConnected once for each
/// successful connection. For example, after a disconnect request clears the flag, the next step
/// reconnects and fires EvConnected again.
/// </summary>
private bool checkConnection()
{
if(!myIsClientConnected)
  {
  if(myClient.Connect(1000))
    {
    myIsClientConnected= true;
    OnConnected();
    }
  }
return myIsClientConnected;
}


/// <summary>
/// One unit of worker-thread work. When connected, it waits up to 1000 ms for data and drains what
/// is ready. When not connected, it pauses 1000 ms through Module1.SleepMs, so a failing connection
/// is retried after the connect attempt plus that pause, roughly 2000 ms per round.
/// </summary>
private void workerThreadStep()
{
if(checkConnection())
  {
  if(myClient.WaitReadyToRecv(1000))
    workerThreadProcMessages();
  }
else  
  Module1.SleepMs(1000);
}


/// <summary>
/// Clears the stop flag before creating the new thread, so the new thread does not start with an
/// old stop request still set.
/// </summary>
private void startWorkerThread()
{
myWorkerThreadStopRequested= false;
myWorkerThread= new Thread(this.workerThreadLoop);
myWorkerThread.Start();
}


/// <summary>
/// Sets the stop flag and waits up to toutMs for the thread to end. myWorkerThread is then set to
/// null, so a second call does nothing.
/// </summary>
private void stopWorkerThread(int toutMs)
{
if(myWorkerThread!=null)
  {
  myWorkerThreadStopRequested= true;
  bool finished= myWorkerThread.Join(toutMs);
  if(!finished)
    {
    myWorkerThread.Abort();
    }
  myWorkerThread= null;
  }
}


/// <summary>
/// Only instances built afterwards with the constructor that takes no control pick up this value.
/// </summary>
public static void SetDefaultEventInvokeControl(Control c)
{ ourDefaultEventInvokeControl= c; }


/// <summary>
/// Follows the standard dispose pattern. With disposing false nothing is released, because this
/// class holds only managed references.
/// </summary>
protected virtual void Dispose(bool disposing)
{  
if(disposing)
  disposeResources();
}


/// <summary>
/// SuppressFinalize tells the runtime no finalizer needs to run once resources have been released
/// here.
/// </summary>
public void Dispose()
{
Dispose(true);
System.GC.SuppressFinalize(this);
}


}
}
