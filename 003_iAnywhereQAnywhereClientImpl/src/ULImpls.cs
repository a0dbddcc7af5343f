/*
 * Maps the abstract message, message-property, history, global-property and sync-status
 * repositories onto bean repositories that a factory hands out by table type. Each constructor
 * also points the base class's primaryRepos at one of those bean repositories, so inherited
 * operations act on that table. ULMessageRepository splits one message across several tables:
 * reads go to whichever table fits the query, and adds and updates write to three tables in a
 * fixed order inside the caller's transaction. Queries pass SQL filter text with ? placeholders,
 * the placeholder count and a matching parameter array. Global-property writes are first stamped
 * with a Last_Modified value one past the stored end progress.
 */
namespace iAnywhere.QAnywhere.ClientImpl
{
  using System.Collections;
  
  internal class ULMessageRepository : MessageRepository 
  {
    private BeanRepository delivSyncRepos;
    private BeanRepository msgRepos;
    private BeanRepository repos;
    private BeanRepository delivStageRepos;
    private BeanRepository contentRepos;
    
    public ULMessageRepository(BeanRepositoryFactory factory)
    {
      delivSyncRepos = factory.GetBeanRepository(typeof(DeliverySyncRepositoryDB));
      delivStageRepos = factory.GetBeanRepository(typeof(DeliveryStageRepositoryDB));
      repos = factory.GetBeanRepository(typeof(RepositoryDB));
      msgRepos = factory.GetBeanRepository(typeof(MessageRepositoryDB));
      contentRepos = factory.GetBeanRepository(typeof(ContentNoSyncRepositoryDB));
      // Inherited base-class operations that use primaryRepos work against the delivery-sync
      // table.
      primaryRepos = delivSyncRepos;
    }

    public override MessageObject Get(string msgid, BeanRepositoryTransaction trans)
    {
      return (MessageObject)msgRepos.GetFirstByFilter(new FilterByCondition("MsgId = ?", 1, null), new object[] {msgid}, trans);
    }

    public override MessageObject Get(Filter srchFilter, object[] paramz, BeanRepositoryTransaction trans)
    {
      return (MessageObject)msgRepos.GetFirstByFilter(srchFilter, paramz, trans);
    }
    
    /// <summary>
    /// Same MsgId lookup on the message repository as Get(string, ...), but the row is cast to
    /// DeliveryObject.
    /// </summary>
    public override DeliveryObject GetDelivery(string msgid, BeanRepositoryTransaction trans)
    {
      return (DeliveryObject)msgRepos.GetFirstByFilter(new FilterByCondition("MsgId = ?", 1, null), new object[] {msgid}, trans);
    }

    public override ContentObject GetContent(string msgid, BeanRepositoryTransaction trans)
    {
      return (ContentObject)repos.GetFirstByFilter(new FilterByCondition("MsgId = ?", 1, null), new object[] {msgid}, trans);
    }
    
    /// <summary>
    /// Reads the Content column of the message's row into dest from readIndex, asking for
    /// dest.Length bytes. The result is whatever GetBytes returns.
    /// </summary>
    public override long GetContentBytes(string msgid, long readIndex, byte[] dest, BeanRepositoryTransaction trans)
    {
      return repos.GetBytes("Content", new FilterByCondition("MsgId = ?", 1, null), new object[] {msgid}, readIndex, dest.Length, dest, trans);
    }
    
    /// <summary>
    /// Chunked variant that reads from the separate content table. A row is picked by MsgId and
    /// SeqNo, and the caller sets how many bytes to read.
    /// </summary>
    public override long GetContentBytesByChunk(string msgid, int seqNo, long readIndex, byte[] dest, int length, BeanRepositoryTransaction trans)
    {
      return contentRepos.GetBytes("Content", new FilterByCondition("MsgId = ? and SeqNo = ?", 2, null), new object[] {msgid, seqNo}, readIndex, length, dest, trans);
    }
    
    public override void AddContentBytes(MessageObject mdobj, BeanRepositoryTransaction trans)
    {
      contentRepos.Add(mdobj, trans);
    }

