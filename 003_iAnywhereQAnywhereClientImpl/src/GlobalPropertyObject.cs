/*
 * Holds one row of global properties and exposes its columns by field name through BaseObj. GetVal
 * and SetVal choose the column from the first character of the name alone, so "Client", "C" or any
 * other name starting with 'C' reaches the same field.
 */
namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// Represents a row in the GlobalProperty table. 
	/// </summary>
	class GlobalPropertyObject : BaseObj
	{
		/// <summary>
		/// Holds "c" until SetVal or the Client setter replaces it.
		/// </summary>
		private string client = "c";
		private string name;
		private int modifiers;
		private string val;
		private object lastMod;

		public object GetVal(string key)
		{
			int keyLen = key.Length;
			object retVal = null;

			if (keyLen < 1)
				return null;

			// Matching is case-sensitive, so "name" finds no field and returns null; an empty key
			// already returned null above.
			switch (key[0])
			{
				case 'C': retVal = Client; break;
				case 'N': retVal = Name; break;
				case 'V': retVal = Value; break;
				case 'M': retVal = Modifiers; break;
				case 'L': retVal = Last_Modified; break;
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
				case 'C': Client = (string)val; break;
				case 'N': Name = (string)val; break;
				case 'V': Value = (string)val; break;
				// val must be a boxed int; a null or any other type throws on this cast.
				case 'M': Modifiers = (int)val; break;
				case 'L': Last_Modified = val; break;
			}
		}

        public string Client
        {
			get
			{
				return client;
			}

			set 
			{
				client = value;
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

		public int Modifiers
		{
			get
			{
				return modifiers;
			}

			set 
			{
				modifiers = value;
			}
		}

		public object Last_Modified
		{
			get
			{
				return lastMod;
			}

			set 
			{
				lastMod = value;
			}
		}
	}
}
