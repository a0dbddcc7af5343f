using System;
using System.Collections;
using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// This class is an implementation of the ManagerBase interface for 
	/// message deliver transactions. This works directly with
	/// RepositoryManager to provide transactional access to the messages
	/// in the message repository.  By stacking these 2 classes in 
	/// different ways we are able to provide different isolation levels.
	/// 
	/// This class uses the RepositoryManager delegate to commit everything.
	/// 
	/// The idea is to start a transaction per send/receive and then do 
	/// all get/sends within that transaction.  Message sends and 
	/// acknowledgments would then take effect immediately, while message
	/// gets would be committed or rolled back at the transaction 
	/// boundary.
	/// </summary>
	internal class RepositoryTransactionalManager : RepositoryManagerBase,
		QATransactionalManager
	{
		/// <summary> Repository transaction used for message gets </summary>
		private BeanRepositoryTransaction trans;
		
		/// <summary> 
		/// Remember when we are in a subtransaction, for cleanup 
		/// purposes 
		/// </summary>
		private bool isSubTransOpen = false;

		/// <summary> Value of sync flag obtained while in subtransaction </summary>
		private int syncOnCommit = 0;

		/// <summary>
		/// Messages retrieved during transaction but not yet committed.
		/// </summary>
		private ArrayList uncommitted = new ArrayList();				
		
		internal RepositoryTransactionalManager() : base()    
		{
			mode = AcknowledgementMode.TRANSACTIONAL;
		}
		
		// doc-comments copied from QAManager.Open
		public void Open()
		{
			lock(mgrLock) {
                                if(isOpen == true)
                                        ThrowError(ResMan.GetString("ALREADY_OPEN"),ErrorCodes.ALREADY_OPEN);
 				InternalOpen();
				if (trans == null) {
					trans = reposFactory.StartTransaction();
				}
				uncommitted.Clear();

				LogInfo(ResMan.GetString("MANAGER_OPEN", mode.ToString()));
			} 
		}

		public override void Close() 
		{
			if (!isOpen)
				return;
			Rollback();
			base.Close();
		}

		public override void TriggerSendReceive()
		{
			CheckIsOpen();
			base.SetSyncFlag (1, false);
		}

		internal override BeanRepositoryTransaction StartSubTransaction() 
		{
			if (trans == null) {
				trans = reposFactory.StartTransaction();
			}
			isSubTransOpen = true;
			return trans;
		}

		internal override void EndSubTransaction() 
		{
			isSubTransOpen = false;
		} 
		
		internal override void CleanUpSubTransaction() 
		{
			if (trans != null && isSubTransOpen) {
				try {
					Rollback();
				} catch (QAException) {
					;
				} catch (ArgumentException) {
					;
				}
				isSubTransOpen = false;
			}
		}
		
		internal override void SetSyncFlag(int s, bool subTransOpen)
		{
			if (s == 2)
				syncOnCommit = s;
			else
				base.SetSyncFlag(s, false);
		}
		
		// doc-comments from QATransactionalManager.Commit
		public void Commit()
		{
			lock(mgrLock) {
				CheckIsOpen();
				try {
					if(trans != null)
					{
						trans.Commit();
						uncommitted.Clear();
					}

					if(syncOnCommit != 0)
					{
						base.SetSyncFlag(syncOnCommit, false);
					}
					syncOnCommit = 0;
					trans = reposFactory.StartTransaction();

				} catch (BeanRepositoryException e) {
					ThrowError(ResMan.GetString("COMMIT"), 
						e.Message,
						ErrorCodes.MSGSTORE_CONN,
						e.ErrorCode
					);
				}
	
				isSubTransOpen = false;

			} // lock(mgrLock)
			LogInfo(ResMan.GetString("MANAGER_TRANS_COMMIT"), 3);
		}

		// doc-comments from QATransactionalManager.Rollback
		public void Rollback()
		{
			lock(mgrLock) {
				CheckIsOpen();
				try {
					if(trans != null) 
					{ 
						trans.Rollback();
						ResetMsgDeliveryCounts();
						uncommitted.Clear();
					}
					syncOnCommit = 0;
					trans = reposFactory.StartTransaction();
				} catch (BeanRepositoryException e) {
					ThrowError(ResMan.GetString("COMMIT"), 
						e.Message,
						ErrorCodes.MSGSTORE_CONN,
						e.ErrorCode
					);
				}
				
				isSubTransOpen = false;
				
			} // lock(mgrLock)
			LogInfo(ResMan.GetString("MANAGER_TRANS_ROLLBACK"), 3);
		}

		#region Protected Implementations of GetNoWait
		protected override QAMessage GetMessageByFilterNoWait(Filter filter,
			object[] paramz, AcknowledgementMode ackMode)
		{
			QAMessage msg = null;
			try {
				MessageObject msgobj;
				BeanRepositoryTransaction transaction = 
					StartSubTransaction();
				try {
					msgobj = msgRepos.Get(filter, paramz, transaction);
				} catch (NotFoundException) {
					EndSubTransaction();
					return null;
				}
				bool deliverable = 
					SetAndCheckDeliveryCount(msgobj, transaction);
				msgobj.StatusTime = DateTime.Now;
				msgobj.SyncStatus = 0;
				msgobj.Target = msgobj.Originator;
				UnackedMsg unackMsg = new UnackedMsg(msgobj);
				if (!deliverable) {
					msgobj.Status = 50;
					msg = null;
				} else {
					msg = MessageDeliveryToQAMessage(unackMsg, transaction);
					msgobj.Status = 60;
					if (!uncommitted.Contains(msgobj.MsgId))
						uncommitted.Add(msgobj.MsgId);
					SetSyncFlag(2, false);
				}
				msgobj.ReceiverId = receiverid;
				try {
					msgRepos.UpdateDelivery(msgobj, transaction);
					historyRepos.Add(msgobj, transaction);
					UpdateMultiMsgParts(unackMsg, transaction);
				} catch (NotFoundException) {
					EndSubTransaction();
					return null;
				}
				EndSubTransaction();
			} catch (BeanRepositoryException e) {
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
	
		#region Private Methods
		/// <summary>
		/// Resets the delivery count of all messages in the uncommitted
		/// list.  This should be called after a rollback is performed.
		/// </summary>
		private void ResetMsgDeliveryCounts() 
		{
			BeanRepositoryTransaction transaction = null;
			bool success = false;
			try {
				transaction = reposFactory.StartTransaction();
				foreach(string msgid in uncommitted) {
					ContentObject msg = null;
					try {
						msg = 
						    msgRepos.GetContent(msgid, 
							    transaction);
					}
					catch (NotFoundException)
					{
						continue;
					}

					IncrementMsgDeliveryCount(msg, transaction);
					try {
						msgRepos.UpdateContent(msg, 
							transaction);
					} catch(BeanRepositoryException e) {
						ThrowError(ResMan.GetString("GET_MSG"),
							e.Message,
							ErrorCodes.GET_MSG,
							e.ErrorCode);
					}
				}
				transaction.Commit();
				success = true;
			} finally {
				if(!success && transaction != null) {
					transaction.Rollback();
				}
			}
		}
		#endregion
	}
}
