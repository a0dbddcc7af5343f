/*
 * Opens the UltraLite message store and hands out repositories and a sync agent that work over it.
 * Open must run first. It reads the connection string from the repository manager, opens or
 * creates the database, and initializes the store for the agent's store id. It then wraps the
 * connection in a BeanRepositoryFactoryDB held in fact. Each Create method, StartTransaction and
 * Close first passes through CheckOpen, which reports an error while fact is null. Failures are
 * routed through ThrowErrorToRepos to the repository manager. DbExceptionHandler turns UltraLite
 * errors into BeanRepositoryException carrying the native error code.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;

using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class RepositoryFactoryDB : RepositoryFactory
    {
        /// <summary>
        /// Set by Open and null until then; CheckOpen treats null as not connected.
        /// </summary>
        private BeanRepositoryFactory fact;        
        private RepositoryManagerBase reposMgr;

        public RepositoryFactoryDB(RepositoryManagerBase reposMgr) 
        {
            this.reposMgr = reposMgr;
        }

        public MessageRepository CreateMessageRepository()
        {
            CheckOpen();
            MessageRepository repos = null;
            try 
            {
                repos = new ULMessageRepository(fact);
                // Runs after the message repository is built and sets up the notification queue
                // and isolation level. A failure in either step is reported as a store connection
                // error.
                initULConnection();
            }
            catch (Exception e)
            {
                ThrowErrorToRepos(e,ResMan.GetString(ResID.ERR_MSG_STORE_CONNECTION_FAILED),ErrorCodes.MSGSTORE_CONN);
            }
            return repos;
        }
	
        public GlobalPropsRepository CreateGlobalPropsRepository() 
        {
            CheckOpen();
            GlobalPropsRepository repos = null;
            try 
            {
                repos = new ULGlobalPropsRepository(fact);
            }
            catch (Exception e)
            {
                ThrowErrorToRepos(e, ResMan.GetString(ResID.ERR_GLOBAL_PROPS_CONNECTION_FAILED), ErrorCodes.MSGSTORE_CONN);
            }
            return repos;
        }
	
        public MessagePropsRepository CreateMessagePropsRepository() 
        {
            CheckOpen();
            MessagePropsRepository repos = null;
            try
            {
                repos = (new ULMessagePropsRepository(fact));
            }
            catch (Exception e)
            {
                ThrowErrorToRepos(e, ResMan.GetString(ResID.ERR_MESSAGE_PROPS_CONNECTION_FAILED), ErrorCodes.MSGSTORE_CONN);
            }
            return repos;
        }

        public SyncStatRepository CreateSyncStatRepository() 
        {
            CheckOpen();
            SyncStatRepository repos = null;
            try 
            {
                repos = new ULSyncStatRepository(fact);
            }
            catch (Exception e)
            {
                ThrowErrorToRepos(e, ResMan.GetString(ResID.ERR_SYNCSTAT_CONNECTION_FAILED), ErrorCodes.MSGSTORE_CONN);
            }
            return repos;
        }
	
        public HistoryRepository CreateHistoryRepository() 
        {
            CheckOpen();
            HistoryRepository repos = null;
            try 
            {
                repos = new ULHistoryRepository(fact);
            }
            catch (Exception e)
            {
                ThrowErrorToRepos(e, ResMan.GetString(ResID.ERR_MSG_STORE_CONNECTION_FAILED), ErrorCodes.MSGSTORE_CONN);
            }
            return repos;
        }

        public SyncAgent CreateSyncAgent() 
        {
            CheckOpen();
            SyncAgent agent = null;
            try 
            {
                // Unlike the other Create methods, the agent is built from the repository manager
                // rather than from fact, yet CheckOpen still requires Open first.
                agent = new ULSyncAgent(reposMgr);
            }
            catch (Exception e)
            {
                ThrowErrorToRepos(e, ResMan.GetString(ResID.ERR_SYNCSTAT_CONNECTION_FAILED), ErrorCodes.MSGSTORE_CONN);
            }
            return agent;
        }

        public void Open() 
        {
            fact = CreateBeanRepositoryFactory();
        }

        public BeanRepositoryTransaction StartTransaction() 
        {
            CheckOpen();
            return fact.StartTransaction();
        }

        public void Close() 
        {
            CheckOpen();
            fact.Close();
        }

        ///connection helper methods
        
        private BeanRepositoryFactory CreateULConnection(string connStr) 
        {
            ULConnection conn;
            try 
            {
                // Selects the standalone UltraLite runtime before the first connection object is
                // created.
                ULDatabaseManager.RuntimeType = ULRuntimeType.STANDALONE_UL;
                conn = new ULConnection();
                conn.ConnectionString = connStr;
                try 
                {
                    conn.Open();
                }
                catch (ULException e) 
                {
                    // Only a missing database is recovered from: it is created from the same
                    // connection string with empty creation parameters and opened again. Any other
                    // open error propagates.
                    if (e.NativeError != ULSQLCode.SQLE_ULTRALITE_DATABASE_NOT_FOUND) throw e;
                    ULDatabaseManager.CreateDatabase(connStr, "");
                    conn.Open();
                }
                try
                {
                    // If store initialization fails, the connection is closed before rethrowing,
                    // so a half-prepared connection is not left open.
                    ULSyncAgent.InitializeStore(conn, reposMgr.AgentParameters.StoreId);
                }
                catch (Exception)
                {
                    conn.Close();
                    throw;
                }
                DbExceptionHandler exceptionHandler = new DbExceptionHandler();
                return new BeanRepositoryFactoryDB(conn, exceptionHandler);
            }
            catch (ULException e) 
            {
                // Any UltraLite error from opening, creating or initializing becomes a
                // BeanRepositoryException whose error code is the native SQL code.
                throw new BeanRepositoryException(e.Message, (int)e.NativeError);
            }            
        }

        // labour of love to enable predicate searching notification.
        private void initULConnection() 
        {
            // t is set back to null right after Commit, so the finally block rolls back only a
            // transaction that was started but not committed.
            BeanRepositoryTransaction t = null;
            try 
            {
                t = StartTransaction();
                ULConnection conn = (ULConnection)t.GetConnection();
                // Creates the clientq notification queue and sets read_committed isolation inside
                // one transaction, so both are committed together.
                conn.CreateNotificationQueue("clientq","");
                conn.Schema.SetDatabaseOption("isolation_level", "read_committed");
                t.Commit();
                t = null;
            } 
            catch (ULException e) 
            {
                throw new BeanRepositoryException(e.Message, (int)e.NativeError);
            }
            finally
            {
                if (t != null)
                {
                    // Rollback errors of these two kinds are swallowed, so the exception that
                    // caused the rollback is the one that leaves this method.
                    try { t.Rollback(); }
                    catch (BeanRepositoryException) {}
                    catch (ArgumentException) {}
                }
            }
        }
        
        private BeanRepositoryFactory CreateBeanRepositoryFactory() 
        {
            string connStr = reposMgr.AgentParameters.DBConnString;
            BeanRepositoryFactory f = null;            
            try 
            {
                f = CreateULConnection(connStr);
            }
            catch (Exception e)
            {
                ThrowErrorToRepos(e, ResMan.GetString(ResID.ERR_CONNECTING_TO_MSG_STORE), ErrorCodes.MSGSTORE_CONN);
            }
            return f;
        }

        private void CheckOpen() 
        {
            // With no factory, the error goes to the repository manager under the INIT code.
            // Without a manager, a BeanRepositoryException with code 1000 is thrown directly.
            if (fact == null)
            {
                if (reposMgr == null) 
                {       
                    throw new BeanRepositoryException(ResMan.GetString(ResID.ERR_CONNECTING_TO_MSG_STORE),1000);
                }
                reposMgr.ThrowError(ResMan.GetString(ResID.ERR_CONNECTING_TO_MSG_STORE),ErrorCodes.INIT);
            }
        }

        private void ThrowErrorToRepos(Exception e, string errMsg, ErrorCodes code)
        {
            // A QAExceptionImpl is rethrown unchanged. A BeanRepositoryException passes its
            // message and its own error code to the manager, alongside errMsg and code. Any other
            // exception passes only its message.
            if (e is QAExceptionImpl)
            {
                throw (QAExceptionImpl)e;
            }
            if (e is BeanRepositoryException)
            {
                BeanRepositoryException bre = (BeanRepositoryException)e;
                reposMgr.ThrowError(errMsg, bre.Message,code,bre.ErrorCode);
            }
            reposMgr.ThrowError(errMsg, e.Message, code);            
        }
    }

    internal class DbExceptionHandler 
    {
        public DbExceptionHandler() 
        {
        }

        /// <summary>
        /// Every path throws. UltraLite errors become BeanRepositoryException with the native error
        /// code, BeanRepositoryException is rethrown as is, and anything else is wrapped with its
        /// message only.
        /// </summary>
        public void Handle(Exception e) 
        {
            if (e is ULException)
            {
                throw new BeanRepositoryException(e.Message, (int)((ULException)e).NativeError);
            }
            else if (e is BeanRepositoryException)
            {
                throw e;
            }            
            throw new BeanRepositoryException(e.Message);
        }
    }        
}
