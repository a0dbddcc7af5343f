namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Repository for the synchronization status.
    /// </summary>
    abstract class SyncStatRepository : BaseRepository
    {
        /// <summary>
        /// Fetches a SynchronizationStatusObject from the SynchronizationStatus table.
        ///
        /// return: the SynchronizationStatusObject.
        /// </summary>
        public abstract SynchronizationStatusObject Get();

        /// <summary>
        /// Fetches a SynchronizationStatusObject from the SynchronizationStatus table
        /// using a specified transaction
        ///
        /// trans: the transaction context to use.
        /// return: the SynchronizationStatusObject.
        /// </summary>
        public abstract SynchronizationStatusObject Get(BeanRepositoryTransaction trans);

        // ------------------------------------------------------------
        // Bunch of variations of ad-hoc custom queries.
        // ------------------------------------------------------------
        /// <summary>
        /// Exec an ad-hoc statement.
        ///
        /// sql: exact, vendor specific statement.
        /// paramz: arguments if statement has placeholders.
        /// isQuery: flag indicating if the statement is a query.
        /// </summary>
        public void CustomStatement(string sql, object[] paramz, bool isQuery) 
        {
            this.primaryRepos.CustomStatement(sql, paramz, isQuery);
        }

    }

}