    /// <summary>
    /// Writes one object to the base table, then staging, then sync. All three share trans, and
    /// Update below keeps the same order.
    /// </summary>
    public override void Add(MessageObject mdobj, BeanRepositoryTransaction trans)
    {
      repos.Add(mdobj, trans);
      delivStageRepos.Add(mdobj, trans);
      delivSyncRepos.Add(mdobj, trans);
    }

    public override IEnumerator GetMsgIdsByQueue(string queue, BeanRepositoryTransaction trans)
    {
      // Keeps rows for this queue with Status 1 or 10. A Status 10 row passes even when expired;
      // any other row needs a null or future Expires. Rows with bit 16 of Kind set are dropped.
      return delivSyncRepos.GetValues("MsgId", new FilterByCondition("Address = ? and (Status in ( 1, 10 ) ) and (Status = 10 or Expires is null or Expires > current timestamp) and Kind & 16 = 0 ", 1, SchemaNames.BASIC_ORDER_BY), new object[] {queue}, false, trans);
    }

    public override IEnumerator GetMsgIdsById(string msgid, BeanRepositoryTransaction trans)
    {
      return delivSyncRepos.GetValues("MsgId", new FilterByCondition("MsgId = ?", 1, SchemaNames.BASIC_ORDER_BY), new object[] {msgid}, false, trans);
    }
    
    public override IEnumerator GetMsgIdsBySelector(string selectorSQL, System.Collections.ArrayList propRefs, BeanRepositoryTransaction trans)
    {
      // The caller's selector text is extended with an address test and the Kind bit test. Only
      // one value, "Q", is bound, for the dr.Address placeholder added here.
      return msgRepos.GetValues("mr.MsgId", new FilterBySelector(null, selectorSQL + " and dr.Address <> ? and Kind & 16 = 0 ", 1, propRefs, SchemaNames.BASIC_ORDER_BY), new string[] {"Q"}, false, trans);
    }

    public override IEnumerator GetMsgIds(BeanRepositoryTransaction trans)
    {
      return delivSyncRepos.GetValues("MsgId", new FilterByCondition("Address <> ? and Kind & 16 = 0 ", 1, SchemaNames.BASIC_ORDER_BY), new string[] {"Q"}, false, trans);
    }
    
    public override int CountAllIncoming(string queue, string agentId, BeanRepositoryTransaction trans)
    {
      // Counts rows addressed anywhere but queue that the agent did not originate. The status and
      // expiry tests match GetMsgIdsByQueue. CountIncoming is the same with Address = ?.
      return (int)delivSyncRepos.GetScalar("count(SeqNo)", new FilterByCondition("Address <> ? and (Originator <> ? ) and (Status in ( 1, 10 ) ) and (Status = 10 or Expires is null or Expires > current timestamp) and Kind & 16 = 0 ", 2, null), new object[] {queue, agentId}, trans);
    }
    
    public override int CountAllOutgoing(string queue, string agentId, BeanRepositoryTransaction trans)
    {
      // Counts the agent's own messages with Status 1 and SyncStatus 0 or 3 that have not expired.
      // "not like" means queue is used as a LIKE pattern here, while CountOutgoing compares with
      // =.
      return (int)msgRepos.GetScalar("count(SeqNo)", new FilterByCondition("dr.Address not like ? and (Originator = ? ) and (Status = 1 ) and (SyncStatus in (0,3)) and (Expires is null or Expires > current timestamp) and Kind & 16 = 0 ", 2, null), new object[] {queue, agentId}, trans);
    }

    public override int CountIncoming(string queue, string agentId, BeanRepositoryTransaction trans)
    {
      return (int)delivSyncRepos.GetScalar("count(SeqNo)", new FilterByCondition("Address = ? and (Originator <> ? ) and (Status in ( 1, 10 ) ) and (Status = 10 or Expires is null or Expires > current timestamp) and Kind & 16 = 0 ", 2, null), new object[] {queue, agentId}, trans);
    }
    
