/*
 * Sets up the message repository as a join of three tables: message content (mr), its deliveries
 * (dr) and the staging rows (sdr). The constructor builds the join condition from the three
 * helpers' correlation names. It then hands the helpers, the bean type and that condition to the
 * wrapped repository's initialize. Each helper below narrows which of its table's columns are read
 * or written.
 */
using System.Text;

using iAnywhere.Data.UltraLite;
			
namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class MessageRepositoryDB : DelegatingBeanRepository
	{
		public MessageRepositoryDB(BeanRepositoryDB repos) : base(repos) {
            MessagePartSchemaHelper partHelperM = new MessagePartSchemaHelper();
            DeliveryPartSchemaHelper partHelperD = new DeliveryPartSchemaHelper();
            DeliveryStagingPartSchemaHelper partHelperDS = new DeliveryStagingPartSchemaHelper();

            // The condition is built from the CorrelationName properties, so changing an alias in
            // a helper keeps it in step. It reads mr.MsgId=dr.MsgId and sdr.MsgId = dr.MsgId and
            // sdr.Address = dr.Address, which ties a staging row to the delivery with the same
            // message and address.
            StringBuilder sb = new StringBuilder();
            sb.Append(partHelperM.CorrelationName + ".MsgId");
            sb.Append("=" + partHelperD.CorrelationName + ".MsgId");
            
            sb.Append(" and " + partHelperDS.CorrelationName + ".MsgId");
            sb.Append(" = " + partHelperD.CorrelationName + ".MsgId");
            sb.Append(" and " + partHelperDS.CorrelationName + ".Address");
            sb.Append(" = " + partHelperD.CorrelationName + ".Address");

            FilterByCondition h = new FilterByCondition(sb.ToString(), 0, null);
            // Hands the helpers, in the order mr, dr, sdr, and the join filter to the wrapped
            // repository; MessageObject is given for both type arguments.
            repos.initialize(new SchemaHelper[]{partHelperM,partHelperD,partHelperDS}, 
                typeof(MessageObject),
                typeof(MessageObject), 
                h);
        }    
    }

    //only need these PK fields
    internal class DeliveryPartSchemaHelper : SchemaHelperAdapter
    {
        public override string TableName {get {return "ml_qa_user_group.ml_qa_delivery_client";}}
        public override string CorrelationName {get {return "dr";}}
        /// <summary>
        /// Address and Status are reported as this table's keys, while MsgId is tied in through the
        /// join condition rather than listed here.
        /// </summary>
        public override string[] Keys { get { return new string[] { "Address", "Status"};} }

        public override string[] ExcludeWritableProps 
        {
            get 
            {
                // These delivery columns are left out of writes. ReceiverId and SyncStatus are
                // written through the staging helper's IncludeWritableProps instead, and Props and
                // Content through the content helper's.
                return new string[] {"Verbiage",
                                     "Props",
                                     "Content",
                                     "SeqNo",
                                     "ReceiverId",
                                     "SyncStatus"};
            }
        }
        //leave PK for update row
        public override string[] IncludeReadableProps {get {return new string[] {};}}
    }

    //only need PK fields
    internal class MessagePartSchemaHelper : SchemaHelperAdapter
    {
        public override string TableName {get {return "ml_qa_user_group.ml_qa_repository_client";}}
        public override string CorrelationName {get {return "mr";}}
        public override string[] Keys {get {return new string[] {};}}

        public override string[] IncludeReadableProps {get {return new string[] {};}}

        public override string[] IncludeWritableProps 
        {
            get 
            {
                // Only Props and Content of the content table are written; its Keys and readable
                // props are empty.
                return new string[] {"Props", 
                                     "Content"}; 
            }
        }
    }

    //only need this PK field so we know which Delivery record to join via
    //CorrelationName sdr
    internal class DeliveryStagingPartSchemaHelper : SchemaHelperAdapter
    {
        /// <summary>
        /// This table joins to a delivery on both MsgId and Address, which is the sdr part of the
        /// condition built in MessageRepositoryDB.
        /// </summary>
        public override string TableName {get {return "ml_qa_user_group.ml_qa_delivery_staging_client_nosync";}}
        public override string CorrelationName {get {return "sdr";}}
        public override string[] Keys {get {return new string[] {};}}

        public override string[] IncludeReadableProps {get {return new string[] {};}}

        public override string[] IncludeWritableProps 
        {
            get 
            {
                // we are writing this directly
                return new string[] {"ReceiverId", 
                                     "SyncStatus"}; 
            }
        }
    }
}
