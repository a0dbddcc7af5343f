/*
 * Wraps a delivered message together with the ids of all its parts, taken from the
 * ias_MessagePartIds property split on '|'. For example, "a|b|c" gives three part ids and
 * IsMultiPartMsg is true. Without that property, or if the properties cannot be unflattened, the
 * message's own id is its only part.
 */
using System;
using System.Collections;
using System.IO;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// This class is used to track all delivered, but not acknowledged 
	/// message directly by the manager.
	/// </summary>
	internal class UnackedMsg
	{
		private bool isMultiPartMsg;
		private string[] msgids;
		private MessageObject mdobj;
		
		public UnackedMsg(MessageObject mdobj) 
		{
			this.mdobj = mdobj;
			string multipartprop = null;
			try { 
				Hashtable props = Utility.UnflattenProperties(mdobj.Props);
				multipartprop = (string)props["ias_MessagePartIds"];
			} catch(IOException) {
				// do nothing
			}
			if (multipartprop == null) {
				msgids = new string[] { mdobj.MsgId };
				isMultiPartMsg = false;
			} else {
				isMultiPartMsg = true;
				msgids = multipartprop.Split(new Char[] { '|' });
			}
		}
			
		/// <summary>
		/// Two entries are equal when they wrap messages with the same id.
		/// </summary>
		public bool Equals(UnackedMsg obj)
		{
			if (this == obj)
				return true;
			if (obj == null)
				return false;
			return mdobj.MsgId.Equals((obj.MsgObject.MsgId));
		}

		public override int GetHashCode() {
			return mdobj.GetHashCode();
		}

		public bool IsMultiPartMsg
		{
			get
			{
				return isMultiPartMsg;
			}
		}

		public string[] MsgPartIds
		{
			get
			{
				return msgids;
			}
		}

		public MessageObject MsgObject
		{
			get
			{
				return mdobj;
			}
		}
	}
}
