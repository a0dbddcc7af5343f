/*
 * The managers that QAManagerFactory hands out: what every manager offers (QAManagerBase), the
 * plain manager with its acknowledgement modes (QAManager) and the transactional manager
 * (QATransactionalManager), with the listeners they call and the queue depth filters.
 */
namespace iAnywhere.QAnywhere.StandAloneClient
{
    using System.Collections;

    /// <summary>
    /// How received messages are acknowledged.
    /// </summary>
    public enum AcknowledgementMode
    {
	EXPLICIT_ACKNOWLEDGEMENT,
	IMPLICIT_ACKNOWLEDGEMENT,
	TRANSACTIONAL
    }

    /// <summary>
    /// Which messages GetQueueDepth counts.
    /// </summary>
    public enum QueueDepthFilter
    {
	ALL,
	INCOMING,
	OUTGOING
    }

    public delegate void MessageListener(QAMessage msg);
    public delegate void MessageListener2(QAManagerBase mgr, QAMessage msg);
    public delegate void ExceptionListener(QAException exception, QAMessage msg);
    public delegate void ExceptionListener2(QAManagerBase mgr, QAException exception, QAMessage msg);

    /// <summary>
    /// What every manager offers.
    /// </summary>
    public interface QAManagerBase
    {
	void Start();
	void Stop();
	void Close();

	QABinaryMessage CreateBinaryMessage();
	QATextMessage CreateTextMessage();

	QAMessage GetMessage(string address);
	QAMessage GetMessageTimeout(string address, long timeout);
	QAMessage GetMessageNoWait(string address);
	QAMessage GetMessageBySelectorNoWait(string address, string selector);
	QAMessage GetMessageBySelector(string address, string selector);
	QAMessage GetMessageBySelectorTimeout(string address, string selector, long timeout);

	void PutMessage(string address, QAMessage msg);
	void PutMessageTimeToLive(string address, QAMessage msg, long ttl);

	int GetQueueDepth(QueueDepthFilter qdf);
	int GetQueueDepth(string address, QueueDepthFilter qdf);

	IEnumerator BrowseMessages(string address);
	IEnumerator BrowseMessages();
	IEnumerator BrowseMessagesByQueue(string address);
	IEnumerator BrowseMessagesByID(string msgid);
	IEnumerator BrowseMessagesBySelector(string selector);

	void CancelMessage(string msgid);
	void TriggerSendReceive();

	void SetMessageListener(string address, MessageListener listener);
	void SetMessageListenerBySelector(string address, string selector, MessageListener listener);
	void SetMessageListener2(string address, MessageListener2 listener);
	void SetMessageListenerBySelector2(string address, string selector, MessageListener2 listener);
	void SetExceptionListener(string address, ExceptionListener listener);
	void SetExceptionListener2(string address, ExceptionListener2 listener);

	void SetProperty(string name, string val);

	bool GetBooleanStoreProperty(string propName);
	sbyte GetSbyteStoreProperty(string propName);
	short GetShortStoreProperty(string propName);
	int GetIntStoreProperty(string propName);
	long GetLongStoreProperty(string propName);
	float GetFloatStoreProperty(string propName);
	double GetDoubleStoreProperty(string propName);
	string GetStringStoreProperty(string propName);
	bool PropertyExists(string propName);
	void SetStoreProperty(string propName, object val);
	void SetBooleanStoreProperty(string propName, bool val);
	void SetSbyteStoreProperty(string propName, sbyte val);
	void SetShortStoreProperty(string propName, short val);
	void SetIntStoreProperty(string propName, int val);
	void SetLongStoreProperty(string propName, long val);
	void SetFloatStoreProperty(string propName, float val);
	void SetDoubleStoreProperty(string propName, double val);
	void SetStringStoreProperty(string propName, string val);
	IEnumerator GetStorePropertyNames();
    }

    /// <summary>
    /// A manager whose received messages are acknowledged implicitly or explicitly.
    /// </summary>
    public interface QAManager : QAManagerBase
    {
	void Open(AcknowledgementMode mode);
	void Acknowledge(QAMessage msg);
	void AcknowledgeUntil(QAMessage msg);
	void AcknowledgeAll();
	void Recover();
    }

    /// <summary>
    /// A manager whose sent and received messages take effect on Commit.
    /// </summary>
    public interface QATransactionalManager : QAManagerBase
    {
	void Open();
	void Commit();
	void Rollback();
    }
}
