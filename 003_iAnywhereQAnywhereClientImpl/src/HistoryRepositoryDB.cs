/*
 * Maps message status history rows to their UltraLite table through the wrapped BeanRepositoryDB,
 * which is initialized with this schema helper and MessageObject.
 */
using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class HistoryRepositoryDB : DelegatingBeanRepository
    {
		public HistoryRepositoryDB(BeanRepositoryDB repos) : base(repos) {
            repos.initialize(new HistorySchemaHelper(),
                typeof(MessageObject), 
                typeof(MessageObject));
        }
    }

    internal class HistorySchemaHelper : SchemaHelperAdapter
    {
        public override string TableName	    {get {return "ml_qa_user_group.ml_qa_status_history_client_nosync";}}
        public override string CorrelationName	{get {return "hs";}}			
        /// <summary>
        /// Status and SyncStatus are part of the key, so one message and address can hold several
        /// rows, one per status and sync state.
        /// </summary>
        public override string[] Keys { get { return new string[] { "MsgId", "Address","Status","SyncStatus" };}}
        /// <summary>
        /// Returns an empty writable column list, unlike the five readable columns below.
        /// </summary>
        public override string[] IncludeWritableProps {get {return new string[] {};}}

        public override string[] IncludeReadableProps	
        {
            get {
                return new string[] {"MsgId",
                                     "Address",
                                     "Status",
                                     "StatusTime",
                                     "SyncStatus"
                };
            } 
        }
    }
}
