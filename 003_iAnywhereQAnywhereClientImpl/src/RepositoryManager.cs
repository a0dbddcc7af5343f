/*
 * Delivers messages in non-transactional acknowledgement modes and keeps an in-memory list of
 * delivered but unacknowledged messages. GetMessageByFilterNoWait fetches a message, updates its
 * delivery row and history, and, depending on the acknowledgement mode, either writes status 60 at
 * once or writes status 10 and records the message in unacked. Acknowledge, AcknowledgeUntil and
 * AcknowledgeAll later write status 60 for entries in that list and remove them. Each repository
 * step goes through one shared sub-transaction: StartSubTransaction creates or reuses it,
 * EndSubTransaction commits it, and CleanUpSubTransaction, called in finally blocks, rolls back
 * whatever was not committed. Public operations hold mgrLock.
 */
using System;
using System.Collections;
using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// This class implements the managerbase interface for message 
	/// delivery . 
	/// </summary>
	internal class RepositoryManager : RepositoryManagerBase, QAManager
	{
		/// <summary> 
		/// Delivery Objects that are currently DELIVERED but not acked.
		/// </summary>
		private System.Collections.ArrayList unacked = new ArrayList();				

		/// <summary>
		/// Repository transaction used for current message get and ack
		/// </summary>
		private BeanRepositoryTransaction subTrans = null;

		internal RepositoryManager() : base()    
		{
		}		

		// doc-comments copied from QAManager.Open
		public void Open(AcknowledgementMode mode) 
		{
			lock(mgrLock) {
                                if(isOpen == true)
                                        ThrowError(ResMan.GetString("ALREADY_OPEN"),ErrorCodes.ALREADY_OPEN);
 				// This manager refuses transactional acknowledgement.
 				if(mode == AcknowledgementMode.TRANSACTIONAL) 
  					ThrowError(ResMan.GetString("MODE_IS_TRANS"),
  						ErrorCodes.INIT);

				InternalOpen();
				// Opening drops any in-memory unacked entries left from an earlier session;
				// repository rows are not touched.
				unacked.Clear();


				this.mode = mode;
				LogInfo(ResMan.GetString("MANAGER_OPEN",mode.ToString()));

			} // lock(mgrLock)
		}

		// doc-comments copied from QAManager.Acknowledge
		public void Acknowledge(QAMessage msg) 
		{
			lock(mgrLock) {
				CheckIsOpen();
				if(msg == null)
 					ThrowError(ResMan.GetString("MESSAGE_IS_NULL"), 
 						ResMan.GetString("ACK_MSG"), 
 						ErrorCodes.ACK_MSG);

                                 if(((SimpleMessage)msg).InternalIsBrowsedMsg == true)
                                          ThrowError(ResMan.GetString("BROWSE_CANT_ACK"),ErrorCodes.ACK_MSG);

				// Linear search by message id; an id that is not in unacked is ignored without an
				// error.
				int i;
				for(i = 0; i < unacked.Count; i++) {
					UnackedMsg unackMsg = (UnackedMsg)unacked[i];
					DeliveryObject msgobj = unackMsg.MsgObject;
					if(msgobj.MsgId.Equals(msg.MessageID)) {
						try{
						LogInfo(ResMan.GetString("MSG_END",
							msg.MessageID), 6);
						BeanRepositoryTransaction transaction = 
							StartSubTransaction(); // start transaction
						msgobj.Status = 60;
						msgobj.StatusTime = DateTime.Now;
						msgRepos.UpdateDelivery(msgobj, transaction);
						historyRepos.Add(msgobj, transaction);
						UpdateMultiMsgParts(unackMsg, transaction);
						EndSubTransaction(); // end transaction
						SetSyncFlag(2,false);

						// The entry is removed only after the commit succeeds, so a repository
						// failure leaves it in unacked for a later acknowledgement.
						unacked.RemoveAt(i);
						} catch(BeanRepositoryException e) {
							ThrowError(
								ResMan.GetString(
								"MESSAGE_IS_NULL"),
								e.Message,
								ErrorCodes.ACK_MSG,
								e.ErrorCode);
						}finally{
							CleanUpSubTransaction();
						}
						break;
					}
				}
			}
		}

		// doc-comments copied from QAManager.AcknowledgeUntil
		public void AcknowledgeUntil(QAMessage msg) 
		{
			bool found = false;
			int c;
			lock(mgrLock) {
				CheckIsOpen();
				if(msg == null)
 					ThrowError(ResMan.GetString("MESSAGE_IS_NULL"), 
 						ResMan.GetString("ACK_MSG"), 
 						ErrorCodes.ACK_MSG);

                                 if(((SimpleMessage)msg).InternalIsBrowsedMsg == true)
                                          ThrowError(ResMan.GetString("BROWSE_CANT_ACK"),ErrorCodes.ACK_MSG);

				// Finds the position c of the given message; every entry before it is acknowledged
				// together with it. Example: with unacked [A, B, C] and msg B, c = 1, so A and B
				// are written in one transaction and RemoveRange(0, 2) leaves [C].
				for (c = 0;  c < unacked.Count; c++) {
					UnackedMsg unackMsg = 
						(UnackedMsg)unacked[c];
					DeliveryObject msgobj = 
						unackMsg.MsgObject;
					if (msgobj.MsgId.Equals(msg.MessageID)) {
						found = true;	
						break;
					}
				}
				// An unknown message acknowledges nothing and raises no error.
				if (!found)
					return;
				try{
                                        BeanRepositoryTransaction transaction = 
					        StartSubTransaction(); 
					for (int e=0;  e <= c; e++)
					{
						UnackedMsg unackedMsg = 
						       (UnackedMsg)unacked[e];
						DeliveryObject obj = 
						       unackedMsg.MsgObject;

						LogInfo(ResMan.GetString("MSG_END", obj.MsgId), 
							6);
				
						obj.Status = 60;
						obj.StatusTime = DateTime.Now;
						msgRepos.UpdateDelivery(obj, transaction);
						historyRepos.Add(obj, transaction);
						UpdateMultiMsgParts(unackedMsg, 
							transaction);
						if (obj.MsgId.Equals(msg.MessageID)) 
							break;
					}
					EndSubTransaction(); 
					SetSyncFlag(2,false);

					unacked.RemoveRange(0, c+1);
				} catch(BeanRepositoryException e) {
					ThrowError(ResMan.GetString("MESSAGE_IS_NULL"),
						e.Message,
						ErrorCodes.ACK_MSG,
						e.ErrorCode);
				}finally{
					CleanUpSubTransaction();
				}
			}
		}

		// doc-comments copied from QAManager.AcknowledgeAll
		public void AcknowledgeAll() 
		{
			lock(mgrLock) {
				CheckIsOpen();

				try{
				        BeanRepositoryTransaction transaction = 
					        StartSubTransaction();  
					// All entries share one transaction; if any update fails, cleanup rolls back
					// every one and unacked keeps all of its entries.
					foreach (UnackedMsg unackedMsg in unacked) 
					{
						DeliveryObject msgobj = 
							unackedMsg.MsgObject;
						LogInfo(ResMan.GetString("MSG_END",
							msgobj.MsgId), 6);
						msgobj.Status = 60;
						msgobj.StatusTime = DateTime.Now;
						msgRepos.UpdateDelivery(msgobj, transaction);
						historyRepos.Add(msgobj, transaction);
						UpdateMultiMsgParts(unackedMsg, 
							transaction);
					}
					EndSubTransaction(); 
					SetSyncFlag(2,false);
					unacked.Clear();
				} catch(BeanRepositoryException e) {
					ThrowError(ResMan.GetString(
						"MESSAGE_IS_NULL"),
						e.Message,
						ErrorCodes.ACK_MSG,
						e.ErrorCode);
				}finally {
					CleanUpSubTransaction();
				}
			}
		}

		// doc-comments copied from QAManager.Recover
		public void Recover()
		{
			lock(mgrLock) {
				CheckIsOpen();
				LogInfo(ResMan.GetString("MANAGER_RECOVER"), 6);
				// Recover only forgets the in-memory list and takes a new receiver id for later
				// deliveries; the repository rows of those messages are not changed here.
				unacked.Clear();
				receiverid = Guid.NewGuid().ToString();
			}
		}


		#region Internal Methods
		/// <summary>
		/// Returns the open transaction or starts one, so nested repository calls within one
		/// operation share a single transaction.
		/// </summary>
		internal override BeanRepositoryTransaction StartSubTransaction() 
		{
			if(subTrans == null) {
				subTrans = reposFactory.StartTransaction();
			}
			return subTrans;
		}

		internal override void EndSubTransaction() 
		{
			// Committing and then clearing the field leaves nothing for the cleanup in a finally
			// block to roll back.
			if(subTrans != null) {
				subTrans.Commit();
				subTrans = null;
			}
			// When syncOnEndTrans is set, flag 2048 is raised after the commit and the field is
			// reset so that it fires once.
			if (syncOnEndTrans == true) {
				SetSyncFlag(2048,false);
				syncOnEndTrans = false;
			}
		}

		/// <summary>
		/// This performs a rollback and clears the sub transaction 
		/// object.
		/// </summary>
		internal override void CleanUpSubTransaction() 
		{
			if(subTrans != null) {
				// Rollback failures are swallowed and subTrans is cleared regardless, so the next
				// StartSubTransaction always opens a fresh transaction.
				try {
				subTrans.Rollback();
				} catch(BeanRepositoryException) {
					// do nothing
				} catch(ArgumentException) {
					// do nothing
				}
				subTrans = null;
			}
		}
		#endregion

		#region Protected Implementations of GetNoWait
		protected override QAMessage GetMessageByFilterNoWait(Filter filter,
			object[] paramz, AcknowledgementMode ackMode)
		{
			QAMessage msg = null;
			try {
				MessageObject msgobj;
				BeanRepositoryTransaction transaction = 
					StartSubTransaction();
				// When no message matches the filter, the empty transaction is committed and null
				// is returned.
				try {
					msgobj = msgRepos.Get(filter, paramz, transaction);
				} catch(NotFoundException) {
					EndSubTransaction();
					return null;
				}
				bool deliverable = 
					SetAndCheckDeliveryCount(msgobj, transaction);
				msgobj.StatusTime = DateTime.Now;
				msgobj.SyncStatus = 0;
				msgobj.Target = msgobj.Originator;
				UnackedMsg unackMsg = new UnackedMsg(msgobj);
				// There are three outcomes: an undeliverable message gets status 50 and null is
				// returned; implicit acknowledgement writes status 60 at once; any other mode
				// writes status 10 and keeps the message in unacked until an acknowledge call.
				if(!deliverable) {
					msgobj.Status = 50;
					msg = null;
				} else if(ackMode == AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT) {
					msg = MessageDeliveryToQAMessage(unackMsg, transaction);
					msgobj.Status = 60;
				} else {
					msgobj.Status = 10;
					msg = MessageDeliveryToQAMessage(unackMsg, transaction);
					if(!unacked.Contains(unackMsg))
						unacked.Add(unackMsg);
				}
				// Each delivery is stamped with the current receiver id, which Recover replaces.
				msgobj.ReceiverId = receiverid;
				try {
					msgRepos.UpdateDelivery(msgobj, transaction);
					historyRepos.Add(msgobj, transaction);
					UpdateMultiMsgParts(unackMsg, transaction);
				} catch(NotFoundException) {
					EndSubTransaction();
					return null;
				}
				// Sync flag 2 is raised here only when the status written is 50 or 60; a status-10
				// delivery raises it later, with false, when it is acknowledged.
				if(!deliverable || 
					ackMode == AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT)
					SetSyncFlag(2, true);
				EndSubTransaction();
			} catch(BeanRepositoryException e) {
				ThrowError(ResMan.GetString("GET_MSG"),
					e.Message,
					ErrorCodes.GET_MSG,
					e.ErrorCode);
			} finally {
				CleanUpSubTransaction();
			}
			return msg;
		}
		#endregion
	}
}
