/*
 * Maps per-message property rows, keyed by message id and property name, to their UltraLite table,
 * with MessagePropsObject passed as both type arguments to initialize.
 */
using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class MessagePropsNoSyncRepositoryDB : DelegatingBeanRepository
	{
		public MessagePropsNoSyncRepositoryDB(BeanRepositoryDB repos) : base(repos) {
            repos.initialize(new MessagePropsNoSyncRepositorySchemaHelper(),
                typeof(MessagePropsObject), 
                typeof(MessagePropsObject));
        }
    }

    /// <summary>
    /// No column lists are overridden, so the SchemaHelperAdapter defaults apply.
    /// </summary>
    internal class MessagePropsNoSyncRepositorySchemaHelper : SchemaHelperAdapter
    {
        public override string TableName {get {return "ml_qa_user_group.ml_qa_repository_props_client_nosync";}}	
        public override string CorrelationName {get {return "mp";}}		
        public override string[] Keys { get { return new string[] { "MsgId", "Name" };}}
    }
}
