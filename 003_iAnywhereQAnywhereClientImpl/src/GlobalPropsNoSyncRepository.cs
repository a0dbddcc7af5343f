/*
 * Maps global property rows, keyed by client and property name, to their UltraLite table, with
 * GlobalPropertyObject passed as both type arguments to initialize.
 */
using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class GlobalPropsNoSyncRepositoryDB : DelegatingBeanRepository
	{
		public GlobalPropsNoSyncRepositoryDB(BeanRepositoryDB repos) : base(repos) {
            repos.initialize(new GlobalPropsNoSyncRepositorySchemaHelper(),
                typeof(GlobalPropertyObject), 
                typeof(GlobalPropertyObject));
        }
    }

    /// <summary>
    /// No column lists are overridden here, so the readable and writable columns come from
    /// SchemaHelperAdapter.
    /// </summary>
    internal class GlobalPropsNoSyncRepositorySchemaHelper : SchemaHelperAdapter
    {
        public override string TableName {get {return "ml_qa_user_group.ml_qa_global_props_client_nosync";}}		
        public override string CorrelationName	{get {return "gr";}}	
        public override string[] Keys {get { return new string[] {"Client","Name"};}}
    }
}
