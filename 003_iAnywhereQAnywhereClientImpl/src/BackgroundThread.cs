using System.Threading;
using	System.Net.NetworkInformation;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary> 
	/// Class BackgroundThread is a superclass for StandAloneClient
	/// background tasks using the worker model outlined in the 
	/// class Thread
	/// Currently 3 threads are used. One for message cleaning, one for
	///  sync, and one for lightweight polling.
	/// Subclasses will define what the action is when the thread is spawned
	/// </summary>
	internal abstract class BackgroundThread
	{
		/// <summary> Reference to manager who owns this thread </summary>
		protected RepositoryManagerBase parent;

		/// <summary> custom thread state </summary>
		protected ThreadStates state;

		/// <summary> Do the actual work </summary>
		public abstract void ExecuteAction();
			
		/// <summary> Whether the thread was already notified while working </summary>
		bool notifiedWhileWorking = false;

		public BackgroundThread(RepositoryManagerBase parent)
		{
			this.parent = parent;
			state = ThreadStates.STATE_STOPPED;
		}

		/// <summary> Thread function </summary>
		public void ThreadProc()
		{
			while(true)
			{
				ThreadStates stateCopy;
				lock (this)
				{
					stateCopy = state;
					notifiedWhileWorking = false;
				}
			
				if(stateCopy == ThreadStates.STATE_CLOSED)
					return;
				if(stateCopy == ThreadStates.STATE_STARTED)
				{
					ExecuteAction();
				}
			}
		}
		
		/// <summary>
		/// State when storing 
		/// </summary>
		public ThreadStates State
		{
			set
			{
				lock (this)
				{
					state = value;
				}
			}
		}
		
		/// <summary> Wakeup the thread </summary>
		public virtual void NotifyThread()
		{
			lock (this)
			{
				Monitor.Pulse(this);
				notifiedWhileWorking = true;
			}
		}
		
		/// <summary> 
		/// Sleep the thread, but will be interrupted if 
		/// "notifyThread" called 
		/// </summary>
		public virtual void SleepThread(int timeout)
		{
			lock (this)
			{
				if (state == ThreadStates.STATE_STOPPED || notifiedWhileWorking)
					return; 
				Monitor.Wait(this, timeout);
			}
		}
	}
}
