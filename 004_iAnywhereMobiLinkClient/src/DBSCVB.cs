using System.Diagnostics.CodeAnalysis;

namespace iAnywhere.MobiLink.Client {
  /// <summary>
  /// Return codes of dbsc_get_event.
  /// </summary>
  public enum DBSC_GetEventRet {
    DBSC_GETEVENT_OK = 1,
    DBSC_GETEVENT_TIMED_OUT,
    DBSC_GETEVENT_FAILED
  }
  
  /// <summary>
  /// Return codes of cancel.
  /// </summary>
  public enum DBSC_CancelRet {
    DBSC_CANCEL_OK_QUEUED = 1,
    DBSC_CANCEL_OK_ACTIVE,
    DBSC_CANCEL_FAILED
  }

  /// <summary>
  /// Error codes
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames")]
  public enum DBSC_ErrorType {
    DBSC_ERR_OK = 1,
    DBSC_ERR_NOT_INITIALIZED,
    DBSC_ERR_ALREADY_INITIALIZED,
    DBSC_ERR_NOT_CONNECTED,
    DBSC_ERR_CANT_RESOLVE_HOST,
    DBSC_ERR_CONNECT_FAILED,
    DBSC_ERR_INITIALIZING_TCP_LAYER,
    DBSC_ERR_ALREADY_CONNECTED,
    DBSC_ERR_PROTOCOL_ERROR,
    DBSC_ERR_CONNECTION_REJECTED,
    DBSC_ERR_TIMED_OUT,
    DBSC_ERR_STILL_CONNECTED,
    DBSC_ERR_SYNC_NOT_CANCELED = 14,
    DBSC_ERR_INVALID_VALUE,
    DBSC_ERR_INVALID_PROP_NAME,
    DBSC_ERR_VALUE_TOO_LONG,
    DBSC_ERR_SERVER_SIDE_ERROR,
    DBSC_ERR_CREATE_PROCESS_FAILED = 20,
    DBSC_ERR_READ_FAILED,
    DBSC_ERR_WRITE_FAILED,
    DBSC_ERR_NO_SERVER_RESPONSE,
    DBSC_ERR_UID_OR_PWD_TOO_LONG,
    DBSC_ERR_UID_OR_PWD_NOT_VALID,
    DBSC_ERR_INVALID_PARAMETER,
    DBSC_ERR_WAIT_FAILED,
    DBSC_ERR_SHUTDOWN_NOT_CALLED,
    DBSC_ERR_NO_SYNC_ACK,
    DBSC_ERR_ACTIVE_SYNC_NOT_CANCELED,
    DBSC_ERR_DEAD_SERVER
  };
  
  /// <summary>
  /// Tells the dbsc_start function how to handle the case where it
  /// finds a server already running.
  /// </summary>
  public enum DBSC_StartType {
    DBSC_SS_STARTED = 1,
    DBSC_SS_ALREADY_RUNNING
  };

  /// <summary>
  /// Tells the dbsc_shutdown function what to do if there are
  /// syncs waiting in the queue.
  /// </summary>
  public enum DBSC_ShutdownType {
    DBSC_SHUTDOWN_ON_EMPTY_QUEUE = 1,
    DBSC_SHUTDOWN_CLEANLY
  };
  
  /// <summary>
  /// Event types given by dbsc_get_event function.
  /// </summary>
  public enum DBSC_EventType {
    DBSC_EVENTTYPE_ERROR_MSG = 1,
    DBSC_EVENTTYPE_WARNING_MSG,
    DBSC_EVENTTYPE_INFO_MSG,
    DBSC_EVENTTYPE_PROGRESS_INDEX,
    DBSC_EVENTTYPE_PROGRESS_TEXT,
    DBSC_EVENTTYPE_TITLE,
    DBSC_EVENTTYPE_SYNC_START,
    DBSC_EVENTTYPE_SYNC_DONE,
    DBSC_EVENTTYPE_ML_CONNECT = 10,
    DBSC_EVENTTYPE_UPLOAD_COMMITTED,
    DBSC_EVENTTYPE_DOWNLOAD_COMMITTED,
    DBSC_EVENTTYPE_UNKNOWN = 1000,
    DBSC_EVENTTYPE_FIRST_INTERNAL = 1000,
    DBSC_EVENTTYPE_INVALID = 1001,
    DBSC_EVENTTYPE_PING = 1002,
    DBSC_EVENTTYPE_HELLO = 1003,
    DBSC_EVENTTYPE_CANCEL = 1004,
    DBSC_EVENTTYPE_AUTH = 1005,
    DBSC_EVENTTYPE_SYNC_ACK = 1006,
    DBSC_EVENTTYPE_SHUTDOWN_ACK = 1007,
    DBSC_EVENTTYPE_SHUTTING_DOWN = 1008,
    DBSC_EVENTTYPE_PID = 1009,
    DBSC_EVENTTYPE_CONNID = 1010,
    DBSC_EVENTTYPE_INFO_MSG2 = 1011,
    DBSC_EVENTTYPE_ERROR_MSG2 = 1012,
    DBSC_EVENTTYPE_WARNING_MSG2 = 1013
  }

  /// <summary>
  /// DBSC_ErrorInfo structure
  /// </summary>
  public struct DBSC_ErrorInfo {
    public DBSC_ErrorType type;
    public string str1;
    public string str2;
    public int val1;
    public int val2;
    public uint hdl1;
  } 
  
  /// <summary>
  /// DBSC_Event structure
  /// </summary>
  public struct DBSC_Event {
    public uint hdl;
    public DBSC_EventType type;
    public string str1;
    public string str2;
    public int val1;
    public int val2;
  }
}
