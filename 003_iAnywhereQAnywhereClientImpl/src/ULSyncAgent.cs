/*
 * Keeps a local UltraLite message store for a QAnywhere client and synchronizes it with a MobiLink
 * server. The store is created or upgraded before use. Initialize records the agent parameters and
 * sets up the sync stream. Synchronize marks messages for upload within a size limit, stages
 * global property changes, runs the sync, and rebuilds the local bookkeeping tables from the
 * result. ExecuteDeleteEngine expires and removes messages, and SendSystemMessage queues
 * notification messages. All public work runs under one lock, and each unit of work commits its
 * own repository transaction or rolls it back.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Data;
using iAnywhere.Data.UltraLite;
using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Implements SyncAgent over a repository factory built from the supplied repository manager.
    /// Nearly all state lives in the database tables under ml_qa_user_group. The `_nosync` tables
    /// hold local bookkeeping, and the others belong to the ml_qa_repository_pub publication.
    /// </summary>
    internal class ULSyncAgent : SyncAgent
    {
        /// <summary>
        /// Owned by this agent: it is opened in the constructor and closed and set to null in
        /// Close. Methods that need it check for null and do nothing, or return false or null, once
        /// it is gone.
        /// </summary>
        private RepositoryFactory reposFactory;
        /// <summary>
        /// Set by Initialize through InitSyncParams and read for StoreId and IncUpload by the sync,
        /// delete and notification paths, so those paths need Initialize to have run first.
        /// </summary>
        private AgentParams agentParams;
        /// <summary>
        /// Serializes Synchronize, ExecuteDeleteEngine, PollLightWeightNotifier, SendSystemMessage,
        /// Initialize and Close, so no two of them run their transactions on the store at the same
        /// time.
        /// </summary>
        private object syncLock = new object();
        /// <summary>
        /// True between a successful Initialize and Close. Synchronize, ExecuteDeleteEngine and
        /// CanSynchronize do nothing until it is set.
        /// </summary>
        private bool open = false;

        /// <summary>
        /// Opens the repository factory at once, but the agent stays closed until Initialize
        /// supplies the agent parameters and sync settings.
        /// </summary>
        public ULSyncAgent(RepositoryManagerBase reposMgr)
        {
            reposFactory = new RepositoryFactoryDB(reposMgr);
            reposFactory.Open();
        }
        /// <summary>
        /// Returns false when the agent is not open or the factory has been released. Otherwise it
        /// returns DoSync's result, which is true only when the upload size limit was passed while
        /// marking messages.
        /// </summary>
        public bool Synchronize()
        {
            lock (syncLock)
            {
                if (!open)
                    return false;
                return DoSync();
            }
        }

        /// <summary>
        /// Runs the expiry and deletion pass under the lock. It is a no-op while the agent is
        /// closed.
        /// </summary>
        public void ExecuteDeleteEngine()
        {
            lock (syncLock)
            {
                if (!open)
                    return;
                DeleteMessages();
            }
        }

        /// <summary>
        /// Asks the server notification function for pending notifications at the given MobiLink
        /// address and returns its text, or null when there is none or the factory has been
        /// released. agentParams must already be set by Initialize, because StoreId is read from
        /// it.
        /// </summary>
        public String PollLightWeightNotifier(String mlAddress)
        {
           Object ret = null;

           lock (syncLock)
           {
               if (reposFactory == null)
               {
                   return null;
               }

               BeanRepositoryTransaction trans = null;
               try {
                    try {
                        trans = reposFactory.StartTransaction();
                        ULConnection conn = (ULConnection)trans.GetConnection();
                        // A string array passed to the params Object[] of ExecuteScalar becomes
                        // the argument array itself, so these three values bind to the three '?'
                        // markers in order.
                        String[] parms = {"QAnyLWNotifier_client", mlAddress, agentParams.StoreId};
                        ret = ExecuteScalar(conn, @"select ml_get_server_notification(?, ?, ?)", parms);                        
                        trans.Commit();
                        trans = null;
                    }
                    catch (ULException ex)
                    {
                        throw new BeanRepositoryException(ex.Message, ex.NativeError);
                    }
               } finally {
                    // trans is set to null only after Commit, so reaching here with a live
                    // transaction means the work failed. Rollback errors are swallowed so that the
                    // original exception, if any, is what propagates.
                    if (trans != null)
                    {
                        try { trans.Rollback(); }
                        catch (BeanRepositoryException) {}
                        catch (ArgumentException) {}
                    }
               }

               // ExecuteScalar already turns DBNull into null, so a missing notification comes
               // back as null rather than an empty string.
               return ret == null ? null : (String) ret;
           }
        }

        /// <summary>
        /// Queues a message to the "system" address for the two notification types only, and
        /// silently ignores any other type. For network status the content is a '!'-separated list
        /// whose fields are copied into message properties and store properties. The store property
        /// writes share the transaction with PutMessageWithTrans, so they commit or roll back
        /// together.
        /// </summary>
        public void SendSystemMessage(RepositoryManagerBase mgr, String content, MessageType msgType)
        {
            // Checked before taking the lock, so unsupported types return at once without starting
            // a transaction.
            if (msgType != MessageType.PUSH_NOTIFICATION &&
                msgType != MessageType.NETWORK_STATUS_NOTIFICATION)
            {
                return;
            }
            lock (syncLock)
            {
                BeanRepositoryTransaction trans = null;
                try
                {
                    try
                    {
                        trans = reposFactory.StartTransaction();
                        SimpleTextMessage sysMsg = new SimpleTextMessage(agentParams.StoreId, mgr);
                        sysMsg.SetIntProperty("ias_MessageType", (int)msgType);

                        // A push notification carries only ias_MessageType. Every other accepted
                        // type here is a network status notification and needs a non-null content
                        // string to parse.
                        if (msgType != MessageType.PUSH_NOTIFICATION)
                        {
                            // Field order in content maps one-to-one onto this array. Index 4,
                            // ias_Network.IP, is the field that decides ias_NetworkStatus.
                            String[] propNames = {"ias_Adapters",
                                            "ias_RASNames",
                                            "ias_Network.Adapter",
                                            "ias_Network.RAS",
                                            "ias_Network.IP",
                                            "ias_Network.MAC"};
                            StringBuilder sbuf = new StringBuilder(content.Length);
                            bool netStat = false;
                            for (int i = 0, propNum = 0; propNum < propNames.Length; )
                            {
                                while (i < content.Length && content[i] != '!')
                                {
                                    sbuf.Append(content[i]);
                                    i++;
                                }
                                // Steps over the '!' that ended the field, or past the end of
                                // content, which is harmless because the inner loop tests the
                                // bound first.
                                i++;
                                if (propNum == 4 && !(sbuf.ToString().Equals("0.0.0.0")))
                                {
                                    netStat = true;
                                }
                                sysMsg.SetStringProperty(propNames[propNum], sbuf.ToString());
                                // Also persists each value as a store property in the same
                                // transaction, so store state and the queued message stay
                                // consistent.
                                mgr.InternalSetStringStorePropertyWithTrans(propNames[propNum], sbuf.ToString(), 0, trans);
                                sbuf.Remove(0, sbuf.Length);
                                propNum++;
                            }
                            sysMsg.SetBooleanProperty("ias_NetworkStatus", netStat);
                        }

                        // The message is put within the open transaction and becomes visible only
                        // when Commit below succeeds.
                        mgr.PutMessageWithTrans("system", sysMsg, 60000, trans);
                        trans.Commit();
                        trans = null;
                    }
                    catch (ULException ex)
                    {
                        throw new BeanRepositoryException(ex.Message, ex.NativeError);
                    }
                }
                finally
                {
                    if (trans != null)
                    {
                        try { trans.Rollback(); }
                        catch (BeanRepositoryException) { }
                        catch (ArgumentException) { }
                    }
                }
            }
        }

        /// <summary>
        /// Brings a store to the current layout inside a single transaction on the given
        /// connection, choosing the work from GetUpgradeStoreFrom. A fresh store gets the user, the
        /// schemas, the default global properties and the agent id. An older store gets the
        /// Last_Modified migration. Any UltraLite error is rethrown as BeanRepositoryException, and
        /// an invalid upgrade throws ArgumentException without committing.
        /// </summary>
        public static void InitializeStore(ULConnection conn, String agentId)
        {
            using (ULTransaction trans = conn.BeginTransaction())
            {
                try
                {
                    // The detected version decides the path. A store with no global properties
                    // table, or one never marked initialized, is treated as BEFORE_901 and fully
                    // created.
                    switch (GetUpgradeStoreFrom(conn))
                    {
                        case StoreVersion.BEFORE_901:
                            CreateUser(conn);
                            CreateSchema(conn, ULSchema.qanywhereSchema, "ml_qa_user_group");
                            CreateSchema(conn, ULSchema.qanywhereContextFreeSchema, "ml_qa_user_group");
                            CreateSchema(conn, ULSchema.qanywhereDboContextFreeSchema, "dbo");

                            // Each row is name, value, modifiers. These set the version to 90,
                            // which GetUpgradeStoreFrom later reads as needing no upgrade, mark
                            // the store initialized, and start ias_Stored_End_Progress at 0.
                            String[,] keys = {{"ias_StoreVersion", Convert.ToString(90), Convert.ToString((short)0)},
                                              {"ias_StoreInitialized", "true", Convert.ToString((short)0)},
                                              {"ias_Stored_End_Progress", Convert.ToString(0),Convert.ToString((short)3)}};

                            SetDefaultGlobalProperties(conn, keys);
                            SetAgentID(conn, agentId);
                            break;
                        case StoreVersion.BEFORE_1200_GA:
                            UpgradeFromBefore1200GA(conn);
                            break;
                        case StoreVersion.NO_UPGRADE_NEEDED:
                            // Database store does not need to be upgraded
                            break;
                        // Reaching here throws before Commit, so none of the work above is
                        // committed.
                        case StoreVersion.INVALID_UPGRADE:
                        default:
                            throw new ArgumentException();
                    }

                    trans.Commit();
                }
                catch (ULException ex)
                {
                    throw new BeanRepositoryException(ex.Message, ex.NativeError);
                }
            }
        }

        /// <summary>
        /// The answer depends only on whether Initialize has run and Close has not.
        /// </summary>
        public bool CanSynchronize(long reposSize, long msgSize)
        {
            if (!open)
                return false;
            return true;
        }

        /// <summary>
        /// Does nothing on a second call while open. open is set before InitSyncParams runs, so a
        /// later call also returns early even if InitSyncParams threw.
        /// </summary>
        public void Initialize(AgentParams agentParams)
        {
            lock (syncLock)
            {
                if (open)
                    return;

                // Set under the lock before the sync parameters are written, so Synchronize cannot
                // run between the two steps.
                open = true;
                InitSyncParams(agentParams);
            }
        }

        /// <summary>
        /// Marks the agent closed and releases the repository factory once. A second Close finds
        /// open false and the factory null and returns. After Close, DoSync and DeleteMessages see
        /// a null factory and do nothing.
        /// </summary>
        public void Close()
        {
            lock (syncLock)
            {
                // Also covers a never-initialized agent: open is false but the factory exists, so
                // the factory is still closed.
                if (!open && reposFactory == null)
                    return;
                open = false;
                if (reposFactory != null)
                {
                    reposFactory.Close();
                    reposFactory = null;
                }
            }
        }

        /*
         * private methods
         */

        private static void CreateUser(ULConnection conn)
        {
            // Grants connect to user ml_qa_user with the password qanywhere. It runs only on the
            // fresh-store path.
            conn.GrantConnectTo("ml_qa_user", "qanywhere");
        }

        /// <summary>
        /// Creates each table, global temporary table or publication in the definition list unless
        /// it already exists, and skips any other definition type. Existence is tested by scanning
        /// publication names, or by probing a table with a select. A probe that succeeds skips the
        /// table. A probe that fails with native error -280 or -141 leads to creation, and any
        /// other probe error skips the definition without creating it.
        /// </summary>
        private static void CreateSchema(ULConnection conn, SchemaDefinition[] schema, String owner)
        {
            foreach (SchemaDefinition def in schema)
            {
                String sql = "";
                switch (def.type)
                {
                    case SchemaType.TAB_DEFN_TYPE:
                        sql = "create table";
                        break;
                    case SchemaType.GLOBAL_TEMP_TAB_DEFN_TYPE:
                        sql = "create global temporary table";
                        break;
                    case SchemaType.PUB_DEFN_TYPE:
                        sql = "create publication";
                        break;
                    default:
                        // Definitions of any other type produce no SQL and are skipped.
                        continue;
                }
                try
                {
                    if (def.type == SchemaType.PUB_DEFN_TYPE)
                    {
                        bool pubExist = false;
                        // Publication indexes in the UltraLite schema start at 1, so the loop runs
                        // from 1 to PublicationCount inclusive.
                        for (int pubs = 1; pubs <= conn.Schema.PublicationCount; ++pubs)
                        {
                            if (def.name.Equals(conn.Schema.GetPublicationName(pubs)))
                            {
                                pubExist = true;
                                break;
                            }
                        }
                        if (pubExist)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // If this select succeeds the table exists and the definition is skipped.
                        // Only a thrown ULException can lead on to the create statement.
                        String qryTab = @"select 1 from " + def.name;
                        Object res = ExecuteScalar(conn, qryTab);
                        continue;
                    }
                }
                catch (ULException ex)
                {
                    // Only these two native errors let the definition fall through to creation.
                    // Every other error skips it, so a failing probe never aborts the whole schema
                    // pass.
                    if ((int)ex.NativeError != -280 && (int)ex.NativeError != -141)
                    {
                        continue;
                    }
                }
                // The final statement is the keyword prefix, the definition name and the body, for
                // example "create table <name> <body>".
                sql = sql + " " + def.name + " " + def.body;
                ExecuteNonQuery(conn, sql);
            }
        }

        /// <summary>
        /// Migrates a store marked initialized with a version below 90. It recreates the
        /// Last_Modified column of the local global properties table as unsigned bigint not null,
        /// then resets the sync progress to 0 and sets the version to 90, so the next check reports
        /// no upgrade needed.
        /// </summary>
        private static void UpgradeFromBefore1200GA(ULConnection conn)
        {
            // Dropping and re-adding the column discards any previous Last_Modified values. The
            // new column receives its values from the database when it is added.
            ExecuteNonQuery(conn, @"alter table ml_qa_user_group.ml_qa_global_props_client_nosync drop Last_Modified");
            ExecuteNonQuery(conn, @"alter table ml_qa_user_group.ml_qa_global_props_client_nosync add Last_Modified unsigned bigint not null");
            // The same name, value, modifiers layout as in InitializeStore. Progress restarts at
            // 0, so StageGlobalProps again treats every property with Last_Modified above 0 as
            // changed.
            String[,] keys = { {"ias_Stored_End_Progress", Convert.ToString(0), Convert.ToString((short)3)},
                               {"ias_StoreVersion", Convert.ToString(90), Convert.ToString((short)0)}};
            SetDefaultGlobalProperties(conn, keys);
        }

        /// <summary>
        /// Binds the store to agentId. If ias_StoreID already holds the same id it returns; if it
        /// holds another id it throws ArgumentException. Otherwise it checks or sets the
        /// ml_remote_id database option and records the id and a sync status row. A store cannot be
        /// reused under a different agent id.
        /// </summary>
        private static void SetAgentID(ULConnection conn, String agentId)
        {
            try
            {
                // A missing row gives null through ExecuteScalar. A not-found error is also
                // tolerated below, and both cases continue to the insert path.
                Object id = ExecuteScalar(conn, @"select Value from ml_qa_user_group.ml_qa_global_props_client_nosync where Name = ? FOR READ ONLY", "ias_StoreID");
                if (id != null && ((String)id).Equals(agentId))
                    return;
                else if (id != null)
                {
                    throw new ArgumentException();
                }
            }
            catch (ULException ex)
            {
                // Only not-found is treated as "no id yet". Any other UltraLite error propagates.
                if (ex.NativeError != ULSQLCode.SQLE_NOTFOUND)
                    throw ex;
            }
            ULDatabaseSchema schema = conn.Schema;
            // The remote id must either be unset, in which case it takes agentId, or already equal
            // agentId. A mismatch throws.
            String remId = schema.GetDatabaseProperty("ml_remote_id");
            if (remId == null)
            {
                schema.SetDatabaseOption("ml_remote_id", agentId);
            }
            else if (!remId.Equals(agentId))
            {
                throw new ArgumentException();
            }
            // Parameter order matches the column list: Name, Modifiers, Value. Last_Modified is
            // fixed at 1.
            ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_global_props_client_nosync (Client,Name,Modifiers,Last_Modified,Value) values( 'c', ?, ? , 1, ? )",
                                "ias_StoreID", 0, agentId);

            // Starts the agent's row with Sync_flag 0.
            ExecuteNonQuery(conn, @"INSERT INTO ml_qa_user_group.ml_qaagent_sync_status_nosync (Ml_user, Sync_flag) VALUES( ?, 0)", agentId);
        }

        /// <summary>
        /// Upserts rows of the client-side global properties table for Client 'c'. Each row of
        /// props is name, value, modifiers. New rows get Last_Modified 1, while updates keep the
        /// existing Last_Modified.
        /// </summary>
        private static void SetDefaultGlobalProperties(ULConnection conn, String[,] props)
        {
            // Length on a two-dimensional array counts every cell, so dividing by the three
            // columns gives the row count. For example, a 3-by-3 array gives 9 / 3 = 3 iterations.
            for (int i = 0; i < (props.Length / 3); i++)
            {
                Object ret = ExecuteScalar (conn, @"select count(*) from ml_qa_user_group.ml_qa_global_props_client_nosync where Client = 'c' and Name =? FOR READ ONLY",
                                                props[i, 0]);
                // A null or "0" count means no row exists for this name, so insert. The insert
                // binds name, modifiers, value to match its column list, while the update binds
                // value, modifiers, name.
                if (ret == null || ret.ToString() == "0")
                {
                    ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_global_props_client_nosync (Client,Name,Modifiers,Last_Modified,Value) values( 'c', ?, ? , 1, ? )",
                                    props[i, 0], props[i, 2], props[i, 1]);
                }
                else
                {
                    ExecuteNonQuery(conn, @"update ml_qa_user_group.ml_qa_global_props_client_nosync set Value = ?, Modifiers = ? where Client = 'c' and Name = ?",
                    props[i, 1], props[i, 2], props[i, 0]);
                }
            }
        }

        /// <summary>
        /// Classifies an existing store. No global properties table means BEFORE_901.
        /// ias_StoreInitialized equal to "true" in any case, with ias_StoreVersion of 90 or more,
        /// means NO_UPGRADE_NEEDED, and below 90 means BEFORE_1200_GA. Anything else, including an
        /// uninitialized store, a missing row or an unparsable version, falls back to BEFORE_901.
        /// </summary>
        private static StoreVersion GetUpgradeStoreFrom(ULConnection conn)
        {
            /*
             * Database does not contain global properties table, so need to upgrade from StoreVersion.BEFORE_901
             */
            try
            {
                // Used only as an existence probe. Any UltraLite error here, whatever its code,
                // counts as the table being absent.
                ExecuteScalar(conn, @"select 1 from ml_qa_user_group.ml_qa_global_props_client_nosync FOR READ ONLY");
            }
            catch (ULException)
            {
                return StoreVersion.BEFORE_901;
            }

            try
            {
                // The comparison lowercases the value, so "TRUE" and "True" both count as
                // initialized.
                Object ret = ExecuteScalar(conn, @"select Value from ml_qa_user_group.ml_qa_global_props_client_nosync where Name = ? FOR READ ONLY", "ias_StoreInitialized");
                if (ret != null && "true".Equals(ret.ToString().ToLower()))
                {
                    ret = ExecuteScalar(conn, @"select Value from ml_qa_user_group.ml_qa_global_props_client_nosync where Name = ? FOR READ ONLY", "ias_StoreVersion");
                    // For example, "85" gives BEFORE_1200_GA and "90" gives NO_UPGRADE_NEEDED. A
                    // non-numeric string throws FormatException, which is caught below and leads
                    // to BEFORE_901.
                    if (Int32.Parse((String)ret) >= 90)
                    {
                        return StoreVersion.NO_UPGRADE_NEEDED;
                    }
                    else
                    {
                        return StoreVersion.BEFORE_1200_GA;
                    }
                }

            }
            catch (ULException ex)
            {
                if (ex.NativeError != ULSQLCode.SQLE_NOTFOUND)
                    throw ex;
            }
            catch (FormatException) { }

            // Reached when the store is not marked initialized, a row is missing, or the version
            // is not a number.
            return StoreVersion.BEFORE_901;
        }

        /// <summary>
        /// Stores the agent parameters and writes the UltraLite sync parameters used by
        /// conn.Synchronize in DoSync: the stream type, stream parameters, script version,
        /// credentials and publication. With no factory or null parameters it stops after saving
        /// the parameters.
        /// </summary>
        private void InitSyncParams(AgentParams agentParams)
        {
            // Assigned before the null checks, so agentParams reflects the latest Initialize call
            // even when the sync setup is skipped.
            this.agentParams = agentParams;

            if (reposFactory == null || agentParams == null)
                return;

            ProtocolTypes type = agentParams.Type;
            String connString = agentParams.MLConnString;
            String userName = agentParams.UserName;
            String password = agentParams.Password;

            // Without a MobiLink connection string the stream parameters default to
            // host=localhost;port=2439.
            if (connString == null)
            {
                connString = "host=localhost;port=2439";
            }
            // Without a user name the store id is used as the MobiLink user.
            if (userName == null)
            {
                userName = agentParams.StoreId;
            }

            BeanRepositoryTransaction trans = null;
            try
            {
                trans = reposFactory.StartTransaction();
                ULConnection conn = (ULConnection)trans.GetConnection();
                ULSyncParms syncParms = conn.SyncParms;
                // HTTP, HTTPS and TLS map to their UltraLite stream types, and any other protocol
                // value, including unknown ones, uses TCP/IP.
                switch (type)
                {
                    case ProtocolTypes.HTTP:
                        syncParms.Stream = ULStreamType.HTTP;
                        break;
                    case ProtocolTypes.HTTPS:
                        syncParms.Stream = ULStreamType.HTTPS;
                        break;
                    case ProtocolTypes.TLS:
                        syncParms.Stream = ULStreamType.TLS;
                        break;
                    default:
                        syncParms.Stream = ULStreamType.TCPIP;
                        break;
                }
                // The script version and the publication name must match what the server and the
                // store schema define, because only the ml_qa_repository_pub publication is
                // synchronized.
                syncParms.StreamParms = connString;
                syncParms.Version = "ml_qa_3";
                syncParms.UserName = userName;
                syncParms.Password = password;
                syncParms.Publications = "ml_qa_repository_pub";
                // set defaults
                syncParms.UploadOnly = false;
                syncParms.DownloadOnly = false;
                syncParms.SendColumnNames = false;
                syncParms.SendDownloadAck = true;
                syncParms.PingOnly = false;
                syncParms.AdditionalParms = "";

                // The settings are held on the connection's SyncParms object. Committing ends the
                // repository transaction so the connection is free for later work.
                trans.Commit();
                trans = null;
            }
            catch (ULException ex)
            {
                throw new BeanRepositoryException(ex.Message, ex.NativeError);
            }
            finally
            {
                if (trans != null)
                {
                    try{
                        trans.Rollback();
                    } 
                    catch (BeanRepositoryException) { } catch (ArgumentException) { }
                }
            }
        }

        /* 
         * The phasing out of a QAnywhere msg begins when that msg expires, and it ends when the msg no 
         * longer resides at the phone, meaning that the msg has been deleted. The msg can be deleted
         * immediately after its phasing out stage begins (which occurs when a msg expires) or at a later
         * point such as when it has been successfully uploaded to the consolidated database, or 
         * downloaded to the phone (since the synchronization completed successfully).
         * 
         * A msg goes through the following steps in its phasing out stage:
         * 
         *  1. Change the target to the originator and the status to expired
         */
        private void DeleteMessages()
        {
            // Applies message expiry and deletes finished messages in one transaction, in three
            // passes. Expired ready messages are sent back to their originator with status 30.
            // Those already uploaded and targeted here are also reset to SyncStatus 0 so the
            // change uploads again. Finally, messages with status 20 or more that are local,
            // originated here, or already uploaded for another originator are deleted. Any
            // UltraLite error rolls back all three passes.
            if (reposFactory == null)
                return;
                        
            BeanRepositoryTransaction trans = null;
            /*
             * MSGS THAT EXPIRE, NOT YET SYNCHRONIZED.
             * THEREFORE, CHANGE THE STATUS TO EXPIRED
             */
            try
            {
                trans = reposFactory.StartTransaction();
                ULConnection conn = (ULConnection)trans.GetConnection();

                ULCommand cmd = conn.CreateCommand();
                                
                // First pass: status 1 messages whose Expires is past and whose staging SyncStatus
                // is 0 or 2. Their Target becomes the Originator and their Status becomes 30.
                cmd.CommandText = "select s1.MsgId, s1.Address, s1.Originator " +
                                    "from ml_qa_user_group.ml_qa_delivery_client s1, ml_qa_user_group.ml_qa_delivery_staging_client_nosync s2 " +
                                        "where s1.MsgId = s2.MsgId and s1.Address = s2.Address " +
                                        "and s1.Expires < current timestamp and s1.Status = 1 " +
                                        "and ( s2.SyncStatus in (0,2) ) FOR READ ONLY";
                
                using (cmd)
                {
                    using (ULDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.MoveNext())
                        {
                            String msgId = reader.GetString(0);
                            String addr = reader.GetString(1);
                            String originator = reader.GetString(2);
                            // Only the delivery row changes. The staging SyncStatus is left at 0
                            // or 2, so the message is picked up by the next upload marking.
                            ExecuteNonQuery(conn, @"update ml_qa_user_group.ml_qa_delivery_client set Target = ?, Status = ? where MsgId = ? and Address = ?",
                                            originator, 30, msgId, addr);
                        }
                    }
                }
                
                // A fresh command is needed for each pass because the previous one was disposed by
                // its using block.
                cmd = conn.CreateCommand();
                
                /*
                 * MSGS THAT EXPIRE, BUT ALREADY SYNCHRONIZED.
                 * CHANGE THE TARGET TO THE ORIGINATOR, THE STATUS TO EXPIRED AND SET THE SYNC STATUS TO NOT YET UPLOADED
                */             
                cmd.CommandText = "select s1.MsgId, s1.Address, s1.Originator " +
                                    "from ml_qa_user_group.ml_qa_delivery_client s1, ml_qa_user_group.ml_qa_delivery_staging_client_nosync s2 " +
                                        "where s1.MsgId = s2.MsgId and s1.Address = s2.Address " +
                                        "and s1.Expires < current timestamp and s1.Status = 1 " +
                                        "and ( s2.SyncStatus = 1 and s1.Target = ? ) FOR READ ONLY";
                // Second pass: expired ready messages already uploaded (SyncStatus 1) and targeted
                // at this store. Besides returning them to the originator, their SyncStatus drops
                // back to 0 so the expiry is uploaded.
                cmd.Parameters.Add("", agentParams.StoreId);                 

                using (cmd)
                {
                    using (ULDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.MoveNext())
                        {
                            String msgId = reader.GetString(0);
                            String addr = reader.GetString(1);
                            String originator = reader.GetString(2);
                            ExecuteNonQuery(conn, @"update ml_qa_user_group.ml_qa_delivery_client set Target = ?, Status = ? where MsgId = ? and Address = ?",
                                            originator, 30, msgId, addr);
                            ExecuteNonQuery(conn, @"update ml_qa_user_group.ml_qa_delivery_staging_client_nosync set SyncStatus = ? where MsgId = ? and Address = ?",
                                            0, msgId, addr);
                        }
                    }
                }
                
                // Third pass selects messages with a final status, 20 or more, whose originator is
                // null or this store, or that were uploaded and originated elsewhere.
                cmd = conn.CreateCommand();

                /*
                 * DELETE MSGS WITH A FINAL STATUS.
                 */
                cmd.CommandText = "select s1.MsgId, s1.Address, s1.Originator " +
                                    "from ml_qa_user_group.ml_qa_delivery_client s1, ml_qa_user_group.ml_qa_delivery_staging_client_nosync s2 " +
                                        "where s1.MsgId = s2.MsgId and s1.Address = s2.Address " +
                                        "and s1.Status >= 20 " +
                                            "and ( s1.Originator is null or s1.Originator = ? or ( s2.SyncStatus = 1" + 
                                            " and s1.Originator <> ? )) FOR READ ONLY";
                // The same store id binds both '?' markers, the "Originator = ?" and the
                // "Originator <> ?" tests, in that order.
                cmd.Parameters.Add("", agentParams.StoreId);
                cmd.Parameters.Add("", agentParams.StoreId);
                using (cmd)
                {
                    using (ULDataReader reader = cmd.ExecuteReader())
                    {
                        reader.MoveBeforeFirst();
                        while (reader.MoveNext())
                        {
                            String id = reader.GetString(0);
                            String addr = reader.GetString(1);
                            String originator = reader.GetString(2);
                            String[] parms = {id};
                            // The local bookkeeping rows are removed by MsgId only, so every
                            // address of the message is cleared, not just the selected one.
                            ExecuteNonQuery(conn, @"delete from ml_qa_user_group.ml_qa_delivery_staging_client_nosync where MsgId = ?", parms);
                            ExecuteNonQuery(conn, @"delete from ml_qa_user_group.ml_qa_repository_props_client_nosync where MsgId = ?", parms);
                            ExecuteNonQuery(conn, @"delete from ml_qa_user_group.ml_qa_repository_content_client_nosync where MsgId = ?", parms);
                            ExecuteNonQuery(conn, @"delete from ml_qa_user_group.ml_qa_status_history_client_nosync where MsgId = ?", parms);
                            bool includeRepoTable = true;
                            // A message both originated by this store and addressed to an address
                            // starting with the store id keeps its deletes tracked. For any other
                            // message the deletes below run with synchronization deletes stopped,
                            // so they are not sent as deletes at the next sync.
                            if (agentParams.StoreId == originator && addr.StartsWith(agentParams.StoreId))
                            {
                                includeRepoTable = false;
                            }
                            if (includeRepoTable)
                            {
                                // Must be paired with StartSynchronizationDelete below. Otherwise
                                // later deletes on this connection would also be kept out of
                                // synchronization.
                                conn.StopSynchronizationDelete();
                            }
                            // Published tables are cleared by MsgId, which removes the message and
                            // all its delivery rows at once.
                            ExecuteNonQuery(conn, @"delete from ml_qa_user_group.ml_qa_delivery_client where MsgId = ?", parms);
                            ExecuteNonQuery(conn, @"delete from ml_qa_user_group.ml_qa_repository_client where MsgId = ?", parms);
                            if (includeRepoTable)
                            {
                                conn.StartSynchronizationDelete();
                            }
                        }
                    }
                }
                
                // All three passes commit together. A failure in any of them rolls back every
                // change made by the method.
                trans.Commit();
                trans = null;
            }
            catch (ULException ex)
            {
                throw new BeanRepositoryException(ex.Message, ex.NativeError);
            }
            finally
            {
                if (trans != null)
                {
                    try { trans.Rollback(); } 
                    catch (BeanRepositoryException) { } catch (ArgumentException) { }
                }
            }
        }

        /// <summary>
        /// Runs one sync cycle as a chain of separately committed transactions: mark messages to
        /// upload, stage global property changes, synchronize, then on upload success record the
        /// results and rebuild the local tables. If the upload fails, marked messages are returned
        /// to SyncStatus 0 and a BeanRepositoryException carrying the stream error code is thrown.
        /// It returns true when marking stopped at the upload size limit.
        /// </summary>
        private bool DoSync()
        {
            if (reposFactory == null)
                return false;

            BeanRepositoryTransaction trans = null;
            bool sync = false;
            try
            {
                trans = reposFactory.StartTransaction();
                ULConnection conn = (ULConnection)trans.GetConnection();

                /*
                 * Determine which messages will be synchronized based on size. The objective is to control
                 * the upload size, while still making sure that large messages get transfered at some point.
                 * Once we have determined which messages will be synchronized, we will update the corresponding delivery_client 
                 * and delivery_staging_client_nosync tables async to reflect which messages will be transfered. This information 
                 * will be used later when doing the sync
                 */
                sync = MarkMessagesToUpload(conn);
                // Committing here keeps the SyncStatus 3 marks even if a later step fails. Only
                // MarkMessagesAsUploaded clears them again.
                trans.Commit();

                // The conn obtained from the first transaction is used for every later step. Only
                // the transaction objects are restarted.
                trans = reposFactory.StartTransaction();
                /*
                 * Next, move any global prop changes from the transient table to the permanent one.
                 * This is done so that we can use transactions in the synchronization, which requires
                 * that the sys.sysarticlecolumns, sys.syspublications, and sys.syssubscriptions be 
                 * read-only during sync. If you add a col or table, SQLAnywhere adds the col or table to
                 * all publications. If we are recording global prop changes in a table that is subscribed 
                 * to the ml_qa_repository_pub publication, we will receive SQL error -299
                 * 
                 * Unstaging is done after we set the messages to be synced so that any errors
                 * in doing so (probably because there has been no global prop change) does not
                 * have an impact on which messages are sent. 
                 */
                StageGlobalProps(conn);  /* needs to be in MsgStore transaction */
                trans.Commit();
                trans = null;

                /*
                 * Now, synchronize these messages.
                 */
                try
                {
                    // Errors from the sync call are ignored here. Success or failure is read from
                    // SyncResult on the next line instead.
                    conn.Synchronize();
                }
                catch (ULException)
                {
                    //ignored
                }

                // UploadOK decides which branch runs. Even a sync whose download failed takes the
                // success branch when the upload went through.
                ULSyncResult syncResult = conn.SyncResult;
                if (syncResult.UploadOK)
                {                   
                    // The order matters. Messages are marked uploaded (3 becomes 1) before staging
                    // rows are repopulated and history is derived from SyncStatus, and the
                    // progress counter is incremented last, after UnstageGlobalProps has stamped
                    // new rows with its next value.
                    trans = reposFactory.StartTransaction();
                    MarkMessagesAsUploaded(conn, 1);
                    trans.Commit();
                    trans = reposFactory.StartTransaction();
                    UnstageGlobalProps(conn);
                    trans.Commit();
                    trans = reposFactory.StartTransaction();
                    PopulateDeliveryStaging(conn);
                    trans.Commit();
                    trans = reposFactory.StartTransaction();
                    PopulateMsgProps(conn);
                    trans.Commit();
                    trans = reposFactory.StartTransaction();
                    PopulateStatusHistory(conn);
                    trans.Commit();
                    trans = reposFactory.StartTransaction();
                    UpdateSyncProgress(conn);
                    trans.Commit();
                    trans = null;
                }
                else
                {
                    // Rows still at SyncStatus 3 go back to 0, so the same messages are chosen
                    // again on the next attempt.
                    trans = reposFactory.StartTransaction();
                    MarkMessagesAsUploaded(conn, 0);
                    trans.Commit();
                    trans = null;
                    // trans was set to null first, so this throw does not trigger a rollback of
                    // the committed reset.
                    throw new BeanRepositoryException("Stream Error Code: " + ((int)syncResult.StreamErrorCode));
                }
            }
            catch (ULException ex)
            {
                throw new BeanRepositoryException(ex.Message, ex.NativeError);
            }
            finally
            {
                if (trans != null)
                {
                    try { trans.Rollback(); } 
                    catch (BeanRepositoryException) { } catch (ArgumentException) { }
                }
            }
            // Reached only on the success branch, because the failure branch always throws.
            return sync;
        }

        /// <summary>
        /// Binds each argument to the next '?' marker in order with an empty parameter name. An
        /// array argument of a reference element type, such as String[], is spread into separate
        /// parameters.
        /// </summary>
        private static void ExecuteNonQuery(ULConnection conn, String sql, params Object[] parms)
        {
            using (ULCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (Object o in parms)
                {
                    cmd.Parameters.Add("", o);
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same binding rules as ExecuteNonQuery. The command is disposed before returning.
        /// </summary>
        private static Object ExecuteScalar(ULConnection conn, String sql, params Object[] parms)
        {
            using (ULCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (Object o in parms)
                {
                    cmd.Parameters.Add("", o);
                }

                Object obj = cmd.ExecuteScalar();
                // DBNull is turned into null, so callers test only for null whether there was no
                // row or a SQL NULL.
                if (obj == null || obj is DBNull)
                    return null;
                return obj;
            }
        }
            
        /// <summary>
        /// Adds 1 to ias_Stored_End_Progress after a successful upload, for example 4 becomes 5.
        /// Later runs of StageGlobalProps and UnstageGlobalProps compare Last_Modified against this
        /// counter.
        /// </summary>
        private void UpdateSyncProgress(ULConnection conn)
        {
            using(ULCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"UPDATE ml_qa_user_group.ml_qa_global_props_client_nosync set Value = Value + 1 where Client = 'c' and Name = 'ias_Stored_End_Progress'";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// After a sync, adds status history rows derived from delivery and staging state. A
        /// message with no history that is staged with SyncStatus 1 gets a status 1 row. A message
        /// whose status is above 20 and has no final history, but has a status 1 row with
        /// SyncStatus 0, gets a row with its current status and SyncStatus 1. A not-found error
        /// ends the pass quietly.
        /// </summary>
        private void PopulateStatusHistory(ULConnection conn)
        {
            using (ULCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"select s1.MsgId, s1.Address, s1.Status, s2.SyncStatus " +
                                    "from ml_qa_user_group.ml_qa_delivery_client s1, ml_qa_user_group.ml_qa_delivery_staging_client_nosync s2 where s1.MsgId = s2.MsgId and s1.Address = s2.Address FOR READ ONLY";
                                        
                try
                {
                    using(ULDataReader reader = cmd.ExecuteReader())
                    {
                        reader.MoveBeforeFirst();
                        while (reader.MoveNext())
                        {
                            String msgId = reader.GetString(0);
                            String addr = reader.GetString(1);
                            int stat = reader.GetInt32(2);
                            int syncStat = reader.GetInt32(3);
                            // The history check is by MsgId only, so any address's history counts
                            // as existing for the message.
                            short exist = (short)ExecuteScalar(conn, @"select if exists( select * from ml_qa_user_group.ml_qa_status_history_client_nosync where MsgId = ? ) then 1 else 0 endif FOR READ ONLY", msgId);
                            if (exist == 0)
                            {
                                /*
                                 * insert these, because they were synchronized and therefore will not
                                 * appear in the status_history_client table in Db
                                 */
                                if (syncStat == 1)
                                {
                                    // The Status written here is always 1, not the delivery row's
                                    // current status.
                                    ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_status_history_client_nosync(MsgId, Address, Status, StatusTime, SyncStatus ) values( ?, ?, ?, current timestamp, ? )",
                                                        msgId, addr, 1, syncStat);
                                }
                            }
                            else if (stat > 20)
                            {
                                // Applies only when stat is above 20, so a status of exactly 20
                                // never takes this branch.
                                short exist2 = (short)ExecuteScalar(conn, @"select if exists( select * from ml_qa_user_group.ml_qa_status_history_client_nosync where MsgId = ? and Status >= 20 ) then 1 else 0 endif FOR READ ONLY", msgId);
                                if (exist2 == 0)
                                {
                                    /*
                                     * check if not msg gets downloaded and unreadable at once
                                     */
                                    short exist3 = (short)ExecuteScalar(conn, @"select if exists( select * from ml_qa_user_group.ml_qa_status_history_client_nosync where MsgId = ? and Status = 1 and SyncStatus = 0 ) then 1 else 0 endif FOR READ ONLY", msgId);
                                    // Only a message whose recorded history shows it still
                                    // unsynced at status 1 gets the final status row, marked as
                                    // already synced.
                                    if (exist3 == 1)
                                    {
                                        ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_status_history_client_nosync(MsgId, Address, Status, StatusTime, SyncStatus ) values( ?, ?, ?, current timestamp, ? )",
                                                            msgId, addr, stat, 1);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (ULException ex)
                {
                    if (ex.NativeError != ULSQLCode.SQLE_NOTFOUND)
                        throw ex;
                }
            }
        }        

        /// <summary>
        /// Expands the flattened Props blob of each received, unexpired ready message into
        /// name/value rows in the local props table. The message must have status 1, an originator
        /// other than this store, and no ReceiverId. Messages that already have props rows are
        /// skipped, so repeated syncs do not duplicate them.
        /// </summary>
        private void PopulateMsgProps(ULConnection conn)
        {
            using (ULCommand cmd = conn.CreateCommand())
            {
                // Expires null counts as never expiring. The unqualified Originator column comes
                // from the delivery table, the only joined table that has it.
                cmd.CommandText = "select s1.MsgId, s1.Props " +
                                    "from ml_qa_user_group.ml_qa_repository_client s1, ml_qa_user_group.ml_qa_delivery_client s2, ml_qa_user_group.ml_qa_delivery_staging_client_nosync s3 " +
                                        "where s1.MsgId = s2.MsgId and s1.MsgId = s3.MsgId and s2.Status = 1" +
                                            " and Originator <> ? and s3.ReceiverId is null " +
                                                "and ( s2.Expires is null or s2.Expires > current timestamp ) FOR READ ONLY";
                cmd.Parameters.Add("", agentParams.StoreId);

                using (cmd)
                {
                    using (ULDataReader reader = cmd.ExecuteReader())
                    {
                        reader.MoveBeforeFirst();
                        while (reader.MoveNext())
                        {
                            // A message with a null Props blob gets no props rows at all.
                            if (!reader.IsDBNull(1))
                            {
                                String msgId = reader.GetString(0);
                                String[] insertprops = {msgId};
                                short exist = (short)ExecuteScalar(conn, @"select if exists( select * from ml_qa_user_group.ml_qa_repository_props_client_nosync where MsgId =? ) then 1 else 0 endif FOR READ ONLY", insertprops);
                                if (exist == 0)
                                {
                                    // Utility.UnflattenProperties turns the blob into a
                                    // name-to-value table, and each entry becomes one inserted
                                    // row.
                                    byte[] props = reader.GetBytes(1);
                                    Hashtable ht = Utility.UnflattenProperties(props);

                                    ULCommand stmt = conn.CreateCommand();
                                    using (stmt)
                                    {
                                        stmt.CommandText = "insert into ml_qa_user_group.ml_qa_repository_props_client_nosync (MsgId, Name, Value) values( ?, ?, ? )";
                                        stmt.Prepare();

                                        IDictionaryEnumerator htEnum = ht.GetEnumerator();
                                        using (htEnum as IDisposable)
                                        {
                                            while (htEnum.MoveNext())
                                            {
                                                DictionaryEntry entry = (DictionaryEntry)htEnum.Current;
                                                // The prepared insert is reused for every entry of
                                                // one message, so its parameters are cleared first
                                                // and rebound in MsgId, Name, Value order.
                                                stmt.Parameters.Clear();
                                                stmt.Parameters.Add("", msgId);
                                                stmt.Parameters.Add("", entry.Key);
                                                
                                                // Values are stored as text. A null stays null, true
                                                // and false become "1" and "0", and anything else
                                                // uses its ToString form.
                                                if (entry.Value == null)
                                                {
                                                    stmt.Parameters.Add("", null);
                                                }
                                                else if (entry.Value is Boolean)
                                                {
                                                    String val = ((Boolean)entry.Value) ? "1" : "0";
                                                    stmt.Parameters.Add("", val);
                                                }
                                                else
                                                {
                                                    stmt.Parameters.Add("", entry.Value.ToString());
                                                }
                                                stmt.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ensures every delivery row has a matching staging row keyed by MsgId and Address.
        /// Inserts that fail with native error -193 are skipped, and any other error propagates.
        /// </summary>
        private void PopulateDeliveryStaging(ULConnection conn)
        {
            using (ULCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"select MsgId, Address from ml_qa_user_group.ml_qa_delivery_client FOR READ ONLY";
                using (cmd)
                {
                    using (ULDataReader reader = cmd.ExecuteReader())
                    {
                        reader.MoveBeforeFirst();
                        while (reader.MoveNext())
                        {
                            String msgId = reader.GetString(0);
                            String addr = reader.GetString(1);

                            try
                            {
                                // Only MsgId and Address are given. Every other staging column
                                // takes whatever the table supplies.
                                ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_delivery_staging_client_nosync (MsgId, Address) values( ?, ? )",
                                                msgId, addr);
                            }
                            catch (ULException ex)
                            {
                                // Only this native error moves on to the next row. Any other
                                // failure ends the pass and rolls back its transaction.
                                if ((int)ex.NativeError == -193)
                                    continue;
                                throw ex;
                            }
                        }
                    }
                }
            }
        }
            
        /// <summary>
        /// Reads ias_Stored_End_Progress as an integer, returning 0 when the row is missing, null
        /// or not numeric. The text is parsed as a double and truncated, so "3" gives 3 and "2.0"
        /// gives 2.
        /// </summary>
        private int GetSyncProgress(ULConnection conn)
        {
            int sync_progress = 0;
            using (ULCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select Value from ml_qa_user_group.ml_qa_global_props_client_nosync where Name = ? FOR READ ONLY";
                cmd.Parameters.Add("", "ias_Stored_End_Progress");
                try
                {
                    using (ULDataReader reader = cmd.ExecuteReader())
                    {
                        reader.MoveBeforeFirst();
                        if(reader.MoveNext()) 
                        {
                            String prog = reader.GetString(0);
                            if (prog != null)
                            {
                                // Double.Parse accepts both integer and decimal text, and the int
                                // cast drops any fraction.
                                sync_progress = (int)Double.Parse(prog);
                            }
                        }
                    }
                }
                catch (FormatException) 
                { }    
                catch (ULException ex)
                {
                    if (ex.NativeError != ULSQLCode.SQLE_NOTFOUND)
                    {
                        throw ex;
                    }
                }
            }

            return sync_progress;
        }

        /// <summary>
        /// Copies global properties that arrived in the synchronized table, and have no row yet in
        /// the local table, into the local table. Each copied row is stamped with the current
        /// progress plus 1. That value equals the counter after UpdateSyncProgress runs, so
        /// StageGlobalProps does not send these rows back at the next sync.
        /// </summary>
        private void UnstageGlobalProps(ULConnection conn)
        {
            /*
             * Sync_progress is an integer that counts how many syncs the system has done since the setup.
             * This is used to determine what changes need to be sete in the db.
             * i.e. when the device sends global prop changes first, sync_progress is incremented and
             * this sync_progress is tracked in the db. The second sync will by now hold a different
             * sync_progress; when unstaging props at the second sync, prop changes sent by the device
             * in the first sync will be ignored, since they have a sync_progress lower than the current
             * sync_progress    
             */

            int sync_progress = GetSyncProgress(conn) + 1;

            // For example, with progress 4, rows copied here get Last_Modified 5. The counter then
            // becomes 5, and StageGlobalProps copies only rows with Last_Modified above 5.
            using (ULCommand cmd = conn.CreateCommand())
            {
                // Names already present in the local table are skipped, so a local row is never
                // overwritten by a downloaded value here.
                cmd.CommandText = "select Client, Name, Modifiers, Value from ml_qa_user_group.ml_qa_global_props_client where Name not in (select Name from ml_qa_user_group.ml_qa_global_props_client_nosync ) FOR READ ONLY";
                using (ULDataReader reader = cmd.ExecuteReader())
                {
                    reader.MoveBeforeFirst();
                    while (reader.MoveNext())
                    {
                        String client = reader.GetString(0);
                        String name = reader.GetString(1);
                        short modif = reader.GetInt16(2);
                        String val = reader.GetString(3);
                        // Client and Modifiers are copied as received, with no increment.
                        ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_global_props_client_nosync(Client,Name,Modifiers,Last_Modified,Value) values ( ?, ?, ?, ?, ?)",
                                        client, name, modif, sync_progress, val);
                    }
                }
            }
        }

        /// <summary>
        /// Moves every row at SyncStatus 3, those chosen for this upload, to newSyncStat. With 1,
        /// which means the upload succeeded, it first writes one history row per chosen delivery
        /// row. With 0 it only resets the marks.
        /// </summary>
        private void MarkMessagesAsUploaded(ULConnection conn, int newSyncStat)
        {
            if (newSyncStat == 1)
            {
                // Must run before the update below, because it selects rows by SyncStatus 3, which
                // the update overwrites.
                ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_status_history_client_nosync(MsgId, Address, Status, StatusTime, SyncStatus ) select s1.MsgId, s1.Address, s1.Status, current timestamp, 1 from ml_qa_user_group.ml_qa_delivery_client s1, ml_qa_user_group.ml_qa_delivery_staging_client_nosync s2 where s1.MsgId = s2.MsgId and s1.Address = s2.Address and s2.SyncStatus = 3");
            }
            // Any row at SyncStatus 3 changes, including rows left marked by an earlier cycle that
            // committed its marks but then threw before this step.
            ExecuteNonQuery(conn, @"update ml_qa_user_group.ml_qa_delivery_staging_client_nosync set SyncStatus = ? where SyncStatus = ?", newSyncStat, 3);
        }

        /// <summary>
        /// Refreshes the synchronized global properties table from the local one before a sync.
        /// Rows whose local value is set are removed without tracking those deletes. Client 'c'
        /// rows whose local value is null are removed with tracking, so those deletes upload. Local
        /// rows changed since the last progress value are then inserted with Modifiers plus 1.
        /// </summary>
        private void StageGlobalProps(ULConnection conn)
        {
            // Deletes made between these two calls are not sent as deletes at the next
            // synchronization, so replacing a row does not upload a delete for it.
            conn.StopSynchronizationDelete();
            ExecuteNonQuery(conn, @"delete from ml_qa_user_group.ml_qa_global_props_client where Name in ( select Name from ml_qa_user_group.ml_qa_global_props_client_nosync where Value is not null )");
            conn.StartSynchronizationDelete();
            // Runs after tracking is restarted, so these removals reach the server as deletes.
            ExecuteNonQuery(conn, @"delete from ml_qa_user_group.ml_qa_global_props_client where Client = 'c' and Name in ( select Name from ml_qa_user_group.ml_qa_global_props_client_nosync where Client = 'c' and Value is null )");

            // Read before the insert. With progress 0, every row with Last_Modified 1 or more
            // qualifies, including the defaults written by SetDefaultGlobalProperties.
            int sync_progress = GetSyncProgress(conn);
            try
            {
                // Modifiers with the low bit set are never copied. For example,
                // ias_Stored_End_Progress has modifiers 3 and stays local, while ias_StoreVersion
                // has 0 and is copied with modifiers 1.
                ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_global_props_client ( Client,Name,Modifiers,Value) select Client,Name,Modifiers+1, Value from ml_qa_user_group.ml_qa_global_props_client_nosync where Client = 'c' and ( Modifiers & 1 ) = 0 and Last_Modified > ?",
                                sync_progress);
            }
            catch (ULException ex)
            {
                // Only native error -193 is tolerated, so the rest of the sync continues. Any
                // other error propagates out of DoSync.
                if ((int)ex.NativeError != -193)
                    throw ex;
            }
        }

        /// <summary>
        /// Walks staged messages by descending Priority and then ascending SeqNo, changing their
        /// staging state. Expired ready messages are returned to their originator as status 30 with
        /// SyncStatus 0. Outgoing ready messages and outgoing status changes are marked SyncStatus
        /// 3 for this upload. It returns true as soon as the summed size of marked ready messages
        /// exceeds IncUpload, leaving the later rows for another cycle.
        /// </summary>
        private bool MarkMessagesToUpload(ULConnection conn)
        {
            // Determine messages to synchronize
            using (ULCommand cmd = conn.CreateCommand())
            {
                // The ordering decides which messages fit under the limit: higher priority first,
                // and oldest first within a priority.
                cmd.CommandText = "select s2.MsgId, s1.SyncStatus, s2.Originator, s2.Priority, s2.Expires, s2.Address, s2.Status, s2.Target " +
                                    "from ml_qa_user_group.ml_qa_delivery_staging_client_nosync s1, ml_qa_user_group.ml_qa_delivery_client s2 " +
                                        "where s1.MsgId = s2.MsgId and s1.Address = s2.Address " +
                                            "ORDER BY s2.Priority DESC, s2.SeqNo ASC FOR READ ONLY";

                using (cmd)
                {
                    using (ULDataReader reader = cmd.ExecuteReader())
                    {
                        reader.MoveBeforeFirst();
                        // Counts only ready messages marked for upload. Status changes and expired
                        // messages add nothing to it.
                        long total_msg_size = 0;
                        while (reader.MoveNext())
                        {
                            String msgId = reader.GetString(0);
                            int syncStat = reader.GetInt32(1);
                            String orgtr = reader.GetString(2);
                            
                            bool isExpired = false;
                            String addr = reader.GetString(5);
                            int stat = reader.GetInt32(6);
                            String tar = reader.GetString(7);

                            // A null Expires means the message never expires. Otherwise the
                            // database computes the milliseconds from Expires to now, and a
                            // positive result means the message has expired.
                            if (!reader.IsDBNull(4))
                            {
                                String qryDateDiff = @"select datediff( millisecond, ?, current timestamp ) FOR READ ONLY";
                                int dtDiff = (int)ExecuteScalar(conn, qryDateDiff, reader.GetDateTime(4));
                                isExpired = dtDiff > 0;
                            }
                            // The expiry branch wins over the upload branches. For example, an
                            // expired status 1 message with SyncStatus 0 targeted elsewhere is
                            // returned to its originator, not uploaded.
                            if ((syncStat == 0 ||
                                 syncStat == 2 ||
                                 (syncStat == 1 && agentParams.StoreId == tar))
                                  && (isExpired && stat == 1))
                            {
                                // this msg has expired; send it back to its originator as expired
                                // and mark it as not uploaded so that it will be sent with the next synchronization attempt
                                int newStat = 30;
                                int newSyncStat = 0;

                                ExecuteNonQuery(conn, @"update ml_qa_user_group.ml_qa_delivery_client set Target = ?, Status = ? where MsgId = ? and Address = ?",
                                                orgtr, newStat, msgId, addr);
                                ExecuteNonQuery(conn, @"update ml_qa_user_group.ml_qa_delivery_staging_client_nosync set SyncStatus = ? where MsgId = ? and Address = ?",
                                                newSyncStat, msgId, addr);
                                ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_status_history_client_nosync(MsgId, Address, Status, StatusTime, SyncStatus ) values( ?, ?, ?, current timestamp, ? )",
                                                msgId, addr, newStat, newSyncStat);
                            } 
                            /* 
                             * ready msgs not yet uploaded and targeted elsewhere are sent for uploading;
                             * their size counts towards the upload limit
                             */ 
                            else if (syncStat == 0 && stat == 1 &&
                                        agentParams.StoreId != tar)
                            {
                                // SyncStatus 3 marks the row as chosen for this upload.
                                // MarkMessagesAsUploaded later turns it into 1 on success or back
                                // to 0 on failure.
                                int newSyncStat = 3;
                                ExecuteNonQuery(conn, @"update ml_qa_user_group.ml_qa_delivery_staging_client_nosync set SyncStatus = ? where MsgId = ? and Address = ?",
                                                newSyncStat, msgId, addr);
                                try
                                {
                                    ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_status_history_client_nosync(MsgId, Address, Status, StatusTime, SyncStatus ) values( ?, ?, ?, current timestamp, ? )",
                                                    msgId, addr, stat, newSyncStat);
                                }
                                catch (ULException ex)
                                {
                                    // Any other native error aborts marking and rolls back the
                                    // first transaction in DoSync.
                                    if ((int)ex.NativeError != -193)
                                        throw ex;
                                }
                            
                                // Content and Props byte lengths are added when present, plus a
                                // fixed 40 per message. For example, 600 bytes of content and 100
                                // of props add 740.
                                object ret = ExecuteScalar(conn, @"select byte_length(Content) from ml_qa_user_group.ml_qa_repository_client where MsgId = ? and Content is not null FOR READ ONLY", msgId);
                                if (ret != null)
                                {
                                    total_msg_size += (int)ret;
                                }
                            
                                ret = ExecuteScalar(conn, @"select byte_length(Props) from ml_qa_user_group.ml_qa_repository_client where MsgId = ? and Props is not null FOR READ ONLY", msgId);
                                if (ret != null)
                                {
                                    total_msg_size += (int)ret;
                                }
                                // A message that pushes the total over the limit is still marked,
                                // so a single large message is always sent eventually. With
                                // IncUpload 1000, messages adding 740 and then 340 reach 1080, and
                                // both go out.
                                total_msg_size += 40;
                            }
                            /*
                             * status changes of msgs targeted elsewhere are sent for uploading too
                             */
                            else if (syncStat == 0 && 
                                        stat >= 20 &&
                                        agentParams.StoreId != tar)
                            {
                                // A status change is marked for upload like a ready message but
                                // adds nothing to the size total.
                                int newSyncStat = 3;
                                ExecuteNonQuery(conn, @"update ml_qa_user_group.ml_qa_delivery_staging_client_nosync set SyncStatus = ? where MsgId = ? and Address = ?",
                                                newSyncStat, msgId, addr);
                                try
                                {
                                    ExecuteNonQuery(conn, @"insert into ml_qa_user_group.ml_qa_status_history_client_nosync(MsgId, Address, Status, StatusTime, SyncStatus ) values( ?, ?, ?, current timestamp, ? )",
                                                    msgId, addr, stat, newSyncStat);
                                }
                                catch (ULException ex)
                                {
                                    if ((int)ex.NativeError != -193)
                                        throw ex;
                                }
                            }
                            
                            // Checked after every row, so a row that adds no size can still end
                            // the walk if the total is already past the limit.
                            if (total_msg_size > agentParams.IncUpload)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            // Every staged row was examined without exceeding the limit.
            return false;
        }
    }
}
