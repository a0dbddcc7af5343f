/*
 * Runs synchronization in the background. Each pass checks server reachability, synchronizes when
 * a sync is requested or the policy forces it, and then sleeps for the schedule period. The
 * DoSync, ServerReachable and Policy values on the shared AgentParams object carry state between
 * passes and other components.
 */
using System;
using System.Net.Sockets;
using iAnywhere.Data.UltraLite;
using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class SyncThread : BackgroundThread
    {
        private bool forceScheduledSync;

        public SyncThread(RepositoryManagerBase parent) : base(parent)
        {
            // Scheduled policy with no push forces a sync attempt on every pass, whatever DoSync
            // says.
            forceScheduledSync = (PolicyTypes.SCHEDULED == parent.AgentParameters.Policy &&
                PushTypes.NONE == parent.AgentParameters.Push);
        }

        public override void ExecuteAction()
        {
            bool doSleep = false;
            AgentParams agentParams = parent.AgentParameters;
            try
            {
                if (ServerReachable(agentParams))
                {
                    if (agentParams.DoSync || forceScheduledSync)
                    {
                        // Clears the request before syncing, so a request raised during
                        // Synchronize can be detected afterwards.
                        agentParams.DoSync = false;
                        doSleep = parent.SynchronizeAgent.Synchronize();
                        parent.SignalWaiters();
                        // Outside the scheduled policy, a request raised during the sync is kept.
                        // For example, if Synchronize returns false but DoSync was set meanwhile,
                        // DoSync stays true; under the scheduled policy it becomes false.
                        if (PolicyTypes.SCHEDULED != agentParams.Policy)
                            doSleep = doSleep || agentParams.DoSync;
                        agentParams.DoSync = doSleep;
                    }
                }
                else
                    parent.LogError(ResMan.GetString(ResID.NO_CONNECTIVITY), ErrorCodes.GET_MSG);
            }
            catch (BeanRepositoryException e)
            {
                parent.LogError(ResMan.GetString(ResID.CANT_SYNC), e.Message, ErrorCodes.GET_MSG);
                // Clearing the cached flag makes the next pass probe the server again.
                agentParams.ServerReachable = false;
            }
            SleepThread(agentParams.SchedulePeriod * 1000);
        }

        private bool ServerReachable(AgentParams agentParams)
        {
            // A cached true skips the probe. Only a probe failure or a sync failure resets it.
            if (agentParams.ServerReachable)
                return true;

            TcpClient client = new TcpClient();
            NetworkStream stream;

            try
            {
                // Reachability is tested by opening a TCP connection to the server host and port
                // and closing it at once. Any exception counts as unreachable.
                client.Connect(agentParams.ServerHost, agentParams.ServerPort);
                stream = client.GetStream();
                stream.Close();
                client.Close();
                agentParams.ServerReachable = true;
                return true;
            }
            catch (Exception)
            {
                client.Close();
            }
            agentParams.ServerReachable = false;
            return false;
        }
    }
}
