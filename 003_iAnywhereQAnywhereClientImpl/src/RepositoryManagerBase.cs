using System;

using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using iAnywhere.QAnywhere.StandAloneClient;


namespace iAnywhere.QAnywhere.ClientImpl
{
    internal abstract class RepositoryManagerBase : QAManagerBase
    {
        protected Object mgrLock = new Object();

        protected MessageRepository msgRepos = null;
        protected GlobalPropsRepository globalPropRepos = null;
        protected MessagePropsRepository msgPropsRepos = null;
        protected HistoryRepository historyRepos = null;
        protected SyncStatRepository syncStatRepos = null;
        protected SyncAgent syncAgent = null;
        protected RepositoryFactory reposFactory = null;
        protected string agentId = null;
        protected string receiverid = null;
        protected bool isOpen = false;
        protected AcknowledgementMode mode;

        protected Hashtable props = new Hashtable();

        protected bool syncOnEndTrans = false;
        private static Hashtable storeIdsInUse;
        private static object storeIdsLock = new object();

        private Hashtable msgListeners = new Hashtable();

        private AgentParams agentParams = null;
        private Logger logger = null;

        private SyncThread syncThreadObj = null;
        private Thread syncThread = null;

        private MsgListenerThread msgListenerThreadObj = null;
        private Thread msgListenerThread = null;

        private DeleteThread deleteThreadObj = null;
        private Thread deleteThread = null;

        private NotificationThread notifThreadObj = null;
        private Thread notifThread = null;

        private LightWeightPollThread lwpollThreadObj = null;
        private Thread lwpollThread = null;

        private StoreTypes storeType = StoreTypes.ULTRALITE;

        private int compressionLevel = 0;
        private long maxInMemory = 0;
        private int maxDeliveryCount = -1;

        //
        //  Operations provided by subclasses
        //

        protected abstract QAMessage GetMessageByFilterNoWait(Filter filter, object[] paramz, AcknowledgementMode mode);

        internal abstract BeanRepositoryTransaction StartSubTransaction();

        internal abstract void EndSubTransaction();

        internal abstract void CleanUpSubTransaction();

        // Constructor
        // Instantiate and initialize instance variables

        internal RepositoryManagerBase()
        {
            lock (storeIdsLock) {
            if (storeIdsInUse == null) {
                storeIdsInUse = new Hashtable();
            }
            }

            syncOnEndTrans = false;
            msgListeners = new Hashtable();
            reposFactory = new RepositoryFactoryDB(this);
            msgRepos = null;
            globalPropRepos = null;
            msgPropsRepos = null;
            historyRepos = null;
            syncStatRepos = null;
            syncAgent = null;
            isOpen = false;
            props = new Hashtable();
            logger = null;
            syncThreadObj = null;
            syncThread = null;
            msgListenerThreadObj = null;
            msgListenerThread = null;
            deleteThreadObj = null;
            deleteThread = null;
            notifThreadObj = null;
            notifThread = null;
            lwpollThreadObj = null;
            lwpollThread = null;

            storeType = StoreTypes.ULTRALITE;
            compressionLevel = 0;
            maxInMemory = 0;
            maxDeliveryCount = -1;
        }

        // Destructor

        ~RepositoryManagerBase()
        {
            if ( isOpen ) {
                Close();
            }
        }

        //
        //  Client API functions
        //

        public void Start()
        {
            lock (mgrLock) {
                CheckIsOpen();
            }

            try {                
                if (msgListenerThreadObj == null) {
                    msgListenerThreadObj = new MsgListenerThread(this);
                    msgListenerThread = new Thread(msgListenerThreadObj.ThreadProc);
                    msgListenerThreadObj.State = ThreadStates.STATE_STARTED;
                    msgListenerThread.Start();
                }
                else {
                    msgListenerThreadObj.State = ThreadStates.STATE_STARTED;
                }
                
            }
            catch (ThreadStateException) {
                msgListenerThreadObj = null;
                ThrowError(ResMan.GetString(ResID.SHRD_T0001), ErrorCodes.THREAD);
            }

            // Log the results.
            LogInfo(ResMan.GetString(ResID.SHRD_I0003));
        }

        public void Stop()
        {
            if ( msgListenerThreadObj == null ) {
                return;
            }

            lock (mgrLock) {
                CheckIsOpen();
                msgListenerThreadObj.State = ThreadStates.STATE_STOPPED;
            }
            LogInfo(ResMan.GetString(ResID.SHRD_I0004));
        }


        public virtual void Close()
        {
            try {
                lock (mgrLock) {
                if ( !isOpen ) {
                    return;
                }
                }

                StopThreads();

                if ( syncThreadObj != null ) {
                    syncThreadObj.State = ThreadStates.STATE_CLOSED;
                    syncThreadObj.NotifyThread();
                    syncThread.Join();
                }

                if ( msgListenerThreadObj != null ) {
                    msgListenerThreadObj.State = ThreadStates.STATE_CLOSED;
                    msgListenerThreadObj.NotifyThread();
                    msgListenerThread.Join();
                }

                if ( deleteThreadObj != null ) {
                    deleteThreadObj.State = ThreadStates.STATE_CLOSED;
                    deleteThreadObj.NotifyThread();
                    deleteThread.Join();
                }

                if ( lwpollThreadObj != null ) {
                    lwpollThreadObj.State = ThreadStates.STATE_CLOSED;
                    lwpollThreadObj.NotifyThread();
                    lwpollThread.Join();
                }

                if ( notifThreadObj != null ) {
                    string cmd = "[_unregister_recipient_]ackport=" +
                                  agentParams.ListenerReceivePort +
                                  ";" + agentId + "1";
                    SendUDPCommand(cmd, 1);
                    
                    notifThreadObj.State = ThreadStates.STATE_CLOSED;
                    notifThreadObj.NotifyThread();
                    notifThread.Join();
                }

                lock (mgrLock) {
                deleteThreadObj = null;
                deleteThread = null;
                notifThreadObj = null;
                notifThread = null;
                lwpollThreadObj = null;
                lwpollThread = null;
                msgListenerThreadObj = null;
                msgListenerThread = null;
                syncThreadObj = null;
                syncThread = null;

                isOpen = false;

                // aka sync client
                if ( syncAgent != null ) {
                    syncAgent.Close();
                    syncAgent = null; 
                }

                reposFactory.Close();

                lock (storeIdsLock) {
                if (storeIdsInUse[agentId] == this) {
                    storeIdsInUse.Remove(agentId);
                }
                }

                // Print message that the store has been closed
                LogInfo(ResMan.GetString(ResID.SHRD_I0012), 3);
                }
            }
            catch(QAException ex)
            {
                LogError(ResMan.GetString(ResID.SHRD_E7003), ex.Message, ErrorCodes.TERM);
            }
        }

        //
        //	QueueManager Interface (with default implemenations when compatible with subclasses)
        //

        /**
         * Create a binary message with an empty message body.
         */
        public QABinaryMessage CreateBinaryMessage()
        {
            QABinaryMessage msg = new SimpleBinaryMessage(agentId, this);

            return msg;
        }

        /**
         * Create a text message with an empty message body.
         */
        public QATextMessage CreateTextMessage()
        {
            QATextMessage msg = new SimpleTextMessage(agentId, this);

            return msg;
        }


        //
        //	QueueReceiver Interface (with default implementations if compatible with subclasses)
        //

        /**
         * Get the first message from the queue.
         * This is a non-selective get and is equivalent to:
         * getMessage(<queue name>, null).
         * If there are no messages, this method will block until a message arrives.
         */
        public QAMessage GetMessage(string address)
        {
            return GetMessageBySelector(address, null);
        }

        /**
         * Get the first message from the queue with an options timeout.
         * This is a non-selective get and is equivalent to:
         * getMessage(<queue name>, null, <timeout>).
         * If there are no messages, this method will block untila message arrives or until the
         * specified timeout period elapses.
         */
        public QAMessage GetMessageTimeout(string address, long timeout)
        {
            return GetMessageBySelectorTimeout(address, null, timeout);
        }

        /**
         * Get the first message from the queue, without blocking.
         * This is a non-selective get and is equivalent to:
         * getMessageNoWait(<queue name>, null);
         */
        public QAMessage GetMessageNoWait(string address)
        {
            return GetMessageNoWait(address, mode, null);
        }

        /**
         * Get the first message from the queue that matches the given selector, without blocking.
         * If there is no message that matches the selector, null is returned.
         *
         */
        public QAMessage GetMessageBySelectorNoWait(string address, string selector)
        {
            return GetMessageNoWait(address, mode, selector);
        }

        /**
         * Get the first message from the queue that matches the given selector.
         * If there is no message that matches the selector, this method will block untila a message
         * arrives or until the specified timeout period elapses.
         */
        public QAMessage GetMessageBySelector(string address, string selector)
        {
            while ( true ) {
                QAMessage msg = GetMessageNoWait(address, mode, selector);
                if ( msg != null ) {
                    return msg;
                }

                WaitOn(5000);
            }
        }
        
        /**
         * Get the first message from the queue with a specified selector and within an options timeout interval.
         * This method basically calls getMessageBySelectorNoWait repeatedly until the timeout elapse.
         *
         */
        public QAMessage GetMessageBySelectorTimeout(string address, string selector, long timeout)
        {
            DateTime stop = DateTime.Now.AddMilliseconds(timeout);
            while (true)
            {
                long remaining = (long)(stop - DateTime.Now).TotalMilliseconds;
                if (remaining <= 0)
                {
                    break;
                }
                QAMessage msg = GetMessageNoWait(address, mode, selector);
                if (msg != null)
                {
                    return msg;
                }
                WaitOn((int)Math.Min(remaining, 5000));
            }
            // This is to get around the timeout issue in case the DateTime.Now
            // has been set to a time later than the time the timeout calculation started
            // This should ensure that the timeout is reasonable.
            return GetMessageNoWait(address, mode, selector);
        }


        //
        //	QueueSender implementation
        //

        public void PutMessage(string address, QAMessage msg)
        {
            PutMessageTimeToLive(address, msg, 0);
        }

        /**
         * Put a message into a queue with a specific time-to-live.
         */        
        public void PutMessageTimeToLive(string address, QAMessage msg, long ttl)
        {
            lock (mgrLock) {
            CheckIsOpen();

            MessageObject[] mdobjs = ProcessMessage(address, msg, ttl);

            // Now do the repository operations.
            try {
                BeanRepositoryTransaction trans = StartSubTransaction();

                for ( int i = 0; i < mdobjs.Length; i++ ) {
                    AddMessageObjectToRepository(msg, mdobjs[i], trans);
                }

                EndSubTransaction();
            }
            catch(BeanRepositoryException ex)
            {
                // The transaction is rolled back in CleanUpSubTransaction.

                // Throw the right exception type.
                ThrowError(ResMan.GetString(ResID.SHRD_E7005), ex.Message, ErrorCodes.PUT_MSG, ex.ErrorCode);
            }
            finally
            {
                CleanUpSubTransaction();
            }
            } // lock
        }

        //
        //	MessageBrowser Interface
        //

        /**
         * Determine the number of messages in a queue.
         * <p>
         * There are distinct operations on the queue:
         *
         * INCOMING - received by a local queue from the MobiLink Outbox
         *
         * OUTGOING - sent by a local queue to the MobiLink Inbox
         *
         */
        public int GetQueueDepth(QueueDepthFilter qdf)
        {
            return GetQueueDepth(null, qdf);
        }

