/*
 * The client's internal interfaces: the bean repositories over the message store, their factory,
 * transactions and data source, the schema helpers that map a bean to its tables, the repository
 * factory and sync agent a manager works through, the INI scanner's listener, and the message
 * objects the repositories hold.
 */
using System;
using System.Collections;
using System.Data;
using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal delegate void ChangeListener(ChangeEvent evt);
    internal delegate void VetoableChangeListener(ChangeEvent evt);

    /// <summary>
    /// Stores and finds beans of one type in the tables of its schema helpers.
    /// </summary>
    interface BeanRepository
    {
        void Add(Object obj);
        void Update(Object obj);
        void Update(String[] propsToUpdate, String[] exprs, Object[] exprParamz, Filter srchFilter, Object[] paramz);
        void Upsert(Object obj);
        void Remove(Object obj);
        void Remove(Filter srchFilter, Object[] paramz);
        void CustomStatement(String sql, Object[] paramz, bool isQuery);
        IEnumerator GetAll();
        IEnumerator GetByFilter(Filter filter, Object[] paramz);
        void Get(Object obj);
        Object GetFirstByFilter(Filter filter, Object[] paramz);
        IEnumerator GetValues(String valueExpr, Filter filter, Object[] paramz, bool distinct);
        Object GetScalar(String valueExpr, Filter filter, Object[] paramz);
        long GetBytes(String valueExpr, Filter filter, Object[] paramz, long offset, long length, byte[] dest);
        void Add(Object obj, BeanRepositoryTransaction transaction);
        void Remove(Object obj, BeanRepositoryTransaction transaction);
        void Remove(Filter srchFilter, Object[] paramz, BeanRepositoryTransaction transaction);
        void CustomStatement(String sql, Object[] paramz, bool isQuery, BeanRepositoryTransaction transaction);
        void Update(Object obj, BeanRepositoryTransaction transaction);
        void Update(String[] propsToUpdate, String[] exprs, Object[] exprParamz, Filter srchFilter, Object[] paramz, BeanRepositoryTransaction transaction);
        Filter GetSubSelect(Filter filter, Object[] paramz, String compColumn, String inColumn, int inColumnOwner, bool notIn);
        void Upsert(Object obj, BeanRepositoryTransaction transaction);
        IEnumerator GetAll(BeanRepositoryTransaction transaction);
        IEnumerator GetByFilter(Filter filter, Object[] paramz, BeanRepositoryTransaction transaction);
        void Get(Object obj, BeanRepositoryTransaction transaction);
        Object GetFirstByFilter(Filter filter, Object[] paramz, BeanRepositoryTransaction transaction);
        IEnumerator GetValues(String valueExpr, Filter filter, Object[] paramz, bool distinct, BeanRepositoryTransaction transaction);
        Object GetScalar(String valueExpr, Filter filter, Object[] paramz, BeanRepositoryTransaction transaction);
        long GetBytes(String valueExpr, Filter filter, Object[] paramz, long offset, long length, byte[] dest, BeanRepositoryTransaction transaction);
        Object[] ExtractValues(FilterByKeys filter, Object obj);
        void AddChangeListener(ChangeListener listener);
        void RemoveChangeListener(ChangeListener listener);
        void AddVetoableChangeListener(VetoableChangeListener listener);
        void RemoveVetoableChangeListener(VetoableChangeListener listener);
    }

    interface BeanRepositoryFactory
    {
        BeanRepositoryTransaction StartTransaction();
        BeanRepository GetBeanRepository(Type reposType);
        void Close();
    }

    interface BeanRepositoryTransaction
    {
        IDbTransaction GetTransaction();
        IDbConnection GetConnection();
        void Commit();
        void Rollback();
    }

    /// <summary>
    /// Hands out database connections.
    /// </summary>
    interface DataSource
    {
        IDbConnection GetConnection();
        void ReturnConnection(IDbConnection conn);
        void Close();
    }

    /// <summary>
    /// Describes the table a bean repository reads and writes, and how it joins the others.
    /// </summary>
    interface SchemaHelper
    {
        string[] IncludeReadableProps { get; }
        string[] ExcludeReadableProps { get; }
        string[] IncludeWritableProps { get; }
        string[] ExcludeWritableProps { get; }
        JoinTypeType JoinType { get; }
        string JoinCondition { get; }
        string TableName { get; }
        string CorrelationName { get; }
        string[] Keys { get; }
    }

    /// <summary>
    /// Creates the repositories and the sync agent of a manager's message store.
    /// </summary>
    interface RepositoryFactory
    {
        MessageRepository CreateMessageRepository();
        GlobalPropsRepository CreateGlobalPropsRepository();
        MessagePropsRepository CreateMessagePropsRepository();
        SyncStatRepository CreateSyncStatRepository();
        HistoryRepository CreateHistoryRepository();
        SyncAgent CreateSyncAgent();
        void Open();
        BeanRepositoryTransaction StartTransaction();
        void Close();
    }

    /// <summary>
    /// Synchronizes the message store with the server.
    /// </summary>
    interface SyncAgent
    {
        bool Synchronize();
        void ExecuteDeleteEngine();
        String PollLightWeightNotifier(String mlAddress);
        void SendSystemMessage(RepositoryManagerBase mgr, String content, MessageType msgType);
        bool CanSynchronize(long reposSize, long msgSize);
        void Initialize(AgentParams agentParams);
        void Close();
    }

    interface INIScannerListener
    {
        void NewSection(string sectionName);
        void KeyValue(string key, string val);
    }

    /// <summary>
    /// A message's content: its body and properties.
    /// </summary>
    interface ContentObject : BaseMessageObject
    {
    }

    /// <summary>
    /// A message's delivery: where it goes and how far it got.
    /// </summary>
    interface DeliveryObject : BaseMessageObject
    {
        int Status { get; set; }
        DateTime StatusTime { get; set; }
        int Kind { get; set; }
    }
}
