using System;
using System.Net.NetworkInformation;


using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// Class LightWeightPollThread is the thread for performing
	/// lightweight polling.  It is a periodic check to the 
	/// messaging system for new messages that will generate no 
	/// data in the normal case.
	/// </summary>
	internal class LightWeightPollThread : BackgroundThread
	{
		/// <summary> This holds the lightweight address string </summary>
		private string mlAddressStr;

		/// <summary> Public constructor </summary>
		internal LightWeightPollThread(RepositoryManagerBase parent) : 
			base(parent)
		{
			// generate string such as "tls{host=localhost.localdomain}"
			switch(parent.AgentParameters.Type) 
			{
				case ProtocolTypes.TLS:
					mlAddressStr = "tls{"; break;
				case ProtocolTypes.HTTP:
					mlAddressStr = "http{"; break;
				case ProtocolTypes.HTTPS:
					mlAddressStr = "https{"; break;
				case ProtocolTypes.TCPIP:
					mlAddressStr = "tcpip{"; break;
			}
			mlAddressStr = mlAddressStr + 
				parent.AgentParameters.MLConnString + "}";

		}

		// doc-comments copied from BackgroundThread.executeAction
		public override void ExecuteAction() 
		{
			SyncAgent sa = parent.SynchronizeAgent;
			string msg = null;
			try {
				msg = sa.PollLightWeightNotifier(mlAddressStr);
				if(msg != null && msg.StartsWith("[qa]")) 
				{
					parent.LogInfo(ResMan.GetString("LSN_PUSH_RECEIVED",msg));

					sa.SendSystemMessage(parent, null, MessageType.PUSH_NOTIFICATION);

					// notifty listeners
					parent.SignalWaiters();
					parent.SetSyncFlag(4, false);
				}
			} catch (BeanRepositoryException e) {
				parent.LogError(ResMan.GetString("DELETE_ERROR"), 
					e.Message,
					ErrorCodes.GET_MSG);
			}
			SleepThread(parent.AgentParameters.PushPeriod * 1000);
		}
	}
}