    public override int CountOutgoing(string queue, string agentId, BeanRepositoryTransaction trans)
    {
      return (int)msgRepos.GetScalar("count(SeqNo)", new FilterByCondition("dr.Address = ? and (Originator = ? ) and (Status = 1 ) and (SyncStatus in (0,3)) and (Expires is null or Expires > current timestamp) and Kind & 16 = 0 ", 2, null), new object[] {queue, agentId}, trans);
    }

    public override void Update(MessageObject mdobj, BeanRepositoryTransaction trans)
    {
      repos.Update(mdobj, trans);
      delivStageRepos.Update(mdobj, trans);
      delivSyncRepos.Update(mdobj, trans);
    }
    
    public override void UpdateContent(ContentObject mobj, BeanRepositoryTransaction trans)
    {
      repos.Update(mobj, trans);
    }
    
    /// <summary>
    /// Returns false without touching the store when msgIds is null or empty.
    /// </summary>
    public override bool CanCancelMessages(string[] msgIds, BeanRepositoryTransaction trans)
    {
      bool result = false;
      if (msgIds != null && msgIds.Length > 0)
      {
        System.Text.StringBuilder filterBuilder = new System.Text.StringBuilder("MsgId in ( ");
        // Adds one placeholder per id. For three ids the text becomes "MsgId in ( ?,?,?)".
        for (int i = 0; i < msgIds.Length; i++)
        {
          string str = (i == (msgIds.Length - 1))? "?)": "?,";
          filterBuilder.Append(str);
        }
        
        // Updates the SyncStatus column of the matching staging rows before the check below, in
        // the same transaction.
        delivStageRepos.Update(new string[] {"SyncStatus"}, new string[] {"SyncStatus"}, null, new FilterByCondition(filterBuilder.ToString(), msgIds.Length, null), msgIds, trans);

        // Turns the filter into "mr.MsgId in ( ...", qualifying MsgId for the message-repository
        // query, as GetMsgIdsBySelector does.
        filterBuilder.Insert(0, "mr.");
        int count = (int)msgRepos.GetScalar("count(SeqNo)", new FilterByCondition(filterBuilder.ToString() + " and Status < 20 and SyncStatus not in( 1, 3)", msgIds.Length, null), msgIds, trans);
        // True only if every id matched a row with Status below 20 and SyncStatus neither 1 nor 3.
        // Duplicate ids make the count fall short of msgIds.Length, so they yield false.
        result = count == msgIds.Length;
      }
      return result;
    }

    /// <summary>
    /// Touches only the staging and sync tables. Unlike Update, it does not write the base table.
    /// </summary>
    public override void UpdateDelivery(DeliveryObject dobj, BeanRepositoryTransaction trans)
    {
      delivStageRepos.Update(dobj, trans);
      delivSyncRepos.Update(dobj, trans);
    }
    
    /// <summary>
    /// Runs the caller's expression and filter against the message repository.
    /// </summary>
    public override object GetScalar(string valueExpr, Filter srchFilter, object[] paramz, BeanRepositoryTransaction trans)
    {
      return msgRepos.GetScalar(valueExpr, srchFilter, paramz, trans);
    } 
  }
  
  internal class ULMessagePropsRepository : MessagePropsRepository 
  {
    private BeanRepository msgPropsRepos;
    public ULMessagePropsRepository(BeanRepositoryFactory factory) 
    {
      // Message properties live in their own table, which the base class reaches through
      // primaryRepos.
      msgPropsRepos = factory.GetBeanRepository(typeof(MessagePropsNoSyncRepositoryDB));
      primaryRepos = msgPropsRepos;
    }
  }
 
  internal class ULHistoryRepository : HistoryRepository
  {
    private BeanRepository historyRepos;
    public ULHistoryRepository(BeanRepositoryFactory factory) 
    {
      historyRepos = factory.GetBeanRepository(typeof(HistoryRepositoryDB));
      primaryRepos = historyRepos;
    }

