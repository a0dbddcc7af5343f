/*
 * Wraps one database transaction. The constructor takes a connection from the factory's data
 * source and begins a transaction on it, and Commit or Rollback ends it and hands the connection
 * back. Each instance must end with exactly one of Commit or Rollback, because the connection
 * stays taken until then. GetConnection and GetTransaction expose the pair for commands that must
 * run inside it.
 */
using System;
using System.Data;

namespace iAnywhere.QAnywhere.ClientImpl
{
    class BeanRepositoryTransactionDB : BeanRepositoryTransaction
    {
        protected IDbConnection conn;
        protected IDbTransaction transaction;
        protected BeanRepositoryFactoryDB factory;
        protected DbExceptionHandler errHandler;

        internal BeanRepositoryTransactionDB(BeanRepositoryFactoryDB factory, DbExceptionHandler errHandler)
        {
            this.factory = factory;
            this.errHandler = errHandler;
            try
            {
                conn = factory.dataSource.GetConnection();
                transaction = conn.BeginTransaction();
            }
            catch (Exception dbe)
            {
                // If opening fails, the connection is handed back before errHandler runs, so it is
                // not left taken.
                factory.dataSource.ReturnConnection(conn);
                errHandler.Handle(dbe);
            }
        }

        /// <summary>
        /// Retrieves the transaction associated with the transaction. 
        /// </summary>
        public IDbTransaction GetTransaction()
        {
            return transaction;
        }

        /// <summary>
        /// Retrieves the database connection associated with the transaction. 
        /// </summary>
        public IDbConnection GetConnection()
        {
            return conn;
        }
        
        internal IDbConnection Connection
        {
            get
            {
                return conn;
            }
        }

        public virtual void Commit()
        {
            try
            {
                transaction.Commit();
                // The connection is returned only after a successful commit; if Commit throws,
                // only the handler runs.
                factory.dataSource.ReturnConnection(conn);
            }
            catch (Exception dbe)
            {
                errHandler.Handle(dbe);
            }
        }

        public virtual void Rollback()
        {
            try
            {
                transaction.Rollback();
            }
            catch (Exception dbe)
            {
                errHandler.Handle(dbe); 
            }
            finally
            {
                // In finally, so the connection goes back even when the rollback itself fails.
                factory.dataSource.ReturnConnection(conn);
            }
        }
    }
}