        public int GetQueueDepth(string address, QueueDepthFilter qdf)
        {
            CheckIsOpen();
            
            // StoreID needs to be set in order for the call to work
            if ( agentId == null )
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E7010), ErrorCodes.QD_STOREID);
            }

            int ret = 0;    // increment by incoming and outgoing queue depths

            lock (mgrLock) {
            CheckIsOpen();
            
            try
            {
                BeanRepositoryTransaction trans = StartSubTransaction();
                if ((qdf == QueueDepthFilter.INCOMING) || (qdf == QueueDepthFilter.ALL))
                {
                    string addr = address;
                    if (addr == null)
                    {
                        addr = Utility.ToCanonicalAddress(agentId + "\\System");
                        ret = msgRepos.CountAllIncoming(addr, agentId, trans);
                    }
                    else
                    {
                        // Convert to canonical form that are stored in the repository.
                        // If the address does not contain a store id, add my store's id.
                        addr = TransformAddress(addr);
                        addr = Utility.ToCanonicalAddress(addr);
                        ret = msgRepos.CountIncoming(addr, agentId, trans);
                    }
                    
                    if (ret < 0)
                    {
                        ThrowError(ResMan.GetString(ResID.SHRD_E7011), ErrorCodes.QUEUE_DEPTH);
                    }
                        
                }

                if ((qdf == QueueDepthFilter.OUTGOING) || (qdf == QueueDepthFilter.ALL))
                {
                    string addr = address;
                    if (addr == null)
                    {
                        addr = Utility.ToCanonicalAddress(agentId + "\\%");
                        ret += msgRepos.CountAllOutgoing(addr, agentId, trans);
                    }
                    else
                    {
                        // Convert to canonical form that are stored in the repository.
                        // If the address does not contain a store id, add my store's id.
                        addr = TransformAddress(addr);
                        addr = Utility.ToCanonicalAddress(addr);
                        ret += msgRepos.CountOutgoing(addr, agentId, trans);
                    }

                    if (ret < 0)
                    {
                        ThrowError(ResMan.GetString(ResID.SHRD_E7011), ErrorCodes.QUEUE_DEPTH);
                    }
                }
                
                EndSubTransaction();
            }
            catch (BeanRepositoryException ex)
            {
                // Throw the right exception type.
                ThrowError(ResMan.GetString(ResID.SHRD_E7011), ex.Message, ErrorCodes.QUEUE_DEPTH, ex.ErrorCode);
            }
            finally
            {
                CleanUpSubTransaction();
            }
            } // lock

            return ret;
        }

        public IEnumerator BrowseMessages(string address)
        {
            return BrowseMessagesByQueue(address);
        }

        public IEnumerator BrowseMessages()
        {
            lock (mgrLock) {
            CheckIsOpen();

            return new BrowseEnumerator(BrowseTypes.BROWSE_ALL, null, this);
            }
        }

        public IEnumerator BrowseMessagesByQueue(string address)
        {
            lock (mgrLock) {
            CheckIsOpen();

            return new BrowseEnumerator(BrowseTypes.BROWSE_BY_QUEUE, Utility.ToCanonicalAddress(TransformAddress(address)), this);
            }
        }

        public IEnumerator BrowseMessagesByID(string msgid)
        {
            lock (mgrLock) {
            CheckIsOpen();

            return new BrowseEnumerator(BrowseTypes.BROWSE_BY_ID, msgid, this);
            }
        }

        public IEnumerator BrowseMessagesBySelector(string selector)
        {
            lock (mgrLock) {
            CheckIsOpen();

            return new BrowseEnumerator(BrowseTypes.BROWSE_BY_SELECTOR, selector, this);
            }
        }

        //
        //	MessageCancellor
        //

        /**
         * Attempt to cancel a message send.
         * if the message has been sent and we are in plenty of time to recall it, send
         * a cancellation request to the server. No first class cancel support.
         */
        public void CancelMessage(string msgid)
        {
            lock (mgrLock) {
            CheckIsOpen();

            MessageObject delivery = null;

            // Find the outgoing message with that MessageID.
            try {
                BeanRepositoryTransaction trans = StartSubTransaction();

                // Find the message.
                try {
                    delivery = msgRepos.Get(msgid, trans);
                }
                catch(NotFoundException ) {
                    // Note, this is not a reportable error.
                    // Just return as if the message did not implicitly exist.
                    EndSubTransaction();
                    return;
                }

                if (!((delivery.Status == StatusCodes.CREATED) &&
                    (delivery.SyncStatus != (int)SynchronizationStatusCodes.PULL_PENDING)))
                {
                    ThrowError(ResMan.GetString(ResID.SHRD_E7014), ErrorCodes.CANCEL_SENT);
                }

                // Convert message to UnackedMsg class to handle multi-part messages
                UnackedMsg msg = new UnackedMsg(delivery);
                string[] msgPartIds = msg.MsgPartIds;

                // See if syncing has occurred!
                if (msgRepos.CanCancelMessages(msgPartIds, trans)) {
                    
                    // similar to updating a delivery from other target types
                    delivery.Status = StatusCodes.CANCELED;
                    delivery.StatusTime = System.DateTime.Now;
                    // take out the target.
                    delivery.Target = delivery.Originator;
                    // The message hasn't been uploaded yet, so lets return the sync state
                    // to NONE so we don't upload it.
                    delivery.SyncStatus = (int)SynchronizationStatusCodes.NONE;
                    msgRepos.UpdateDelivery(delivery, trans);
                    
                    historyRepos.Add(delivery, trans);
                    
                    // Make the timer thread do a download
                    UpdateMultiMsgParts(msg, trans);
                    SetSyncFlag((int)SynchronizationStatusCodes.REPOS_CHG, true);
                    
                } else {
                    // about to sync.    Do not cancel msg.
                    ThrowError(ResMan.GetString(ResID.SHRD_E7014), ErrorCodes.CANCEL_SENT);
                }
                EndSubTransaction();
                LogInfo(ResMan.GetString(ResID.SHRD_I0027, msgid), 6);
               
            }
            catch(BeanRepositoryException ex) {
                ThrowError(ex.Message, ResMan.GetString(ResID.SHRD_E7015), ErrorCodes.CANCEL_MSG, ex.ErrorCode);
            }            
            finally {
                CleanUpSubTransaction();
            }
            } // lock
        }

        //
        //	Extra Methods Not Part Of The Top Level Interfaces
        //

        /**
         * Gets the current acknowledgement mode.
         */
        public AcknowledgementMode Mode
        {
            get { return mode; }
        }

        /**
         * Trigger a send/receive of messages.
         */
        public virtual void TriggerSendReceive()
        {
            lock (mgrLock) {
            CheckIsOpen();

            SetSyncFlag((int)SynchronizationStatusCodes.SEND_RECV_TRIGGERED, false);
            }
        }

        /**
         * Set a message listener for the specified queue.
         * The listeners get called when a new message arrives.
         */
        public void SetMessageListener(string address, MessageListener listener)
        {
            InternalSetMessageListener(address, null, listener, 1);
        }
        
        /**
         * Set a message listener for messages with a particular selector for the specified queue.
         * The listeners get called when a new message arrives.
         */
        public void SetMessageListenerBySelector(string address, string selector, MessageListener listener)
        {
            // Add the listener to the list of message listeners.
            InternalSetMessageListener(address, selector, listener, 1);
        }

        public void SetMessageListener2(string address, MessageListener2 listener)
        {
            InternalSetMessageListener(address, null, listener, 2);
        }
            
        public void SetMessageListenerBySelector2(string address, string selector, MessageListener2 listener)
        {
            InternalSetMessageListener(address, selector, listener, 2);
        }
            
        /**
         * Set an exception listener for the specified queue.
         * The listeners get called when an exception occurs.
         */
        public void SetExceptionListener(string address, ExceptionListener listener)
        {
            InternalSetExceptionListener(address, listener, 1);
        }

        public void SetExceptionListener2(string address, ExceptionListener2 listener)
        {
            InternalSetExceptionListener(address, listener, 2);
        }
            
                /*******************
        * Begin property APIs
        *******************/
        
        /**
         * Setting a property means to create an entry in the local options table.
         *
         * Call this function BEFORE store is opened.
         * @param name - name of the option
         * @param val - value corresponding to the name
         * @return void - no value returned; can throw exception if set operation failed
         */
        public void SetProperty(string name, string val)
        {
            if ( isOpen) {
                ThrowError(ResMan.GetString(ResID.SHRD_E7000), ErrorCodes.ALREADY_OPEN);
            }
    
            if ( !IsValidParameter(name) ) {
                ThrowError(ResMan.GetString(ResID.SHRD_E7002, name), ErrorCodes.BAD_PROP);
            }
    
            props[name] = val;
        }

        /**
         * Gets a store-wide proprty property that was previously set. Returns an object.   
         * @param propName the name of the store-wide property we want to get.
         * @return Object, which is the typed value represented as a string in the repository.
         */    
        public object GetStoreProperty(string propName)
        {
            return GetStringStoreProperty(propName);
        }

        /**
         * Gets a store-wide boolean property that was previously set.  
         * <p>
         * This method follows the following rules for converting other types to Boolean:<br>
         *
         * Strings that match "1" are given the value true. <p>
         * Strings that match "0" are given the value false. <p>
         *
         * Anything else throws an error.
         *
         * @param propName the name of the store-wide property we want to get.
         * @return boolean, can throw an error as well if boolean is malformed
         * @sa SetStoreProperty
         */
        public bool GetBooleanStoreProperty(string propName)
        {
            bool value = false;
            try
            {
                string val = CheckPropertyExists(propName);

                if (val == "1")
                {
                    value = true;
                }
                else if (val == "0")
                {
                    value = false;
                }
                else
                {
                    // Hey, that is not a Boolean
                    throw new FormatException();
                }
            }
            catch (System.FormatException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            return value;
        }

        /**
         * Gets a store-wide sbyte that was previously set.
         * 
         * @param propName the property that was previously set.
         * @return sbyte.
         */
        public sbyte GetSbyteStoreProperty(string propName)
        {
            sbyte value = 0;
            try
            {
                value = sbyte.Parse(CheckPropertyExists(propName));
            }
            catch (System.FormatException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            catch (System.OverflowException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            return value;
        }

        /**
         * Gets a store-wide short that was previously set.
         * 
         * @param propName the property that was previously set.
         * @return short.
         */
        public short GetShortStoreProperty(string propName)
        {
            short value = 0;
            try
            {
                value = short.Parse(CheckPropertyExists(propName));
            }
            catch (System.FormatException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            catch (System.OverflowException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            return value;
        }

        /**
         * Gets a store-wide int that was previously set.
         * 
         * @param propName the property that was previously set.
         * @return interror
         */
        public int GetIntStoreProperty(string propName)
        {
            int value = 0;
            try
            {
                value = int.Parse(CheckPropertyExists(propName));
            }
            catch (System.FormatException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            catch (System.OverflowException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            return value;
        }

        /**
         * Gets a store-wide long that was previously set.
         * 
         * @param propName the property that was previously set.
         * @return long.
         */
        public long GetLongStoreProperty(string propName)
        {
            long value = 0;
            try
            {
                value = long.Parse(CheckPropertyExists(propName));
            }
            catch (System.FormatException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            catch (System.OverflowException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            return value;
        }

        /**
         * Gets a store-wide float that was previously set.
         * 
         * @param propName the property that was previously set.
         * @return float.
         */
        public float GetFloatStoreProperty(string propName)
        {
            float value = 0.0f;
            try
            {
                value = float.Parse(CheckPropertyExists(propName));
            }
            catch (System.FormatException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            catch (System.OverflowException)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            return value;
        }

        /**
         * Gets a store-wide double that was previously set.
         * 
         * @param propName the property that was previously set.
         * @return double.
         */
        public double GetDoubleStoreProperty(string propName)
        {
            double value = 0.0;
            try
            {
                value = double.Parse(CheckPropertyExists(propName));
            }
            catch (System.FormatException) {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            catch (System.OverflowException) {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8007, propName), ErrorCodes.GET_PROP);
            }
            return value;
        }

        /**
         * Gets a store-wide string that was previously set.
         * 
         * @param propName the property that was previously set.
         * @return string.
         */
        public string GetStringStoreProperty(string propName)
        {
            CheckIsOpen();

            // Assert: properties should be non-empty and at most 128 chars
            if ( propName == null || propName.Length == 0 ) {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001), ResMan.GetString(ResID.SHRD_E8007, propName),
                    ErrorCodes.GET_PROP);
            }

            if ( propName.Length > 128 ) {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001), ResMan.GetString(ResID.SHRD_E8007, propName),
                    ErrorCodes.GET_PROP);
            }

            lock (mgrLock) {
            CheckIsOpen();

            // See if we contain the property
            if ( props[propName] != null ) {
                return (string)props[propName];
            }

            // We do not contain it so we ask our Store.
            GlobalPropertyObject retVal = GetStorePropertyObject(propName) ;
            if ( retVal != null ) {
                string value = retVal.Value;

                // Update our gradually increasing cache
                props[propName] = value;
                return value;
            }

            // Try default level.
            int dotpos = propName.IndexOf(".");
            if ( (0 <= dotpos) && (dotpos < propName.Length - 1) )
            {
                string level1 = propName.Substring(0, dotpos) + ".Type";

                // See if we contain the property
                string levelval = null;
                if ( props[level1] != null ) {
                    levelval = (string)props[level1];
                }
                else {
                    // We do not contain it so we ask our Store.
                    GlobalPropertyObject retVal1 = GetStorePropertyObject(level1);
                    if ( retVal1 != null ) {
                        string value = retVal1.Value;

                        props[level1] = value;
                        levelval = value;
                    }
                }

                if (levelval != null)
                {
                    string level2 = levelval + "." + propName.Substring(dotpos + 1);

                    // See if we contain the property
                    if ( props[level2] != null ) {
                        return (string)props[level2];
                    }
                    
                    // We do not contain it so we ask our Store.
                    GlobalPropertyObject retVal2 = GetStorePropertyObject(level2);
                    if ( retVal2 != null ) {
                        string value = retVal2.Value;
                        
                        // Update our gradually increasing cache
                        props[level2] = value;
                        return value;
                    }
                }
            }
            } // lock

            return null;
        }
            
            
        /**
         * @return true if the specified property exists. In other words the
         * value was set by the setStoreProperty OR the default value (e.g. the
         * properties loaded on startup).
         *
         * @param propName the property name to check
         * @return returns whether a store-wide property exists.
         */
        public bool PropertyExists(string propName)
        {
            return (GetStringStoreProperty(propName) != null);
        }
            
        /**
         * Sets a store-wide property, which is stored permanently in the repository.
         *
         * Note that these property can be sychronized with other stores if store-wide
         * property synchronization is enabled in the applicationUser Store options.
         *
         * @param propName the name of the property to be set.
         *
         * @param val the value of the store property. The value may be null.
         *
         * @return void.
         */
        public void SetStoreProperty(string propName, object val)
        {
            CheckIsOpen();

            if ( val == null ) {
                SetStringStoreProperty(propName, null);
            }
            else {
                Type type = val.GetType();
                switch (Type.GetTypeCode(type)) {
                case TypeCode.Boolean:
                    SetBooleanStoreProperty(propName, (Boolean)val);
                    break;
                case TypeCode.Byte:
                    SetShortStoreProperty(propName, (byte)val);
                    break;
                case TypeCode.Char:
                    SetStringStoreProperty(propName, new string((char)val, 1));
                    break;
                case TypeCode.Decimal:
                    {
                        Decimal dval = (Decimal)val;
                        try {
                            SetIntStoreProperty(propName, Decimal.ToInt32(dval));
                        }
                        catch (OverflowException) {
                            try {
                                SetLongStoreProperty(propName, Decimal.ToInt64(dval));                                
                            }
                            catch (OverflowException) {
                                SetDoubleStoreProperty(propName, Decimal.ToDouble(dval));                                
                            }                                                        
                        }
                    }
                    break;
                case TypeCode.Double:
                    SetDoubleStoreProperty(propName, (Double)val);
                    break;
                case TypeCode.Empty:
                    SetStringStoreProperty(propName, null);
                    break;
                case TypeCode.Int16:
                    SetShortStoreProperty(propName, (Int16)val);
                    break;
                case TypeCode.Int32:
                    SetIntStoreProperty(propName, (Int32)val);
                    break;
                case TypeCode.Int64:
                    SetLongStoreProperty(propName, (Int64)val);
                    break;
                case TypeCode.SByte:
                    SetSbyteStoreProperty(propName, (sbyte)val);
                    break;
                case TypeCode.Single:
                    SetFloatStoreProperty(propName, (Single)val);
                    break;
                case TypeCode.String:
                    SetStringStoreProperty(propName, (string)val);
                    break;
                case TypeCode.UInt16:
                    SetIntStoreProperty(propName, (ushort)val);
                    break;
                case TypeCode.UInt32:
                    SetLongStoreProperty(propName, (uint)val);
                    break;
                case TypeCode.UInt64:
                    SetLongStoreProperty(propName, (Int64)(ulong) val);
                    break;
                default:
                    SetStringStoreProperty(propName, val.ToString());
                    break;
                }
            }
        }

        /**
         * Sets a store-wide boolean property that is stored permanently in the repository.
         *
         * @param propName the name of the property to be set.
         * @param val value the boolean value set to the property.
         * @return void
         * @sa GetBooleanStoreProperty
         */
        public void SetBooleanStoreProperty(string propName, bool val)
        {
            SetStringStoreProperty(propName, (val ? "1" : "0"));
        }

        /**
         * Sets a store-wide sbyte property, which is stored permanently in the repository.
         *
         * @param propName the name of the property to be set.
         * @param val the value of the sbyte property.
         * @return void
         * @sa GetSbyteStoreProperty
         */
        public void SetSbyteStoreProperty(string propName, sbyte val)
        {
            SetStringStoreProperty(propName, val.ToString());
        }

        /**
         * Sets a store-wide short property, which is stored permanently in the repository.
         *
         * @param propName the name of the property to be set.
         * @param val the value of the short property.
         * @return void
         * @sa GetShortStoreProperty
         */
        public void SetShortStoreProperty(string propName, short val)
        {
            SetStringStoreProperty(propName, val.ToString());
        }
        
        /**
         * Sets an store-wide int property, which is stored permanently in the repository.
         *
         * @param propName the name of the property to be set.
         * @param val the value of the int property.
         * @return void
         * @sa GetIntStoreProperty
         */
        public void SetIntStoreProperty(string propName, int val)
        {
            if (propName.Equals("ias_MaxDeliveryAttempts")) {
                this.maxDeliveryCount = val;
            }
            SetStringStoreProperty(propName, val.ToString());
        }

        /**
         * Sets an store-wide long property, which is stored permanently in the repository.
         * 
         * @param propName the name of the property to be set.
         * @param val the value of the long property.
         * @return void
         * @sa GetLongStoreProperty
         */
        public void SetLongStoreProperty(string propName, long val)
        {
            SetStringStoreProperty(propName, val.ToString());
        }

        /**
         * Sets an store-wide float property, which is stored permanently in the repository.
         *
         * @param propName the name of the property to be set.
         * @param val the value of the float property.
         * @return void
         * @sa GetFloatStoreProperty
         */
        public void SetFloatStoreProperty(String propName, float val)
        {
            SetStringStoreProperty(propName, val.ToString());
        }

        /**
         * Sets an store-wide double property, which is stored permanently in the repository.
         *
         * @param propName the name of the property to be set.
         * @param val the value of the double property.
         * @return void
         * @sa GetDoubleStoreProperty
         */
        public void SetDoubleStoreProperty(String propName, double val)
        {
            SetStringStoreProperty(propName, val.ToString());
        }

        /**
         * Sets an store-wide string property, which is stored permanently in the repository.
         * <p>
         * To remove a store-wide property, set the val to null.
         *
         * @param propName the name of the property to be set.
         * @param val the value of the string property. To remove, set to null.
         * @return void
         * @sa GetStringStoreProperty
         */
        public void SetStringStoreProperty(string propName, string val)
        {
            // "ias_" properties are internal, but MaxDeliveryAttempts may be set.
            if (propName == null || propName.Length == 0 || (propName.StartsWith("ias_") && !propName.Equals("ias_MaxDeliveryAttempts")))
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8008), ResMan.GetString(ResID.SHRD_E8009, propName), 
                    ErrorCodes.SET_PROP);
            }

            if (propName.Length > 128)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E8008), ResMan.GetString(ResID.SHRD_E8010),
                    ErrorCodes.SET_PROP);
            }

            InternalSetStringStoreProperty(propName, val, 0);
        }

        /**
         * Retrieves the list of store-wide property names. Returns an enumerator of strings, whose
         * values are null if the store-wide property was not found.
         *
         * @return Enumeration of Stringes, each representing a key/property name.
         */
        public IEnumerator GetStorePropertyNames()
        {
            IEnumerator retVal;

            lock ( mgrLock ) {           
            CheckIsOpen();

            retVal = null;

            try {
                BeanRepositoryTransaction trans = StartSubTransaction();
                retVal = globalPropRepos.GetNames(trans);
                EndSubTransaction();
            }
            catch (BeanRepositoryException ex) {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001), ex.Message, ErrorCodes.MSGSTORE_CONN, ex.ErrorCode);
            }
            finally {
                CleanUpSubTransaction();
            }

            return retVal;
            } // lock  
        }

        /*******************
        * End property APIs
        ******************/

        //
        //  Common Utility Functions
        //

        //  Update the delivery status of each message part
        protected void UpdateMultiMsgParts(UnackedMsg msg, BeanRepositoryTransaction trans)
        {
            if (!msg.IsMultiPartMsg)
                return;
            
            String[] msgPartIds = msg.MsgPartIds;
            DeliveryObject delivery = msg.MsgObject;

            int origKind = delivery.Kind;
            String origMsgId = delivery.MsgId;
            delivery.Kind = origKind | Glassbean.MULTI_MSG_PART_BITS;
            for (int i = 0; i < msgPartIds.Length - 1; i++) {
                delivery.MsgId = msgPartIds[i];
                msgRepos.UpdateDelivery(delivery, trans);
            }
            delivery.Kind = (origKind);
            delivery.MsgId = origMsgId;
        }
        
        //
        //  Common Miscellaneous Functions
        //

        protected GlobalPropertyObject GetStorePropertyObject(string propName)
        {
            GlobalPropertyObject obj = null;
            try
            {
                BeanRepositoryTransaction trans = StartSubTransaction();
                obj = globalPropRepos.Get(propName, trans);
                EndSubTransaction();
            }
            catch (NotFoundException) {
                // Note, this is not a reportable error.  Just return as if the record did not implicitly exist.
                EndSubTransaction();
                return null;
            }
            catch (BeanRepositoryException ex) {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001), ex.Message, ErrorCodes.MSGSTORE_CONN, ex.ErrorCode);
            }
            finally {
                CleanUpSubTransaction();
            }

            return obj;
        }

        protected void WaitOn(int timeout)
        {
            lock (this) {
                Monitor.Wait(this, timeout);
            }
        }

        protected void InternalOpen()
        {            
            if (isOpen) {
                return;
            }
            if (msgRepos == null) {
                // Generate the receiver ID for the acknowledgement purpose.
                receiverid = Guid.NewGuid().ToString();
            }

            // Instantiate the agent params object

            if (agentParams == null) {
                agentParams = new AgentParams();
            }

            // Parse params from the param-list, validating them.
            ProcessParameters();

            reposFactory.Open();

            //  Create repository components
            try {
                msgRepos = reposFactory.CreateMessageRepository();
                globalPropRepos = reposFactory.CreateGlobalPropsRepository();
                msgPropsRepos = reposFactory.CreateMessagePropsRepository();
                historyRepos = reposFactory.CreateHistoryRepository();
                syncStatRepos = reposFactory.CreateSyncStatRepository();
            }
            catch (BeanRepositoryException ex) {
                reposFactory.Close();
                ThrowError(ResMan.GetString(ResID.SHRD_E7004), ex.Message, ErrorCodes.MSGSTORE_CONN, ex.ErrorCode);
            }
            catch (QAException) {
                reposFactory.Close();
                throw;
            }

            isOpen = true;

            try {

                try {
                    BeanRepositoryTransaction trans = StartSubTransaction();

                    // Although it may have been passed to the Constructor of the MessageQueueManager,
                    // we won't really know the agentId until we've gone past this point since it won't
                    // exist until synced.
                    try {
                        SynchronizationStatusObject syncStat = syncStatRepos.Get(trans);
                        agentId = syncStat.Ml_user;
                    }
                    catch(NotFoundException) {
                    }

                    if ( props["ias_MaxDeliveryAttempts"] == null ) {
                        // Get the MaxDeliveryCount from the repository.
                        // If it exists, use it, otherwise leave default in effect.
                        try {
                            GlobalPropertyObject globalProp = globalPropRepos.Get("ias_MaxDeliveryAttempts", trans);
                            maxDeliveryCount = Int32.Parse(globalProp.Value);
                        }
                        catch(FormatException) {
                            // This really shouldn't happen since it's our global property, but if it does,
                            // just use the default in effect.
                        }
                        catch(NotFoundException) {
                            // The MaxDeliveryAttempts property hasn't been synchronized yet, so just use the default in effect.
                        }
                    }

                    EndSubTransaction();
                }
                finally {
                    CleanUpSubTransaction();
                }

                // Sets RepositoryManagerBase variables from the agent params created in ProcessParameters
                SetAgentParams();

                StartThreads();
                
                if ( agentParams.Push == PushTypes.CONNECTED ||
                     agentParams.Push == PushTypes.DISCONNECTED ) {
                    try {                        
                        StartDBLSN();
                        RegisterWithListenerAgent();
                        LogInfo(ResMan.GetString(ResID.SHRD_I0009,
                                agentParams.ListenerReceivePort.ToString()));
                    }
                    catch (SocketException ex) {
                        ThrowError(ResMan.GetString(ResID.SHRD_E1003), ex.Message, ErrorCodes.INIT, ex.NativeErrorCode);
                    }
                }                                    
            }
            catch(QAExceptionImpl ex)
            {
                try {
                    Close();
                }
                catch(Exception) {
                    // Ignore additional errors.
                }

                throw ex;
            }
            catch(BeanRepositoryException ex)
            {
                try {
                    Close();
                }
                catch(Exception) {
                    // Ignore additional errors.
                }

                ThrowError(ResMan.GetString(ResID.SHRD_E1002), ex.Message, ErrorCodes.INIT, ex.ErrorCode);
            }

            LogInfo(ResMan.GetString(ResID.SHRD_I0007, agentId));
        }

        
        //
        //	Functions used by MsgListenerThreads
        //
        
        protected bool SetAndCheckDeliveryCount(ContentObject cobj, BeanRepositoryTransaction trans)
        {
            int cnt = IncrementMsgDeliveryCount(cobj, trans);

            return cnt <= maxDeliveryCount || maxDeliveryCount == -1;
        }


        //
        //	Private Methods Only Used By The Queue Manager
        //

        protected int IncrementMsgDeliveryCount(ContentObject cobj, BeanRepositoryTransaction trans)
        {
            int cnt = 0;
            MessagePropsObject prop = new MessagePropsObject();

            try {
                try {
                    prop.MsgId = ((MessageObject) cobj).MsgId;
                    prop.Name = "ias_DeliveryCount";

                    msgPropsRepos.Get(prop, trans);

                    cnt = Int32.Parse(prop.Value);
                }
                catch (NotFoundException)
                {
                    // the value does not exist, then cnt remains 0.
                }

                // Increment the delivery count.
                cnt++;

                // make sure it is reflected in the collection
                prop.Value = Convert.ToString(cnt);

                // Now store it.
                msgPropsRepos.Upsert(prop, trans);
            }
            catch (BeanRepositoryException ex)
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E7006), ex.Message, ErrorCodes.GET_MSG, ex.ErrorCode);
            }

            return cnt;
        }

        //
        // Accessors
        //
        internal Hashtable MessageListeners
        {
            get { return msgListeners; }
        }

        internal AgentParams AgentParameters
        {
            get { return agentParams; }
        }

        internal StoreTypes StoreType
        {
            get { return storeType; }
        }

        internal SyncAgent SynchronizeAgent
        {
            get { return syncAgent; }
        }

        internal Object ManagerLock
        {
            get { return mgrLock; }
        }

        //
        //	Data Members
        //
        internal MessageRepository MsgRepository
        {
            get { return msgRepos; }
        }

        //
        //	Implementation Helper Methods
        //

        internal void CheckIsOpen()
        {
            if ( !isOpen) {
                ThrowError(ResMan.GetString(ResID.SHRD_E7001), ErrorCodes.NOT_OPEN);
            }
        }

        //  Sync flagging indicates the type of sync we need to perform.
        internal virtual void SetSyncFlag(int syncStat, bool subTransOpen)
        {
            bool agentDoSyncing = false;
            bool notifyThreads = false;

            switch (syncStat) {

            // SYNCHRONIZED and ACKNOWLEDGED should never happen
            case (int)SynchronizationStatusCodes.SYNCHRONIZED :
            case (int)SynchronizationStatusCodes.ACKNOWLEDGED :
                // Just ignore it.
                return;

            // This is used from the send/receive API.
            case (int)SynchronizationStatusCodes.SEND_RECV_TRIGGERED :
                agentDoSyncing = true;
                notifyThreads = true;
                break;

            // Could be new messages to push or pull.
            case (int)SynchronizationStatusCodes.REPOS_CHG :
            case (int)SynchronizationStatusCodes.PUSH_PENDING:
            case (int)SynchronizationStatusCodes.ACK_PENDING :
                bool doOnDemand = agentParams.Policy == PolicyTypes.ONDEMAND;
                bool doScheduled = agentParams.Policy == PolicyTypes.SCHEDULED;
                agentDoSyncing = !doOnDemand;
                notifyThreads = !doScheduled;
                break;

            default:
                // othereise do nothing
                break;
            }

            if (agentDoSyncing) {
                agentParams.DoSync = true;

                if (subTransOpen) {
                    // If a sub-transaction was the current transaction then we
                    // delay notification that sync is needed until the transaction
                    // has been committed..
                    syncOnEndTrans = true;
                }
                else if (notifyThreads) {
                    if (syncThreadObj != null) {
                        // Notify the sync thread to sync now.
                        syncThreadObj.NotifyThread();
                    }
                }
            }
        }
        
        internal QAMessage MessageDeliveryToQAMessage(UnackedMsg unackedMsg, BeanRepositoryTransaction trans)
        {
            MessageObject delivery = unackedMsg.MsgObject;
            int deliveryCount = 0;

            SimpleMessage msg = PopulateQAMessageContent(unackedMsg, trans);
            msg.Reset();
            // Cannot use delivery.getSize() here as the value would be incorrect
            // for large message and thus would cause inconsistencies in message manipultion (get).
            // We don't need to compress this value on the fly using CompressHelper as the msg
            // gets compressed too.
            // We should actually have two content sizes, one for "on-the-fly" compression and 
            // other actual content size before performing compression.
            msg.InternalContentSize = delivery.ContentSize;
            msg.InternalMessageID = delivery.MsgId;

            if (msg.GetProperty("ias_Timestamp") != null) {
                long javaTimestamp = (long)msg.GetProperty("ias_Timestamp");
                msg.InternalTimestamp = convertJavaToCppTime(javaTimestamp);
            }

            //if the delivery.getExpiration() object == QAExpiration.MAX then delivery.getExpires() == null
            msg.InternalExpiration = delivery.Expires; 
            msg.Address = Utility.FromCanonicalAddress(delivery.Address);
            msg.Priority = delivery.Priority;
            msg.SetStringProperty("ias_Originator", delivery.Originator);

            try {
                MessagePropsObject propn = new MessagePropsObject();
                propn.MsgId = delivery.MsgId;
                propn.Name = "ias_DeliveryCount";
                msgPropsRepos.Get(propn, trans);
                deliveryCount = Int32.Parse(propn.Value);
            }
            catch (NotFoundException) {
                // We must not have attempted delivery yet, 
                
            }
            catch (BeanRepositoryException ex) {
                ThrowError(ResMan.GetString(ResID.SHRD_E7006), ex.Message, ErrorCodes.GET_MSG, ex.ErrorCode);
            }
            
            if (deliveryCount > 1 ) {                
                msg.InternalRedelivered = true;              
            }

            msg.SetIntProperty("ias_DeliveryCount", deliveryCount);

            return msg;
        }
        
        internal void PutMessageWithTrans(string address, QAMessage msg, long ttl, BeanRepositoryTransaction trans)
        {
            MessageObject[] mdobjs = ProcessMessage(address, msg, ttl);

            for ( int i = 0; i < mdobjs.Length; i++ ) {
                AddMessageObjectToRepository(msg, mdobjs[i], trans);
            }
        }

        internal void InternalSetStringStorePropertyWithTrans(string propName, String val, int mod, BeanRepositoryTransaction trans)
        {
            CheckIsOpen();

            // Cache it
            props[propName] = val;

            GlobalPropertyObject gbase = new GlobalPropertyObject();
            gbase.Name = propName;
            gbase.Value = val;
            gbase.Modifiers = mod;
            gbase.Last_Modified = null;

            if ( val != null ) {
                // Upsert into the repository.
                globalPropRepos.Upsert(gbase, trans);
            }
            else {
                // If the property exists, update it, otherwise - throw away
                try {
                    globalPropRepos.Get(propName, trans);                
                    globalPropRepos.Update(gbase, trans);
                }
                catch (NotFoundException) {
                    // Ignore the exception. Removing non-existent property is a-okay.
                }
            }
        }
        
        internal QAMessage GetMessageNoWait(string address, AcknowledgementMode mode, string selector)
        {
            CheckIsOpen();

            if ( address==null || address.Equals("") )
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E5002), ErrorCodes.NO_DEST);
            }
            
            // Convert to canonical form that are stored in the repository.
            // If the address does not contain a store id, add my store's id.
            address = TransformAddress(address);
            address = Utility.ToCanonicalAddress(address);
            
            // Build SQL Query using address and selector
            string expr =
                "Address = ? and " +
                "(ReceiverId is null or ReceiverId <> ? ) and " +
                "(Status in ( " + StatusCodes.CREATED + ", " + StatusCodes.PURGED + " ) ) and " +
                "(Status = " + StatusCodes.PURGED + " or Expires is null or Expires > current timestamp) and " + 

                // Only get mesage ids, not any message parts
                "Kind & " + Glassbean.MULTI_MSG_PART_BITS + " = 0 ";

            ArrayList propRefs = null;

            // If we have no selector specifically we won't specify the "AND" either
            if ( selector != null ) 
            {
                ExpressionUnparser unparser = ExpressionUnparser.GetUnparser(storeType);

                try {
                    selector = unparser.RuleToSql(selector);
                }
                catch(ParserException ex)
                {
                    ThrowError(ResMan.GetString(ResID.SHRD_E5010), ex.Message, ErrorCodes.SELECTOR_SYN);
                }

                propRefs = unparser.GetPropRefs();
                expr += " and (" + selector + ")";
            }

            Filter filter;

            if (propRefs == null) {
                filter = new FilterByCondition(expr, FilterByCondition.DIRECTION_ASC, SchemaNames.BASIC_ORDER_BY);
            }
            else {
                filter = new FilterBySelector(null, expr, FilterBySelector.DIRECTION_ASC, propRefs, SchemaNames.BASIC_ORDER_BY);
            }

            object[] paramz = new object[] { address, receiverid};

            QAMessage result;

            lock (mgrLock) {
            CheckIsOpen();
            result = GetMessageByFilterNoWait(filter, paramz, mode);
            } // lock

            if (result != null) {
                // log the recieved message ID
                LogInfo(ResMan.GetString(ResID.SHRD_I0026, result.MessageID));
            }
            return result;
        }

        internal void SignalWaiters()
        {
            // Pulse a msg listener thread
            if ( msgListenerThreadObj != null ) {
                msgListenerThreadObj.NotifyThread();
            }

            lock (this) {
                Monitor.Pulse(this);
            }
        }

        internal object GetProperty(string propName)
        {
            if ( !IsValidParameter(propName) ) {
                ThrowError(ResMan.GetString(ResID.SHRD_E7002, propName), ErrorCodes.BAD_PROP);
            }

            return props[propName];
        }

        //
        //  Common Logging Methods
        //
        internal void LogInfo(string msg)
        {
            if ( logger == null ) {
                return;
            }

            try
            {
                logger.Info(msg);
            }
            catch(IOException ex)
            {
                LogError(ex.Message, ResMan.GetString(ResID.SHRD_E4004), ErrorCodes.LOG);
            }
        }

        internal void LogInfo(string msg, int verbosity)
        {
            if ( logger == null ) {
                return;
            }

            try
            {
                logger.Info(msg, verbosity);
            }
            catch (IOException e)
            {
                LogError(e.Message, ResMan.GetString(ResID.SHRD_E4004), ErrorCodes.LOG);
            }
        }

        internal void LogError(string err, string source, ErrorCodes code)
        {
            if ( logger == null ) {
                return;
            }

            try {
                logger.Error(err, source, code);
            }
            catch(IOException) {
                // Should at least be able to log the failure.
            }
        }

        internal void LogError(string err, ErrorCodes code)
        {
            LogError(err, null, code);
        }
        
        //
        //  Common Error Methods
        //
        internal void ThrowError(string err, string source, ErrorCodes code)
        {
            ThrowError(err, source, code, -1);
        }

        internal void ThrowError(string err, ErrorCodes code)
        {
            ThrowError(err, null, code, -1);
        }

        internal void ThrowError(string err, ErrorCodes code, int nativeCode)
        {
            ThrowError(err, null, code, nativeCode);
        }

        internal void ThrowError(string err, string source, ErrorCodes code, int nativeCode)
        {
            if ( nativeCode == -1 ) {
                LogError(err, source, code);
            }
            else {
                LogError(err, "[" + nativeCode +  "] " + source, code);
            }

            throw new QAExceptionImpl(err, (int) code, nativeCode, source);
        }

        private MessageObject[] ProcessMessage(string address, QAMessage msg, long ttl)
        {
            CheckIsOpen();
            
            if ( msg == null ) {
                ThrowError(ResMan.GetString(ResID.SHRD_E7005), ResMan.GetString(ResID.SHRD_E7012),
                    ErrorCodes.PUT_MSG);
            }

            if ( address==null || address.Equals("") )
            {
                ThrowError(ResMan.GetString(ResID.SHRD_E7005), ResMan.GetString(ResID.SHRD_E5002), ErrorCodes.NO_DEST);
            }

            long timestampJavaTime = convertCppToJavaTime(msg.Timestamp);
            msg.SetLongProperty("ias_Timestamp", timestampJavaTime);

            // Create the object used to store the message.
            MessageObject[] mdobjs = QAMessageToMessageDeliveryObject(msg, ttl, agentParams.IncUpload);

            lock (mgrLock) {
            CheckIsOpen();

            for ( int i = 0; i < mdobjs.Length; i++ ) {
                mdobjs[i].MsgId = "ID:" + Guid.NewGuid().ToString();

                string target = CreatePendingDelivery(address, mdobjs[i]);

                // If we're the last object then set the properties of
                // the Message the client passed in to reflect the target
                // repos id and the message id.
                if ( i == (mdobjs.Length - 1) ) {
                    ((SimpleMessage) msg).Address = target;
                    ((SimpleMessage) msg).InternalMessageID = mdobjs[i].MsgId;
                }
            }
            
            if ( mdobjs.Length > 1 ) {
                CreateMultiPartMsgHeader(msg, mdobjs);
            }
            return mdobjs;
            } // lock
        }

        //
        //  Multi-part message processing
        //
        private MessageObject CreateMultiPartMsgHeader(QAMessage msg, MessageObject[] mdobjs)
        {
            MessageObject lastMsgPart = mdobjs[mdobjs.Length - 1];
            byte[] props = null;

            Hashtable nonCloneableProps = new Hashtable();

            if ( msg.InReplyToID != null ) {
                nonCloneableProps.Add("QAInReplyToID", msg.InReplyToID);
            }

            if ( msg.ReplyToAddress != null ) {
                nonCloneableProps.Add("QAReplyToAddress",
                                      Utility.ToCanonicalAddress(msg.ReplyToAddress));
            }

            StringBuilder msgPartIds = new StringBuilder();
            for (int i = 0; i < mdobjs.Length; i ++) {
                msgPartIds.Append(mdobjs[i].MsgId);
                if (i != mdobjs.Length - 1) {
                    msgPartIds.Append("|");
                }
            }
            nonCloneableProps.Add("ias_MessagePartIds", msgPartIds.ToString());

            // Now set up message for sending.

            try {
                props = Utility.FlattenProperties((SimpleMessage) msg, nonCloneableProps);
            }
            catch  (IOException ex) {
                ThrowError(ResMan.GetString(ResID.SHRD_E7005), ex.Message, ErrorCodes.PUT_MSG);
            }

            lastMsgPart.Props = props;
            return lastMsgPart;
        }

        private void AddMessageObjectToRepository(QAMessage msg, MessageObject mdobj,
                                                  BeanRepositoryTransaction trans)
        {
            SynchronizationStatusCodes msgSyncStatus;
            if (mdobj.Target == agentId) {
                // a ping message
                mdobj.SyncStatus = (int)SynchronizationStatusCodes.ACKNOWLEDGED;
                msgSyncStatus = SynchronizationStatusCodes.NONE;
            }
            else {
                mdobj.SyncStatus = (int)SynchronizationStatusCodes.NONE;
                msgSyncStatus = SynchronizationStatusCodes.REPOS_CHG;
            }

            msgRepos.Add(mdobj, trans);

            historyRepos.Add(mdobj, trans);

            PopulateMsgPropTable(msg, mdobj.MsgId, trans);

            // Notify the sync thread or client if on demand
            SetSyncFlag((int)msgSyncStatus, true);

            LogInfo(ResMan.GetString(ResID.SHRD_I0020, mdobj.MsgId));
        }

        private long convertCppToJavaTime(DateTime cppTime)
        {
            // convert timestamp into Java timestamp.
            DateTime jTimeEpoch = new DateTime(1970, 01, 01);

            return (long) (cppTime - jTimeEpoch).TotalMilliseconds;
        }

        private DateTime convertJavaToCppTime(long javaTime)
        {
            // convert Java timestamp into a DateTime.
            DateTime jTimeEpoch = new DateTime(1970, 01, 01);

            return jTimeEpoch.AddMilliseconds(javaTime);
        }

        private void InternalSetStringStoreProperty(String propName,String val, int mod)
        {
            lock ( mgrLock ) {
            BeanRepositoryTransaction trans = null;
            try {
                trans = StartSubTransaction();
                InternalSetStringStorePropertyWithTrans(propName, val, mod, trans);
                EndSubTransaction();
            }
            catch (BeanRepositoryException ex) {
                ThrowError(ResMan.GetString(ResID.SHRD_E8008), ex.Message, ErrorCodes.MSGSTORE_CONN, ex.ErrorCode);
            }
            finally {
                CleanUpSubTransaction();
            }
            } // lock
        }

        private bool IsValidParameter(string paramName)
        {
            return (paramName.Equals("LOG_FILE") ||
                    paramName.Equals("LOG_LEVEL") ||
                    paramName.Equals("CONNECT_PARAMS") ||
                    paramName.Equals("MAX_IN_MEMORY_MESSAGE_SIZE") ||
                    paramName.Equals("COMPRESSION_LEVEL") ||
                    paramName.Equals("RECEIVER_INTERVAL") ||
                    paramName.Equals("USER") ||
                    paramName.Equals("ML_PROTOCOL_TYPE") ||
                    paramName.Equals("ML_PROTOCOL_PARAMS") ||
                    paramName.Equals("ML_PROTOCOL_USERNAME") ||
                    paramName.Equals("ML_PROTOCOL_PASSWORD") ||
                    paramName.Equals("STORE_ENCRYPTION_KEY") ||
                    paramName.Equals("INC_DOWNLOAD") ||
                    paramName.Equals("INC_UPLOAD") ||
                    paramName.Equals("STORE_ID") ||
                    paramName.Equals("POLICY") ||
                    paramName.Equals("DELETE_PERIOD") ||
                    paramName.Equals("PUSH"));
        }

        private MessageObject[] QAMessageToMessageDeliveryObject(QAMessage msg, long ttl,
                                                                  int maxMsgSize)
        {
            int priority = msg.Priority;
            byte[] bytes = null;
            int bodyLength = -1;
            int kind = Glassbean.BINARY_MSG;

            if ( msg is SimpleTextMessage )
            {
                SimpleTextMessage tmsg = (SimpleTextMessage) msg;
                bytes = tmsg.Text == null ? null : Encoding.UTF8.GetBytes(tmsg.Text);
                kind = Glassbean.TEXT_MSG;
                bodyLength = (int)tmsg.TextLength;
            }
            else if ( msg is SimpleBinaryMessage  )
            {
                SimpleBinaryMessage bmsg = (SimpleBinaryMessage) msg;

                bytes = bmsg.ContentBytes;

                kind = Glassbean.BINARY_MSG;
                bodyLength = (int) bmsg.BodyLength;
            }

            if ( compressionLevel > 0 ) {
                try {
                    CompressHelper ch = new CompressHelper(bytes);

                    bytes = ch.CompressAll(compressionLevel);

                }
                catch(DllNotFoundException)
                {
                    ThrowError(ResMan.GetString(ResID.SHRD_E5011), ErrorCodes.PUT_MSG);
                }

                msg.SetBooleanProperty("ias_Compressed", true);
            }

            DateTime expirationDate = DateTime.Now.AddMilliseconds(ttl);
            int msgsNeeded = 0;
            if ( maxMsgSize <= 0 || bytes == null || bytes.Length == 0 ) {
                // We'll need at least 1 message even if it has no bytes
                msgsNeeded = 1;
            }
            else {
                for (int len = bytes.Length; len > 0; len -= maxMsgSize) {
                    msgsNeeded++;
                }
            }

            MessageObject[] mdobjs = new MessageObject[msgsNeeded];

            // This is the start position of byte array
            int nextStartPos = 0;
            int j = 0;

            // j will be the message index which starts from 0 and will go up to the total number of messages.
            for ( int i = 0; i < msgsNeeded; i++ ) {
                // if the last message part can not fit GLASSBEAN_MAX_BLOB, it would
                // throw SQLException so check messages and make sure every messages are within
                // the limit.
                int nextEndPos = nextStartPos + maxMsgSize;
                byte[] part;
                if ( bytes == null ) {
                    part = null;
                }
                else {
                    if (nextEndPos <= 0 || nextEndPos > bytes.Length) {
                        nextEndPos = bytes.Length; //still we need full msg
                    }
                    part = new byte[nextEndPos - nextStartPos];
                    System.Array.Copy(bytes, nextStartPos, part, 0, part.Length);
                }

                MessageObject mdobj = new MessageObject();
                if ( ( i != ( msgsNeeded - 1) ) && ( msgsNeeded > 1 ) ) {
                    mdobj.Kind = (kind | Glassbean.MULTI_MSG_PART_BITS);
                }
                else {
                    mdobj.Kind = kind;
                }

                mdobj.ContentSize = bodyLength;
                mdobj.Content = part;

                if ( ttl == 0 ) {
                    mdobj.Expires = null; // QAExpiration.MAX
                }
                else {
                    mdobj.Expires = expirationDate;
                }

                mdobj.Priority = priority;
                mdobj.Originator = agentId;
                
                mdobjs[j] = mdobj;

                j++;
                nextStartPos = nextEndPos;
            }

            if ( msgsNeeded == 1 ) {
                byte[] props = null;

                Hashtable nonCloneableProps = new Hashtable();

                if ( msg.InReplyToID != null ) {
                    nonCloneableProps.Add("QAInReplyToID", msg.InReplyToID);
                }

                if ( msg.ReplyToAddress != null ) {
                    nonCloneableProps.Add("QAReplyToAddress",
                                          Utility.ToCanonicalAddress(msg.ReplyToAddress));
                } 

                props = Utility.FlattenProperties((SimpleMessage) msg, nonCloneableProps);
                mdobjs[0].Props = props;
            }

            return mdobjs;
        }
        
        private void StartThreads()
        {
            if (syncAgent == null) {
                syncAgent = reposFactory.CreateSyncAgent();
                syncAgent.Initialize(agentParams);
            }
            try {
                // Create and start a new sync if one is not already running.
                if ( syncThreadObj == null ) {
                    
                    // Make the first sync connect to the server once the connection is established.
                    agentParams.DoSync = true;
                    
                    syncThreadObj = new SyncThread(this);
                    syncThread = new Thread(syncThreadObj.ThreadProc);
                    syncThreadObj.State = ThreadStates.STATE_STARTED;
                    syncThread.Start();
                }
                else {
                    syncThreadObj.State = ThreadStates.STATE_STARTED;
                }
            }
            catch (ThreadStateException) {
                syncThreadObj = null;
                ThrowError(ResMan.GetString(ResID.SHRD_T0001), ErrorCodes.THREAD);
            }
                
            try {
                if ( agentParams.DeletePeriod >= 0 ) {
                    // Create and start a new delete thread if one is not already running.
                    if ( deleteThreadObj == null ) {
                        deleteThreadObj = new DeleteThread(this, agentParams.DeletePeriod);
                        deleteThread = new Thread(deleteThreadObj.ThreadProc);
                        deleteThreadObj.State = ThreadStates.STATE_STARTED;
                        deleteThread.Start();
                    }
                    else {
                        deleteThreadObj.State = ThreadStates.STATE_STARTED;
                    }
                }
            }
            catch (ThreadStateException) {
                deleteThreadObj = null;
                ThrowError(ResMan.GetString(ResID.SHRD_T0001), ErrorCodes.THREAD);
            }

            try {
                if ( agentParams.Push == PushTypes.LIGHTWEIGHT) {
                    // Create and start a new lightweight poll thread if one is not already running.
                    if ( lwpollThreadObj == null ) {
                        lwpollThreadObj = new LightWeightPollThread(this);
                        lwpollThread = new Thread(lwpollThreadObj.ThreadProc);
                        lwpollThreadObj.State = ThreadStates.STATE_STARTED;
                        lwpollThread.Start();
                    }
                    else {
                        lwpollThreadObj.State = ThreadStates.STATE_STARTED;
                    }
                }
                else if ( agentParams.Push != PushTypes.NONE) {
                    // Create and start a new notification thread if one is not already running.
                    if (notifThreadObj == null) {
                        notifThreadObj = new NotificationThread(this);
                        notifThread = new Thread(notifThreadObj.ThreadProc);
                        notifThreadObj.State = ThreadStates.STATE_STARTED;
                        notifThread.Start();
                    }
                    else {
                        notifThreadObj.State = ThreadStates.STATE_STARTED;
                    }
                }
            }
            catch (ThreadStateException ) {
                notifThreadObj = null;
                lwpollThreadObj = null;
                ThrowError(ResMan.GetString(ResID.SHRD_T0001), ErrorCodes.THREAD);
            }
        }

        private void StopThreads()
        {
            CheckIsOpen();

            if ( msgListenerThreadObj != null ) {
                msgListenerThreadObj.State = ThreadStates.STATE_STOPPED;
            }

            if ( syncThreadObj != null ) {
                syncThreadObj.State = ThreadStates.STATE_STOPPED;
            }

            if ( deleteThreadObj != null ) {
                deleteThreadObj.State = ThreadStates.STATE_STOPPED;
            }

            if ( notifThreadObj != null ) {
                notifThreadObj.State = ThreadStates.STATE_STOPPED;
            }

            if ( lwpollThreadObj != null ) {
                lwpollThreadObj.State = ThreadStates.STATE_STOPPED;
            }
        }

        private SimpleMessage PopulateQAMessageContent(UnackedMsg unackedMsg, BeanRepositoryTransaction trans)
        {
            MessageObject delivery = unackedMsg.MsgObject;
            Hashtable mprops = null;
            try {
                mprops = Utility.UnflattenProperties(delivery.Props);
            }
            catch (IOException ex) {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001), ex.Message, ErrorCodes.CLIENT_PROPS);
            }

            long contentsize = delivery.ContentSize;
            bool fitsInMemory = contentsize <= maxInMemory;

            if ( !fitsInMemory && mode == AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT ) {

                ThrowError(ResMan.GetString(ResID.SHRD_E1005), ErrorCodes.EOF);
            }

            if ( contentsize < 0 ) {

                delivery.Content = null;
                // zero length message
                return CreateQAMessage(delivery.Kind, delivery.MsgId, mprops, null, true, trans);
            }

            if ( !fitsInMemory ) {

                SimpleMessage msg = CreateQAMessage(delivery.Kind, delivery.MsgId, mprops,
                                                   null, false, trans);

                // If this message cannot fit in memory we should directly load it to the
                // backup file.
                msg.WriteContent(trans, unackedMsg);

                return msg;
            }

            byte[] buffer = contentsize * 4 < maxInMemory ? new byte[(int) (contentsize * 4) + 10] : new byte[(int) maxInMemory];

            MemoryStream mstrm = new MemoryStream();

            string[] msgPartIds = unackedMsg.MsgPartIds;

            // copy the contents of the delivery object into a binary memory stream
            for ( int i = 0; i < msgPartIds.Length; i ++ ) {
                ReadContentFromMsg(msgPartIds[i], buffer, mstrm, trans);
            }

            byte[] retval = mstrm.ToArray();

            // If the message is compressed then expand it before continuing.
            if ( mprops["ias_Compressed"] != null && (bool) mprops["ias_Compressed"] ) {

                try {
                    CompressHelper ch = new CompressHelper(retval);

                    retval = ch.UncompressAll();

                }
                catch(DllNotFoundException)
                {
                    ThrowError(ResMan.GetString(ResID.SHRD_E5011), ErrorCodes.GET_MSG);
                }
            }

            if ( retval == null && delivery.ContentSize == 0 ) {

                retval = new byte[]{ };

            }

            delivery.Content = retval;

            // message has contents of it's in 'msg' member
            // in memory format
            return CreateQAMessage(delivery.Kind, delivery.MsgId, mprops, retval, true, trans);
        }

        private void ReadContentFromMsg(string msgid, byte[] buffer,
                                        MemoryStream mstrm, BeanRepositoryTransaction trans)
        {
            // Page along the content, reading from the current offset each time.
            int offset = 0;
            while ( true ) {
                try {
                    int length = (int) msgRepos.GetContentBytes(msgid, offset, buffer, trans);

                    if ( length <= 0 ) {

                        break;
                    }

                    mstrm.Write(buffer, 0, length);
                    offset += length;
                }
                catch (BeanRepositoryException ex) {
                    ThrowError(ResMan.GetString(ResID.SHRD_E8001), ex.Message, ErrorCodes.MSGSTORE_CONN, ex.ErrorCode);
                }
            }
        }

         
        private SimpleMessage CreateQAMessage(int kind, string msgid, Hashtable mprops,
                                              byte[] contentBytes, bool fitInMemory,
                                              BeanRepositoryTransaction trans )
        {
            SimpleMessage msg;

            switch (kind) {

                case Glassbean.BINARY_MSG:

                    SimpleBinaryMessage bmsg = new SimpleBinaryMessage(agentId, this);

                    SetMessageProperties(bmsg, mprops);

                    bmsg.InternalMessageID = msgid;

                    if ( fitInMemory && contentBytes != null ) {
                        bmsg.WriteBinary(contentBytes, 0, contentBytes.Length);
                    }

                    msg = bmsg;
                    
                    break;

                case Glassbean.TEXT_MSG:
                default:

                    SimpleTextMessage tmsg = new SimpleTextMessage(agentId, this);

                    SetMessageProperties(tmsg, mprops);

                    tmsg.InternalMessageID = msgid;

                    if ( fitInMemory ) {
                        string val;
                        if ( contentBytes == null ) {
                            val = null;
                        }
                        else {
                            Decoder dc = Encoding.UTF8.GetDecoder();
                            char[] chars = new char[dc.GetCharCount(contentBytes, 0, contentBytes.Length)];
                            dc.GetChars(contentBytes, 0, contentBytes.Length, chars, 0);
                            val = new string(chars);
                        }                        
                        tmsg.Text = val;
                    }

                    msg = tmsg;

                    break;
            }

            msg.InternalInMemory = fitInMemory;

            return msg;
        }

        private void SetMessageProperties(SimpleMessage msg, Hashtable mprops)
        {
            IEnumerator keys = mprops.Keys.GetEnumerator();
            while ( keys.MoveNext() ) {

                string key = (string) keys.Current;

                if ( key.Equals("QAInReplyToID") ) {
                    msg.InReplyToID = (string)mprops[key];
                }
                else if ( key.Equals("QAReplyToAddress") ) {
                    msg.ReplyToAddress = Utility.FromCanonicalAddress((string)mprops[key]);
                }
                else {
                    msg.SetProperty(key, (mprops[key]));
                }
            }
        }

        private bool IsListenerAgentRunning()
        {            
            return SendUDPCommand("[_ping_]ackport=" + agentParams.ListenerReceivePort + ";" + "1", 1);
        }
        
        private bool SendUDPCommand(string msg, int numTries)
        {
            bool ackReceived = false;
            Socket socket = null;
            try {
                agentParams.AckReceived = false;

                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                IPEndPoint remoteEP =
                    new IPEndPoint(IPAddress.Parse("127.0.0.1"), agentParams.ListenerSendPort);

                socket.Connect(remoteEP);

                byte[] sendbuf = Encoding.UTF8.GetBytes(msg);
                for (int i = 0; i < numTries && !agentParams.AckReceived; i++) {
                    socket.Send(sendbuf);
                                    
                    for (int j = 0; j < 3; j++) {
                        Thread.Sleep(1000);
                        if (agentParams.AckReceived)
                            break;
                    }
                }

                socket.Close();
                ackReceived = agentParams.AckReceived;
            }
            catch (SocketException ex) {
                if (socket != null) {
                    socket.Close();
                }
                ThrowError(ResMan.GetString(ResID.SHRD_E1002), ex.Message, ErrorCodes.INIT, ex.ErrorCode);
                return false;
            }                        
            return ackReceived;            
        }
        
        private void RegisterWithListenerAgent()
        {
            bool ackReceived = true;

            while (true) {                
                ackReceived = 
                    SendUDPCommand("[_register_handler_]ackport=" + agentParams.ListenerReceivePort +
                                   ";recipient=" + agentId + ";subject='qnetstat';content='" +
                                   agentId +
                                   "';action='socket port=" + agentParams.ListenerReceivePort +
                                   ";sendText=" +
                                   "[netstat]" +
                                   "$adapters!" +
                                   "$network_names!" +
                                   "$best_adapter_name!" +
                                   "$best_network_name!" +
                                   "$best_ip!" +
                                   "$best_adapter_mac;" +
                                   "recvText=ack;" +
                                   "timeout=30'" + "1",
                    3);
                if (!ackReceived)
                    break;

                ackReceived =
                    SendUDPCommand("[_register_recipient_]ackport=" +
                                  agentParams.ListenerReceivePort +
                                  ";" + agentId + "1", 3);
                if (!ackReceived)
                    break;

                // register _BEST_IP_CHANGED_ message handler
                ackReceived =
                    SendUDPCommand("[_register_handler_]ackport=" + agentParams.ListenerReceivePort +
                                   ";recipient=" + agentId + ";" + 
                                   "message=_BEST_IP_CHANGED_;" + 
                                   "action='socket port=" + agentParams.ListenerReceivePort +
                                   ";sendText=" +
                                   "[netstat]" +
                                   "$adapters!" +
                                   "$network_names!" +
                                   "$best_adapter_name!" +
                                   "$best_network_name!" +
                                   "$best_ip!" +
                                   "$best_adapter_mac;" +
                                   "recvText=ack;" +
                                   "timeout=30'" + "1",
                    3);
                if (!ackReceived)
                    break;
                
                ackReceived =
                    SendUDPCommand("[_register_handler_]ackport=" + agentParams.ListenerReceivePort +
                                   ";recipient=" + agentId + ";subject='qa';content='" +
                                   agentId +
                                   "';action='socket port=" + agentParams.ListenerReceivePort +
                                   ";sendText=$message;"+
                                   "recvText=ack;timeout=30'" + "1",
                    3);

                if (!ackReceived)
                    break;

                SendUDPCommand("[qnetstat]" +
                               agentId + "1", 1);
                break;
            }

            if (!ackReceived) {
                ThrowError(ResMan.GetString(ResID.SHRD_E1004), ErrorCodes.INIT);
            }
        }

        private void StartDBLSN()
        {            
            if (IsListenerAgentRunning())
                return;

            string rootPath = null;
            rootPath = Environment.GetEnvironmentVariable("SQLANY12");
            if (rootPath == null)
                rootPath = ""; 
            rootPath = rootPath + "\\bin32";

            StringBuilder cmdLine = new StringBuilder();
            cmdLine.Append(" -hautostop ");
            cmdLine.Append(" -q -u ias_");
            cmdLine.Append(agentId);
            cmdLine.Append("_lsn -m ");
            if (logger != null) {
                cmdLine.Append(" -v3");
            }
            if (props["LOG_FILE"] != null) {
                string logFile = (string) props["LOG_FILE"];
                int extpos = logFile.LastIndexOf(".");
                extpos = (extpos == -1) ? logFile.Length : extpos;
                logFile = logFile.Insert(extpos, "_lsn");
                cmdLine.Append(" -ot");
                cmdLine.Append(" \"" + logFile + "\"");
            }
                         
            cmdLine.Append(" -e " + agentId);
            cmdLine.Append(" -t+ " + agentId);
            cmdLine.Append(" -x ");
            if (agentParams.Type == ProtocolTypes.TLS) {
                cmdLine.Append("tls(");
            } else if (agentParams.Type == ProtocolTypes.HTTP) {
                cmdLine.Append("http(");
            } else if (agentParams.Type == ProtocolTypes.HTTPS) {
                cmdLine.Append("https(");
            }
            else {
                cmdLine.Append("tcpip(");
            }
            cmdLine.Append(agentParams.MLLsnConnString + ") ");
            if (agentParams.Push == PushTypes.CONNECTED) {
                cmdLine.Append(" -pc+ ");
            }
            else {
                cmdLine.Append(" -pc- ");
            }
            cmdLine.Append(" -a \"Port=" + agentParams.ListenerSendPort + "\"");
            if (agentParams.Password != null) {
                cmdLine.Append(" -w " + agentParams.Password);
            }

            try {
                Process.Start(rootPath + "\\dblsn.exe", cmdLine.ToString());
            }
            catch (Win32Exception e) {
                ThrowError(ResMan.GetString(ResID.SHRD_E1001), e.Message, ErrorCodes.INIT, e.NativeErrorCode);
            }
        }
        
        private void SetAgentParams()
        {
            // Validate that we were provided a store id.
            if (agentId == null || agentId != agentParams.StoreId) {
                ThrowError(ResMan.GetString(ResID.SHRD_E7009, agentId), ErrorCodes.INIT);
            }
            // Check to see whether the store id is in use by
            // others within the same process.
            lock (storeIdsLock) {
            if (storeIdsInUse.ContainsKey(agentId)) {
                ThrowError(ResMan.GetString(ResID.SHRD_E1006), ErrorCodes.INIT);
            }
            storeIdsInUse.Add(agentId, this);
            }

            InternalSetStringStoreProperty("ias_MaxUploadSize",
                                           agentParams.IncUpload.ToString(), 0);
            InternalSetStringStoreProperty("ias_MaxDownloadSize",
                                           agentParams.IncDownload.ToString(), 0);
            string policy;
            if (agentParams.Policy == PolicyTypes.SCHEDULED) {
                policy = "scheduled";
                // Always set it
                InternalSetStringStoreProperty("ias_schedule_interval",
                                               agentParams.SchedulePeriod.ToString(), ModifierCodes.IS_ADMIN);
            }
            else if (agentParams.Policy == PolicyTypes.ONDEMAND) {
                policy = "ondemand";
            }
            else {
                policy = "automatic";
            }
            InternalSetStringStoreProperty("ias_policy", policy, ModifierCodes.IS_ADMIN);

            string push;
            if (agentParams.Push == PushTypes.CONNECTED) {
                push = "connected";
            }
            else if (agentParams.Push == PushTypes.DISCONNECTED) {
                push = "disconnected";
            }
            else if (agentParams.Push == PushTypes.LIGHTWEIGHT) {
                push = "lwpoll";
            }
            else {
                push = "none";
            }
            InternalSetStringStoreProperty("ias_push_notifications", push, ModifierCodes.IS_ADMIN);
        }

        private void ProcessParameters()
        {
            try {
                int logLevel = 0;
                if ( props["LOG_FILE"] != null ) {
                    logLevel = 1;
                }
                
                if ( props["LOG_LEVEL"] != null ) {
                    logLevel = Int32.Parse((string) props["LOG_LEVEL"]);

                    if ( logLevel > 6 || 0 > logLevel) {
                        throw new FormatException();
                    }
                }

                if ( logLevel > 0 ) {
                    logger = new Logger((string) props["LOG_FILE"], logLevel);
                    LogInfo(ResMan.GetString(ResID.SHRD_I0011));
                }

                compressionLevel = 0;

                if ( props["COMPRESSION_LEVEL"] != null ) {
                    compressionLevel = Int32.Parse((string) props["COMPRESSION_LEVEL"]);

                    if ( compressionLevel > 9 || 0 > compressionLevel ) {
                        throw new FormatException();
                    }
                }

                if ( props["ias_MaxDeliveryAttempts"] != null ) {
                    maxDeliveryCount = Int32.Parse((string) props["ias_MaxDeliveryAttempts"]);
                }

                maxInMemory = 1048576;

                if ( props["MAX_IN_MEMORY_MESSAGE_SIZE"] != null ) {
                    maxInMemory = Int64.Parse((string) props["MAX_IN_MEMORY_MESSAGE_SIZE"]);

                    if ( maxInMemory < 0 ) {
                        throw new FormatException();
                    }

                    maxInMemory += maxInMemory%2;
                }

                LogInfo("LOG_FILE=" + (string) props["LOG_FILE"]);

                string id = (string) props["STORE_ID"];
                if ( id != null ) {
                    LogInfo("STORE_ID=" + id);
                }
                else {
                    ThrowError(ResMan.GetString(ResID.SHRD_E7007), ErrorCodes.INIT);
                }

                agentParams.StoreId = id;
                
                string conn = (string) props["CONNECT_PARAMS"];
                if ( conn != null ) 
                {
                    // Remember the full connection string.
                    agentParams.DBConnString = conn;

                    // Now remove the password from the string.
                    conn = ";" + conn + ";";
                    
                    Regex pwdr = new Regex("[;][Pp][Ww][Dd][=]([^;]+)");
                    conn = pwdr.Replace(conn, ";pwd=****");

                    LogInfo("CONNECT_PARAMS=" + conn.Substring(1, conn.Length - 1));
                }
                else {
                    conn = "dbf=" + id + ".udb" + ";uid=ml_qa_user;pwd=qanywhere";
                    agentParams.DBConnString = conn;
                }

                LogInfo("COMPRESSION_LEVEL=" + compressionLevel);
                LogInfo("MAX_IN_MEMORY_MESSAGE_SIZE=" + maxInMemory);

                string protocolType = (string) props["ML_PROTOCOL_TYPE"];

                if ( protocolType != null ) {
                    LogInfo("ML_PROTOCOL_TYPE=" + protocolType);

                    if ( protocolType.ToLower().Equals("tcpip") ) {
                        agentParams.Type = ProtocolTypes.TCPIP;
                    }
                    else if ( protocolType.ToLower().Equals("http") ) {
                        agentParams.Type = ProtocolTypes.HTTP;
                    }
                    else if (protocolType.ToLower().Equals("https")) {
                        agentParams.Type = ProtocolTypes.HTTPS;
                    }
                    else if (protocolType.ToLower().Equals("tls")) {
                        agentParams.Type = ProtocolTypes.TLS;
                    }
                    else {
                        throw new FormatException();
                    }
                }

                string encryptionKey = (string) props["STORE_ENCRYPTION_KEY"];

                // Append the encryption key to the connection params if one was set
                if ( encryptionKey != null ) {
                    encryptionKey = agentParams.DBConnString + ";dbkey=" + encryptionKey;
                    agentParams.DBConnString = encryptionKey;
                }

                string protocolParams = (string) props["ML_PROTOCOL_PARAMS"];

                if ( protocolParams == null ) {
                    protocolParams = "host=localhost;port=2439";
                }

                LogInfo("ML_PROTOCOL_PARAMS=" + protocolParams);
                
                if ( (protocolType != null) && protocolType.ToLower().StartsWith("http") ) {
                    agentParams.MLConnString = protocolParams + ";_user_agent=QAnywhereULSync/12.0.1.4086";
                    agentParams.MLLsnConnString = protocolParams + ";_user_agent=QAnywhereLsn/12.0.1.4086";
                }
                else {
                    agentParams.MLConnString = protocolParams;
                    agentParams.MLLsnConnString = protocolParams;
                }

                string ppCopy = agentParams.MLConnString;
                for ( int i = 0; i < 2; i++ ) {

                    int pos = i == 0 ? ppCopy.IndexOf("host=") : ppCopy.IndexOf("port=");
                    
                    if ( pos >= 0 ) {
                        int idx = ppCopy.IndexOf(";", pos);

                        if ( idx < 0 ) {
                            idx = ppCopy.Length;
                        }
                        
                        if ( i == 0 ) {
                            agentParams.ServerHost = ppCopy.Substring(pos + 5, idx - (pos + 5));
                        }
                        else {
                            agentParams.ServerPort = Int32.Parse(ppCopy.Substring(pos + 5, idx - (pos + 5)));
                        }
                    }
                }

                string mlUser = (string)props["ML_PROTOCOL_USERNAME"];
                if ( mlUser != null ) {
                    LogInfo("ML_PROTOCOL_USERNAME=" + mlUser);
                }

                agentParams.UserName = mlUser;

                string mlPass = (string) props["ML_PROTOCOL_PASSWORD"];

                agentParams.Password = mlPass;

                string policy = (string) props["POLICY"];

                if ( policy != null ) {
                    LogInfo("POLICY=" + policy);

                    if ( policy.ToLower().StartsWith("scheduled") ) {
                        agentParams.Policy = PolicyTypes.SCHEDULED;

                        try {
                            string policyTime = policy.Substring(10, (policy.Length - 1) - 10);
                            agentParams.SchedulePeriod = Int32.Parse(policyTime);
                        }
                        catch (ArgumentOutOfRangeException) {
                            throw new FormatException();
                        }

                    }
                    else if ( policy.ToLower().Equals("automatic") ) {
                        agentParams.Policy = PolicyTypes.AUTOMATIC;
                    }
                    else if ( policy.ToLower().Equals("ondemand") ) {
                        agentParams.Policy = PolicyTypes.ONDEMAND;
                    }
                    else {
                        throw new FormatException();
                    }
                }


                string deletePeriod = (string) props["DELETE_PERIOD"];

                if ( deletePeriod != null ) {
                    
                    LogInfo("DELETE_PERIOD=" + deletePeriod);
                    int deletePer = Int32.Parse(deletePeriod);

                    agentParams.DeletePeriod = (deletePer <= 0 ? -1 : deletePer);
                }


                for (int i = 0; i < 2; i ++) {

                    string size;
                    if (i == 0)
                        size = (string) props["INC_DOWNLOAD"];
                    else
                        size = (string) props["INC_UPLOAD"];

                    // Use the defaults when no size was given; malformed values will cause an exception.
                    if ( size == null ) {
                        size = (i==0) ? "-1" : "256k";
                    }

                    int intSize;
                    if ( size[size.Length - 1] == 'k' || size[size.Length - 1] == 'K' ) {
                        intSize = Int32.Parse(size.Substring(0, size.Length - 1));
                        intSize *= 1024;
                    }
                    else if ( size[size.Length - 1] == 'm' || size[size.Length - 1] == 'M') {
                        intSize = Int32.Parse(size.Substring(0, size.Length - 1));
                        intSize *= 1024 * 1024;
                    }
                    else {
                        intSize = Int32.Parse(size);
                    }

                    if ( intSize <= 0 ) {
                        intSize = (i == 0) ? -1 : 0x40000;
                    }
                    
                    if ( i == 0 ) {
                        agentParams.IncDownload = intSize;
                        LogInfo("INC_DOWNLOAD=" + size);
                    }
                    else {
                        agentParams.IncUpload = intSize;
                        LogInfo("INC_UPLOAD=" + size);
                    }
                }

                string push = (string) props["PUSH"];

                if ( push != null ) {
                    LogInfo("PUSH=" + push);

                    if ( push.ToLower().Equals("connected") ) {
                        agentParams.Push = PushTypes.CONNECTED;
                    }
                    else if ( push.ToLower().Equals("disconnected") ) {
                        agentParams.Push = PushTypes.DISCONNECTED;
                    }
                    else if ( push.ToLower().StartsWith("lwpoll") ) {
                        agentParams.Push = PushTypes.LIGHTWEIGHT;

                        if ( push.Length > 6 ) {                            
                            string time = push.Substring(7, push.Length - 8);
                            agentParams.PushPeriod = Int32.Parse(time);
                        }
                    }
                    else if ( push.ToLower().Equals("none") ) {
                        agentParams.Push = PushTypes.NONE;
                    }
                    else {
                        throw new FormatException();
                    }
                }


            }
            catch (FormatException ) {
                ThrowError(ResMan.GetString(ResID.SHRD_E5003), ErrorCodes.INIT);
            }
            catch (IOException ex) {
                ThrowError(ResMan.GetString(ResID.SHRD_E4004), ex.Message, ErrorCodes.LOG);
            }
        }

        private string CheckPropertyExists(string propName)
        {
            string val = GetStringStoreProperty(propName);

            if (val == null) {
                ThrowError(ResMan.GetString(ResID.SHRD_E8001),
                    ResMan.GetString(ResID.SHRD_E8011, propName), ErrorCodes.GET_PROP);
            }

            return val;
        }

        private string TransformAddress(string addr)
        {
            if (addr.IndexOf('\\') == -1) {
                addr = agentId + '\\' + addr;
            }
            return addr;
        }

        private string CreatePendingDelivery(string address, MessageObject delivery)
        {
            address = TransformAddress(address);
            string retval;

            int seppos = address.IndexOf('\\');

            delivery.Target = address.Substring(0, seppos);

            retval = address; // pass no nulls

            // Convert to canonical form for storage in the database.
            delivery.Address = Utility.ToCanonicalAddress(address);
            delivery.Status = StatusCodes.CREATED;
            delivery.StatusTime = DateTime.Now;

            return retval;
        }

        private void PopulateMsgPropTable(QAMessage msg, string msgId,
                                          BeanRepositoryTransaction trans)
        {
            MessagePropsObject storedmsg = new MessagePropsObject();
            storedmsg.MsgId = msgId;

            IEnumerator en = msg.GetPropertyNames();
            while ( en.MoveNext() ) {

                string propName = (string) en.Current;

                storedmsg.Name = propName;
                object propVal = msg.GetProperty(propName);

                if ( propVal == null ) {
                    storedmsg.Value = null;
                }
                else if ( propVal is Boolean ) {
                    storedmsg.Value = (bool)propVal ? "1" : "0";
                }
                else {
                    storedmsg.Value = propVal.ToString();
                }

                msgPropsRepos.Add(storedmsg, trans);
            }
        }
        
        private void InternalSetExceptionListener(String address, Object listener, int type)
        {
            CheckIsOpen();

            if ( address==null || address.Equals("") ) {
                ThrowError(ResMan.GetString(ResID.SHRD_E5002), ErrorCodes.NO_DEST);
            }
            
            lock (mgrLock) {
            CheckIsOpen();

            ListenerInfo info = (ListenerInfo) msgListeners[address];

            if ( listener == null ) {
                //  The client is requesting unset of the current exception listener.
                if ( info != null ) {
                    if ( info.MsgListener == null) {
                        msgListeners[address] = null;   // remove the entry from the hashtable.
                    }
                    else {
                        info.ExListener = null;
                    }
                }
            }
            else {
                if ( (info == null) || (info.Type != type) ) {  // This is a request for a static, new/different type.
                    info = new ListenerInfo(null, type, null, listener);
                    msgListeners[address] = info;
                }
                else {
                    info.ExListener = listener;
                }
            }
            } // lock
        }

        private void InternalSetMessageListener(String address, String selector,
                                                Object listener, int type)
        {
            CheckIsOpen();

            if ( address==null || address.Equals("") ) {
                ThrowError(ResMan.GetString(ResID.SHRD_E5002), ErrorCodes.NO_DEST);
            }

            // Create an object with values to insert into the hashtable.
            ListenerInfo newInfo, info;
            
            lock (mgrLock) {
            CheckIsOpen();

            // Check if there is an existing listener on the specified address
            info = (ListenerInfo) msgListeners[address];

            if ( listener == null ) { 

                //  If a null listener is specified, then cancel any listener
                //  that was previously there.  If no previous listener exists then do nothing.
                msgListeners[address] = null;
            }
            else {
                if ( (info == null) || (info.Type != type) ) {

                    // This is a request for a static, new/different type.
                    // Place one in the hashtable.
                    newInfo = new ListenerInfo(selector, type, listener, null);
                    msgListeners[address] = newInfo;
                }
                else {

                    info.Selector = selector;
                    info.MsgListener = listener;
                }
            }
            } // lock
        }
    }
}
