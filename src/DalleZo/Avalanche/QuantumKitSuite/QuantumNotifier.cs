/*
 * Notify pairs two objects and submits them to the kit's server connection. A
 * NotificationRequester prepends the subclass's initial command to the message and frames it with
 * CommandPackager. A NotificationResponseHandler checks the reply's protocol and ID against the
 * subclass and then calls either action or abortAction. Subclasses supply the command prefix, the
 * expected ID, the kit and the protocol.
 */
using System;
using System.IO;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Diagnostics;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Notifier is responsible for sending message to server through existing session.
	/// It has three important parameters: 
	/// action	- the handler for positive response of the server 
	/// abortAction - the handler for negative response
	/// message	- the string that server needs to be notified 
	/// 
	/// Summary for notification request and response. All notification requests are encapsulated into
	/// init_command + custom_message. All response confirm the succeed of notify. The main concern is how to determine if the response
	/// really represent the right request?. We use {protocol number, init_command, response/request ID, flag} for such determination.
	/// ID is the same for every type of notifications. If the flag is true, then additional message is required, and it's based on specific notification.
	/// </summary>
	abstract class QuantumNotifier
	{
		delegate void NotifyImplementationDelegate(string message, MethodInvoker action, MethodInvoker abortAction);

        /// <summary>
        /// Exceptions from building or submitting the request are logged and not rethrown, so the
        /// caller gets neither callback when submission fails.
        /// </summary>
        public void Notify(string message, MethodInvoker action, MethodInvoker abortAction)
		{		
			try
			{
				GetSession().GetServerConnection().
					Submit(new RequesterDelegate(new NotificationRequester(this, message).Execute),
						new ResponseHandlerDelegate(new NotificationResponseHandler(this, GetSession(), action, abortAction).Execute));
			}
			catch (Exception e)
			{
				ExceptionLog.Log(e);
			}
		}

        private class NotificationRequester
		{
			string myCommand;

			public NotificationRequester(QuantumNotifier quantumNotifier, string message)
			{		
				// The command is built once here, and each Execute call reuses it with whatever
				// sequence number the connection passes.
				myCommand = quantumNotifier.CreateInitialCommand() + message;
			}

			public void Execute(BinaryWriter outStream, int sequence)
			{
				CommandPackager.SendCommand(outStream, myCommand, sequence);
			}
		}

        private class NotificationResponseHandler
		{
			MethodInvoker myAction, myAbortAction;
			QuantumKit myKit;
            QuantumNotifier myQuantumNotifier;

            public NotificationResponseHandler(QuantumNotifier quantumNotifier, QuantumKit session, MethodInvoker action, MethodInvoker abortAction)
			{
				myAction = action;
				myAbortAction = abortAction;
				myKit = session;
                myQuantumNotifier = quantumNotifier;
			}

            /// <summary>
            /// The reply holds a protocol int and an ID string. An ID of "error", compared without
            /// case, is followed by a message string; any other ID is followed by a bool. Every
            /// exception thrown here is caught and traced, so a wrong protocol, a mismatched ID or
            /// an error reply calls neither callback. Either callback may be null.
            /// </summary>
            public void Execute(BinaryReader inStream)
			{
				try
				{					
					int protocol = QuantumReader.ReadInt32(inStream);
					if (myQuantumNotifier.GetProtocol() != protocol)
					{
						throw new ServerProblemException("QuantumNotifier: incompatible and unexpected protocol"  + protocol);
					}

					string id = QuantumReader.ReadString(inStream);
					if (id.ToLower().Equals("error"))
					{
						string message = QuantumReader.ReadString(inStream);
						throw new ServerErrorMessage("QuantumNotifier: " + message);
					}
                    if (!id.Equals(myQuantumNotifier.CreateIDString()))
					{
						throw new ServerProblemException("QuantumNotifier: request and response don't match");
					}

					// A false flag means the server refused, which leads to abortAction; a true
					// flag leads to action.
					bool flag = QuantumReader.ReadBool(inStream);
					if (!flag)
					{
						Trace.WriteLine("QuantumNotifier: the server cannot perform the action");
                        if (null != myAbortAction)
                        {
                            myAbortAction();
                        }
						return;
					}
                    if (null != myAction)
					{					
                        myAction();
					}
				}
				catch(Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}
		}

		protected abstract string CreateInitialCommand();
        protected abstract string CreateIDString();
        protected abstract QuantumKit GetSession();
        protected abstract int GetProtocol();
	}
}
