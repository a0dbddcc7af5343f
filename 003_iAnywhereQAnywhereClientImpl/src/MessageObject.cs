/*
 * Holds one message row and serves it both as typed properties and, through BaseObj, by field name
 * for code that reads and writes columns generically. GetVal and SetVal decode a name from its
 * first character. Where several fields share a letter, they are told apart by name length and by
 * the second character. The class also implements ContentObject, DeliveryObject and
 * BaseMessageObject over the same fields.
 */
using System;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// Represents a row in the Message table. 
	/// </summary>
	class MessageObject : ContentObject, DeliveryObject, BaseMessageObject, BaseObj
	{
		private string msgid;
		private long seqNo;
		private string addr;
		private string target;
		private string originator;
		private int priority;
		/// <summary>
		/// Typed as object, so any value, including null, is stored and returned as given.
		/// </summary>
		private object expires;
		private int kind;
		/// <summary>
		/// Protected, unlike the other fields, so subclasses can read or set it directly.
		/// </summary>
		protected long contentSize;
		private int status;
		private DateTime statusTime;
		private string verbiage;
		private int syncStat;
		private string recvId;
		private byte[] props;
		private byte[] content;

		public object GetVal(string key)
		{
			int keyLen = key.Length;
			object retVal = null;

			if (keyLen < 1)
				return null;

			switch (key[0])
			{
				case 'M': retVal = MsgId; break;
				case 'A': retVal = Address; break;
				case 'T': retVal = Target; break;
				case 'O': retVal = Originator; break;
				case 'E': retVal = Expires; break;
				case 'K': retVal = Kind; break;
				case 'V': retVal = Verbiage; break;
				case 'R': retVal = ReceiverId; break;
				// 'S' names are split by length. A 10-character name whose second letter is 't',
				// such as "StatusTime", gives StatusTime, and any other 10-character name, such as
				// "SyncStatus", gives SyncStatus. Other names of 5 or more characters give Status
				// when the second letter is 't', as in "Status", and SeqNo otherwise, as in
				// "SeqNo". Names of 1 to 4 characters match nothing and return null.
				case 'S':
				{
					if (keyLen == 10)
					{
						if (key[1] == 't') retVal = StatusTime;
						else retVal = SyncStatus;
					}
					else if (keyLen >= 5)
					{
						if (key[1] == 't') retVal = Status;
						else retVal = SeqNo;
					}
					break;
				}
				// An 11-character name such as "ContentSize" gives ContentSize; any other 'C'
				// name, even "C" alone, gives Content.
				case 'C':
				{
					if (keyLen == 11) retVal = ContentSize;
					else retVal = Content;
					break;
				}
				// An 8-character name such as "Priority" gives Priority; any other 'P' name gives
				// Props.
				case 'P':
				{
					if (keyLen == 8) retVal = Priority;
					else retVal = Props;
					break;
				}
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
				case 'A': Address = (string)val; break;
				case 'T': Target = (string)val; break;
				case 'O': Originator = (string)val; break;
				case 'E': Expires = val; break;
				case 'K': Kind = (int)val; break;
				case 'V': Verbiage = (string)val; break;
				case 'R': ReceiverId = (string)val; break;
				case 'S':
				{
					if (keyLen == 10)
					{
						// These are unboxing casts, so val must already hold the exact value type;
						// a null throws here.
						if (key[1] == 't') StatusTime = (DateTime)val;
						else SyncStatus = (int)val;
					}
					else if (keyLen >= 5)
					{
						// SeqNo needs a boxed long: a boxed int throws InvalidCastException even
						// though its value would fit.
						if (key[1] == 't') Status = (int)val;
						else SeqNo = (long)val;
					}
					break;
				}
				case 'C':
				{
					// Same length rule as in GetVal, so a name read as ContentSize there is
					// written as ContentSize here.
					if (keyLen == 11) ContentSize = (long)val;
					else Content = (byte[])val;
					break;
				}
				case 'P':
				{
					if (keyLen == 8) Priority = (int)val;
					else Props = (byte[])val;
					break;
				}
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

		public long SeqNo
		{
			get
			{
				return seqNo;
			}

			set 
			{
				seqNo = value;
			}
		}

		public string Address
		{
			get
			{
				return addr;
			}

			set 
			{
				addr = value;
			}
		}

		public string Target
		{
			get
			{
				return target;
			}

			set 
			{
				target = value;
			}
		}

		public string Originator
		{
			get
			{
				return originator;
			}

			set 
			{
				originator = value;
			}
		}

		public int Priority
		{
			get
			{
				return priority;
			}

			set 
			{
				priority = value;
			}
		}

		public object Expires
		{
			get
			{
				return expires;
			}

			set 
			{
				expires = value;
			}
		}
		
		public int Kind
		{
			get
			{
				return kind;
			}

			set 
			{
				kind = value;
			}
		}

		public long ContentSize
		{
			get
			{
				return contentSize;
			}

			set 
			{
				contentSize = value;
			}
		}

		public int Status
		{
			get
			{
				return status;
			}

			set 
			{
				status = value;
			}
		}

        public DateTime StatusTime
		{
			get
			{
				return statusTime;
			}

			set 
			{
				statusTime = value;
			}
		}

		public string Verbiage
		{
			get
			{
				return verbiage;
			}

			set 
			{
				verbiage = value;
			}
		}

		public int SyncStatus
		{
			get
			{
				return syncStat;
			}

			set 
			{
				syncStat = value;
			}
		}

		public string ReceiverId
		{
			get
			{
				return recvId;
			}

			set 
			{
				recvId = value;
			}
		}

		public byte[] Props
		{
			get
			{
				return props;
			}
			set
			{
				props = value;
			}
		}

        public byte[] Content
        {
            get
            {
                // When the size is zero and no array was set, this returns an empty array instead
                // of null and keeps it. When the size is nonzero and no array was set, it still
                // returns null.
                if (contentSize == 0 && content == null)
                {
                    content = new byte[0];
                }
                return content;
            }
            set
            {
                content = value;
            }
        }
	}
}
