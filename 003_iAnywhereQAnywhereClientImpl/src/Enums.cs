/*
 * The client's internal enumerations: error codes (numbered as QAException's constants), the
 * selector language's tokens and nodes, background thread states, the agent's settings and the
 * repositories' change events.
 */
using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal enum ErrorCodes
    {
        INIT = QAException.COMMON_INIT_ERROR,
        TERM = QAException.COMMON_TERMINATE_ERROR,
        CLIENT_PROPS = QAException.COMMON_GET_INIT_FILE_ERROR,
        NO_DEST = QAException.COMMON_NO_DEST_ERROR,
        MSG_READONLY = QAException.COMMON_MSG_NOT_WRITEABLE_ERROR,
        PUT_MSG = QAException.COMMON_MSG_STORE_ERROR,
        GET_MSG = QAException.COMMON_MSG_RETRIEVE_ERROR,
        THREAD = QAException.COMMON_INIT_THREAD_ERROR,
        MSGSTORE_CONN = QAException.COMMON_OPEN_ERROR,
        BAD_PROP = QAException.COMMON_INVALID_PROPERTY,
        LOG = QAException.COMMON_OPEN_LOG_FILE_ERROR,
        EOF = QAException.COMMON_UNEXPECTED_EOM_ERROR,
        QUEUE_DEPTH = QAException.COMMON_GETQUEUEDEPTH_ERROR,
        QD_STOREID = QAException.COMMON_GETQUEUEDEPTH_ERROR_NO_STORE_ID,
        CANCEL_MSG = QAException.COMMON_MSG_CANCEL_ERROR,
        CANCEL_SENT = QAException.COMMON_MSG_CANCEL_ERROR_SENT,
        ACK_MSG = QAException.COMMON_MSG_ACKNOWLEDGE_ERROR,
        NOT_OPEN = QAException.COMMON_NOT_OPEN_ERROR,
        ALREADY_OPEN = QAException.COMMON_ALREADY_OPEN_ERROR,
        SELECTOR_SYN = QAException.COMMON_SELECTOR_SYNTAX_ERROR,
        GET_PROP = QAException.COMMON_GET_PROPERTY_ERROR,
        SET_PROP = QAException.COMMON_SET_PROPERTY_ERROR
    }

    internal enum TokenTypeEnum
    {
        AND, AS, BETWEEN, CAST, COMMA, CROSS, DASH, DATEADD, DATEDIFF, DATEPART, DATETIME_FUNCTION,
        DOT, EOI, EQ, ESCAPE, FALSE_LITERAL, FLT, F_LITERAL, GE, GT, ID, INTEGER, IN_TOKEN, IS, LBRAC,
        LE, LENGTH, LIKE, LT, NE, NOT, NO_LITERAL, NUL, NUMERIC, N_LITERAL, OFF_LITERAL, ON_LITERAL, OR,
        RBRAC, SLASH, STAR, STR, SUBSTRING, TRUE_LITERAL, T_LITERAL, UNK, UNTERMINATED_STR,
        YES_LITERAL, Y_LITERAL
    }

    internal enum NodeType
    {
        AndType, ArithType, BetweenType, BracketedType, CastType, ComparisonType, DatePartType,
        FunctionType, IdentifierType, InType, IsNullType, LikeType, ListType, LiteralType, NegateType,
        NotType, OrType, RefType
    }

    internal enum LiteralKind
    {
        DoubleType, FalseType, LongType, NumericType, StringType, TrueType, TypeType
    }

    internal enum IdentifierKind
    {
        AnyIdentifier, MessageIdentifier, StoreIdentifier
    }

    internal enum ThreadStates
    {
        STATE_STOPPED, STATE_STARTED, STATE_CLOSED
    }

    internal enum StoreTypes
    {
        ULTRALITE
    }

    internal enum StoreVersion
    {
        BEFORE_901, BEFORE_1200_GA, NO_UPGRADE_NEEDED, INVALID_UPGRADE
    }

    internal enum PushTypes
    {
        NONE, CONNECTED, DISCONNECTED, LIGHTWEIGHT
    }

    internal enum ProtocolTypes
    {
        TCPIP, TLS, HTTP, HTTPS
    }

    internal enum PolicyTypes
    {
        AUTOMATIC, ONDEMAND, SCHEDULED
    }

    internal enum BrowseTypes
    {
        BROWSE_ALL, BROWSE_BY_ID, BROWSE_BY_QUEUE, BROWSE_BY_SELECTOR
    }

    internal enum ContentModeType
    {
        READING, WRITING
    }

    internal enum MessageType
    {
        PUSH_NOTIFICATION, NETWORK_STATUS_NOTIFICATION
    }

    internal enum ChangeEventType
    {
        ADD, REMOVE, REMOVE_FILTER, UPDATE, UPDATE_FILTER, UPSERT
    }

    internal enum JoinTypeType
    {
        CROSS, LOJ
    }

    // the kinds of message listener: 1 for MessageListener, 2 for MessageListener2
    internal class MQListenerType
    {
        internal const int AKNOWLEDGEMENT = 1;
    }
}

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal enum SchemaType
    {
        TAB_DEFN_TYPE, GLOBAL_TEMP_TAB_DEFN_TYPE, PUB_DEFN_TYPE
    }

    // the changes that SetSyncFlag is told of, numbered as its callers pass them (TriggerSendReceive
    // 1, a receive or acknowledgement 2, a push notification 4, the end of a sub-transaction that
    // held a sync back 2048), and a delivery's sync status as the SyncStatus column holds it (NONE
    // untransmitted, PULL_PENDING transmitting, ACKNOWLEDGED a message to this store)
    internal enum SynchronizationStatusCodes
    {
        NONE = 0,
        SEND_RECV_TRIGGERED = 1,
        ACK_PENDING = 2,
        PULL_PENDING = 3,
        PUSH_PENDING = 4,
        SYNCHRONIZED = 8,
        ACKNOWLEDGED = 16,
        REPOS_CHG = 2048
    }

    // why the listener asks for a sync
    internal class SynchronizationStates
    {
        internal const int ADHOC_SYNC = (int)SynchronizationStatusCodes.SEND_RECV_TRIGGERED;
        internal const int NETWORK_CHANGED_SYNC = (int)SynchronizationStatusCodes.REPOS_CHG;
    }

    // a delivery's Status column
    internal class StatusCodes
    {
        internal const int CREATED = 1;
        internal const int PURGED = 10;
        internal const int CANCELED = 40;
    }

    // a delivery's Kind column
    internal class Glassbean
    {
        internal const int BINARY_MSG = 1;
        internal const int TEXT_MSG = 2;
        internal const int MULTI_MSG_PART_BITS = SchemaNames.MSG_PART_KIND_BITS;
    }

    // a store property's Modifiers column
    internal class ModifierCodes
    {
        internal const int IS_ADMIN = ULSchema.HIDDEN_PROP_MOD;
    }
}
