using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// Class DeleteThread is the thread for doing background deletion 
	/// of dead messages in message repository.
	/// </summary>
	internal class DeleteThread : BackgroundThread
	{
		/// <summary>  Value representing interval to wake up </summary>
		private int deleteTimeout;

		/// <summary> Public constructor </summary>
		internal DeleteThread(RepositoryManagerBase parent,
			int deleteTimeout) : base(parent)
		{
			this.deleteTimeout = deleteTimeout;
		}

		// doc-comments copied from BackgroundThread.executeAction
		public override void ExecuteAction() 
		{
			try {
				parent.SynchronizeAgent.ExecuteDeleteEngine();
			} catch (BeanRepositoryException e) {
				parent.LogError(ResMan.GetString("DELETE_ERROR"), 
					e.Message,
					ErrorCodes.GET_MSG);
			}
			SleepThread(deleteTimeout * 1000);
		}
	}
}