    /// <summary>
    /// Add is an upsert, so adding an object whose key already exists updates that row instead of
    /// inserting it.
    /// </summary>
    public override void Add(object reposObj, BeanRepositoryTransaction trans)
    {
      historyRepos.Upsert(reposObj, trans);
    }
  }
  
  internal class ULGlobalPropsRepository : GlobalPropsRepository 
  {
    private BeanRepository globalPropRepos;
    public ULGlobalPropsRepository(BeanRepositoryFactory factory) 
    {
      globalPropRepos = factory.GetBeanRepository(typeof(GlobalPropsNoSyncRepositoryDB));
      primaryRepos = globalPropRepos;
    }

    public override IEnumerator GetNames(BeanRepositoryTransaction trans)
    {
      // No filter and no parameters, so names are taken from the whole global-property table.
      return globalPropRepos.GetValues("Name", null, null, true, trans);
    }

    public override GlobalPropertyObject Get(string propName, BeanRepositoryTransaction trans)
    {
      // Filters on the Name key and returns the first row found, with "Client ASC" passed as the
      // filter's second array.
      FilterByKeys filter = new FilterByKeys(new string[] {"Name"}, new string[] {"Client ASC"});
      return (GlobalPropertyObject)globalPropRepos.GetFirstByFilter(filter, new string[] {propName}, trans);
    }
    
    public override void Add(object reposObject, BeanRepositoryTransaction trans)
    {
      GlobalPropertyObject globalPropObj = (GlobalPropertyObject)reposObject;
      // Each write path (Add, Update, Upsert) stamps Last_Modified before delegating, reading the
      // progress value in the same transaction.
      globalPropObj.Last_Modified = getNextStoredProgress(trans);
      base.Add(globalPropObj, trans);
    }
    
    public override void Update(object reposObject, BeanRepositoryTransaction trans)
    {
      GlobalPropertyObject globalPropObj = (GlobalPropertyObject)reposObject;
      globalPropObj.Last_Modified = getNextStoredProgress(trans);
      base.Update(globalPropObj, trans);
    }
    
    public override void Upsert(object reposObject, BeanRepositoryTransaction trans)
    {
      GlobalPropertyObject globalPropObj = (GlobalPropertyObject)reposObject;
      globalPropObj.Last_Modified = getNextStoredProgress(trans);
      base.Upsert(globalPropObj, trans);
    }

    public override void Remove(string propName, BeanRepositoryTransaction trans)
    {
      // Builds a bare object with only Name set, so the row to remove is identified by Name alone.
      GlobalPropertyObject gpo = new GlobalPropertyObject();
      gpo.Name = propName;
      globalPropRepos.Remove(gpo, trans);
    }
    
    private long getNextStoredProgress(BeanRepositoryTransaction trans)
    {
      // Reads the stored end-progress property. Its value is parsed as a double, truncated to long
      // and incremented, so "41" and "41.7" both give 42.
      GlobalPropertyObject gpo = Get("ias_Stored_End_Progress", trans);
      try
      {
        return (long)double.Parse(gpo.Value) + 1;
      }
      catch (System.FormatException)
      {
        // A value that is not numeric text restarts the stamp at 1.
        return 1;
      }
    }
  }
  
  internal class ULSyncStatRepository : SyncStatRepository 
  {
    private BeanRepository syncStatRepos;
    public ULSyncStatRepository(BeanRepositoryFactory factory) 
    {
      // Sync status comes from a single-purpose table, and both Get overloads return its first
      // row.
      syncStatRepos = factory.GetBeanRepository(typeof(SyncStatNoSyncRepositoryDB));
      primaryRepos = syncStatRepos;
    }

    public override SynchronizationStatusObject Get()
    {
      // The overload without a transaction calls the repository's two-argument GetFirstByFilter,
      // so it does not join a caller's transaction.
      return (SynchronizationStatusObject)syncStatRepos.GetFirstByFilter(null, null);
    }
    
    public override SynchronizationStatusObject Get(BeanRepositoryTransaction trans)
    {
      return (SynchronizationStatusObject)syncStatRepos.GetFirstByFilter(null, null, trans);
    }
  }
}
