using System;

using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// Class AgentParams is a simple data structure for storing
	/// sync agent parameters.
	/// </summary>
	internal class AgentParams
	{
		private string dbConnStr;
		private ProtocolTypes mlType;
		private string mlConnStr;
		private string mlLsnConnStr;
		private string username;
		private string password;
		private int incUpload;
		private int incDownload;
		private string storeId;
		private int schedPeriod;
		private int deletePeriod;

		// listener sendport
		private int listenerSendPort;
		// listener receiveport
		private int listenerReceivePort;
		// push type
		private PushTypes push;

		private bool serverReachable;
		private string serverHost;
		private int serverPort;

		private bool ackReceived;
		private PolicyTypes policy;
		private bool doSync;
		private int pushPeriod;
		/// <summary>
		/// Public constructor, initializes all attributes
		/// </summary>
		public AgentParams()
		{
			dbConnStr = "dbf=qanywhere.udb;uid=ml_qa_user;pwd=qanywhere";
			mlType = ProtocolTypes.TCPIP;
			policy = PolicyTypes.AUTOMATIC;
			deletePeriod = 60;
			schedPeriod = 60;
			listenerSendPort = 5001;
			serverReachable = false;
			serverHost = "localhost";
			serverPort = 2439;
			ackReceived = false;
			push = PushTypes.LIGHTWEIGHT;
			doSync = false;
			pushPeriod = 60;
		}
		public int PushPeriod
		{
			get
			{
				return pushPeriod;
			}
			set
			{
				pushPeriod = value;
			}
		}
		public bool DoSync
		{
			get
			{
				return doSync;
			}
			set
			{
				doSync = value;
			}
		}

		/// <summary>
		/// The MobiLink protocol used (TCPIP, HTTP, etc.)
		/// </summary>
		public ProtocolTypes Type
		{
			get
			{
				return mlType;
			}
			set
			{
				mlType = value;
			}
		}

		/// <summary>
		/// Database connection parameters
		/// </summary>
		public string DBConnString
		{
			get
			{
				return dbConnStr;
			}
			set
			{
				dbConnStr = value;
			}
		}

		/// <summary>
		/// MobiLink server connection parameters
		/// </summary>
		public string MLConnString
		{
			get
			{
				return mlConnStr;
			}
			set
			{
				mlConnStr = value;
			}
		}

		/// <summary>
		/// MobiLink listener connection parameters
		/// </summary>
		public string MLLsnConnString
		{
			get
			{
				return mlLsnConnStr;
			}
			set
			{
				mlLsnConnStr = value;
			}
		}
		
		/// <summary>
		/// Remote database user ID
		/// </summary>
		public string UserName
		{
			get
			{
				return username;
			}
			set
			{
				username = value;
			}
		}

		/// <summary>
		/// Remote database password
		/// </summary>
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		/// <summary>
		/// Upload increment size in KB
		/// </summary>
		public int IncUpload
		{
			get
			{
				return incUpload;
			}
			set
			{
				incUpload = value;
			}
		}

		/// <summary>
		/// Download increment size in KB
		/// </summary>
		public int IncDownload
		{
			get
			{
				return incDownload;
			}
			set
			{
				incDownload = value;
			}
		}

		/// <summary>
		/// The id of this store, used to partition the consolidated db
		/// </summary>
		public string StoreId
		{
			get
			{
				return storeId;
			}
			set
			{
				storeId = value;
			}
		}

		/// <summary>
		/// The policy for sync, can be manual or automatic
		/// </summary>
		public PolicyTypes Policy
		{
			get
			{
				return policy;
			}
			set
			{
				policy = value;
			}
		}

		/// <summary>
		/// The frequency of sync activity in seconds
		/// </summary>
		public int SchedulePeriod
		{
			get
			{
				return schedPeriod;
			}
			set
			{
				schedPeriod = value;				
			}
		}

		/// <summary>
		/// The frequency of active message reaping in seconds
		/// </summary>
		public int DeletePeriod
		{
			get
			{
				return deletePeriod;
			}
			set
			{
				deletePeriod = value;
			}
		}

		/// <summary>
		/// Notification type, turns lightweight polling on or off
		/// </summary>
		public PushTypes Push
		{
			get
			{
				return push;
			}
			set
			{
				push = value;
			}
		}

		/// <summary>
		/// Listener send port, send the wakeup message
		/// </summary>
		public int ListenerSendPort
		{
			get
			{
				return listenerSendPort;
			}
			set
			{
				listenerSendPort = value;
			}
		}

		/// <summary>
		/// The port to receive the wake up message on listener agent
		/// </summary>
		public int ListenerReceivePort
		{
			get
			{
				return listenerReceivePort;
			}
			set
			{
				listenerReceivePort = value;
			}
		}

		/// <summary>
		/// Tells whether consolidated database is booted or not,
		/// MessageManager can still be initialized even if the 
		/// consolidated database is not running yet, but no connection
		/// will occur
		/// </summary>
		public bool ServerReachable
		{
			get
			{
				return serverReachable;
			}
			set
			{
				serverReachable = value;
			}
		}

		/// <summary>
		/// Hostname for consolidated database
		/// </summary>
		public string ServerHost
		{
			get
			{
				return serverHost;
			}
			set
			{
				serverHost = value;
			}
		}

		/// <summary>
		/// Port for the consolidated database
		/// </summary>
		public int ServerPort
		{
			get
			{
				return serverPort;
			}
			set
			{
				serverPort = value;
			}
		}
		
		/// <summary>
		/// Whether an ACK was received for the wake up message
		/// </summary>
		public bool AckReceived
		{
			get
			{
				return ackReceived;
			}
			set
			{
				ackReceived = value;
			}
		}
	}
}
