/*
 * Holds one message property, made of a message id, a name and a value, and exposes these by field
 * name through BaseObj. Only the first character of the name matters: 'M', 'N' and 'V' map to the
 * three fields. Any other name reads as null and is ignored on write.
 */
namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// Represents a row in the MessageProps table. 
	/// </summary>
	class MessagePropsObject : BaseObj
	{
		private string msgid;
		private string name;
		private string val;
		
		public object GetVal(string key)
		{
			int keyLen = key.Length;
			object retVal = null;

			if (keyLen < 1)
				return null;

			switch (key[0])
			{
				case 'M': retVal = MsgId; break;
				case 'N': retVal = Name; break;
				case 'V': retVal = Value; break;
				default: retVal = null; break;
			}

			return retVal;
		}

		public void SetVal(string key, object val)
		{
			int keyLen = key.Length;

			if (keyLen < 1)
				return;

			switch(key[0])
			{
				case 'M': MsgId = (string)val; break;
				case 'N': Name = (string)val; break;
				// A value that is not a string throws on the cast; null is stored as is.
				case 'V': Value = (string)val; break;
			}
		}

		public string MsgId
		{
			get
			{
				return msgid;
			}

			set 
			{
				msgid = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}

			set 
			{
				name = value;
			}
		}

		public string Value
		{
			get
			{
				return val;
			}

			set 
			{
				val = value;
			}
		}
	}
}
