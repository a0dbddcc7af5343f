/*
 * The messages a manager creates, sends and receives: their fields and properties (QAMessage),
 * with a text body (QATextMessage) or a binary body (QABinaryMessage).
 */
namespace iAnywhere.QAnywhere.StandAloneClient
{
    using System;
    using System.Collections;
    using System.Text;

    /// <summary>
    /// The type of a message property.
    /// </summary>
    public enum PropertyType
    {
	/// <summary>
	/// The kinds a property can have as GetPropertyType reports them; UNKNOWN is the one kind with
	/// no typed accessor below.
	/// </summary>
	BOOLEAN,
	BYTE,
	SHORT,
	INT,
	LONG,
	FLOAT,
	DOUBLE,
	STRING,
	UNKNOWN
    }

    /// <summary>
    /// Only InReplyToID, ReplyToAddress, Address and Priority have setters, while MessageID,
    /// Timestamp, Redelivered and Expiration can only be read.
    /// </summary>
    public interface QAMessage
    {
	string MessageID { get; }
	DateTime Timestamp { get; }
	string InReplyToID { get; set; }
	string ReplyToAddress { get; set; }
	string Address { get; set; }
	bool Redelivered { get; }
	DateTime Expiration { get; }
	int Priority { get; set; }

	void ClearProperties();
	void ClearBody();
	void Reset();
	bool PropertyExists(string propName);
	IEnumerator GetPropertyNames();
	PropertyType GetPropertyType(string propName);
	/// <summary>
	/// The object-typed GetProperty and SetProperty sit beside one typed getter and setter per
	/// kind, and there are both sbyte and byte accessors.
	/// </summary>
	object GetProperty(string propName);
	bool GetBooleanProperty(string propName);
	sbyte GetSbyteProperty(string propName);
	byte GetByteProperty(string propName);
	short GetShortProperty(string propName);
	int GetIntProperty(string propName);
	long GetLongProperty(string propName);
	float GetFloatProperty(string propName);
	double GetDoubleProperty(string propName);
	string GetStringProperty(string propName);
	void SetProperty(string propName, object val);
	void SetBooleanProperty(string propName, bool val);
	void SetSbyteProperty(string propName, sbyte val);
	void SetByteProperty(string propName, byte val);
	void SetShortProperty(string propName, short val);
	void SetIntProperty(string propName, int val);
	void SetLongProperty(string propName, long val);
	void SetFloatProperty(string propName, float val);
	void SetDoubleProperty(string propName, double val);
	void SetStringProperty(string propName, string val);
    }

    /// <summary>
    /// Text gets or sets the whole body and TextLength is a long. WriteText takes a string, and
    /// ReadText works through a StringBuilder and returns an int.
    /// </summary>
    public interface QATextMessage : QAMessage
    {
	string Text { get; set; }
	long TextLength { get; }
	void WriteText(string val);
	int ReadText(StringBuilder buf);
    }

    /// <summary>
    /// Each Write method has a Read method of the same type. ReadBinary and WriteBinary each come
    /// as three overloads that differ in whether they take an offset and a length.
    /// </summary>
    public interface QABinaryMessage : QAMessage
    {
	long BodyLength { get; }
	bool ReadBoolean();
	sbyte ReadSbyte();
	char ReadChar();
	short ReadShort();
	int ReadInt();
	long ReadLong();
	float ReadFloat();
	double ReadDouble();
	string ReadString();
	/// <summary>
	/// This overload takes the destination array, a start offset in it and a length.
	/// </summary>
	int ReadBinary(byte[] dest, int offset, int len);
	int ReadBinary(byte[] bytes);
	int ReadBinary(byte[] bytes, int length);
	void WriteBoolean(bool val);
	void WriteSbyte(sbyte val);
	void WriteChar(char val);
	void WriteShort(short val);
	void WriteInt(int val);
	void WriteLong(long val);
	void WriteFloat(float val);
	void WriteDouble(double val);
	void WriteString(string val);
	void WriteBinary(byte[] val, int offset, int len);
	void WriteBinary(byte[] val);
	void WriteBinary(byte[] val, int len);
    }
}
