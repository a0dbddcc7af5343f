using System;
using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary> 
	/// This is a class that contains information from a message listener   
	/// </summary> 
	internal class ListenerInfo
	{
		private int ltype = 0;
		private string selector = null;
		
		//cast these values to whatever interface in the appropriate layer based on type
		private object msgListener = null;
		private object exListener  = null;
		
		/// <summary> 
		/// Constructor 
		/// </summary>
		/// <param name="selector"> QAnywhere selector </param>
		/// <param name="ltype"> ListenerTypes type </param>
		/// <param name="msgListener"> cast to correct class in app layer</param>
		/// <param name="exListener"> cast to correct class in app layer </param>
		public ListenerInfo(string selector, int ltype, object msgListener,object exListener)
		{
			this.selector = selector;
			this.ltype = ltype;
			this.msgListener = msgListener;					
			this.exListener = exListener;
		}
		
		/// <summary> Accessor for the type </summary>
		public int Type
		{
			get
			{
				return ltype;
			}
		}

		/// <summary> Accessor for the selector </summary>
		public string Selector
		{
			get
			{
				return selector;
			}
			set
			{
				selector = value;
			}
		}

		/// <summary> Accessor for the message listener </summary>
		public object MsgListener
		{
			get
			{
				return msgListener;
			}
			set
			{
				msgListener = value;
			}
		}
		
		/// <summary> Accessor for the exception listener </summary>
		public object ExListener
		{
			get
			{
				return exListener;
			}
			set
			{
				exListener = value;
			}
		}
		
		
	}
}
