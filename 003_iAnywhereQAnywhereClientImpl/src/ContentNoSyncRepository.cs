/*
 * Binds the repository for message content rows, keyed by message id and sequence number, to its
 * UltraLite table. The constructor passes the wrapped BeanRepositoryDB to the base class, then
 * calls initialize on it with the schema helper below and MessageObject as both type arguments.
 */
using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class ContentNoSyncRepositoryDB : DelegatingBeanRepository
	{
		public ContentNoSyncRepositoryDB(BeanRepositoryDB repos) : base(repos) {
            repos.initialize(new ContentNoSyncRepositorySchemaHelper(),
                typeof(MessageObject), 
                typeof(MessageObject));
        }
    }

    internal class ContentNoSyncRepositorySchemaHelper : SchemaHelperAdapter
    {
        public override string TableName	{get {return "ml_qa_user_group.ml_qa_repository_content_client_nosync";}}
        public override string CorrelationName	{get {return "mrc";}}
        /// <summary>
        /// The composite key allows several rows per MsgId, told apart by SeqNo.
        /// </summary>
        public override string[] Keys {get { return new string[] {"MsgId","SeqNo"};}}

        public override string[] IncludeReadableProps	
        {
            get 
            {
                return new string[] {"MsgId","SeqNo","Content"}; 
            }
        }
    
        public override string[] IncludeWritableProps  {get {return IncludeReadableProps;}}
	
    }
}
