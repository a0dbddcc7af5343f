/*
 * Declares the message-table operations, most keyed by message id and each taking the caller's
 * transaction, on top of BaseRepository's generic calls. Queries that return several ids hand back
 * an IEnumerator, while GetDelivery and GetContent return narrower interface views of a message
 * row.
 */
using System.Collections;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Repository for messages.
    /// </summary>
    abstract class MessageRepository : BaseRepository
    {
        public abstract MessageObject Get(string msgid, BeanRepositoryTransaction trans);

        /// <summary>
        /// paramz fills the filter's placeholders; Filter.createParametersHolder builds an array of
        /// the matching length.
        /// </summary>
        public abstract MessageObject Get(Filter srchFilter, object[] paramz, BeanRepositoryTransaction trans);

        public abstract DeliveryObject GetDelivery(string msgid, BeanRepositoryTransaction trans);

        public abstract ContentObject GetContent(string msgid, BeanRepositoryTransaction trans);

        public abstract long GetContentBytes(string msgid, long readIndex, byte[] dest, BeanRepositoryTransaction trans);

        public abstract long GetContentBytesByChunk(string msgid, int seqNo, long readIndex, byte[] dest, int length, BeanRepositoryTransaction trans);

        public abstract void AddContentBytes(MessageObject mdobj, BeanRepositoryTransaction trans);

        /// <summary>
        /// Overloads the inherited Add(Object, ...): a call whose argument is declared as
        /// MessageObject binds here, while one declared as Object still binds to the virtual base
        /// method.
        /// </summary>
        public abstract void Add(MessageObject mdobj, BeanRepositoryTransaction trans);

        public abstract IEnumerator GetMsgIdsByQueue(string queue, BeanRepositoryTransaction trans);

        public abstract IEnumerator GetMsgIdsById(string msgid, BeanRepositoryTransaction trans);

        public abstract IEnumerator GetMsgIdsBySelector(string selectorSQL, ArrayList propRefs, BeanRepositoryTransaction trans);

        public abstract IEnumerator GetMsgIds(BeanRepositoryTransaction trans);

        public abstract int CountAllIncoming(string queue, string agentId, BeanRepositoryTransaction trans);

        public abstract int CountAllOutgoing(string queue, string agentId, BeanRepositoryTransaction trans);

        public abstract int CountIncoming(string queue, string agentId, BeanRepositoryTransaction trans);

        public abstract int CountOutgoing(string queue, string agentId, BeanRepositoryTransaction trans);

        /// <summary>
        /// Same overload rule as Add: the argument's declared type decides whether this or the
        /// inherited virtual Update is called.
        /// </summary>
        public abstract void Update(MessageObject mdobj, BeanRepositoryTransaction trans);

        public abstract void UpdateDelivery(DeliveryObject dobj, BeanRepositoryTransaction trans);

        public abstract void UpdateContent(ContentObject mobj, BeanRepositoryTransaction trans);

        public abstract bool CanCancelMessages(string[] msgIds, BeanRepositoryTransaction trans);
    }
}
