/*
 * Holds one message's typed properties in a hashtable and moves its content between the message
 * repository and callers in fixed-size chunks. Every property getter goes through GetPropertyType,
 * which first asks CheckSpecialMessageProperty to refresh status-like properties from the
 * repository by message ID. The getter then returns the stored boxed value or parses it from a
 * string, and reports a type mismatch through the repository manager's ThrowError. WriteContent
 * copies the bytes of a message's parts into numbered chunks, uncompressing them on the way when
 * ias_Compressed is true. ReadContent later pulls bytes back out by turning a running readIndex
 * into a chunk number and an offset. Both read the same chunk-size setting, so content written
 * with one chunk size must be read with that same size.
 */
using System;
using System.Collections;
using System.IO;
using iAnywhere.QAnywhere.StandAloneClient;
using iAnywhere.Data.UltraLite;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Implements the Message interface
    /// </summary>
    /// <version>  1.0
    /// </version>
	internal class SimpleMessage : QAMessage
	{
		/// <summary>
		/// Set only through InternalMessageID; CheckSpecialMessageProperty and ReadContent use it
		/// to find this message's rows in the repository.
		/// </summary>
		private string msgid;
		private DateTime timestamp;
		private string replyToID;
		private string replyToAddress;
		private string address;
		private string agentId;
		/// <summary>
		/// Set only through InternalRedelivered.
		/// </summary>
		private bool redelivered;
		/// <summary>
		/// DateTime.MaxValue stands for no expiry; InternalExpiration restores it when given null.
		/// </summary>
		private System.DateTime expiration = DateTime.MaxValue;
		private int priority = 4;
		/// <summary>
		/// Values are boxed with their exact type, and GetPropertyType reads that type back, so the
		/// setter used decides which getters accept the value later. A key may map to null, which
		/// reads as UNKNOWN.
		/// </summary>
		protected Hashtable props = new Hashtable(); // store all message properties as key-value pairs	
		private long contentSize;
		protected RepositoryManagerBase mgrBase;
		private bool isBrowse = false;
		/// <summary>
		/// ClearBody puts this back to true.
		/// </summary>
		private bool inMemory = true; // in-memory flag is true by default
		/// <summary>
		/// CheckIsReadable and CheckIsWriteable test this; the constructor and ClearBody set
		/// WRITING, and Reset sets READING.
		/// </summary>
		private ContentModeType contentMode; // used to indicate whether the Message is in read-only or write-only mode
		// see ContentModeType class for more details
		private CompressHelper uncompressor;
		/// <summary>
		/// Offset of the next content byte ReadContent returns; it persists between calls, and
		/// Reset puts it back to zero.
		/// </summary>
		protected long readIndex = 0;
        

        
		
		/* constructors */

		/// <summary> Constructs an empty SimpleMessage.
		/// </summary>
		/// <param name="agentId">the ID of the agent that owns the message.
		/// </param>
		/// <param name="mgrBase">the repository manager, in which the message lives.
		/// </param>
		internal SimpleMessage(string agentId, RepositoryManagerBase mgrBase)
		{
			// A new message starts in WRITING mode with a local-time timestamp; ID, expiry and
			// redelivery are filled in later through the Internal setters.
			this.mgrBase = mgrBase;
			this.agentId = agentId;
			this.contentMode = ContentModeType.WRITING;
			this.priority = 4;
			this.timestamp = DateTime.Now; // set the message timestamp to the current time
		}
		
		/* implementation of Message methods */


		/// <summary> Gets the message ID.
		/// </summary>
		/// <returns> the message ID
		/// </returns>
		public string MessageID
		{
			get { return msgid; }
		}

		/// <summary> Gets the message timestamp.
		/// </summary>
		/// <returns> the timestamp
		/// </returns>
		public DateTime Timestamp
		{
			get { return timestamp; }
		}

		/// <summary> Gets the ID of the message that this message is in reply to.
		/// </summary>
		/// <returns> the reply to ID
		/// </returns>
		public string InReplyToID
		{
			get { return this.replyToID; }
			set { replyToID = value; }
		}

		/// <summary> Gets the reply-to address.
		/// </summary>
		/// <returns> the address
		/// </returns>
		public string ReplyToAddress
		{
			get { return this.replyToAddress; }
			set 
			{
				// A value that is null, empty or already contains a backslash is stored as given;
				// anything else is qualified with the agent ID, so with agentId "a1" the value "q"
				// becomes "a1\q".
				if (value == null || value.Equals("") || value.IndexOf('\\')!=-1)
				{
					this.replyToAddress = value;
				}
				else
				{
					this.replyToAddress = this.agentId + '\\' + value; 
				}  
			}
		}

		/// <summary> Gets the destination address.
		/// </summary>
		/// <returns> the address
		/// </returns>
		public string Address
		{
			get { return this.address; }
			set { this.address = value; }
		}

		/// <summary> Returns the "redelivered" flag.
		/// 
		/// </summary>
		/// <returns> the "redelivered" flag
		/// </returns>
		public bool Redelivered
		{
			get { return redelivered; }
		}
		
		/// <summary> Gets the expiration time of the message.
		/// </summary>
		/// <returns> the expiration time, or DateTime.MaxValue if none was specified
		/// </returns>
		public DateTime Expiration
		{
			get { return expiration; }
		}
	
		/// <summary> Gets the priority of this message.
		/// </summary>
		/// <returns> the priority
		/// </returns>
		public int Priority
		{
			get { return priority; }
			set { this.priority = value; }
		}

		/// <summary> Clears all properties of the message.
		/// </summary>
		public void  ClearProperties()
		{
			// Replaces the table rather than clearing it, which also drops ias_Compressed and any
			// cached status values; the next read of a status property fetches it again from the
			// repository.
			this.props = new Hashtable();
		}
		
		/// <summary> Resets the message's content to the same state it was in when created.
		/// i.e. put the message into write-only mode
		/// </summary>
		public virtual void  ClearBody()
		{
			// Removing ias_Compressed makes GetBooleanProperty report false for it, so the next
			// WriteContent copies content uncompressed unless the flag is set again. readIndex is
			// left as it is; Reset zeroes it.
			this.ContentMode = ContentModeType.WRITING;
			this.props.Remove("ias_Compressed"); //reset
			this.InternalInMemory = true; //reset
		}
		
		/// <summary> 
		/// Used to put the message into read-only mode and reset the content to the start 
		/// of the byte stream
		/// </summary>
		public virtual void  Reset()
		{
			// Reads need this call first: CheckIsReadable requires READING, and ReadContent starts
			// from readIndex, so zeroing it restarts at the first byte of chunk 1.
			this.ContentMode = ContentModeType.READING;
			this.readIndex = 0;
		}
		
		/// <summary> Gets whether a property has a value in this object.
		/// </summary>
		/// <returns> true if the property exists
		/// </returns>
		public bool PropertyExists(string propName)
		{
			// The repository refresh runs before the lookup, so special properties report
			// existence from the current store. ias_DeliveryCount and ias_MessageType always exist
			// afterwards, because the check fills in 0.
			ValidatePropertyName(propName, ErrorCodes.GET_PROP);
			CheckSpecialMessageProperty(propName);
			return props.ContainsKey(propName);
		}
		
		/// <summary> Gets an Enumeration of all of the property names set in this Message.
		/// </summary>
		/// <returns> all properties names
		/// </returns>
		public System.Collections.IEnumerator GetPropertyNames()
		{
			// Enumerates the live key collection, so adding or removing properties during the
			// enumeration invalidates it. Special properties that have never been read may be
			// absent.
			return props.Keys.GetEnumerator();
		}


		/// <summary>
		/// Maps the boxed value's TypeCode to PropertyType; Byte and SByte both give BYTE. A
		/// missing key, a null value or any unlisted type gives UNKNOWN. Every typed getter calls
		/// this first, so each read of a special property queries the repository.
		/// </summary>
		public PropertyType GetPropertyType(string propName)
		{
			// check whether the property to retrieve is a special Message property i.e.
			// "ias_Status", "ias_StatusTime", "ias_TransmissionStatus"
			// if so fetch the property value from the underlying repository 
			// before returning it to the client
			CheckSpecialMessageProperty(propName);

			object o = props[propName];
			if (o == null)
				return PropertyType.UNKNOWN;

			System.Type p1 = o.GetType();
			switch (System.Type.GetTypeCode(p1))
			{
				case System.TypeCode.Boolean: return PropertyType.BOOLEAN;
				case System.TypeCode.Byte: return PropertyType.BYTE;
				case System.TypeCode.Double: return PropertyType.DOUBLE;
				case System.TypeCode.Int16: return PropertyType.SHORT;
				case System.TypeCode.Int32: return PropertyType.INT;
				case System.TypeCode.Int64: return PropertyType.LONG;
				case System.TypeCode.SByte: return PropertyType.BYTE;
				case System.TypeCode.Single: return PropertyType.FLOAT;
				case System.TypeCode.String: return PropertyType.STRING;
				default: return PropertyType.UNKNOWN;
			}
		}
		
		
		/// <summary> Returns the value of the property with the given name, or null 
		/// if this property does not exist.
		/// </summary>
        /// <returns> the property with the given name,
        ///         or <code>null</code> if this
		///         property does not exist.
		/// </returns>
		public object GetProperty(string propName)
		{
			// Dispatches on the stored type to the matching typed getter, which calls
			// GetPropertyType again; for a special property that means two repository reads.
			switch (GetPropertyType(propName))
			{
				case PropertyType.BOOLEAN				: return GetBooleanProperty(propName);
				case PropertyType.BYTE					: return GetSbyteProperty(propName);
				case PropertyType.SHORT					: return GetShortProperty(propName);
				case PropertyType.INT					: return GetIntProperty(propName);
				case PropertyType.LONG					: 
					long lTmp = GetLongProperty(propName);
					// Only ias_StatusTime is turned back from a file time into a DateTime,
					// matching how SetProperty stores DateTime values through ToFileTime. Other
					// long properties come back as long.
					if(propName.Equals("ias_StatusTime"))
					{
						return DateTime.FromFileTime(lTmp);
					}
					return lTmp;
				case PropertyType.FLOAT					: return GetFloatProperty(propName);
				case PropertyType.DOUBLE				: return GetDoubleProperty(propName);
				case PropertyType.STRING				: return GetStringProperty(propName);
				case PropertyType.UNKNOWN				: return null;
				default									: return null;
			}
		}

        /// <summary> Returns the value of the <CODE>boolean</CODE> property with
        /// the given name.
        /// </summary>
        /// <returns> the <CODE>boolean</CODE> property value for the given
        /// name.
        /// </returns>
        /// <exception cref="Exception">if the type conversion is invalid,
        /// or if the property does not exist.
        /// </exception>
		public bool GetBooleanProperty(string propName)
		{
			// A missing ias_Compressed counts as false, so uncompressed messages need no flag.
			// Strings match true or false case-insensitively, so "TRUE" is true. "yes", and any
			// non-string, non-boolean type, goes to ThrowError.
			switch (GetPropertyType(propName))
			{
				case PropertyType.UNKNOWN:
					if(propName.Equals("ias_Compressed"))
					{
						return false; //default compress to false
					}
					break;
				case PropertyType.BOOLEAN:
					return ((System.Boolean) props[propName]);
				case PropertyType.STRING:
					string s = ((string) props[propName]).ToLower();
					if ("true".Equals(s))
					{
						return true;
					}
					else if ("false".Equals(s))
					{
						return false;
					}
					break;
			}
			// all else is E_INVALID_TYPE_CAST
			mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
			// Reached only if ThrowError returns.
			return false;
		}

        /// <summary> 
        /// This method returns the value of the <CODE>byte</CODE> property with
        /// the given name.
        /// </summary>
        /// <returns> the <CODE>byte</CODE> property value for the given name.  
		/// </returns>
        /// <exception cref="Exception">if the type conversion is invalid,
        /// or if the property does not exist.
        /// </exception>
        public sbyte GetSbyteProperty(string propName)
        {
            // Accepts a stored BYTE, or a string parsed as sbyte, so "-5" gives -5. Text that is
            // not a number goes to ThrowError with GET_PROP.
            switch (GetPropertyType(propName))
            {
                case PropertyType.BYTE:
                    return (sbyte) props[propName];

                case PropertyType.STRING:
                    try
                    {
                        return sbyte.Parse((string) props[propName]);
                    }
                    catch (System.FormatException)
                    {
                        // all else is E_INVALID_TYPE_CAST
                        mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
                        return 0;
                    }
            }
            // all else is E_INVALID_TYPE_CAST
            mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
            return 0;
        }

        /// <summary> 
        /// This method returns the value of the <CODE>byte</CODE> property with
        /// the given name.
        /// </summary>
        /// <returns> the <CODE>byte</CODE> property value for the given name.  
		/// </returns>
        /// <exception cref="Exception">if the type conversion is invalid,
        /// or if the property does not exist.
        /// </exception>
        public byte GetByteProperty(string propName)
        {
            // Same rules as GetSbyteProperty, except that strings are parsed as an unsigned byte
            // and a stored signed byte is reinterpreted, so -56 gives 200.
            switch (GetPropertyType(propName))
            {
                case PropertyType.BYTE:
                    return unchecked((byte)(sbyte)props[propName]);

                case PropertyType.STRING:
                    try
                    {
                        return byte.Parse((string)props[propName]);
                    }
                    catch (System.FormatException)
                    {
                        // all else is E_INVALID_TYPE_CAST
                        mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
                        return 0;
                    }
            }
            // all else is E_INVALID_TYPE_CAST
            mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
            return 0;
        }
		
		/// <summary> 
        /// This method returns the value of the <CODE>short</CODE> property with
        /// the given name.
		/// </summary>
        /// <returns>  the <CODE>short</CODE> property value for the given name.  
		/// </returns>
        /// <exception cref="Exception">if the type conversion is invalid,
        /// or if the property does not exist.
        /// </exception>
        public short GetShortProperty(string propName)
		{
			// Widening only: BYTE and SHORT values are accepted, while INT and wider are refused
			// even when the number would fit. Strings are parsed as Int16.
			switch (GetPropertyType(propName))
			{
				case PropertyType.BYTE: 
					return (System.SByte) props[propName];
				case PropertyType.SHORT: 
					return (System.Int16) props[propName];
				case PropertyType.STRING: 
					try
					{
						return System.Int16.Parse((string) props[propName]);
					}
					catch (System.FormatException)
					{
						// all else is E_INVALID_TYPE_CAST
						mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
						return 0;
					}
			}
			// all else is E_INVALID_TYPE_CAST
			mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
			return 0;
		}

        /// <summary> Returns the value of the <CODE>int</CODE> property with
        /// the given name.
        /// </summary>
        /// <returns> the <CODE>int</CODE> property value for the given name.
        /// </returns>
        /// <exception cref="Exception">if the type conversion is invalid,
        /// or if the property does not exist.
        /// </exception>
		public int GetIntProperty(string propName)
		{
			// Accepts BYTE, SHORT or INT values and widens them, so a short 12 returns 12. LONG is
			// refused even for small values.
			switch (GetPropertyType(propName))
			{
				case PropertyType.BYTE: 
					return (System.SByte) props[propName];
				case PropertyType.SHORT: 
					return (System.Int16) props[propName];
				case PropertyType.INT: 
					return (System.Int32) props[propName];
				case PropertyType.STRING: 
					try
					{
						return System.Int32.Parse((string) props[propName]);
					}
					catch (System.FormatException)
					{
						mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
						return 0;
					}
			}
			// all else is E_INVALID_TYPE_CAST
			mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
			return 0;
		}
		
		/// <summary> Returns the value of the <CODE>long</CODE> property with the given name.
		/// </summary>
        /// <returns> the <CODE>long</CODE> property value for the given name.
        /// </returns>
		/// <exception cref="Exception">if the type conversion is invalid, 
		/// or if the property does not exist.
		/// </exception>
		public long GetLongProperty(string propName)
		{
			// Accepts every integer kind up to LONG; GetProperty reads ias_StatusTime this way,
			// because that property is held as a file-time long.
			switch (GetPropertyType(propName))
			{
				case PropertyType.BYTE: 
					return (System.SByte) props[propName];
				case PropertyType.SHORT: 
					return (System.Int16) props[propName];
				case PropertyType.INT: 
					return (System.Int32) props[propName];
				case PropertyType.LONG: 
					return (System.Int64) props[propName];
				case PropertyType.STRING: 
					try
					{
						return System.Int64.Parse((string) props[propName]);
					}
					catch (System.FormatException)
					{
						mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
						return 0;
					}
			}
			// all else is E_INVALID_TYPE_CAST
			mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
			return 0;
		}

        /// <summary> Returns the value of the <CODE>float</CODE> property with
        /// the given name.
        /// </summary>
        /// <returns> the <CODE>float</CODE> property value for the given name.
        /// </returns>
        /// <exception cref="Exception">if the type conversion is invalid,
        /// or if the property does not exist.
        /// </exception>
		public float GetFloatProperty(string propName)
		{
			// Only FLOAT or a parsable string is accepted; an INT or DOUBLE property is a type
			// error here.
			switch (GetPropertyType(propName))
			{
				case PropertyType.FLOAT: 
					return (System.Single) props[propName];
				case PropertyType.STRING: 
					try
					{
						return System.Single.Parse((string) props[propName]);
					}
					catch (System.FormatException)
					{
						mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
						return 0;
					}
			}
			// all else is E_INVALID_TYPE_CAST
			mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
			return 0;
		}

        /// <summary> Returns the value of the <CODE>double</CODE> property with
        /// the given name.
        /// </summary>
        /// <returns> the <CODE>double</CODE> property value for the given name.
        /// </returns>
        /// <exception cref="Exception">if the type conversion is invalid,
        /// or if the property does not exist.
        /// </exception>
		public double GetDoubleProperty(string propName)
		{
			// FLOAT widens to double, so 0.1f comes back as about 0.100000001. Integer properties
			// are refused.
			switch (GetPropertyType(propName))
			{
				case PropertyType.FLOAT: 
					return (System.Single) props[propName];
				case PropertyType.DOUBLE: 
					return (System.Double) props[propName];
				case PropertyType.STRING: 
					try
					{
						return System.Double.Parse((string) props[propName]);
					}
					catch (System.FormatException)
					{
						mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
						return 0;
					}
			}
			// all else is E_INVALID_TYPE_CAST
			mgrBase.ThrowError(ResMan.GetString(ResID.STR_INVALID_GET_PROP), ResMan.GetString(ResID.STR_PROP_WRONG_TYPE, propName), ErrorCodes.GET_PROP);
			return 0;
		}

        /// <summary> Returns the value of the <CODE>String</CODE> property with
        /// the given name.
        /// </summary>
        /// <returns>the <CODE>String</CODE> property value for the given name,
        /// or <code>null</code> if the property does not exist.
        /// </returns>
		public string GetStringProperty(string propName)
		{
			// Unlike the other getters, this one never reports a type error. Any stored value
			// comes back through ToString, so an int 7 gives "7", and a missing or null property
			// gives null.
			CheckSpecialMessageProperty(propName);
			object res = props[propName];
			return res == null ? null : res.ToString();
		}
        
		
		/// <summary> Sets an property.
		/// </summary>
		/// <param name="propName">the property name
		/// </param>
		/// <param name="val">the value of the property, for example boolean.
		/// </param>
		public void SetProperty(string propName, object val)
		{                
			// Chooses the typed setter from the runtime TypeCode, so the stored type is what later
			// getters see. A null value keeps the key with a null entry, which reads as UNKNOWN
			// and makes GetStringProperty return null.
			ValidatePropertyName(propName, ErrorCodes.SET_PROP);
			if (val == null)
			{
				props[propName] = null;
			}
			else
			{
				System.Type valType = val.GetType();
				switch(System.Type.GetTypeCode(valType))
				{
					case System.TypeCode.Boolean: { SetBooleanProperty(propName, (System.Boolean) val); break; }
					// An unsigned byte is reinterpreted as signed without an overflow check, so
					// 200 is stored as -56 and reads back as BYTE.
					case System.TypeCode.Byte: { SetSbyteProperty(propName, unchecked((System.SByte) (System.Byte) val)); break; }
					// A char becomes a one-character string.
					case System.TypeCode.Char: System.String valStr = new string((System.Char) val,1);
						SetStringProperty(propName, valStr); break; 
					// Decimal tries int, then long, then double, and the casts truncate: 3.7m is
					// stored as int 3, and 5000000000m overflows int and is stored as long.
					case System.TypeCode.Decimal:
						System.Decimal ValDecimal = (System.Decimal) val;
						try
						{
							SetIntProperty(propName, (int) ValDecimal);
						}
						catch (System.OverflowException)
						{
							try
							{
								SetLongProperty(propName, (long) ValDecimal);
							}
							catch (System.OverflowException)
							{
								SetDoubleProperty(propName, (double) ValDecimal);
							}
						}
						break;
					case System.TypeCode.Double: { SetDoubleProperty(propName, (double) val); break; }
					case System.TypeCode.Empty: { SetStringProperty(propName, null); break;}
					case System.TypeCode.Int16: { SetShortProperty(propName, (short) val); break; }
					case System.TypeCode.Int32: { SetIntProperty(propName, (int) val); break; }
					case System.TypeCode.Int64: { SetLongProperty(propName, (long) val); break; }
					case System.TypeCode.SByte: { SetSbyteProperty(propName, (sbyte) val); break;}
					case System.TypeCode.Single: { SetFloatProperty(propName, (float) val); break; }
					case System.TypeCode.String: { SetStringProperty(propName, (string) val); break; }
					// UInt16 fits in int and UInt32 fits in long, so both widen without loss.
					case System.TypeCode.UInt16: 
						System.UInt16 valUInt16 = (System.UInt16) val; 
						SetIntProperty(propName, valUInt16); break; 
					case System.TypeCode.UInt32: 
						System.UInt32 valUInt32 = (System.UInt32) val; 
						SetLongProperty(propName, (valUInt32));
						break;
					case System.TypeCode.UInt64: 
						System.UInt64 valUInt64 = (System.UInt64) val; 
						// In an unchecked context the explicit cast keeps the bit pattern of
						// values above long.MaxValue, so ulong.MaxValue is stored as -1.
						SetLongProperty(propName, ((System.Int64)valUInt64)); //first convert to signed
						break;
					case System.TypeCode.DateTime:
						// A DateTime is stored as a Windows file-time long; GetProperty restores a
						// DateTime only for ias_StatusTime, so other DateTime properties read back
						// as long.
						System.DateTime valDateTime = (System.DateTime) val;
						SetLongProperty(propName, (valDateTime.ToFileTime()));
                        break;
					// Any other object, for example a Guid, is stored as its ToString text.
					default: 
						// convert unkown objects into strings
						SetStringProperty(propName, val.ToString());
                        break;
				}
			}
		}

        /// <summary> Sets a <CODE>boolean</CODE> property value with the given name, 
		/// into the Message.
		/// </summary>
		/// <param name="propName">the name of the <CODE>boolean</CODE> property.
		/// </param>
		/// <param name="val">the <CODE>boolean</CODE> property value to set.
		/// </param>
		public void  SetBooleanProperty(string propName, bool val)
		{
			// Each typed setter validates the name and boxes the value with its exact type,
			// overwriting any earlier value under that name whatever its type.
			ValidatePropertyName(propName, ErrorCodes.SET_PROP);
			props[propName] = val;
		}

        /// <summary>Sets a <CODE>sbyte</CODE> property value with the given name,
		/// into the Message.
		/// </summary>
        /// <param name="propName">the name of the <CODE>sbyte</CODE> property.
		/// </param>
        /// <param name="val">the <CODE>sbyte</CODE> property value to set.
        /// </param>
		public void SetSbyteProperty(string propName, sbyte val)
		{
			ValidatePropertyName(propName, ErrorCodes.SET_PROP);
			props[propName] = val;
		}

        /// <summary>Sets a <CODE>byte</CODE> property value with the given name,
		/// into the Message.
		/// </summary>
        /// <param name="propName">the name of the <CODE>byte</CODE> property.
		/// </param>
        /// <param name="val">the <CODE>byte</CODE> property value to set.
        /// </param>
		public void  SetByteProperty(string propName, byte val)
		{
			// Stored as a signed byte, as SetProperty stores a byte, so 200 is held as -56.
			ValidatePropertyName(propName, ErrorCodes.SET_PROP);
			props[propName] = unchecked((sbyte)val);
		}

        /// <summary> Sets a <CODE>short</CODE> property value with the given name,
		/// into the Message.
		/// </summary>
		/// <param name="propName">the name of the <CODE>short</CODE> property.
		/// </param>
		/// <param name="val">the <CODE>short</CODE> property value to set.
		/// </param>
		public void  SetShortProperty(string propName, short val)
		{
			ValidatePropertyName(propName, ErrorCodes.SET_PROP);
			props[propName] = val;
		}

        /// <summary> Sets a <CODE>int</CODE> property value with the given name,
		/// into the Message.
		/// </summary>
		/// <param name="propName">the name of the <CODE>int</CODE> property.
		/// </param>
		/// <param name="val">the <CODE>int</CODE> property value to set.
		/// </param>
		public void  SetIntProperty(string propName, int val)
		{
			ValidatePropertyName(propName, ErrorCodes.SET_PROP);
			props[propName] = val;
		}

        /// <summary> Sets a <CODE>long</CODE> property value with the given name,
		/// into the Message.
		/// </summary>
		/// <param name="propName">the name of the <CODE>long</CODE> property.
		/// </param>
		/// <param name="val">the <CODE>long</CODE> property value to set.
		/// </param>
		public void  SetLongProperty(string propName, long val)
		{
			ValidatePropertyName(propName, ErrorCodes.SET_PROP);
			props[propName] = val;
		}

        /// <summary> Sets a <CODE>float</CODE> property value with the given name,
		/// into the Message.
		/// </summary>
		/// <param name="propName">the name of the <CODE>float</CODE> property.
		/// </param>
		/// <param name="val">the <CODE>float</CODE> property value to set.
		/// </param>
		public void  SetFloatProperty(string propName, float val)
		{
			ValidatePropertyName(propName, ErrorCodes.SET_PROP);
			props[propName] = val;
		}

        /// <summary> Sets a <CODE>double</CODE> property value with the given name,
		/// into the Message.
		/// </summary>
		/// <param name="propName">the name of the <CODE>double</CODE> property.
		/// </param>
		/// <param name="val">the <CODE>double</CODE> property value to set.
		/// </param>
		public void  SetDoubleProperty(string propName, double val)
		{
			ValidatePropertyName(propName, ErrorCodes.SET_PROP);
			props[propName] = val;
		}

        /// <summary> Sets a <CODE>String</CODE> property value with the given name,
		/// into the Message.
		/// </summary>
		/// <param name="propName">the name of the <CODE>String</CODE> property.
		/// </param>
		/// <param name="val">the <CODE>String</CODE> property value to set.
		/// </param>
		public void  SetStringProperty(string propName, string val)
		{
			ValidatePropertyName(propName, ErrorCodes.SET_PROP);
			props[propName] = val;
		}

		
		private void ValidatePropertyName(string propName, ErrorCodes code)
		{
			// A null or empty name is rejected; the code argument only chooses whether the error
			// text speaks of getting or setting.
			if (propName == null || propName.Length == 0)
			{
				string errmsg;
				if (code == ErrorCodes.GET_PROP)
					errmsg = ResMan.GetString(ResID.STR_INVALID_GET_PROP);
				else
					errmsg = ResMan.GetString(ResID.STR_INVALID_SET_PROP);
				mgrBase.ThrowError(errmsg, ResMan.GetString(ResID.STR_INVALID_PROPNAME, propName), code);
			}
		}
		
		/// <summary>
		/// Return whether this Message is a Browsed Message
		/// </summary>
        internal bool InternalIsBrowsedMsg
		{
			get { return this.isBrowse; }
			set { this.isBrowse = value; }
		}


		/// <summary>
		/// Holds whatever callers set; nothing here updates it from the content.
		/// </summary>
		internal long InternalContentSize
		{
			get { return this.contentSize; }
			set { this.contentSize = value; }
		}


		internal bool InternalInMemory
		{
			get { return this.inMemory; }
			set { this.inMemory = value; }
		}

		/// <summary>
		/// MessageID, Timestamp and Redelivered are read-only in public, and these write-only
		/// setters are the only way they get their values.
		/// </summary>
		internal string InternalMessageID
		{
			set { this.msgid = value; }
		}

		internal DateTime InternalTimestamp
		{
			set { this.timestamp = value; }
		}

		internal bool InternalRedelivered
		{
			set { this.redelivered = value; }
		}

		/// <summary>
		/// Takes object so that a null maps to no expiry (DateTime.MaxValue). A non-null value must
		/// be a boxed DateTime, or the unboxing throws InvalidCastException.
		/// </summary>
		internal object InternalExpiration
		{
			set 
			{ 
				if (value == null)
				{
					expiration= System.DateTime.MaxValue;
				}
				else
				{                    
					this.expiration = (DateTime)value; 
				}
			}
		}
		
		internal ContentModeType ContentMode
		{
			get { return this.contentMode; }
			set { this.contentMode = value; }
		}
		

		/// <summary>
		/// Reading content needs READING mode, which Reset sets.
		/// </summary>
		protected void  CheckIsReadable()
		{
			if (contentMode != ContentModeType.READING)
			{
				mgrBase.ThrowError(ResMan.GetString(ResID.STR_NOT_IN_READING_MODE), ErrorCodes.MSG_READONLY);
			}
		}
		
		/// <summary>
		/// Writing content needs WRITING mode, which the constructor and ClearBody set.
		/// </summary>
		protected void  CheckIsWriteable()
		{
			if (contentMode != ContentModeType.WRITING)
			{
				mgrBase.ThrowError(ResMan.GetString(ResID.STR_CANNOT_WRITE_TO_MSG), ErrorCodes.MSG_READONLY);
			}
		}

		/// <summary> 
		/// Copy the contents of the Message to the MessageRepository via ChunkedStreams. Messages are
		/// is split up into multiple chunks. Nothing is written if the content already exists.
		/// </summary>
		/// <param name="trans">
		/// the repository transaction
		/// </param>
		/// <param name="unackedMsg">
		/// the message and the ID's of its message parts
		/// </param>
		internal void  WriteContent(BeanRepositoryTransaction trans, UnackedMsg unackedMsg)
		{
			// Reads the raw bytes of each listed part in order and rewrites them as chunks
			// numbered from 1 under the message ID. Every chunk is exactly chunkSize long except
			// possibly the last, and ReadContent depends on that layout to turn an offset into a
			// chunk number. All reads and writes use the caller's transaction.
			int res = 0;
			//in-memory limit is 1Mb by default
			int chunkSize = 1024 * 1024; // 1Mb
			// Incremented before use, so the first chunk is number 1, the same chunk the existence
			// probe and ReadContent start from.
			int partSeqNo = 0;
			string msgId = unackedMsg.MsgObject.MsgId;
			string[] messagePartIds = unackedMsg.MsgPartIds;
			try
			{
				// Reading one byte of chunk 1 succeeds only if content was already written, so a
				// repeated call for the same message adds nothing. NotFoundException is the normal
				// way on.
				mgrBase.MsgRepository.GetContentBytesByChunk(msgId, 1, 0, new byte[1], 1, trans);
				return; // content already written
			}
			catch (NotFoundException)
			{
				// expected
			}
			catch (BeanRepositoryException bre)
			{
				mgrBase.ThrowError(ResMan.GetString(ResID.STR_WRITE_CONTENT_ERROR), bre.Message, ErrorCodes.GET_MSG, bre.ErrorCode);
			}
			
			//allows users to change the chunk size
			if(mgrBase.GetProperty("MAX_IN_MEMORY_MESSAGE_SIZE") != null)
			{
				// Rounded up to even, so 1001 becomes 1002 and 1000 stays. ReadContent applies the
				// same rule, so both agree on chunk boundaries as long as the setting does not
				// change in between.
				chunkSize = Int32.Parse((string) mgrBase.GetProperty("MAX_IN_MEMORY_MESSAGE_SIZE"));
				chunkSize += (chunkSize % 2); // make it even
			}

			//Now send the message chunks
			if(GetBooleanProperty("ias_Compressed")) //compression on
			{		
				//using a byte array because there can only be a max of 64k elements in a list
				byte[] chunkContent = new byte[chunkSize];
				// Not reset between parts, so one output chunk can hold uncompressed bytes from
				// the end of one part and the start of the next.
				int chunkOffset = 0;
				byte[] tmpbuf = new byte[chunkSize];
				// True when the decompressor has used up its current input and another read from
				// the part is needed.
				bool requestMoreUncompSource = true;
				uncompressor = new CompressHelper(); //the uncompression framework

				for(int i = 0; i < messagePartIds.Length; i++)
				{					
					// tmpReadIndex is the byte offset within the current part. fullWrite becomes
					// true once a read returns fewer bytes than the buffer, which is taken as the
					// end of this part.
					int tmpReadIndex = 0;
					bool fullWrite = false;
					while(true)
					{
						//grab some content
						if(requestMoreUncompSource)
						{
							try
							{
								// Asks for up to chunkSize compressed bytes from this part,
								// starting at tmpReadIndex.
								res = (int) mgrBase.MsgRepository.GetContentBytes(messagePartIds[i], tmpReadIndex, tmpbuf, trans);
							}
							catch(BeanRepositoryException bre)
							{
								mgrBase.ThrowError(ResMan.GetString(ResID.STR_WRITE_CONTENT_ERROR), bre.Message, ErrorCodes.GET_MSG, bre.ErrorCode);
							}
							
							// A zero or negative count is treated as the end of the part and
							// clamped to 0, so the copy below builds an empty source instead of
							// using a negative length.
							if(res <= 0)
							{								 
								//nothing left in this part
								fullWrite = true;
								res = 0;
							}

							// On a short read the decompressor gets an exact-length copy, so it
							// never sees leftover bytes from an earlier, fuller read; with
							// chunkSize 1024 and 300 bytes left, a 300-byte array is passed.
							if(res < tmpbuf.Length)
							{
								//array with exactly the amount read
								byte[] tmpSrc = new byte[res];
								System.Array.Copy(tmpbuf,0,tmpSrc,0,res);
								fullWrite = true;
								uncompressor.SetSource(tmpSrc);
							}
							else
							{
								uncompressor.SetSource(tmpbuf);
							}
							// Advances within the part by the bytes actually read; because of the
							// clamp above, a finished part adds 0.
							tmpReadIndex += res;
							requestMoreUncompSource = false;
                        }
						
						try
						{
							// Uncompress writes into chunkContent at chunkOffset and returns how
							// many bytes it produced, which moves the offset forward.
							res = uncompressor.Uncompress(chunkContent, chunkOffset);
							chunkOffset += res;
						}
						catch(System.DllNotFoundException)
						{
							// A missing native decompression library is reported as an uncompress
							// error.
							mgrBase.ThrowError(ResMan.GetString(ResID.STR_UNCOMPRESS_ERR), ErrorCodes.GET_MSG);
						}

						//check if more source available
						if(!uncompressor.HasMoreSource())
							requestMoreUncompSource = true;
	
						//send when:
						//-reached end of buffer
						//-at the end of the last part and actually have stuff
						if(chunkOffset == chunkSize || (fullWrite && requestMoreUncompSource && i == messagePartIds.Length - 1 && chunkOffset > 0))
						{
							//ready to send content
							partSeqNo++;
							// Reached when the chunk is full, or when this is the last part, its
							// input is exhausted and at least one byte is waiting, so an empty
							// final chunk is never written.
							MessageObject msgpart = new MessageObject();
							msgpart.MsgId = msgId;
							msgpart.SeqNo = partSeqNo;

							//exact chunk size if reach here because of a full chunk
							if(chunkOffset < chunkSize) //dest buffer not full
							{
								//write only what was really read...pointless to send SQL-Anywhere a zero length byte array
								byte[] tmpres = new byte[chunkOffset];
								// The final partial chunk is trimmed to its filled length, so 300
								// of 1024 bytes gives a 300-byte array.
								System.Array.Copy(chunkContent, 0, tmpres, 0, chunkOffset);
								msgpart.Content = tmpres;
							}
							else
							{
								msgpart.Content = chunkContent;
							}
								
							// Cleared so the next Uncompress call fills a new chunk from its
							// start.
							chunkOffset = 0;

							try
							{
								mgrBase.MsgRepository.AddContentBytes(msgpart, trans);
							}
							catch(BeanRepositoryException bre)
							{
								mgrBase.ThrowError(ResMan.GetString(ResID.STR_WRITE_CONTENT_ERROR), bre.Message, ErrorCodes.GET_MSG, bre.ErrorCode);
							}
						}

						// Leaves this part only when its last read was short and the decompressor
						// has consumed all of it; otherwise it keeps uncompressing the same
						// source.
						if(fullWrite && requestMoreUncompSource) //src of this part empty
						{
							break;
						}
					}	
				}
			}
			else //no compression
			{
				// chunkContent is the read buffer, and the MemoryStream gathers bytes until a full
				// chunk is ready, because part reads may be shorter than a chunk and may end
				// partway through one.
				byte[] chunkContent = new byte[chunkSize];
				MemoryStream tmpstrm = new MemoryStream();

				for(int i = 0; i < messagePartIds.Length; i++)
				{					
					int tmpReadIndex = 0;
					bool moreContent = true;
					//in some cases fewer bytes than the limit are read
					//rather than dealing a new list of bytes -> re-using current one
					//must find out the actual chunk size read instead of just checking against res
					while(moreContent)
					{
						try
						{
							// Each read asks for up to chunkSize bytes of the part at
							// tmpReadIndex, placed at the start of chunkContent.
							res = (int) mgrBase.MsgRepository.GetContentBytes(messagePartIds[i], tmpReadIndex, chunkContent, trans);						
						}
						catch(BeanRepositoryException bre)
						{
							mgrBase.ThrowError(ResMan.GetString(ResID.STR_WRITE_CONTENT_ERROR), bre.Message, ErrorCodes.GET_MSG, bre.ErrorCode);
						}
						

						// A zero or negative count marks the end of this part. The send check
						// below still runs once, so the last buffered bytes of the final part go
						// out.
						if(res <= 0) //hit the end
						{	
							moreContent = false;
						}
						else
						{
							tmpstrm.Write(chunkContent,0,res);
							tmpReadIndex += res;
						}

						// can't send chunks of 0 bytes
						if(!(tmpstrm.Length >= chunkSize))
						{
							//or at the end of the list, and the array is not empty
							if(!(!moreContent && i == messagePartIds.Length-1) || !(tmpstrm.Length > 0))
							{
								// Keeps reading while less than a chunk is buffered, unless this
								// is the end of the last part and something is buffered. For an
								// earlier part with moreContent false, this continue ends the loop
								// and carries the buffered bytes into the next part.
								continue;
							}
						}
						
						// Chunk numbers rise by one per write across all parts.
						partSeqNo++;
						
						//take the content out of the stream
						byte[] tmpbuf = tmpstrm.ToArray();
						// Empties the stream before any remainder is written back.
						tmpstrm.Position = 0;
						tmpstrm.SetLength(0);
						byte[] tmpres;
						// The buffer can hold almost two chunks: a leftover under chunkSize plus
						// one read of up to chunkSize. Only the first chunkSize bytes go out and
						// the rest is put back, so with chunkSize 4 a leftover of 3 plus a read of
						// 4 sends 4 and keeps 3.
						if(tmpbuf.Length > chunkSize)
						{
							System.Array.Copy(tmpbuf,0,chunkContent,0,chunkSize);
							tmpres = chunkContent;
							tmpstrm.Write(tmpbuf,chunkSize,tmpbuf.Length - chunkSize);
						}
						else
						{
							// The whole buffer fits in one chunk: either exactly chunkSize bytes,
							// or the shorter final chunk.
							tmpres = tmpbuf;
						}

						MessageObject msgpart = new MessageObject();
						msgpart.MsgId = msgId;
						msgpart.SeqNo = partSeqNo;
						msgpart.Content = tmpres;

						try
						{
							mgrBase.MsgRepository.AddContentBytes(msgpart, trans);
						}
						catch(BeanRepositoryException bre)
						{
							mgrBase.ThrowError(ResMan.GetString(ResID.STR_WRITE_CONTENT_ERROR), bre.Message, ErrorCodes.GET_MSG, bre.ErrorCode);
						}						
					}
				}//done sending all contents
			}//end write with no compression
		}
		
		/// <summary>
		/// Reads from the message content into the passed in byte array
		/// This method does NOT create a new array, that is left to the caller
		/// </summary>
		internal long ReadContent(byte[] dest)
		{
			// Copies up to dest.Length bytes starting at readIndex and returns how many it copied.
			// Each pass reads from one chunk only, inside its own sub-transaction, and the loop
			// stops at a short read or when the chunk number runs past the stored chunks.
			BeanRepositoryTransaction subTrans;
			int bytesLeftToRead = dest == null ? 0 : dest.Length;

			//Convert the byte content of the message into a byte array
			long contentCnt = 0;
			long destCnt = 0;
			long actualChunkSize;
			int srcIdx = 0;
			actualChunkSize = 1024 * 1024;
			int amtRead;

			//allows users to change the chunk size
			if(mgrBase.GetProperty("MAX_IN_MEMORY_MESSAGE_SIZE") != null)
			{
				// Uses the same even rounding as WriteContent; the two must agree, or chunk
				// numbers and offsets point at the wrong bytes.
				actualChunkSize = Int64.Parse((string) mgrBase.GetProperty("MAX_IN_MEMORY_MESSAGE_SIZE"));
				actualChunkSize += (actualChunkSize % 2); // make it even
			}

			// A null or empty destination returns -1, which differs from the 0 returned when no
			// content is left.
			if(dest == null || dest.Length == 0)
				return -1;

			while(bytesLeftToRead > 0)
			{
				// srcIdx is the offset inside the current chunk. With chunkSize 1048576, readIndex
				// 1048000 and a 1000-byte dest, srcIdx is 1048000 in chunk 1 and amtRead is 576,
				// the rest of that chunk. The next pass has readIndex 1048576, srcIdx 0, chunk 2
				// and amtRead 424.
				srcIdx = (int) (readIndex % actualChunkSize);  

				//destination smaller than src
				if(bytesLeftToRead < (actualChunkSize - srcIdx))
				{
					amtRead = bytesLeftToRead;
				}
				else //source smaller than destination
				{
					amtRead = (int) (actualChunkSize - srcIdx);
				}

				// A new buffer of exactly amtRead bytes each pass, so the copy below can only use
				// what this pass read.
				byte[] chunkContent = new byte[amtRead];
				
				// Chunks are numbered from 1, matching WriteContent's sequence numbers.
				int chunkIdx = 1 + (int) (readIndex / actualChunkSize);
				try
				{
					// transfer the Message's content from the repository into a byte[]
					subTrans = mgrBase.StartSubTransaction();
					contentCnt = mgrBase.MsgRepository.GetContentBytesByChunk(msgid, chunkIdx, srcIdx, chunkContent, amtRead, subTrans);
					mgrBase.EndSubTransaction();
				}
				catch (NotFoundException)
				{
					// Asking for a chunk past the last one means the content is used up; the bytes
					// already copied in earlier passes are returned.
					return destCnt;
				}
				catch (BeanRepositoryException e)
				{
					mgrBase.ThrowError(ResMan.GetString(ResID.STR_READ_CONTENT_ERROR), e.Message, ErrorCodes.GET_MSG, e.ErrorCode);
				}
				finally
				{
					// The sub-transaction cleanup runs on every path, including the early return
					// above.
					mgrBase.CleanUpSubTransaction();
				}
				// Only the bytes the repository reported are copied, placed at dest position
				// destCnt.
				for(int i = 0; i < contentCnt; i++)
				{
					dest[(int)destCnt + i] = chunkContent[i];
				}

                if (contentCnt > 0)
                {
                    readIndex += contentCnt;
                    destCnt += contentCnt;
                    bytesLeftToRead -= (int)contentCnt;
                }
				// Only the last chunk is shorter than chunkSize, so a short read means the end of
				// the stored content and the loop stops even if dest has room. A full read moves
				// on to the next chunk.
				if(contentCnt != amtRead)
                {
                    break;
                }			
			}
			return destCnt;
		}

		// look for any "special" message property and attempt to fetch it from the
		// underlying repository iff the property is accessed by the client in question
		private void CheckSpecialMessageProperty(string propName)
		{
			// Validates the name. For ias_Status, ias_StatusTime and ias_TransmissionStatus, the
			// cached value is then replaced with the Status, StatusTime or SyncStatus column for
			// this msgid. ias_DeliveryCount and ias_MessageType are never fetched; they default to
			// int 0 when absent or null.
			ValidatePropertyName(propName, ErrorCodes.GET_PROP);
			string fieldName;
			if ("ias_Status".Equals(propName)) 
			{
				fieldName = "Status";
			}
			else if ("ias_DeliveryCount".Equals(propName))
			{
				// for backwards compatibility with older versions of QAnywhere
				// if this is a message from an older version default to 0 and return
				if(props[propName] == null)
				{
					this.SetIntProperty(propName, 0);								
				}
				return;
			}
			else if ("ias_StatusTime".Equals(propName)) 
			{
				fieldName = "StatusTime";
			}
			else if ("ias_MessageType".Equals(propName)) 
			{
				// for backwards compatibility with older versions of QAnywhere
				// if this is a message from an older version default to 0 and return
				if(props[propName] == null)
				{
					this.SetIntProperty(propName, 0);								
				}
				return;
			}
			else if ("ias_TransmissionStatus".Equals(propName))
			{
				fieldName = "SyncStatus";
			}
			else 
			{
				return;
			}
			// Has one positional parameter, bound to msgid below.
			Filter filterByMessageID = new FilterByCondition("dr.MsgId = ?", 1, null);
			try
			{
				BeanRepositoryTransaction subTrans = mgrBase.StartSubTransaction();
				object valueObj = mgrBase.MsgRepository.GetScalar(fieldName, filterByMessageID, new object[] { msgid }, subTrans);
				mgrBase.EndSubTransaction();
				// Stored through SetProperty, so the scalar's runtime type decides the property
				// type. A DateTime would become a file-time long, which GetProperty turns back
				// into a DateTime for ias_StatusTime, and a null scalar stores a null entry.
				SetProperty(propName, valueObj);
			}
			catch (NotFoundException)
			{
				// ignore. message does not yet exist
			}
			catch (BeanRepositoryException e)
			{
				mgrBase.ThrowError(ResMan.GetString(ResID.STR_READ_CONTENT_ERROR), e.Message, ErrorCodes.GET_PROP, e.ErrorCode);
			}
			finally
			{
				// Runs whether the query succeeded or failed.
				mgrBase.CleanUpSubTransaction();
			}
		}
	}
}
