/*
 * Maps agent synchronization status rows, one per Ml_user value, to their UltraLite table, with
 * SynchronizationStatusObject passed as both type arguments to initialize.
 */
using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class SyncStatNoSyncRepositoryDB : DelegatingBeanRepository
    {
		public SyncStatNoSyncRepositoryDB(BeanRepositoryDB repos) : base(repos) 
        {
            repos.initialize(new SyncStatNoSyncRepositorySchemaHelper(),
                typeof(SynchronizationStatusObject), 
                typeof(SynchronizationStatusObject));
        }
    }
       
    /// <summary>
    /// Overrides no column lists, so SchemaHelperAdapter's defaults apply.
    /// </summary>
    internal class SyncStatNoSyncRepositorySchemaHelper : SchemaHelperAdapter
    {
        public override string TableName {get {return "ml_qa_user_group.ml_qaagent_sync_status_nosync";}}		
        public override string CorrelationName	{get {return "ss";}}	
        public override string[] Keys {get { return new string[] {"Ml_user"};}}
    }
}
