/*
 * Maps the main message table, one row per MsgId, to UltraLite through the wrapped
 * BeanRepositoryDB, which is initialized with this schema helper and MessageObject.
 */
using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class RepositoryDB : DelegatingBeanRepository
	{
		public RepositoryDB(BeanRepositoryDB repos) : base(repos) {
            repos.initialize(new RepositorySchemaHelper(),
                typeof(MessageObject), 
                typeof(MessageObject));
        }
    }

    internal class RepositorySchemaHelper : SchemaHelperAdapter
    {	
        public override string TableName	{get {return "ml_qa_user_group.ml_qa_repository_client";}}
        public override string CorrelationName	{get {return "mr";}}	
        public override string[] Keys {get { return new string[] {"MsgId"};}}
        public override string[] IncludeReadableProps	
        {
            get 
            {
                return new string[] {"MsgId","Props","Content"}; 
            }
        }
    
        /// <summary>
        /// Reads and writes cover the same three columns: the key, Props and Content. Each call
        /// returns a new array.
        /// </summary>
        public override string[] IncludeWritableProps  {get {return IncludeReadableProps;}}

    }
}
