/*
 * Enumerates messages for browsing from a list of message ids fixed when the enumerator is built,
 * so messages that arrive later are not seen. The constructor picks the id query from the browse
 * type and runs it in one sub-transaction of the parent manager. MoveNext and Reset only step
 * through that id list. Current loads each message by id under the manager lock and turns it into
 * a message marked as browsed, which the manager's acknowledge methods refuse.
 */
using System;
using System.Collections;
using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// This class implements the message BrowseEnumerator object. The 
	/// purpose of this object is to provide legacy style message 
	/// iteration using an enumeration interface.  This object differs 
	/// from a typical browser in that it takes a snapshot of the message
	/// repository and only enumerates those messages.
	/// </summary>
	internal class BrowseEnumerator : IEnumerator
	{
		private BrowseTypes type;
		private string data;
		private IEnumerator snapshot;
		private bool valid;
		private RepositoryManagerBase parent;

		/// <summary> 
		/// Constructor 
		/// </summary>
		internal BrowseEnumerator(BrowseTypes type, string data,
			RepositoryManagerBase parent) 
		{
			this.type = type;
			this.data = data;
			this.parent = parent;
			try {
			BeanRepositoryTransaction transaction = 
				parent.StartSubTransaction();
			switch (type)
			{
				case BrowseTypes.BROWSE_BY_QUEUE:
					snapshot = 
						parent.MsgRepository.GetMsgIdsByQueue(data, transaction);
					break;

				case BrowseTypes.BROWSE_BY_ID:
					snapshot = parent.MsgRepository.GetMsgIdsById(data, transaction);
					break;

				case BrowseTypes.BROWSE_BY_SELECTOR:
				case BrowseTypes.BROWSE_ALL:
				default:
					// For selector and all-messages browsing, a null data string means every
					// message id. Otherwise data is parsed as a selector and turned into SQL for
					// the parent's store type, and the property references it contains are passed
					// with it to the repository query.
					if(data != null) {
						try 
						{
							ExpressionUnparser eu = 
							   ExpressionUnparser.GetUnparser(parent.StoreType);
							string expr = eu.RuleToSql(data);
							ArrayList propRefs =  eu.GetPropRefs();
							
							snapshot = parent.MsgRepository.GetMsgIdsBySelector(expr, propRefs, 
								transaction);
						} catch (ParserException e) {
							parent.ThrowError(ResMan.GetString(
								"SELECTOR_MALFORMED"),
								e.Message,
								ErrorCodes.SELECTOR_SYN);
						}
					} else
						snapshot = 
							parent.MsgRepository.GetMsgIds(transaction);
					break;
			}
			parent.EndSubTransaction();

			} catch(BeanRepositoryException e) {
				parent.ThrowError(ResMan.GetString("BROWSE"),
					e.Message,
					ErrorCodes.MSGSTORE_CONN,
					e.ErrorCode);
			}finally{
				// EndSubTransaction has already committed and cleared the transaction on success,
				// so this cleanup only rolls back when an exception left one open.
				parent.CleanUpSubTransaction();
			}
			valid = true;
		}

		// doc-comments copied from IEnumerator.Current
		public object Current 
		{
			get 
			{
				SimpleMessage qaMessage = null;
				// valid becomes false once a snapshotted message is no longer in the repository;
				// after that every member throws InvalidOperationException.
				if(valid == false) throw new InvalidOperationException();
				MessageObject msgObj = null;
				
				// The manager lock keeps this load and conversion from interleaving with other
				// manager operations that use the same sub-transaction.
				lock(parent.ManagerLock) {
				
					BeanRepositoryTransaction transaction = null;
					try{
                                        parent.CheckIsOpen();

					transaction =  
					parent.StartSubTransaction();
       
					msgObj = 
					parent.MsgRepository.Get((string)snapshot.Current, transaction);
					UnackedMsg tmpUnacked =  new UnackedMsg(msgObj);
					qaMessage = (SimpleMessage)parent.MessageDeliveryToQAMessage(tmpUnacked, transaction);
					// Acknowledge and AcknowledgeUntil reject messages that carry this flag.
					qaMessage.InternalIsBrowsedMsg = true;
					parent.EndSubTransaction();

					} catch(NotFoundException) {
						// A message deleted since the snapshot ends the enumeration: the
						// transaction is committed, the enumerator is invalidated and
						// InvalidOperationException is thrown.
						valid = false;
						parent.EndSubTransaction();
						throw new InvalidOperationException();
					} catch(BeanRepositoryException e) {
							parent.ThrowError(ResMan.GetString("BROWSE"),
								e.Message,
								ErrorCodes.MSGSTORE_CONN,
								e.ErrorCode);
					}finally {
						parent.CleanUpSubTransaction();
					}
				} // locked manager
				return qaMessage;
			}
		}

		// doc-comments copied from IEnumerator.MoveNext
		public bool MoveNext() 
		{
			if(valid == false) throw new InvalidOperationException();
			return snapshot.MoveNext();
		}
		// doc-comments copied from IEnumerator.Reset
		public void Reset() {
			if(valid == false) throw new InvalidOperationException();
			snapshot.Reset();
		} 
	}
}
