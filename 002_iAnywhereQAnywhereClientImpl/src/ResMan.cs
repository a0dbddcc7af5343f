/*
 * Looks up localized message text from resources embedded in the executing assembly, keyed by a
 * ResID member name, the decimal digits of an int, or a raw string. The static constructor tries a
 * resource set for the current UI culture, then the current culture, then "en", and keeps the
 * first one that loads. Every lookup then goes through one lock and a shared cache. When no
 * resource set was loaded, or a key has no text, the lookup returns the key itself instead of
 * null. The formatting overloads fetch text this way and pass it to String.Format with one or two
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Text;
// Exception namespace
using System.Resources;
// Assembly namespace
using System.Reflection;

namespace iAnywhere.QAnywhere.ClientImpl
{
    public class ResMan
    {
        /// <summary>
        /// Holds the resource set chosen by the static constructor, or stays null when none of the
        /// tried locales could be loaded; each lookup checks it and falls back to returning its
        /// key.
        /// </summary>
        private static ResourceManager msgs = null;

        /*
         * Get locales
         */
        static ResMan()
        {
            // Each entry becomes part of a separate base resource name, so a UI culture of fr-FR
            // first tries iAnywhere.QAnywhere.Resources.fr-FR. Later lookups through the chosen
            // manager still resolve against the thread's current UI culture within that base.
            String[] locales = { System.Globalization.CultureInfo.CurrentUICulture.Name, 
                System.Globalization.CultureInfo.CurrentCulture.Name, "en"};
            for (int i = 0; i < locales.Length; i++)
            {
                msgs = new ResourceManager("iAnywhere.QAnywhere.Resources." + locales[i],
                    Assembly.GetExecutingAssembly());
                // The probe counts as a success whenever ResourceManager does not throw
                // MissingManifestResourceException, so a resource set that loads but lacks the
                // probe key still ends the loop. It calls GetString(ResID), which works here
                // because the cache and lock field initializers run before this constructor body.
                // A probe text that is found stays in the cache.
                try
                {
                   // test getting good key IDS_QAAGENT_FLAGS
                    ResMan.GetString(ResID.IDS_QAAGENT_FLAGS);
                    break;
                }
                catch (MissingManifestResourceException)
                {
                    // Clearing msgs makes the next iteration start fresh; if "en" also fails, msgs
                    // stays null and every lookup returns its own key.
                    msgs = null;
                }
                if (msgs != null)
                    break;
            }
        }

        /// <summary>
        /// Formats the text found for the int key with one argument. The fallback key, such as
        /// "144", has no placeholders, so parm is dropped. Text with more placeholders than
        /// arguments makes String.Format throw FormatException.
        /// </summary>
        public static String GetString(int stringID, String parm)
        {
            String fmt = ResMan.GetString(stringID);
            return String.Format(fmt, parm);
        }
        public static String GetString(int stringID, String parm1, String parm2)
        {
            String fmt = ResMan.GetString(stringID);
            return String.Format(fmt, parm1, parm2);
        }

        /// <summary>
        /// Looks the text up by the member name, then formats it. With no resources this yields
        /// just the name, for example "IDS_QANYLIB_OPEN_ERROR", whatever parm is.
        /// </summary>
        public static String GetString(ResID stringID, String parm)
        {
            String fmt = ResMan.GetString(stringID);
            return String.Format(fmt, parm);
        }
        public static String GetString(ResID stringID, String parm1, String parm2)
        {
            String fmt = ResMan.GetString(stringID);
            return String.Format(fmt, parm1, parm2);
        }

        /// <summary>
        /// Shared by all three lookup kinds, with keys stored as boxed ints, boxed ResID values or
        /// strings. Int32 and enum Equals compare type as well as value, so an int and a ResID with
        /// the same number get separate entries. Only texts found in resources are added, so misses
        /// are looked up again on every call.
        /// </summary>
        private static Dictionary<Object, String> cache = new Dictionary<Object,String>();
        /// <summary>
        /// Guards the cache and every ResourceManager call made by the lookups, so concurrent
        /// callers run one at a time.
        /// </summary>
        private static Object syncObj = new Object();

        /// <summary>
        /// Uses the decimal form of the number as the resource name, so 144 becomes key "144". This
        /// differs from the member name that the ResID overload looks up.
        /// </summary>
        public static String GetString(int stringID)
        {
            String ret = null;
            lock (syncObj)
            {
                // A hit returns the cached text without touching the ResourceManager.
                if (cache.ContainsKey(stringID))
                {
                    ret = cache[stringID];
                }
                else
                {
                    String key = stringID.ToString();
                    if (msgs != null)
                    {
                        ret = msgs.GetString(key);
                        if (ret != null)
                        {
                            // Only non-null results are cached. A missing key costs a resource
                            // lookup on each call and returns the key string.
                            cache.Add(stringID, ret);
                        }
                        else
                        {
                            ret = key;
                        }
                    }
                    else
                    {
                        ret = key;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses the string itself as the resource name. If that key comes back as the fallback and
        /// contains braces, String.Format treats them as placeholders.
        /// </summary>
        public static String GetString(String key, String parm)
        {
            String fmt = ResMan.GetString(key);
            return String.Format(fmt, parm);
        }

        /// <summary>
        /// A null key makes Dictionary.TryGetValue throw ArgumentNullException before any resource
        /// lookup.
        /// </summary>
        public static String GetString(String key)
        {
            String ret = null;
            lock (syncObj)
            {
                if (!cache.TryGetValue(key, out ret))
                {
                    // With no resource set, the result is handled like a missing entry, so the key
                    // string comes back and is not cached.
                    ret = (msgs == null) ? null : msgs.GetString(key);
                    if (ret != null)
                    {
                        cache.Add(key, ret);
                    }
                    else
                    {
                        ret = key;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Enum ToString gives the member name, so ResID.IDS_QANYLIB_NULL_MSG looks up
        /// "IDS_QANYLIB_NULL_MSG". A number cast to ResID that matches no member becomes its digits
        /// instead. Renaming a member therefore changes which resource it reads.
        /// </summary>
        public static String GetString(ResID stringID)
        {
            String ret = null;
            lock (syncObj)
            {
                if (cache.ContainsKey(stringID))
                {
                    ret = cache[stringID];
                }
                else
                {
                    String key = stringID.ToString();
                    if (msgs != null)
                    {
                        ret = msgs.GetString(key);
                        if (ret != null)
                        {
                            cache.Add(stringID, ret);
                        }
                        else
                        {
                            ret = key;
                        }
                    }
                    else
                    {
                        ret = key;
                    }
                }
            }
            return ret;
        }

    }
    /// <summary>
    /// Lookups through ResMan use the member names as resource keys; the numeric values matter only
    /// to code that casts between ResID and int. Only the first member has an explicit value, so
    /// the rest count up from 0 in declaration order, and inserting or reordering members shifts
    /// every later value.
    /// </summary>
    public enum ResID
    {
        IDS_QAAGENT_USAGE_TITLE = 0, //0x00,
        IDS_QAAGENT_USAGE               , //0x01,
        IDS_QAAGENT_FLAG_C1             , //0x02,
        IDS_QAAGENT_FLAG_C2             , //0x03,
        IDS_QAAGENT_FLAG_AGENT_ID       , //0x04,
        IDS_QAAGENT_FLAG_X1             , //0x05,
        IDS_QAAGENT_FLAG_X2             , //0x06,
        IDS_QAAGENT_FLAG_MP             , //0x07,
        IDS_QAAGENT_FLAG_MU             , //0x08,
        IDS_QAAGENT_FLAG_MN             , //0x09,
        IDS_QAAGENT_FLAG_LA_PORT        , //0x0A,
        IDS_QAAGENT_FLAG_POLICY1        , //0x0B,
        IDS_QAAGENT_FLAG_POLICY2        , //0x0C, 
        IDS_QAAGENT_FLAG_PUSH1          , //0x0D,
        IDS_QAAGENT_FLAG_PUSH2          , //0x0E,
        IDS_QAAGENT_FLAG_IU             , //0x0F,
        IDS_QAAGENT_FLAG_SV             , //0x10,
        IDS_QAAGENT_FLAG_INIT           , //0x11,
        IDS_QAAGENT_FLAG_VB             , //0x12,
        IDS_QAAGENT_FLAG_VPLUS          , //0x13,
        IDS_QAAGENT_FLAG_VL             , //0x14,
        IDS_QAAGENT_FLAG_VM             , //0x15,
        IDS_QAAGENT_FLAG_VN             , //0x16,
        IDS_QAAGENT_FLAG_VP             , //0x17,
        IDS_QAAGENT_FLAG_VQ             , //0x18,
        IDS_QAAGENT_FLAG_VS             , //0x19,
        IDS_QAAGENT_LT_STARTED          , //0x1A,
        IDS_QAAGENT_FAIL_DBMLSYNC       , //0x1B,
        IDS_QAAGENT_FAIL_LT             , //0x1C,
        IDS_QAAGENT_FAIL_DBLSN          , //0x1D,
        IDS_QAAGENT_FAIL_REG_DBLSN      , //0x1E,
        IDS_QAAGENT_STOPPED             , //0x1F,
        IDS_QAAGENT_REG_DBLSN_ERROR     , //0x20,
        IDS_QAAGENT_LT_ERROR            , //0x21,
        IDS_QAAGENT_LT_FINISHED         , //0x22,
        IDS_QAAGENT_AGENT_ID_ERROR      , //0x23,
        IDS_QAAGENT_AGENT_ID_REQD       , //0x24,
        IDS_QAAGENT_LOAD_ESQL_ERROR     , //0x25,
        IDS_QAAGENT_STARTUP_INIT_ERROR  , //0x26,
        IDS_QAAGENT_MESSAGE_STORE_ERROR , //0x27,
        IDS_QAAGENT_INIT_MESSAGE_STORE_ERROR, //0x28,
        IDS_QAAGENT_INIT_PARAMS_ERROR   , //0x29,
        IDS_QAAGENT_LT_MSG_RCVD         , //0x2A,
        IDS_QAAGENT_LT_UNKNOWN_MSG      , //0x2B,
        IDS_QAAGENT_INTERNAL_FMT_ERROR  , //0x2C,
        IDS_QAAGENT_INTERNAL_ERROR      , //0x2D,
        IDS_QAAGENT_SRC_STMT            , //0x2E,
        IDS_QAAGENT_AGENT_ID            , //0x2F,
        IDS_QAAGENT_INFO_POLICY         , //0x30,
        IDS_QAAGENT_INFO_RULES          , //0x31,
        IDS_QAAGENT_INFO_ML_SERVER      , //0x32,
        IDS_QAAGENT_CMD_LINE            , //0x33,
        IDS_QAAGENT_INSTANCE_ALREADY_RUNNING, //0x34,
        IDS_QAAGENT_SCHEDULE_SQL        , //0x35,
        IDS_QAAGENT_RULE_SQL            , //0x36,
        IDS_QAAGENT_RULE_FILE_ERR       , //0x37,
        IDS_QAAGENT_SHUTDOWN_ERROR_DBLSN        , //0x38,
        IDS_QAAGENT_MESSAGE_STORE_INITIALIZED   , //0x39,
        IDS_QAAGENT_UNEXPECTED_EOI              , //0x3A,
        IDS_QAAGENT_UNEXPECTED_TOKEN            , //0x3B,
        IDS_QAAGENT_UNTERMINATED_STRING         , //0x3C,
        IDS_QAAGENT_SCHEDULE_SQL_ERROR          , //0x3D,
        IDS_QAAGENT_RULE_SQL_ERROR              , //0x3E,
        IDS_QAAGENT_FLAG_O                      , //0x3F,
        IDS_QAAGENT_FLAG_SU                     , //0x40,
        IDS_QAAGENT_REQUIRES_UPGRADE            , //0x41,
        IDS_QAAGENT_UPGRADED                    , //0x42,
        IDS_QAAGENT_FLAG_OS_1                   , //0x43,
        IDS_QAAGENT_FLAG_OS_2                   , //0x44,
        IDS_QAAGENT_FLAG_ON_1                   , //0x45,
        IDS_QAAGENT_FLAG_ON_2                   , //0x46,
        IDS_QAAGENT_FLAG_OT                     , //0x47,
        IDS_QAAGENT_FLAG_QI                     , //0x48,
        IDS_QAAGENT_FLAG_FR                     , //0x49,
        IDS_QAAGENT_FLAG_FD                     , //0x4A
        IDS_QAAGENT_SYNC_THREAD_ERROR           , //0x4B
        
        IDS_QAAGENT_SERVER_UNREACHABLE          , //0x4C
        
        IDS_QAAGENT_FLAG_SUR                    , //0x4D
        IDS_QAAGENT_FLAG_PC                     , //0x4E
        IDS_QAAGENT_SERVER_REACHABLE            , //0x4F

        IDS_QANYLIB_INVALID_PARAMETER           , //0x50,
        IDS_QANYLIB_AGENT_ID                    , //0x51,
        IDS_QANYLIB_INIT_ERROR                  , //0x52,
        IDS_QANYLIB_TERMINATE_ERROR             , //0x53,
        IDS_QANYLIB_GET_INIT_FILE_ERROR         , //0x54,
        IDS_QANYLIB_NO_DEST_ERROR               , //0x55,
        IDS_QANYLIB_NO_IMPLEMENTATION           , //0x56,
        IDS_QANYLIB_MSG_NOT_WRITEABLE_ERROR     , //0x57,
        IDS_QANYLIB_MSG_STORE_ERROR             , //0x58,
        IDS_QANYLIB_MSG_RETRIEVE_ERROR          , //0x59,
        IDS_QANYLIB_INIT_THREAD_ERROR           , //0x5A,
        IDS_QANYLIB_OPEN_ERROR                  , //0x5B,
        IDS_QANYLIB_INVALID_PROPERTY            , //0x5C,
        IDS_QANYLIB_OPEN_LOG_FILE_ERROR         , //0x5D,
        IDS_QANYLIB_UNEXPECTED_EOM_ERROR        , //0x5E,
        IDS_QANYLIB_MSG_STORE_TOO_LARGE         , //0x5F,
        IDS_QANYLIB_MSG_STORE_OPEN_ERROR        , //0x60,
        IDS_QANYLIB_CREPOS_OPEN_ERROR           , //0x61,
        IDS_QANYLIB_PREPOS_OPEN_ERROR           , //0x62,
        IDS_QANYLIB_DREPOS_OPEN_ERROR           , //0x63,
        IDS_QANYLIB_GREPOS_OPEN_ERROR           , //0x64,
        IDS_QANYLIB_SYNC_AGENT_INIT_ERROR       , //0x65,
        IDS_QANYLIB_PUT_MESSAGE                 , //0x66,
        IDS_QANYLIB_PUT_MESSAGE_ERROR_CLOSED    , //0x67,
        IDS_QANYLIB_LOGGING_STARTED             , //0x68,
        IDS_QANYLIB_LOGGING_STOPPED             , //0x69,
        IDS_QANYLIB_RECVD_MESSAGE               , //0x6A,
        IDS_QANYLIB_BG_RECEIVER_STARTED         , //0x6B,
        IDS_QANYLIB_BG_RECEIVER_STOPPED         , //0x6C,
        IDS_QANYLIB_INVALID_OPEN_MODE_ERROR     , //0x6D,
        IDS_QANYLIB_MSG_STORE_NOT_INITIALIZED   , //0x6E,
        IDS_QANYLIB_GETQUEUEDEPTH_ERROR         , //0x6F,
        IDS_QANYLIB_GETQUEUEDEPTH_ERROR_NO_STORE_ID, //0x70,
        IDS_QANYLIB_GETQUEUEDEPTH_ERROR_INVALID_ARG, //0x71,
        IDS_QANYLIB_MSG_CANCEL_ERROR            , //0x72,
        IDS_QANYLIB_MSG_CANCEL_ERROR_SENT       , //0x73,
        IDS_QANYLIB_MSG_ACKNOWLEDGE_ERROR       , //0x74,
        IDS_QANYLIB_NOT_OPEN_ERROR              , //0x75,
        IDS_QANYLIB_ALREADY_OPEN_ERROR          , //0x76,
        IDS_QANYLIB_SELECTOR_SYNTAX_ERROR       , //0x77,
        IDS_QANYLIB_UNREPRESENTABLE_TIMESTAMP   , //0x78,
        IDS_QANYLIB_OPEN_MAXTHREADS_ERROR       , //0x79,
        IDS_QANYLIB_OPEN_MAXTHREADS_WARNING     , //0x7A
        IDS_QANYLIB_PROP_NOT_EXIST              , //0x7B
        IDS_QANYLIB_PROP_CAST_ERROR             , //0x7C
        IDS_QANYLIB_ZLIB_NOT_FOUND_ERROR        , //0x7D
        IDS_QANYLIB_PROP_NAME_TOO_LONG          , //0x7E
        IDS_QANYLIB_ACCESS_STORE_ERROR          , //0x7F
        IDS_QANYLIB_PROP_RETRIEVE_ERROR         , //0x80
        IDS_QANYLIB_PROP_STORE_ERROR            , //0x81
        IDS_QANYLIB_ACK_BROWSE_ERROR            , //0x82
        IDS_QANYLIB_BROWSE_ERROR                , //0x83
        IDS_QANYLIB_MANAGER_OPENED              , //0x84
        IDS_QANYLIB_MSG_NOT_READABLE_ERROR      , //0x85
        IDS_QANYLIB_EOF_REACHED                 , //0x86
        IDS_QANYLIB_READBYTES_NOT_USED_ERROR    , //0x87
        IDS_QANYLIB_BG_RECEIVER_ERROR           , //0x88
        IDS_QANYLIB_MSG_ACKED                   , //0x89
        IDS_QANYLIB_MGR_RECOVER                 , //0x8A
        IDS_QANYLIB_MSG_CANCELLED               , //0x8B
        IDS_QANYLIB_MGR_CLOSED                  , //0x8C
        IDS_QANYLIB_MGR_COMMIT                  , //0x8D
        IDS_QANYLIB_MGR_ROLLBACK                , //0x8E
        IDS_QANYLIB_REOPEN_ERROR                , //0x8F
        /// <summary>
        /// The static constructor probes this key to choose a resource set. Renaming it changes the
        /// probed key but not the outcome, since only an exception rejects a locale.
        /// </summary>
        IDS_QAAGENT_FLAGS                       , // 0x90 (144)
        IDS_QAAGENT_FLAG_Q                      , // 0x91 (145)
        IDS_QAAGENT_SYNC_BEGIN                  , // 0x92 (146)
        IDS_QAAGENT_SYNC_COMPLETE               , // 0x93 (147)
        IDS_DBT_QAAGENT_STR                     , // 0x94 (148)
        IDS_DBT_VERSION_WORD                    , // 0x95 (149)
        IDS_COPYRIGHT_1                         , // 0x96 (150)
        IDS_COPYRIGHT_2                         , // 0x97 (151)
        IDS_COPYRIGHT_3                         , // 0x98 (152)
        IDS_COPYRIGHT_4                         , // 0x99 (153)
        IDS_COPYRIGHT_5                         , // 0x9A (154)
        IDS_COPYRIGHT_6                         , // 0x9B (155)
        IDS_COPYRIGHT_7                         , // 0x9C (156)
        IDS_COPYRIGHT_8                         , // 0x9D (157)
        IDS_COPYRIGHT_9                         , // 0x9E (158)
        IDS_COPYRIGHT_10                        , // 0x9F (159)
        IDS_COPYRIGHT_11                        , // 0xA0 (160)
        IDS_COPYRIGHT_12                        , // 0xA1 (161)
        IDS_QANYLIB_NULL_MSG                    , // 0xA2 (162)
        IDS_QANYLIB_INVALID_PROP_NAME           , // 0xA3 (163)
        /// <summary>
        /// Members from here on carry no value comments; each still takes the previous value plus
        /// one, and its name is still the resource key that is looked up.
        /// </summary>
        CANT_SYNC,
        ERR_CONNECTING_TO_MSG_STORE,
        ERR_GLOBAL_PROPS_CONNECTION_FAILED,
        ERR_MESSAGE_PROPS_CONNECTION_FAILED,
        ERR_MSG_END_OF_MESSAGE,
        ERR_MSG_NOT_IN_MEMORY,
        ERR_MSG_STORE_CONNECTION_FAILED,
        ERR_SYNCSTAT_CONNECTION_FAILED,
        NO_CONNECTIVITY,
        PAR1,
        PAR2,
        PAR3,
        PARSE_EXCEPTION_BADTOKEN,
        QAWIN_INI_PARSE_EXCEPTION,
        QAWIN_INI_READ_FAILURE,
        RECEIVED_MALFORMED_MSG,
        RECEIVED_MSG,
        SA_COPYRIGHT_BAR,
        SA_VERSION_BANNER,
        SA_COPYRIGHT,
        SA_COPYRIGHT_2,
        SA_COPYRIGHT_3,
        SA_COPYRIGHT_4,
        SA_COPYRIGHT_5,
        SA_COPYRIGHT_6,
        SA_COPYRIGHT_7,
        SA_COPYRIGHT_8,
        SA_COPYRIGHT_9,
        SA_COPYRIGHT_10,
        SA_COPYRIGHT_11,
        SA_COPYRIGHT_12,
        SHRD_E1001,
        SHRD_E1002,
        SHRD_E1003,
        SHRD_E1004,
        SHRD_E1005,
        SHRD_E1006,
        SHRD_E4004,
        SHRD_E5002,
        SHRD_E5003,
        SHRD_E5010,
        SHRD_E5011,
        SHRD_E7000,
        SHRD_E7001,
        SHRD_E7002,
        SHRD_E7003,
        SHRD_E7004,
        SHRD_E7005,
        SHRD_E7006,
        SHRD_E7007,
        SHRD_E7009,
        SHRD_E7010,
        SHRD_E7011,
        SHRD_E7012,
        SHRD_E7014,
        SHRD_E7015,
        SHRD_E8001,
        SHRD_E8007,
        SHRD_E8008,
        SHRD_E8009,
        SHRD_E8010,
        SHRD_E8011,
        SHRD_I0003,
        SHRD_I0004,
        SHRD_I0007,
        SHRD_I0009,
        SHRD_I0011,
        SHRD_I0012,
        SHRD_I0020,
        SHRD_I0026,
        SHRD_I0027,
        SHRD_T0001,
        STR_CANNOT_WRITE_TO_MSG,
        STR_ExpressionUnparser_ParseFailed_with_token_,
        STR_INVALID_GET_PROP,
        STR_INVALID_PROPNAME,
        STR_INVALID_SET_PROP,
        STR_NOT_IN_READING_MODE,
        STR_PROP_WRONG_TYPE,
        STR_READ_CONTENT_ERROR,
        STR_UNCOMPRESS_ERR,
        STR_WRITE_CONTENT_ERROR,
        THREAD_ERROR
    }

}
