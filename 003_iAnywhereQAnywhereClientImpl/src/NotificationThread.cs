/*
 * Listens on the loopback interface for short text notifications and turns them into actions on
 * the parent repository manager. The constructor binds the socket and publishes the bound port.
 * Each ExecuteAction accepts one connection, reads one buffer, dispatches it by prefix, and
 * replies "ack". NotifyThread stops the listener under the same lock used for the exchange, so
 * shutdown waits for any exchange in progress.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using iAnywhere.Data.UltraLite;
using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class NotificationThread : BackgroundThread
    {
        private TcpListener listenerSocket;

        internal NotificationThread(RepositoryManagerBase parent) : base(parent)
        {
            // When the configured port is 0, the operating system picks a free port, and the lines
            // below write the actual port back so senders can find it.
            listenerSocket = new TcpListener(IPAddress.Parse("127.0.0.1"), parent.AgentParameters.ListenerReceivePort);
            listenerSocket.Start();
            int port = ((IPEndPoint)listenerSocket.LocalEndpoint).Port;
            parent.AgentParameters.ListenerReceivePort = port;
        }

        public override void ExecuteAction()
        {
            // Copies the field first because NotifyThread may set it to null at any time.
            TcpListener listener = listenerSocket;
            if (null == listener)
                return;

            byte[] msg = Encoding.UTF8.GetBytes("ack");
            Socket sock;
            try
            {
                // Blocks until a client connects. After Stop, the accept fails, and that path
                // returns without further work.
                sock = listener.AcceptSocket();
            }
            catch (SocketException e)
            {
                parent.LogError(ResMan.GetString(ResID.THREAD_ERROR), e.Message, ErrorCodes.GET_MSG);
                return;
            }
            catch (InvalidOperationException)
            {
                return;
            }
            // Shares this lock with NotifyThread, so the listener is not stopped and nulled during
            // a read, process and reply.
            lock (this)
            {
                byte[] buff = new byte[256];
                try
                {
                    // Only one Receive of up to 256 bytes is done, so a longer message is
                    // truncated and a short one leaves trailing zero bytes.
                    sock.Receive(buff);
                    ProcessListenerMsg(buff);
                    // The "ack" reply is sent after processing, so the sender knows the
                    // notification was handled.
                    sock.Send(msg);
                }
                catch (SocketException e)
                {
                    parent.LogError(ResMan.GetString(ResID.THREAD_ERROR), e.Message, ErrorCodes.GET_MSG);
                }
                finally
                {
                    try
                    {
                        sock.Close();
                    }
                    catch (SocketException)
                    {
                    };
                }
            }
        }

        public override void NotifyThread()
        {
            lock (this)
            {
                listenerSocket.Stop();
                listenerSocket = null;
            }
        }

        private void ProcessListenerMsg(byte[] buff)
        {
            // Decodes the whole buffer, including unused zeros. For example, "[qa]" yields four
            // characters plus 252 NULs, which TrimEnd removes.
            string str = Encoding.UTF8.GetString(buff, 0, buff.Length);
            // trim null characters from the end
            char[] tmp = { '\0' };
            string msg = str.TrimEnd(tmp);
            SyncAgent agent = parent.SynchronizeAgent;
            // Dispatch is by prefix, except "nack", which must match exactly. "[stop]" and "nack"
            // are accepted but do nothing.
            if (msg.StartsWith("[qa]"))
            {
                parent.LogInfo(ResMan.GetString(ResID.RECEIVED_MSG, msg));
                // A push notification carries no payload, while a network status notification
                // below forwards the full text.
                agent.SendSystemMessage(parent, null, MessageType.PUSH_NOTIFICATION);
                parent.SignalWaiters();
                parent.SetSyncFlag(SynchronizationStates.ADHOC_SYNC, false);
            }
            else if (msg.StartsWith("[netstat]"))
            {
                parent.LogInfo(ResMan.GetString(ResID.RECEIVED_MSG, msg));
                agent.SendSystemMessage(parent, msg, MessageType.NETWORK_STATUS_NOTIFICATION);
                parent.SignalWaiters();
                parent.SetSyncFlag(SynchronizationStates.NETWORK_CHANGED_SYNC, false);
            }
            else if (msg.StartsWith("[stop]"))
            {
            }
            else if (msg.StartsWith("ack"))
            {
                parent.AgentParameters.AckReceived = true;
            }
            else if (msg.Equals("nack"))
            {
            }
            else
            {
                parent.LogError(ResMan.GetString(ResID.RECEIVED_MALFORMED_MSG, msg), ErrorCodes.GET_MSG);
            }
        }
    }
}
