/*
 * Delivers queued messages to registered listeners in the background. Each pass of ExecuteAction
 * walks a snapshot of the parent's queue-to-listener table and drains each queue without blocking.
 * Each message goes to the listener's message delegate, and QAException failures go to its
 * exception delegate. In implicit acknowledgement mode, messages are fetched with explicit
 * acknowledgement and acknowledged only after the listener has run. The pass then sleeps for the
 * schedule period.
 */
using System;
using System.Collections;
using iAnywhere.Data.UltraLite;
using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
    internal class MsgListenerThread : BackgroundThread
    {
        public MsgListenerThread(RepositoryManagerBase parent) : base(parent)
        {
        }

        public override void ExecuteAction()
        {
            ReceiveAndProcessMessages();
            // SchedulePeriod is scaled by 1000 before sleeping, so 5 becomes 5000; with no
            // listeners or empty queues the thread only sleeps.
            SleepThread(parent.AgentParameters.SchedulePeriod * 1000);
        }
    
        private void ReceiveAndProcessMessages() 
        {
            // Enumerates a clone because adding or removing a listener on the shared Hashtable
            // mid-enumeration would make the enumerator throw; listeners added during a pass are
            // seen on the next pass.
            Hashtable tmpTable = (Hashtable)parent.MessageListeners.Clone();
            System.Collections.IDictionaryEnumerator en = tmpTable.GetEnumerator();
            while (en.MoveNext())
            {
                ListenerInfo li = (ListenerInfo)en.Value;
                // Entries with no message delegate are skipped.
                if (null == li || null == li.MsgListener)
                    continue;
                String queueName = (String)en.Key;
                String selector = li.Selector;
                // Drains one queue until it is empty or the thread leaves the started state, then
                // moves to the next queue.
                while (state == ThreadStates.STATE_STARTED)
                {
                    QAMessage msg = null;
                    AcknowledgementMode mode = parent.Mode;
                    // Fetching with explicit mode stops the message from being acknowledged on
                    // receipt, so acknowledgement can follow delivery.
                    if (AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT == mode)
                        mode = AcknowledgementMode.EXPLICIT_ACKNOWLEDGEMENT;
                    try
                    {
                        msg = parent.GetMessageNoWait(queueName, mode, selector);
                    }
                    catch (QAException exc)
                    {
                        // msg is still null here, so the exception listener receives a null
                        // message; the loop then breaks below.
                        if (null != li.ExListener)
                        {
                            try
                            {
                                // The listener type decides the delegate signature: the
                                // acknowledgement type takes no manager argument, and the other
                                // type also gets the parent.
                                if (MQListenerType.AKNOWLEDGEMENT == li.Type)
                                    ((ExceptionListener)li.ExListener)(exc, msg);
                                else
                                    ((ExceptionListener2)li.ExListener)(parent, exc, msg);
                            }
                            catch (Exception e)
                            {
                                parent.LogError(ResMan.GetString(ResID.THREAD_ERROR),
                                    e.Message, ErrorCodes.GET_MSG);
                            }
                        }
                    }

                    // A null result means the queue is empty or the fetch failed, and either way
                    // this queue is done for the pass.
                    if (null == msg)
                        break;

                    try
                    {
                        if (MQListenerType.AKNOWLEDGEMENT == li.Type)
                            ((MessageListener)li.MsgListener)(msg);
                        else
                            ((MessageListener2)li.MsgListener)(parent, msg);
                    }
                    catch (QAException e)
                    {
                        if (null != li.ExListener)
                        {
                            try
                            {
                                if (MQListenerType.AKNOWLEDGEMENT == li.Type)
                                    ((ExceptionListener)li.ExListener)(e, msg);
                                else
                                    ((ExceptionListener2)li.ExListener)(parent, e, msg);
                            }
                            catch (Exception exc)
                            {
                                parent.LogError(ResMan.GetString(ResID.THREAD_ERROR),
                                    exc.Message, ErrorCodes.GET_MSG);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        parent.LogError(ResMan.GetString(ResID.THREAD_ERROR), e.Message, ErrorCodes.GET_MSG);
                    }
                    // Acknowledgement happens whether or not the listener threw, because both
                    // exception paths above fall through to here.
                    if (AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT == parent.Mode)
                    {
                        try
                        {
                            ((RepositoryManager)parent).Acknowledge(msg);
                        }
                        catch (QAException e)
                        {
                            parent.LogError(ResMan.GetString(ResID.THREAD_ERROR), e.Message, ErrorCodes.GET_MSG);
                        }
                    }
                }
            }
        }
    }
}
