/*
 * Maps delivery staging rows, one per message and address, to their UltraLite table. The
 * constructor hands the wrapped BeanRepositoryDB to the base class, then calls initialize on it
 * with this file's schema helper and MessageObject for both type arguments.
 */
using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /* Separate from DeliverySyncRepository since no connection needed. */
    internal class DeliveryStageRepositoryDB : DelegatingBeanRepository
	{
		public DeliveryStageRepositoryDB(BeanRepositoryDB repos) : base(repos) {
            repos.initialize(new DeliveryStageSchemaHelper(),
                typeof(MessageObject), 
                typeof(MessageObject));
        }
    }

    internal class DeliveryStageSchemaHelper : SchemaHelperAdapter
    {
        public override string TableName	    {get {return "ml_qa_user_group.ml_qa_delivery_staging_client_nosync";}}
        public override string CorrelationName	{get {return "sdr";}}
        public override string[] Keys { get { return new string[] { "MsgId", "Address"};}}

        public override string[] IncludeReadableProps	
        {
            get 
            {
                return new string[] {"MsgId",
                                     "Address",
                                     "SyncStatus", 
                                     "ReceiverId"}; 
            }
        }
    
        /// <summary>
        /// Writes use the same four columns as reads. Each getter builds a fresh array, so a caller
        /// cannot change the column list other callers see.
        /// </summary>
        public override string[] IncludeWritableProps  {get {return IncludeReadableProps;}}
    }
}
