using System;
using System.Data;
using System.Reflection;
using System.Collections;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// A database based implementation of BeanRepositoryFactory.
    /// </summary>
    class BeanRepositoryFactoryDB : BeanRepositoryFactory
    {
        internal DataSource dataSource;
        DbExceptionHandler errHandler;
        Hashtable repositories = new Hashtable();

        /// <summary>
        /// Create a BeanRepositoryFactory using given DataSource and DbExceptionHandler.
        ///
        /// dataSource: now have a valid database connection
        /// errHandler: exception handler appropriate to use with database connection  
        /// </summary>
        public BeanRepositoryFactoryDB(DataSource dataSource, DbExceptionHandler errHandler)
        {
            this.dataSource = dataSource;
            this.errHandler = errHandler;
        }

        /// <summary>
        /// Create a BeanRepositoryFactory using given DbConnection and DbExceptionHandler.
        ///
        /// conn: now have a valid database connection
        /// errHandler: exception handler appropriate to use with database connection       
        /// </summary>
        public BeanRepositoryFactoryDB(IDbConnection conn, DbExceptionHandler errHandler)
        {
            dataSource = new SingleConnectionDataSource(conn);
            this.errHandler = errHandler;
        }        
    
        /// <summary>
        /// Start a new transaction.
        /// </summary>
        public virtual BeanRepositoryTransaction StartTransaction()
        {
            return new BeanRepositoryTransactionDB(this, errHandler);
        }

        /// <summary>
        /// Gets an instance of the specified repository interface.
        /// </summary>
        public BeanRepository GetBeanRepository(Type reposType)
        {
            BeanRepository reposObj = (BeanRepository)repositories[reposType];
            if (reposObj != null)
                return reposObj;

            if (reposType == null)
                return null;

            ConstructorInfo constructor = reposType.GetConstructor(new Type[] { typeof(BeanRepositoryDB) });
            if (constructor == null)
                return null;

            BeanRepositoryDB baseRepos = createBeanRepository();
            reposObj = (BeanRepository)(constructor.Invoke(new object[] { baseRepos }));
            repositories[reposType] = reposObj;
            return reposObj;
        }
        

        /// <summary>
        /// Closes the repository factory and releases all associated resources.
        /// </summary>
        public void Close()
        {
            try
            {
                dataSource.Close();
            }
            catch (Exception dbe)
            {
                errHandler.Handle(dbe);
            }
        }
        
        protected virtual BeanRepositoryDB createBeanRepository()
        {
            return new BeanRepositoryDB(this, errHandler);
        }
    }
}
