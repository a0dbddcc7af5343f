/*
 * Defines, as compile-time strings, the local message store's schema and the SQL run against it.
 * SchemaNames holds owner-qualified table names with short aliases, column names, and the status
 * and sync-status codes. It also holds WHERE-clause fragments that callers complete by binding
 * their ? parameters in order. ULSchema adds column types, the table and publication definitions
 * as SchemaDefinition arrays, and numbered statement groups (_1, _2, …) whose steps act on the
 * same rows. Status codes are pasted into the SQL text as numbers, so changing a code's value
 * changes every condition built from it.
 */
using System;
using System.Data;
using Microsoft.Win32;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Pairs a table or publication name with the text that follows it in its definition. body
    /// holds only the parenthesized column list or publication clause, not a whole CREATE
    /// statement. type records which kind it is; the arrays below use TAB_DEFN_TYPE and
    /// PUB_DEFN_TYPE.
    /// </summary>
    internal struct SchemaDefinition
    {
        /// <summary>
        /// For tables in qanywhereSchema this is the bare table name, such as
        /// ml_qa_delivery_client, without the owner prefix that the SchemaNames constants carry.
        /// </summary>
        public String name;
        public String body;
        public SchemaType type;
        public SchemaDefinition( SchemaType type, String name, String body )
        {
            this.name = name;
            this.body = body;
            this.type = type;
        }
    }

    /// <summary>
    /// Abstract and made only of constants plus one static array; ULSchema inherits from it so
    /// these names are usable there unqualified. Where a table has a _nosync twin, only the plain
    /// table is named in the publication below.
    /// </summary>
    internal abstract class SchemaNames
    {
        //----------------------------------------------------------------
        // CREATE TABLE ml_qa_repository_client (..) commands
        //----------------------------------------------------------------
        internal const String QA_TAB_OWNER          = "ml_qa_user_group";

        // QAnywhere messages table
        internal const String MSGREPOS_CLIENT_TABLE = QA_TAB_OWNER + ".ml_qa_repository_client";
        /// <summary>
        /// Correlation names are short aliases for the table above them. UL_OUTGOING_DEST_COND,
        /// UL_OUTGOING_ALL_COND and UL_BROWSE_ALL_COND hard-code dr, the delivery-queue alias, so
        /// statements that use them must alias that table as dr.
        /// </summary>
        internal const String MSGREPOS_CORR_NAME    = "mr";

        // QAnywhere content table
        internal const String MSGREPOS_CONTENT_TABLE              = QA_TAB_OWNER + ".ml_qa_repository_content_client";
        /// <summary>
        /// Per its definition in qanywhereSchema, the content table keeps one row per (MsgId,
        /// SeqNo) chunk of a message; GET_BY_CHUNK selects one such row.
        /// </summary>
        internal const String MSGREPOS_CONTENT_TABLE_NOSYNC       = QA_TAB_OWNER + ".ml_qa_repository_content_client_nosync";
        internal const String MSGREPOS_CONTENT_CORR_NAME          = "mrc";

        // QAnywhere global properties
        internal const String GLOBAL_PROPS_CLIENT_TABLE           = QA_TAB_OWNER + ".ml_qa_global_props_client";
        /// <summary>
        /// The synced and local global property tables differ. Only the local one has Last_Modified
        /// and the column defaults. The UL_STAGE_ and UL_UNSTAGE_GLOBAL_PROPS statements copy rows
        /// between the two.
        /// </summary>
        internal const String GLOBAL_PROPS_CLIENT_TABLE_NOSYNC    = QA_TAB_OWNER + ".ml_qa_global_props_client_nosync";
        internal const String GLOBAL_PROPS_CORR_NAME              = "gr";

        // QAnywhere sync status of message and global store.
        internal const String AGENT_SYNC_STATUS_TABLE             = QA_TAB_OWNER + ".ml_qaagent_sync_status";
        internal const String AGENT_SYNC_STATUS_TABLE_NOSYNC      = QA_TAB_OWNER + ".ml_qaagent_sync_status_nosync";
        internal const String AGENT_SYNC_STATUS_CORR_NAME         = "ss";

        // QAnywhere queue event history
        internal const String MSGHISTORY_TABLE_NOSYNC    = QA_TAB_OWNER + ".ml_qa_status_history_client_nosync";
        internal const String MSGHISTORY_CORR_NAME       = "hs";

        // QAnywhere delivery queue
        internal const String MSGDELIVERY_CLIENT_TABLE   = QA_TAB_OWNER + ".ml_qa_delivery_client";
        internal const String MSGDELIVERY_CORR_NAME      = "dr";

        // QAnywhere delivery staging queue
        internal const String MSGDELIVERY_STAGE_TABLE        = QA_TAB_OWNER + ".ml_qa_delivery_staging_client";
        /// <summary>
        /// Staging rows share the delivery queue's (MsgId, Address) key and add the SyncStatus and
        /// ReceiverId columns that many conditions below test.
        /// </summary>
        internal const String MSGDELIVERY_STAGE_TABLE_NOSYNC = QA_TAB_OWNER + ".ml_qa_delivery_staging_client_nosync";
        internal const String MSGDELIVERY_STAGE_CORR_NAME    = "sdr";

        // QAnywhere messages view
        internal const String MSGVIEW_CLIENT_TABLE       = QA_TAB_OWNER + ".ml_qa_messages_client_readpast";
        internal const String MSGVIEW_CORR_NAME          = "mv";

        // QAnywhere message properties
        internal const String MSGPROPS_TABLE             = QA_TAB_OWNER + ".ml_qa_repository_props_client";
        internal const String MSGPROPS_TABLE_NOSYNC      = QA_TAB_OWNER + ".ml_qa_repository_props_client_nosync";
        internal const String MSGPROPS_CORR_NAME         = "mp";

        //   client QAnywhere delivery queue
        internal const String SEQNO_COL             = "SeqNo";
        internal const String MSGID_COL             = "MsgId";
        internal const String ADDR_COL              = "Address";
        internal const String TARGET_COL            = "Target";
        internal const String ORIG_COL              = "Originator";
        internal const String STAT_COL              = "Status";
        internal const String STATTIME_COL          = "StatusTime";
        /// <summary>
        /// SyncStatus is a column of the staging and history tables in qanywhereSchema, not of
        /// ml_qa_delivery_client. Any condition testing it needs the staging table joined into the
        /// query.
        /// </summary>
        internal const String UPLOADED_COL          = "SyncStatus";
        internal const String EXPIRES_COL           = "Expires";
        internal const String PRIORITY_COL          = "Priority";
        internal const String PROPS_COL             = "Props";
        internal const String KIND_COL              = "Kind";
        internal const String CONTENT_COL           = "Content";
        internal const String CONTENT_SIZE_COL      = "ContentSize";
        internal const String RECEIVERID_COL        = "ReceiverId";
        internal const String CLIENT_COL            = "Client";
        internal const String PROP_NAME_COL         = "Name";
        internal const String PROP_VAL_COL          = "Value";
        internal const String MODIFIERS_COL         = "Modifiers";
        internal const String LAST_MOD_COL          = "Last_Modified";
        /// <summary>
        /// The sync status table is keyed on Ml_user; UL_SET_AGENT_ID_1 inserts a store identity
        /// here.
        /// </summary>
        internal const String AGENT_ID_COL          = "Ml_user";
        internal const String SYNC_FLAG_COL         = "Sync_flag";
        internal const String TRANSID_COL           = "TransId";
        internal const String VERBIAGE_COL          = "Verbiage";

        //----------------------------------------------------------------
        // CREATE PUBLIC ... commands
        //----------------------------------------------------------------
        // QAnywhere script version
        internal const String QA_SCRIPT_VERSION      = "ml_qa_3";

        // Publication Name
        internal const String UL_PUB_NAME            = "ml_qa_repository_pub";

        // This is the store property names

        internal const String COMP_LEVEL   = "COMPRESSION_LEVEL";
        /// <summary>
        /// Keys of the store's own configuration properties. MAX_MSG_SIZE pairs with
        /// DEFAULT_MAX_MSG_SIZE below, whose 1048576 is 1024 × 1024.
        /// </summary>
        internal const String CONN_PARMS   = "CONNECT_PARAMS";
        internal const String LOG_FILE     = "LOG_FILE";
        internal const String LOG_LEVEL    = "LOG_LEVEL";
        internal const String MAX_MSG_SIZE = "MAX_IN_MEMORY_MESSAGE_SIZE";

        internal const String RECV_INTERVAL  = "RECEIVER_INTERVAL";
        internal const String USER_NAME      = "USER";
        internal const String DB_TYPE        = "DATABASE_TYPE";

        // Default settings for QAnywhere
        internal const String DEFAULT_CONN_PARMS = "dbf=qanywhere.udb;uid=ml_qa_user;pwd=qanywhere";


        // Defaults for those properties that require them
        internal const  long   DEFAULT_MAX_MSG_SIZE = 1048576;

        // Default agentid
        internal const String DEFAULT_AGENTID = "qanywhere";

        //   these are the statuses that can exist in the Status column
        //   of the QAnywhere delivery queue, in roughly chronological order.
        internal const String PENDING   = "1";
        /// <summary>
        /// Codes are integers in the table but strings here because they are pasted into SQL text.
        /// Their numeric order matters: CANCEL_COND tests Status &lt; FINAL, while UL_DELETE_MSGS_1
        /// and UL_POP_STAT_HIST_5 test Status &gt;= FINAL. That groups FINAL, EXPIRED, CANCELLED,
        /// UNRECEIVABLE and RECEIVED together as finished.
        /// </summary>
        internal const String RECEIVING = "10";
        internal const String FINAL     = "20";
        internal const String EXPIRED   = "30";
        internal const String CANCELLED = "40";

        // The client can mark messages as unreceivable.  These are messages
        // that the client received, but could not process in any way and
        // deleted locally
        internal const String UNRECEIVABLE = "50";
        /// <summary>
        /// RECEIVED is the largest code, so every Status &gt;= FINAL test also counts it as
        /// finished.
        /// </summary>
        internal const String RECEIVED     = "60";


        //   these are the sync statuses that can exist in the SyncStatus column
        //   of that same queue

        // this one indicates that QAnywhere has yet to send the control message
        // for a message on the queue
        internal const String UNTRANSMITTED = "0";

        // this one indicates that QAnywhere has previously sent up the control
        // message
        internal const String TRANSMITTED   = "1";

        // this one indicates that the client originated the QAnywhere message locally
        // and that it will never have to send up the control message
        internal const String LOCAL         = "2";

        /// <summary>
        /// TRANSMITTING (3) is not numerically between UNTRANSMITTED and TRANSMITTED. Sync statuses
        /// are only tested with = and in(...), never by range. The publication picks delivery and
        /// repository rows through staging rows in this state, and UL_POP_STAT_HIST_3 records those
        /// rows in the history as TRANSMITTED.
        /// </summary>
        internal const String TRANSMITTING  = "3";

        // these are the names for the properties passed from and back to
        // a device
        internal const String COMPRESSED       = "ias_Compressed";
        internal const String MSG_PART_IDS     = "ias_MessagePartIds";
        /// <summary>
        /// Equals the literal 16 tested in every "Kind &amp; 16 = 0" condition below; rows with
        /// this bit set are left out of listing, browsing and upload. Example: Kind 2, the column
        /// default, gives 2 &amp; 16 = 0 and is included; Kind 18 gives 16 and is excluded.
        /// </summary>
        internal const int    MSG_PART_KIND_BITS = 16;
        internal const String MAX_UPLOAD_SIZE  = "ias_MaxUploadSize";
        internal const String MAX_DOWNLOAD_SIZE = "ias_MaxDownloadSize";

        // The script version of the consolidated database store the device gets
        // now gets passed back with the other values
        internal const String STORE_ID            = "ias_StoreID";
        /// <summary>
        /// Names with the ias_ prefix travel with the other values passed back from the server.
        /// STORED_END_PROG is the property that UL_UPDATE_SYNC_PROGRESS increments.
        /// </summary>
        internal const String STORE_INITED        = "ias_StoreInitialized";
        internal const String STORE_INITED_AS_LOCAL = "ias_StoreInitializedAsLocal";
        internal const String STORE_VER           = "ias_StoreVersion";
        internal const String TIMESTAMP           = "ias_Timestamp";
        internal const String STORED_END_PROG     = "ias_Stored_End_Progress";

        // used for special message processing
        internal const String QA_IN_REPLY_TO_ID   = "QAInReplyToID";
        internal const String QA_REPLY_ADDR       = "QAReplyToAddress";

        //----------------------------------------------------------------
        // Connection Setting Commands
        //----------------------------------------------------------------

        internal const String SET_WAIT_FOR_COMMIT = "set option WAIT_FOR_COMMIT = 'ON'";
        /// <summary>
        /// These settings are run as plain SQL statements on a connection and take no parameters.
        /// </summary>
        internal const String SET_ISOLATION_LEVEL = "set option ISOLATION_LEVEL = 1";
        internal const String SET_BLOCKING        = "set option BLOCKING = 'OFF'";
       
        //----------------------------------------------------------------
        // Procedure and event Commands
        //----------------------------------------------------------------

        internal const String PROC_UPDATE_SYNC_STAT = "call " + QA_TAB_OWNER + ".ml_qa_update_sync_status( ? )";
        /// <summary>
        /// Each ? is a positional parameter bound in order: one for the sync status update, two for
        /// the wait hook, none for signalling, and three for the event call.
        /// </summary>
        internal const String PROC_WAIT_ON          = "call " + QA_TAB_OWNER + ".ml_qa_client_wait_hook( ?, ? )";
        internal const String PROC_SIGNAL_WAITERS   = "call " + QA_TAB_OWNER + ".ml_qa_signal_waiters()";
        internal const String UL_EVENT_CMD          = "SELECT ulevent( ?, ?, ? )";

        //----------------------------------------------------------------
        // General store Conditions
        //----------------------------------------------------------------
        internal const String NOT_MSG_PART_COND                = "Kind & 16 = 0 ";

        // selects the correct messages to transmit
        internal const String MSG_AVAIL_COND                   = "(" + STAT_COL + " in ( " + PENDING + ", " + RECEIVING + " ) ) and (" +
                                                                          STAT_COL + " = " + RECEIVING + " or " + EXPIRES_COL +
                                                                      " is null or " + EXPIRES_COL + " > current timestamp) and Kind & 16 = 0 ";

        /// <summary>
        /// Matches rows the bound originator sent that are still PENDING, with SyncStatus
        /// UNTRANSMITTED or TRANSMITTING and not expired; RECEIVING rows never match here. The
        /// other conditions instead use "Status = RECEIVING or Expires is null or Expires &gt;
        /// current timestamp", which keeps a message being received past its expiry. Example:
        /// status 10 with Expires in the past matches, while status 1 with the same Expires does
        /// not.
        /// </summary>
        internal const String MSG_OUTBOUND                           = "(" + ORIG_COL + " = ? ) and (" + STAT_COL + " = " + PENDING +
                                                               " ) and (" + UPLOADED_COL + " in (" + UNTRANSMITTED + "," + TRANSMITTING + ")) and (" +
                                                                          EXPIRES_COL + " is null or " + EXPIRES_COL +
                                                                      " > current timestamp) and Kind & 16 = 0 ";

        // this condition is used in the get messages
        internal const String GET_CONDITION      = ADDR_COL + " = ? and (" + RECEIVERID_COL +
                                                           " is null or " + RECEIVERID_COL + " <> ? ) and (" + STAT_COL + " in ( " + PENDING + ", " + RECEIVING +
                                                           " ) ) and (" + STAT_COL + " = " + RECEIVING + " or " + EXPIRES_COL +
                                                       " is null or " + EXPIRES_COL + " > current timestamp) and Kind & 16 = 0 ";

        // used by the get and get print methods
        internal const String INCOMING_DEST_COND =
                                       ADDR_COL + " = ? and (" + ORIG_COL + " <> ? ) and (" + STAT_COL + " in ( " + 
                       PENDING + ", " + RECEIVING + " ) ) and (" + STAT_COL + " = " + RECEIVING +
                       " or " + EXPIRES_COL + " is null or " + EXPIRES_COL + " > current timestamp) and Kind & 16 = 0 ";

        /// <summary>
        /// Covers every queue but one. The first parameter is an address to exclude (Address
        /// &lt;&gt; ?) and the second an originator to exclude, so only messages from other senders
        /// match. GET_CONDITION and INCOMING_DEST_COND instead require Address = ?. GET_CONDITION
        /// filters on ReceiverId rather than Originator, and lets a null ReceiverId through.
        /// </summary>
        internal const String INCOMING_ALL_COND =
                                       ADDR_COL + " <> ? and (" + ORIG_COL + " <> ? ) and (" + STAT_COL +
                       " in ( " + PENDING + ", " + RECEIVING + " ) ) and (" + STAT_COL + " = " + RECEIVING +
                       " or " + EXPIRES_COL + " is null or " + EXPIRES_COL + " > current timestamp) and Kind & 16 = 0 ";

        /// <summary>
        /// Same availability test, but keeps only messages whose originator equals the second bound
        /// value.
        /// </summary>
        internal const String DEST_COND_LOCAL       = ADDR_COL + " = ? and (" + ORIG_COL +
                               " = ? ) and (" + STAT_COL + " in ( " + PENDING + ", " + RECEIVING +
                " ) ) and (" + STAT_COL + " = " + RECEIVING + " or " + EXPIRES_COL +
            " is null or " + EXPIRES_COL + " > current timestamp) and Kind & 16 = 0 ";

        /// <summary>
        /// Takes three parameters in order: an address to exclude, the originator to match, and the
        /// Target to match.
        /// </summary>
        internal const String ALL_COND_LOCAL        = ADDR_COL + " <> ? and (" + ORIG_COL +
                             " = ? ) and " + TARGET_COL + " = ? and (" + STAT_COL + " in ( " + PENDING + ", " +
                RECEIVING + " ) ) and (" + STAT_COL + " = " + RECEIVING + " or " +
                          EXPIRES_COL + " is null or " + EXPIRES_COL + " > current timestamp) and Kind & " +
                   "16 = 0 ";


       //----------------------------------------------------------------
       // ODBC store Conditions
       //----------------------------------------------------------------

        // used by the client upload methods

        internal const String OUTGOING_DEST_COND   = ADDR_COL + " = ? and (" + ORIG_COL + " = ? ) and (" + STAT_COL + " = " + PENDING +
             " ) and (" + UPLOADED_COL + " in (" + UNTRANSMITTED + "," + TRANSMITTING + ")) and (" + EXPIRES_COL + " is null or " +
          EXPIRES_COL + " > current timestamp) and Kind & 16 = 0 ";

        /// <summary>
        /// Compares Address with not like, so the first parameter may carry % or _ wildcards to
        /// exclude a whole family of addresses. The other filters match OUTGOING_DEST_COND. Both
        /// test SyncStatus, so the surrounding query must join the staging table.
        /// </summary>
        internal const String OUTGOING_ALL_COND    = ADDR_COL + " not like ? and (" + ORIG_COL +
          " = ? ) and (" + STAT_COL + " = " + PENDING + " ) and (" + UPLOADED_COL + " in (" + UNTRANSMITTED + "," + TRANSMITTING +
          ")) and (" + EXPIRES_COL + " is null or " + EXPIRES_COL +
          " > current timestamp) and Kind & 16 = 0 ";

       //----------------------------------------------------------------
       // UL store Conditions
       //----------------------------------------------------------------

        // used by the client upload methods

        internal const String UL_OUTGOING_DEST_COND   = "dr." + ADDR_COL + " = ? and (" + ORIG_COL + " = ? ) and (" + STAT_COL + " = " + PENDING +
             " ) and (" + UPLOADED_COL + " in (" + UNTRANSMITTED + "," + TRANSMITTING + ")) and (" + EXPIRES_COL + " is null or " +
          EXPIRES_COL + " > current timestamp) and Kind & 16 = 0 ";

        /// <summary>
        /// Identical to OUTGOING_ALL_COND except that Address is written as dr.Address. In a join
        /// of the delivery queue and the staging table both have an Address column, and an
        /// unqualified name would be ambiguous.
        /// </summary>
        internal const String UL_OUTGOING_ALL_COND    = "dr." + ADDR_COL + " not like ? and (" + ORIG_COL +
          " = ? ) and (" + STAT_COL + " = " + PENDING + " ) and (" + UPLOADED_COL + " in (" + UNTRANSMITTED + "," + TRANSMITTING +
          ")) and (" + EXPIRES_COL + " is null or " + EXPIRES_COL +
          " > current timestamp) and Kind & 16 = 0 ";


        /// <summary>
        /// count(SeqNo) counts only rows with a non-null SeqNo; the column defaults to
        /// autoincrement.
        /// </summary>
        internal const String COUNT_EXPR                       = "count(" + SEQNO_COL + ")";
        /// <summary>
        /// Fetches the next page of a browse in BASIC_ORDER_BY order: priority descending, then
        /// SeqNo ascending. Parameters are the address, the lowest and highest SeqNo, then the last
        /// row's priority twice and its SeqNo. Example: after a row with priority 4 and SeqNo 17,
        /// the next rows have priority below 4, or priority 4 with SeqNo above 17. Unlike the other
        /// availability tests, a RECEIVING row past its Expires is excluded here.
        /// </summary>
        internal const String BROWSE_COND                      = ADDR_COL + " = ? and (" + SEQNO_COL + " >= ? and " + SEQNO_COL + " <= ? ) and (" + PRIORITY_COL +
                                                       " < ? or (" + PRIORITY_COL + " = ? and " + SEQNO_COL + " > ? ) ) and (" + STAT_COL +
                                                " in ( " + PENDING + ", " + RECEIVING + " ) ) and (" + EXPIRES_COL + " is null or " + EXPIRES_COL +
                                                " > current timestamp) and Kind & 16 = 0 ";


        //----------------------------------------------------------------
        // General store Statements
        //----------------------------------------------------------------

        internal const String GET_BY_MSGID       = MSGID_COL + " = ?";
        /// <summary>
        /// Picks one content chunk by message id and sequence number, whereas GET_BY_MSGID matches
        /// every row of a message.
        /// </summary>
        internal const String GET_BY_CHUNK       = MSGID_COL + " = ? and " + SEQNO_COL + " = ?";

        /// <summary>
        /// Browses one queue with the same availability rule as GET_CONDITION, but without receiver
        /// or originator filters.
        /// </summary>
        internal const String BROWSE_BY_QUEUE_COND = ADDR_COL + " = ? and (" + STAT_COL + " in ( " + PENDING + ", " + RECEIVING + " ) ) and (" + 
                                 STAT_COL + " = " + RECEIVING +
                                 " or " + EXPIRES_COL + " is null or " + EXPIRES_COL + " > current timestamp) and Kind & 16 = 0 ";

        /// <summary>
        /// Lists every row that is not a message part on all addresses except the bound one, with
        /// no status or expiry filter, so finished and expired messages are included.
        /// </summary>
        internal const String BROWSE_ALL_COND = ADDR_COL + " <> ? and Kind & 16 = 0 ";
        /// <summary>
        /// dr-qualified form of BROWSE_ALL_COND, for queries that join tables sharing an Address
        /// column.
        /// </summary>
        internal const String UL_BROWSE_ALL_COND = "dr." + ADDR_COL + " <> ? and Kind & 16 = 0 ";

        /// <summary>
        /// A message can be cancelled only while its status is below FINAL and its SyncStatus is
        /// neither TRANSMITTED nor TRANSMITTING. Example: PENDING with SyncStatus 0 matches;
        /// PENDING with SyncStatus 3 does not.
        /// </summary>
        internal const String CANCEL_COND           = STAT_COL + " < " + FINAL +
                           " and " + UPLOADED_COL + " not in( " + TRANSMITTED + ", " + TRANSMITTING + ")";

        //----------------------------------------------------------------
        // General store orderbys
        //----------------------------------------------------------------

        internal static String[] BASIC_ORDER_BY = {PRIORITY_COL + " DESC", SEQNO_COL + " ASC"};

    } // SchemaNames

    /// <summary>
    /// Groups sharing a prefix and a numbered suffix pair a query with the inserts, updates or
    /// deletes acting on the same rows. Statements ending in FOR READ ONLY are the queries.
    /// </summary>
    internal abstract class ULSchema : SchemaNames
    {
       //----------------------------------------------------------------
       // HEADER
       //----------------------------------------------------------------

        // Identification and Sync configuration properties
        internal const String IAS_SCHED_INTERVAL = "ias_schedule_interval";
        internal const String IAS_POLICY         = "ias_policy";
        internal const String IAS_NOTIFS         = "ias_push_notifications";

        internal const String SQLANY_REG_KEY   = "SOFTWARE\\Sybase\\SQL Anywhere\\12.0";
        internal const String SQLANY_REG_ENTRY = "Location";

        internal const String SQLANY_ENV_VARIABLE = "SQLANY12";

        // global property modifiers
        internal const int NONE_PROP_MOD         = 0;
        /// <summary>
        /// Modifier values act as bits: LOCAL_ONLY is 1, HIDDEN is 2, and LOCAL_HIDDEN is 3 = 1 |
        /// 2. UL_STAGE_GLOBAL_PROPS_3 tests the first bit with Modifiers &amp; 1.
        /// </summary>
        internal const int LOCAL_ONLY_PROP_MOD   = 1;
        internal const int HIDDEN_PROP_MOD       = 2;
        internal const int LOCAL_HIDDEN_PROP_MOD = 3;

        // QA store properties identifiers

        internal const String ML_PROTOCOL_TYPE     = "ML_PROTOCOL_TYPE";
        internal const String ML_PROTOCOL_PARAMS   = "ML_PROTOCOL_PARAMS";
        internal const String ML_PROTOCOL_USERNAME = "ML_PROTOCOL_USERNAME";
        internal const String ML_PROTOCOL_PASSWORD = "ML_PROTOCOL_PASSWORD";
        internal const String INC_DOWNLOAD         = "INC_DOWNLOAD";
        internal const String INC_UPLOAD           = "INC_UPLOAD";
        internal const String AGENT_ID             = "STORE_ID";
        internal const String POLICY               = "POLICY";
        internal const String DELETE_PERIOD        = "DELETE_PERIOD";
        internal const String PUSH                 = "PUSH";        
        internal const String STORE_ENCRYPTION_KEY = "STORE_ENCRYPTION_KEY";


        /// <summary>
        /// DEFAULT_DB_UID and DEFAULT_DB_PWD repeat the uid and pwd inside DEFAULT_CONN_PARMS, so
        /// changing one without the other makes them disagree.
        /// </summary>
        internal const String DEFAULT_ML_PARMS          = "host=localhost;port=2439";
        internal const String DEFAULT_DB_UID            = "ml_qa_user";
        internal const String DEFAULT_DB_PWD            = "qanywhere";
        internal const String DEFAULT_LWNOTIFIER        = "QAnyLWNotifier_client";

        // policy values
        internal const String POLICY_AUTO_STR     = "automatic";
        internal const String POLICY_SCHED_STR    = "scheduled";
        internal const String POLICY_ONDEMAND_STR = "ondemand";

        // push values
        internal const String PUSH_CONN_STR         = "connected";
        internal const String PUSH_DISCONN_STR      = "disconnected";
        internal const String PUSH_LIGHT_WEIGHT_STR = "lwpoll";
        internal const String PUSH_NONE_STR         = "none";

        // protocol values
        internal const String PROTOCOL_TCPIP_STR = "tcpip";
        internal const String PROTOCOL_HTTP_STR  = "http";
        internal const String PROTOCOL_HTTPS_STR = "https";
        internal const String PROTOCOL_TLS_STR   = "tls";

        // MobiLink client names and user agents
        internal const String MLC_NAME_QANYWHEREULSYNC       = "QAnywhereULSync";
        internal const String MLC_NAME_QANYWHERELSN          = "QAnywhereLsn";
        internal const String MLC_USER_AGENT_QANYWHEREULSYNC = "QAnywhereULSync/12.0.1.4086";
        internal const String MLC_USER_AGENT_QANYWHERELSN    = "QAnywhereLsn/12.0.1.4086";

        /// <summary>
        /// Table definitions for a new store. ml_qa_repository_client is listed first; the
        /// delivery, staging, message-property, content and history tables all hold foreign keys to
        /// its MsgId. The delivery key (MsgId, Address) lets one message have a row per address,
        /// and SeqNo autoincrements to give the arrival order BASIC_ORDER_BY sorts on. Staging
        /// SyncStatus defaults to 1 (TRANSMITTED); local global properties default Client to 'c'
        /// and Modifiers to 0.
        /// </summary>
        internal static SchemaDefinition[] qanywhereSchema = { new SchemaDefinition( SchemaType.TAB_DEFN_TYPE, 
                                                               "ml_qa_repository_client",
                                                               "(MsgId varchar(128) not null, Props long binary null,Content long binary null, " +
                                                               "primary key(MsgId))" ),
                                                               new SchemaDefinition( SchemaType.TAB_DEFN_TYPE, 
                                                                "ml_qa_delivery_client",
                                                                "(MsgId varchar(128) not null,SeqNo bigint default autoincrement null,Address varchar(255) not null," +
                                                                "Target varchar(128) null,Originator varchar(128) null,Priority integer default 4 not null,Expires timestamp null,Kind integer default 2 not null,ContentSize integer not null," + 
                                                                "Status int default 1 not null,StatusTime timestamp default current timestamp not null, " +
                                                                "primary key(MsgId,Address), " +
                                                                "foreign key ml_qa_repository_client (MsgId) references ml_qa_repository_client(MsgId))" ),
                                                                new SchemaDefinition( SchemaType.TAB_DEFN_TYPE, 
                                                                "ml_qa_delivery_staging_client_nosync", "(MsgId varchar(128) not null," +
                                                                "Address varchar(255) not null,SyncStatus integer default 1 not null,ReceiverId varchar(128) null, " + 
                                                                "primary key(MsgId,Address), " +
                                                                "foreign key ml_qa_repository_client (MsgId) references ml_qa_repository_client(MsgId))" ),
                                                                new SchemaDefinition( SchemaType.TAB_DEFN_TYPE, 
                                                                "ml_qa_repository_props_client_nosync", "(MsgId varchar(128) not null,Name varchar(128) not null," +
                                                                "Value varchar(128) null, " +
                                                                "primary key( MsgId, Name ), " +
                                                                "foreign key ml_qa_repository_client (MsgId) references ml_qa_repository_client(MsgId))" ),
                                                                new SchemaDefinition( SchemaType.TAB_DEFN_TYPE, 
                                                                "ml_qa_global_props_client_nosync", "(Client varchar(128) not null default 'c'," +
                                                                "Name varchar(128) not null,Modifiers integer default 0 not null," +
                                                                "Value varchar(128) null," +
                                                                "Last_Modified unsigned bigint not null," +
                                                                "primary key(Client,Name))" ),
                                                                new SchemaDefinition( SchemaType.TAB_DEFN_TYPE,
                                                                "ml_qa_global_props_client", "(Client varchar(128) not null,Name varchar(128) not null," +
                                                                "Modifiers integer not null,Value varchar(128) null,primary key(Client,Name))" ),
                                                                new SchemaDefinition( SchemaType.TAB_DEFN_TYPE, 
                                                                "ml_qa_repository_content_client_nosync", "(MsgId varchar(128) not null,SeqNo bigint not null," +
                                                                "Content long binary not null, " +
                                                                "primary key( MsgId, SeqNo ), " +
                                                                "foreign key ml_qa_repository_client (MsgId) references ml_qa_repository_client(MsgId))" ),
                                                                new SchemaDefinition( SchemaType.TAB_DEFN_TYPE, 
                                                                "ml_qaagent_sync_status_nosync", "(Ml_user varchar(128) not null primary key," +
                                                                "Sync_flag integer not null,last_modified timestamp default current timestamp not null)" ),
                                                                new SchemaDefinition( SchemaType.TAB_DEFN_TYPE, 
                                                                "ml_qa_status_history_client_nosync", "(MsgId varchar(128) not null,Address varchar(255) not null" +
                                                                ",Status int not null,StatusTime timestamp not null,clienttime timestamp default current timestamp not null," +
                                                                "SyncStatus integer not null, " +
                                                                "primary key(MsgId,Address,Status,SyncStatus), " +
                                                                "foreign key ml_qa_repository_client (MsgId) references ml_qa_repository_client(MsgId))" ) };


        /// <summary>
        /// Selects what the store synchronizes. It takes the whole synced global properties table,
        /// plus repository rows whose MsgId has a PENDING delivery row with a TRANSMITTING staging
        /// row. It also takes delivery rows, in any status, whose staging row is TRANSMITTING.
        /// Setting a staging row to TRANSMITTING is therefore what brings a message into this
        /// publication.
        /// </summary>
        internal static SchemaDefinition[] qanywhereContextFreeSchema = {  new SchemaDefinition( SchemaType.PUB_DEFN_TYPE, 
                                                                           UL_PUB_NAME, "(table " + GLOBAL_PROPS_CLIENT_TABLE +
                                                                           ",table " + MSGREPOS_CLIENT_TABLE +
                                                                           " where MsgId in (select s1.MsgId from ml_qa_delivery_client" +
                                                                           " s1, ml_qa_delivery_staging_client_nosync"
                                                                           + " s2 where s2." + UPLOADED_COL + " = " + TRANSMITTING + " and s1." + STAT_COL + " = " + PENDING +
                       " and s1." + MSGID_COL + " = s2." + MSGID_COL + " and s1." + ADDR_COL + " = s2." + ADDR_COL + " )" +
                  ",table " + MSGDELIVERY_CLIENT_TABLE + " where MsgId in (select s1.MsgId from ml_qa_delivery_client" +
                  " s1, ml_qa_delivery_staging_client_nosync" +
                  " s2 where s2." + UPLOADED_COL + " = " + TRANSMITTING +
                  " and s1." + MSGID_COL + " = s2." + MSGID_COL + " and s1." + ADDR_COL + " = s2." + ADDR_COL + " ))" ) };

        internal static SchemaDefinition[] qanywhereDboContextFreeSchema = {}; // this must always be an empty array


        /// <summary>
        /// Stamps rise with each release: 60, 70, then 90. QA_STORE_VERSION currently holds the
        /// same value as the 1.2.0 GA stamp.
        /// </summary>
        internal const int QA_STORE_VERSION_1100_GA  = 60;        // number at which the 1.1.0 GA store has been stamped
        internal const int QA_STORE_VERSION_1101_GA  = 70;        // number at which the 1.1.1 GA store has been stamped
        internal const int QA_STORE_VERSION_1200_GA  = 90;        // number at which the 1.2.0 GA store has been stamped
        internal const int QA_STORE_VERSION  = 90;                // The current store version

        //----------------------------------------------------------------
        // column type info
        //----------------------------------------------------------------
        internal const String SEQNO_COL_TYPE       = "bigint";
        /// <summary>
        /// Column type strings, one per column-name constant in SchemaNames.
        /// UL_UPGRADE_BEFORE_1200_GA_2 uses LAST_MOD_COL_TYPE when re-adding Last_Modified.
        /// </summary>
        internal const String MSGID_COL_TYPE       = "varchar(128)";
        internal const String ADDR_COL_TYPE        = "varchar(255)";
        internal const String TARGET_COL_TYPE      = "varchar(128)";
        internal const String ORIG_COL_TYPE        = "varchar(128)";
        internal const String STAT_COL_TYPE        = "int";
        internal const String STATTIME_COL_TYPE    = "timestamp";
        internal const String UPLOADED_COL_TYPE    = "integer";
        internal const String EXPIRES_COL_TYPE     = "timestamp";
        internal const String PRIORITY_COL_TYPE    = "integer";
        internal const String PROPS_COL_TYPE       = "long binary";
        internal const String KIND_COL_TYPE        = "integer";
        internal const String CONTENT_COL_TYPE     = "long binary";
        internal const String CONTENT_SIZE_COL_TYPE = "integer";
        internal const String RECEIVERID_COL_TYPE  = "varchar(128)";
        internal const String CLIENT_COL_TYPE      = "varchar(128)";
        internal const String PROP_NAME_COL_TYPE   = "varchar(128)";
        internal const String PROP_VAL_COL_TYPE    = "varchar(2048)";
        internal const String MODIFIERS_COL_TYPE   = "integer";
        internal const String LAST_MOD_COL_TYPE    = "unsigned bigint";
        internal const String AGENT_ID_COL_TYPE    = "varchar(128)";
        internal const String SYNC_FLAG_COL_TYPE   = "integer";
        internal const String VERBIAGE_COL_TYPE    = "varchar(128)";

        // global prop stuff

        // get the differences in the local global props table, for an UL client
        internal const String UL_UNSTAGE_GLOBAL_PROPS_1 =
            "select Client, Name, Modifiers, Value from " + GLOBAL_PROPS_CLIENT_TABLE +
            " where Name not in (select Name from " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC +
            " ) FOR READ ONLY";

        /// <summary>
        /// UL_UNSTAGE_GLOBAL_PROPS_1 returns synced properties whose Name is not yet in the local
        /// table; this statement inserts one of them locally. The five parameters follow the listed
        /// column order. The caller supplies Last_Modified because the synced table has no such
        /// column.
        /// </summary>
        internal const String UL_UNSTAGE_GLOBAL_PROPS_2 =
            "insert into " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC +
            "(Client,Name,Modifiers,Last_Modified,Value) " +
            "values ( ?, ?, ?, ?, ?)";
            

        /// <summary>
        /// Staging runs _1, _2, _3 in that order. _1 removes synced rows, for any Client, whose
        /// name has a non-null local value. _2 removes client 'c' rows whose local value is null.
        /// _3 then copies back local client 'c' rows that lack the first modifier bit and have
        /// Last_Modified above the bound value, adding 1 to Modifiers. So 0 becomes 1 and 2 becomes
        /// 3, and each copy carries the LOCAL_ONLY bit.
        /// </summary>
        internal const String UL_STAGE_GLOBAL_PROPS_1 =
            "delete from " + GLOBAL_PROPS_CLIENT_TABLE +
            " where Name in ( select Name from " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC + 
            " where Value is not null )";

        // we never delete properties that have user scope
        internal const String UL_STAGE_GLOBAL_PROPS_2 =
            "delete from " + GLOBAL_PROPS_CLIENT_TABLE +
            " where Client = 'c' and Name in ( select Name from " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC +
            " where Client = 'c' and Value is null )";

        // add global props with user scope and global scope
        internal const String UL_STAGE_GLOBAL_PROPS_3 =
            "insert into " + GLOBAL_PROPS_CLIENT_TABLE +
            " ( Client,Name,Modifiers,Value) select Client,Name,Modifiers+1, Value from " + 
            GLOBAL_PROPS_CLIENT_TABLE_NOSYNC + " where Client = 'c' and ( Modifiers & 1 ) = 0 and Last_Modified > ?";


        // message stuff

        internal const String UL_MARK_MSGS_TO_UPLOAD_1 =
            "select s2.MsgId, s1.SyncStatus, s2.Originator, s2.Priority, s2.Expires, s2.Address, s2.Status, s2.Target from " + MSGDELIVERY_STAGE_TABLE_NOSYNC +
            " s1, " + MSGDELIVERY_CLIENT_TABLE +
            " s2 where s1." + MSGID_COL + " = s2." + MSGID_COL +
            " and s1." + ADDR_COL + " = s2." + ADDR_COL + " ORDER BY s2.Priority DESC, s2.SeqNo ASC FOR READ ONLY";


        /// <summary>
        /// UL_MARK_MSGS_TO_UPLOAD_1 lists each delivery row with its staging SyncStatus, highest
        /// priority first, then by arrival. _2 sets Target and Status on one delivery row and _3
        /// sets SyncStatus on its staging row, both keyed by (MsgId, Address).
        /// </summary>
        internal const String UL_MARK_MSGS_TO_UPLOAD_2 =
            "update " + MSGDELIVERY_CLIENT_TABLE + " set " + TARGET_COL + " = ?, " + STAT_COL + " = ? where " + MSGID_COL + " = ? and " +
            ADDR_COL + " = ?";
        /// <summary>
        /// If the bound value is TRANSMITTING, the row falls under the publication's filter.
        /// </summary>
        internal const String UL_MARK_MSGS_TO_UPLOAD_3 =
            "update " + MSGDELIVERY_STAGE_TABLE_NOSYNC + " set " + UPLOADED_COL + " = ? where " + MSGID_COL + " = ? and " +
            ADDR_COL + " = ?";

        /// <summary>
        /// Moves every staging row from one SyncStatus to another in a single statement. For
        /// example, binding TRANSMITTED first and TRANSMITTING second marks every row in the
        /// TRANSMITTING state as TRANSMITTED.
        /// </summary>
        internal const String UL_MARK_MSGS_AS_UPLOADED_1 =
            "update " + MSGDELIVERY_STAGE_TABLE_NOSYNC + " set " + UPLOADED_COL +
            " = ? where " + UPLOADED_COL + " = ?";

        /// <summary>
        /// Finds repository rows of unexpired PENDING messages whose originator differs from the
        /// bound value and whose staging row has no ReceiverId. Staging is joined to the repository
        /// by MsgId only, so a message with several addresses can come back once per matching pair.
        /// </summary>
        internal const String UL_POPULATE_MSG_PROPS_1 =
            "select s1.MsgId, s1.Props from " + MSGREPOS_CLIENT_TABLE +
            " s1, " + MSGDELIVERY_CLIENT_TABLE +
            " s2, " + MSGDELIVERY_STAGE_TABLE_NOSYNC + 
            " s3 where s1.MsgId = s2.MsgId and s1." +
            MSGID_COL + " = s3." + MSGID_COL + " and s2." + STAT_COL +
            " = " + PENDING + " and " + ORIG_COL + " <> ? and s3." + RECEIVERID_COL +
            " is null" +
            " and ( s2." + EXPIRES_COL + " is null" +
            " or s2." + EXPIRES_COL + " > current timestamp ) FOR READ ONLY";

        /// <summary>
        /// Inserts one name/value pair for a message. The (MsgId, Name) primary key rejects a
        /// second property of the same name for that message.
        /// </summary>
        internal const String UL_POPULATE_MSG_PROPS_2 =
            "insert into " + MSGPROPS_TABLE_NOSYNC + " (" + MSGID_COL + ", " + PROP_NAME_COL + ", " + PROP_VAL_COL + ") values( ?, ?, ? )";
            

        /// <summary>
        /// Returns a single row holding 1 if the message already has any property row, else 0.
        /// </summary>
        internal const String UL_POPULATE_MSG_PROPS_3 = 
            "select if exists( select * from " + MSGPROPS_TABLE_NOSYNC +
            " where " + MSGID_COL + " =? ) then 1 else 0 endif FOR READ ONLY";


        // create delivery queue stage table.
        // all records in the local delivery queue go into the staging area.

        internal const String UL_POPULATE_DELIV_STAGE_1 =
            "select " + MSGID_COL + ", " + ADDR_COL +
            " from " + MSGDELIVERY_CLIENT_TABLE + " FOR READ ONLY";

        /// <summary>
        /// Copies each (MsgId, Address) read by UL_POPULATE_DELIV_STAGE_1 into staging. SyncStatus
        /// takes its default of 1 (TRANSMITTED) and ReceiverId stays null. A pair already staged
        /// fails on the primary key.
        /// </summary>
        internal const String UL_POPULATE_DELIV_STAGE_2 =
            "insert into " + MSGDELIVERY_STAGE_TABLE_NOSYNC +
            " (" + MSGID_COL + ", " + ADDR_COL + ") values( ?, ? )";

        // delete obsolete and cancelled messages...
        internal const String UL_DELETE_MSGS_1 =
            "select s1." + MSGID_COL + ", s1." + ADDR_COL + ", s1." + ORIG_COL +
            " from " + MSGDELIVERY_CLIENT_TABLE +
            " s1, " + MSGDELIVERY_STAGE_TABLE_NOSYNC +
            " s2 where s1." + MSGID_COL + " = s2." + MSGID_COL + " and s1." + ADDR_COL + " = s2." + ADDR_COL + " and s1." +
            STAT_COL + " >= " + FINAL + " and ( s1." + ORIG_COL + " is null or s1." + ORIG_COL +
            " = ? or ( s2." + UPLOADED_COL + " = " + TRANSMITTED + " and s1." + ORIG_COL + " <> ? )) FOR READ ONLY";
        /// <summary>
        /// UL_DELETE_MSGS_1 selects finished rows (Status &gt;= FINAL) of three kinds: those with
        /// no originator, those whose originator equals the first parameter, and TRANSMITTED rows
        /// whose originator differs from the second. This delete goes by MsgId alone, so every
        /// address row of that message is removed, not just the one returned.
        /// </summary>
        internal const String UL_DELETE_MSGS_2 =
            "delete from " + MSGDELIVERY_CLIENT_TABLE + " where " +
            MSGID_COL + " = ?";
        /// <summary>
        /// The dependent deletes by MsgId (_3 to _5, and _9 for the history) must run before _6.
        /// The staging, property, content and history tables hold foreign keys to the repository
        /// row that _6 removes.
        /// </summary>
        internal const String UL_DELETE_MSGS_3 =
            "delete from " + MSGDELIVERY_STAGE_TABLE_NOSYNC + " where " + MSGID_COL + " = ?";
        internal const String UL_DELETE_MSGS_4 =
            "delete from " + MSGPROPS_TABLE_NOSYNC + " where " + MSGID_COL + " = ?";
        internal const String UL_DELETE_MSGS_5 =
            "delete from " + MSGREPOS_CONTENT_TABLE_NOSYNC + " where " + MSGID_COL + " = ?";
        /// <summary>
        /// Removes the message row itself; this fails while any row still references its MsgId.
        /// </summary>
        internal const String UL_DELETE_MSGS_6 =
            "delete from " + MSGREPOS_CLIENT_TABLE + " where " + MSGID_COL + " = ?";

        // delete expired messages on the client
        internal const String UL_DELETE_MSGS_7 =
          "select s1." + MSGID_COL + ", s1." + ADDR_COL + ", s1." + ORIG_COL +
          " from " + MSGDELIVERY_CLIENT_TABLE +
          " s1, " + MSGDELIVERY_STAGE_TABLE_NOSYNC +
          " s2 where s1." + MSGID_COL + " = s2." + MSGID_COL + " and s1." + ADDR_COL + " = s2." + ADDR_COL + " and s1." +
          EXPIRES_COL +
          " < current timestamp" +
          " and s1." + STAT_COL + " = " + PENDING + " and ( s2." + UPLOADED_COL + " in (" + UNTRANSMITTED + "," + LOCAL + ") ) FOR READ ONLY";

        // this is just forcing the message's status to expired
        internal const String UL_DELETE_MSGS_8 =
            "select s1." + MSGID_COL + ", s1." + ADDR_COL + ", s1." + ORIG_COL +
            " from " + MSGDELIVERY_CLIENT_TABLE +
            " s1, " + MSGDELIVERY_STAGE_TABLE_NOSYNC +
            " s2 where s1." + MSGID_COL + " = s2." + MSGID_COL + " and s1." + ADDR_COL + " = s2." + ADDR_COL + " and s1." +
            EXPIRES_COL +
            " < current timestamp" +
            " and s1." + STAT_COL + " = " + PENDING + " and ( s2." + UPLOADED_COL + " = " + TRANSMITTED + " and s1." + TARGET_COL + " = ? ) FOR READ ONLY";
        /// <summary>
        /// _7 returns expired PENDING rows whose staging status is UNTRANSMITTED or LOCAL. _8
        /// returns expired PENDING rows already TRANSMITTED whose Target equals the bound value. _9
        /// clears a message's status history by MsgId.
        /// </summary>
        internal const String UL_DELETE_MSGS_9 =
            "delete from " + MSGHISTORY_TABLE_NOSYNC + " where " +
            MSGID_COL + " = ?";

        // stat hist stuff.
        internal const String UL_POP_STAT_HIST_1 =
            "select s1." + MSGID_COL + ", s1." + ADDR_COL + ", s1." + STAT_COL + ", s2." + UPLOADED_COL + 
            " from " + MSGDELIVERY_CLIENT_TABLE +
            " s1, " + MSGDELIVERY_STAGE_TABLE_NOSYNC +
            " s2 where s1." + MSGID_COL + " = s2." + MSGID_COL + " and s1." + ADDR_COL + " = s2." + ADDR_COL + " FOR READ ONLY";
        /// <summary>
        /// UL_POP_STAT_HIST_1 supplies MsgId, Address, Status and SyncStatus for every staged
        /// delivery row, and this insert records one of them, taking the current timestamp itself.
        /// The key (MsgId, Address, Status, SyncStatus) rejects recording the same state twice.
        /// </summary>
        internal const String UL_POP_STAT_HIST_2 =
            "insert into " + MSGHISTORY_TABLE_NOSYNC + "(" + MSGID_COL +
            ", " + ADDR_COL + ", " + STAT_COL + ", " + STATTIME_COL + ", " + UPLOADED_COL +
            " ) values( ?, ?, ?, current timestamp, ? )";

        /// <summary>
        /// Records every TRANSMITTING row in one insert...select, writing SyncStatus as TRANSMITTED
        /// rather than the staging value. As a single statement, one duplicate key fails the whole
        /// insert.
        /// </summary>
        internal const String UL_POP_STAT_HIST_3 =
            "insert into " + MSGHISTORY_TABLE_NOSYNC + "(" + MSGID_COL +
            ", " + ADDR_COL + ", " + STAT_COL + ", " + STATTIME_COL + ", " + UPLOADED_COL +
            " ) select s1." + MSGID_COL + ", s1." + ADDR_COL + ", s1." + STAT_COL + ", current timestamp, " + TRANSMITTED + " from " + MSGDELIVERY_CLIENT_TABLE +
            " s1, " + MSGDELIVERY_STAGE_TABLE_NOSYNC +
            " s2 where s1." + MSGID_COL + " = s2." + MSGID_COL + " and s1." + ADDR_COL + " = s2." + ADDR_COL +
            " and s2." + UPLOADED_COL + " = " + TRANSMITTING;

        /// <summary>
        /// Each existence check returns one row holding 1 or 0. _4 checks for any history of the
        /// message, _5 for a finished status (&gt;= FINAL), and _6 for a PENDING status recorded
        /// while UNTRANSMITTED.
        /// </summary>
        internal const String UL_POP_STAT_HIST_4 =
            "select if exists( select * from " + MSGHISTORY_TABLE_NOSYNC + " where " + MSGID_COL + " = ? ) then 1 else 0 endif FOR READ ONLY";
        internal const String UL_POP_STAT_HIST_5 =
            "select if exists( select * from " + MSGHISTORY_TABLE_NOSYNC + " where " + MSGID_COL + " = ? and " + STAT_COL + " >= " + FINAL +
            " ) then 1 else 0 endif FOR READ ONLY";

        internal const String UL_POP_STAT_HIST_6 =
            "select if exists( select * from " + MSGHISTORY_TABLE_NOSYNC + " where " + MSGID_COL + " = ? and " + STAT_COL + " = " + PENDING +
            " and " + UPLOADED_COL + " = " + UNTRANSMITTED + " ) then 1 else 0 endif FOR READ ONLY";


        /// <summary>
        /// Gives the stored byte length of the content blob. A message with null Content, or no row
        /// at all, returns no rows rather than 0.
        /// </summary>
        internal const String UL_CONTENT_BYTE_SIZE =
            "select byte_length(" + CONTENT_COL + ") from " + MSGREPOS_CLIENT_TABLE + " where " +
            MSGID_COL + " = ? and " + CONTENT_COL + " is not null FOR READ ONLY";
        /// <summary>
        /// Same as UL_CONTENT_BYTE_SIZE, but for the Props blob.
        /// </summary>
        internal const String UL_PROP_BYTE_SIZE =
            "select byte_length(" + PROPS_COL + ") from " + MSGREPOS_CLIENT_TABLE + " where " +
            MSGID_COL + " = ? and " + PROPS_COL + " is not null FOR READ ONLY";
        
        // housekeeping props

        internal const String UL_GET_UPGRADE_1 =
            "select 1 from " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC + " FOR READ ONLY";
        /// <summary>
        /// UL_GET_UPGRADE_1 returns one row per local property row, so an empty result means the
        /// local table holds no properties. The upgrade steps run in order: drop Last_Modified,
        /// then add it back.
        /// </summary>
        internal const String UL_UPGRADE_BEFORE_1200_GA_1 =
            "alter table " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC + " drop " + LAST_MOD_COL;
        /// <summary>
        /// Re-adds Last_Modified with the type from LAST_MOD_COL_TYPE, as not null.
        /// </summary>
        internal const String UL_UPGRADE_BEFORE_1200_GA_2 =
            "alter table " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC + " add " + LAST_MOD_COL + " " + LAST_MOD_COL_TYPE + " not null";

        /// <summary>
        /// Reads a value by name alone, across all Client values, so a name present for several
        /// clients returns several rows.
        /// </summary>
        internal const String UL_GET_GLOBAL_PROP =
        "select " + PROP_VAL_COL + " from " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC + " where " +
        PROP_NAME_COL + " = ? FOR READ ONLY";


        // these are the queries and commands to set initial storage/sync properties
        // in a brand new client side store

        internal const String UL_SET_STORE_INIT_1 =
        "select count(*) from " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC + " where " + CLIENT_COL + " = 'c' and " + 
        PROP_NAME_COL + " =? FOR READ ONLY";
        /// <summary>
        /// UL_SET_STORE_INIT_1 counts client 'c' rows with the bound name, giving 0 or 1 because
        /// (Client, Name) is the primary key. This insert binds Name, Modifiers and Value and fixes
        /// Last_Modified at 1; it fails for a name that already exists.
        /// </summary>
        internal const String UL_SET_STORE_INIT_2 =
        "insert into " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC + 
        " (" + CLIENT_COL + "," + PROP_NAME_COL + "," + MODIFIERS_COL + "," + LAST_MOD_COL + "," + PROP_VAL_COL +
        ") values( 'c', ?, ? , 1, ? )";
        /// <summary>
        /// Updates an existing client 'c' property in place. Parameter order differs from _2: value
        /// first, then modifiers, then name.
        /// </summary>
        internal const String UL_SET_STORE_INIT_3 =
        "update " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC + " set " + PROP_VAL_COL + " = ?, " + MODIFIERS_COL + " = ? where " +
        CLIENT_COL + " = 'c' and " + PROP_NAME_COL + " = ?";

        /// <summary>
        /// Ml_user is the primary key, so an identity can be inserted only once. Sync_flag starts
        /// as UNTRANSMITTED and last_modified takes the current time by default.
        /// </summary>
        internal const String UL_SET_AGENT_ID_1 =
        "INSERT INTO " + AGENT_SYNC_STATUS_TABLE_NOSYNC + " (" + AGENT_ID_COL + ", " + SYNC_FLAG_COL +
        ") VALUES( ?, " + UNTRANSMITTED + ")";

        /// <summary>
        /// Adds one to the stored end-progress value in place, without reading it first. If client
        /// 'c' has no such property row, nothing is updated.
        /// </summary>
        internal const String UL_UPDATE_SYNC_PROGRESS =
        "UPDATE " + GLOBAL_PROPS_CLIENT_TABLE_NOSYNC + " set " + PROP_VAL_COL +
        " = " + PROP_VAL_COL + " + 1 where " + CLIENT_COL + " = 'c' and " + PROP_NAME_COL + " = '" + STORED_END_PROG + "'";

        /// <summary>
        /// A single query calling the server-notification function with three positional
        /// parameters.
        /// </summary>
        internal const String UL_POLL_LWN = "select ml_get_server_notification(?, ?, ?)";
    }
}
