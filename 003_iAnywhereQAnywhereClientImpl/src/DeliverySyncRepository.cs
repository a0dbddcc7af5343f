/*
 * Maps the delivery table, one row per message and address, to its UltraLite table. The
 * constructor initializes the wrapped BeanRepositoryDB with this schema helper and MessageObject
 * for both type arguments.
 */
using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class DeliverySyncRepositoryDB : DelegatingBeanRepository
	{
		public DeliverySyncRepositoryDB(BeanRepositoryDB repos) : base(repos) {
            repos.initialize(new DeliverySyncSchemaHelper(),
                typeof(MessageObject), 
                typeof(MessageObject));
        }        
    }

    internal class DeliverySyncSchemaHelper : SchemaHelperAdapter
    {
        public override string TableName	    {get {return "ml_qa_user_group.ml_qa_delivery_client";}}
        public override string CorrelationName {get {return "dr";}}
        /// <summary>
        /// The key columns also head the column list below, so key values are read and written
        /// along with the rest of the row.
        /// </summary>
        public override string[] Keys { get { return new string[] { "MsgId", "Address"};}}

        public override string[] IncludeReadableProps	
        {
            get 
            {
                return new string[] {/* PK */ 
                                     "MsgId"
                                     ,"Address"
                                     /* Ins */
                                     ,"Target"
                                     ,"Originator"
                                     ,"Priority"
                                     ,"Expires"
                                     ,"Kind"
                                     ,"ContentSize"
                                     ,"Status"
                                     ,"StatusTime"}; 
            }
        }
    
        /// <summary>
        /// Reads and writes share one column list, so a column added to IncludeReadableProps also
        /// becomes writable.
        /// </summary>
        public override string[] IncludeWritableProps  {get {return IncludeReadableProps;}}
    }
}
