/*
 * Provides helpers around the selector and storage code: a token pair, address and property
 * serialization in Utility, a console-or-file Logger, and CompressHelper, which drives a native
 * compression library through P/Invoke. FlattenProperties writes each property as a two-byte
 * big-endian name length, the UTF-8 name, a one-character type tag and the value, and
 * UnflattenProperties reads that layout back into a Hashtable until the input runs out. Logger
 * serializes all writes through one static lock and reopens its file for each entry.
 * CompressHelper keeps a source buffer and an offset that every call advances, so a buffer is
 * consumed once until SetSource resets it.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// This class encapsulates a character token.
	/// </summary>
	internal class Token
	{
		private TokenTypeEnum _id;
		private string _value;

		public Token( TokenTypeEnum id, string val )
		{
			_id = id;
			_value = val;
		}

		public TokenTypeEnum Id
		{
			get
			{
				return _id;
			}
		}

		public string Value
		{
			get
			{
				return _value;
			}
		}
	}

	internal class Utility
	{
		/// <summary>
		/// Adds a leading Q; FromCanonicalAddress drops the first character, so inbox becomes
		/// Qinbox and back again. Null passes through both unchanged.
		/// </summary>
		static public string ToCanonicalAddress(string addr)
		{
			return addr == null? null: "Q" + addr;
		}

		static public string FromCanonicalAddress(string addr)
		{
			return addr == null? null: addr.Substring(1);
		}

		/// <summary>
		/// Message properties are written first and extraProps after them, so a name present in
		/// both comes back with the extraProps value, because later entries overwrite earlier ones.
		/// extraProps must not be null, since its keys are read unconditionally.
		/// </summary>
		static public byte[] FlattenProperties(SimpleMessage msg, Hashtable extraProps)
		{
			IEnumerator names = msg.GetPropertyNames();

			object value;
			MemoryStream mem = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(mem);
			while(names.MoveNext())
			{
				string key = (string)names.Current;
				value = msg.GetProperty(key);
				FlattenProperty(key, value, writer);
			}
			foreach(object key in extraProps.Keys)
			{
				value = extraProps[key];
				FlattenProperty((string)key, value, writer);
			}
			writer.Flush();
			return mem.ToArray();
		}

		static public void FlattenProperty(string pname, object obj, BinaryWriter writer)
		{
			//-The name
			byte[] bytes = pname == null? null: System.Text.Encoding.UTF8.GetBytes(pname);
			// The length is written high byte then low byte, so the name abc becomes 00 03 61 62
			// 63.
			ushort len = (ushort)bytes.Length;
			writer.Write((byte)(len >> 8)); writer.Write((byte)(len & 0xFF));
			writer.Write(bytes);
			//-value signature
			if(obj == null)
			{
				// A null value is the tag N with no payload, and it is read back as a null entry.
				writer.Write((byte)'N');
				return;
			}
			byte[] val;
			//-value
			switch(Type.GetTypeCode(obj.GetType()))
			{
				case TypeCode.Boolean:
					writer.Write((byte)'Z');
					writer.Write((bool)obj);
					break;
				case TypeCode.Char:
					writer.Write((byte)'C');
					writer.Write((char)obj);
					break;
				// BitConverter gives host-order bytes, and BinaryWriter writes little-endian, so
				// reversing first yields big-endian output on a little-endian host. For int 1: 01
				// 00 00 00 is reversed to 00 00 00 01, read as 16777216 and written as 00 00 00
				// 01. Bool, char and sbyte skip the reversal.
				case TypeCode.Double:
					writer.Write((byte)'D');
					val = BitConverter.GetBytes(((double)obj));
					obj = BitConverter.ToDouble(ChangeEndian(val), 0);
					writer.Write((double)obj);
					break;
				case TypeCode.Int16:
					writer.Write((byte)'S');
					val = BitConverter.GetBytes((short)obj);
					obj = BitConverter.ToInt16(ChangeEndian(val), 0);
					writer.Write((short)obj);
					break;
				case TypeCode.Int32:
					writer.Write((byte)'I');
					val = BitConverter.GetBytes((int)obj);
					obj = BitConverter.ToInt32(ChangeEndian(val), 0);
					writer.Write((int)obj);
					break;
				case TypeCode.Int64:
					writer.Write((byte)'J');
					val = BitConverter.GetBytes((long)obj);
					obj = BitConverter.ToInt64(ChangeEndian(val), 0);
					writer.Write((long)obj);
					break;
				case TypeCode.SByte:
					writer.Write((byte)'B');
					writer.Write((sbyte)obj);
					break;
				case TypeCode.Single:
					writer.Write((byte)'F');
					val = BitConverter.GetBytes((float)obj);
					obj = BitConverter.ToSingle(ChangeEndian(val), 0);
					writer.Write((float)obj);
					break;
				// Strings repeat the name layout: a two-byte big-endian length, then the UTF-8
				// bytes.
				case TypeCode.String:
					writer.Write((byte)'T');
					string str = (string)obj;
					bytes = str == null?null: System.Text.Encoding.UTF8.GetBytes(str);
					// Longer strings do not fit the two-byte length and fail with IOException.
					if(bytes.Length > ushort.MaxValue)
						throw new IOException();
					len = (ushort)bytes.Length;
					writer.Write((byte)(len >> 8)); writer.Write((byte)(len & 0xFF));
					writer.Write(bytes);
					break;
				// Types with no tag here, such as byte arrays or DateTime, fail with IOException.
				default:
					throw new IOException();
			}
		}

		static public Hashtable UnflattenProperties(byte[] flattenedProps)
		{
			Hashtable props = new Hashtable();
			if(flattenedProps == null)
				return props;
			MemoryStream mem = new MemoryStream(flattenedProps);
			BinaryReader reader = new BinaryReader(mem);
			while(true)
			{
				int l;
				byte[] bytes;
				// The only normal exit is running out of bytes while reading the next name length.
				// A stream that ends inside an entry, for instance before its type tag, lets
				// EndOfStreamException reach the caller.
				try
				{
					l = reader.ReadByte() << 8;
					l |= reader.ReadByte();
				}
				catch(EndOfStreamException)
				{
					break;
				}
				bytes = reader.ReadBytes(l);
				string key = bytes == null? null: System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

				object val;
				switch((char)reader.ReadByte())
				{
					// The byte-array length is a 32-bit little-endian count read without reversal;
					// a negative count raises IOException.
					case '[':
						l = reader.ReadInt32();
						if(l < 0)
						{
							throw new IOException();
						}
						val = reader.ReadBytes(l);
						break;
					case 'Z':
						val = reader.ReadBoolean();
						break;
					case 'B':
						val = reader.ReadSByte();
						break;
					case 'C':
						val = reader.ReadChar();
						break;
					case 'D':
					{
						byte[] val2 = BitConverter.GetBytes(reader.ReadDouble());
						val = BitConverter.ToDouble(ChangeEndian(val2), 0);
						break;
					}
					case 'F':
					{
						byte[] val2 = BitConverter.GetBytes(reader.ReadSingle());
						val = BitConverter.ToSingle(ChangeEndian(val2), 0);
						break;
					}
					case 'S':
					{
						byte[] val2 = BitConverter.GetBytes(reader.ReadInt16());
						val = BitConverter.ToInt16(ChangeEndian(val2), 0);
						break;
					}
					case 'I':
					{
						byte[] val2 = BitConverter.GetBytes(reader.ReadInt32());
						val = BitConverter.ToInt32(ChangeEndian(val2), 0);
						break;
					}
					case 'J':
					{
						byte[] val2 = BitConverter.GetBytes(reader.ReadInt64());
						val = BitConverter.ToInt64(ChangeEndian(val2), 0);
						break;
					}
					case 'T':
						l = reader.ReadByte() << 8;
						l |= reader.ReadByte();
						bytes = reader.ReadBytes(l);
						val = bytes == null? null: System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
						break;
					case 'N':
						val = null;
						break;
					default:
						throw new IOException();
				}
				// The indexer is used rather than Add, so a repeated name keeps its last value
				// instead of throwing.
				props[key] = val;
			}
			return props;
		}

		/// <summary>
		/// Returns a reversed copy and leaves the input untouched: 01 02 03 04 becomes 04 03 02 01.
		/// </summary>
		private static byte[] ChangeEndian(byte[] oldBytes) {
			int length = oldBytes.Length;
			byte[] newBytes = new byte[length];
			for (int i = 0; i < length; i++) {
				newBytes[length - i - 1] = oldBytes[i];
			}
			return newBytes;
		}
	}

	internal class Logger
	{
		/// <summary>
		/// Static, so entries written through Error or Info by any Logger instance do not
		/// interleave.
		/// </summary>
		static private object writeLock = new object();

		private string outputFile;
		private int verbosity;

		public Logger(string outputFile, int verbosity)
		{
			this.outputFile = outputFile;
			this.verbosity = verbosity;
			if(outputFile == null)
				return;
			// FileMode.Create truncates any existing file, so each new Logger starts an empty log.
			// The stream is closed at once because every entry reopens the file for appending.
			FileStream file = new FileStream(outputFile, FileMode.Create, FileAccess.Write, FileShare.Write);
			file.Close();
		}

		/// <summary>
		/// Every field after the year is padded to two digits, so month 3 is written as 03.
		/// </summary>
		private string GetTimestamp()
		{
			DateTime now;
			StringBuilder buf = new StringBuilder();

			now = DateTime.Now;
			buf.Append(now.Year.ToString());
			buf.Append('-');
			int i = now.Month;
			if(i < 10)
				buf.Append('0');
			buf.Append(i.ToString());
			buf.Append('-');
			i = now.Day;
			if(i < 10)
				buf.Append('0');
			buf.Append(i.ToString());
			buf.Append(' ');
			i = now.Hour;
			if(i < 10)
				buf.Append('0');
			buf.Append(i.ToString());
			buf.Append(':');
			i = now.Minute;
			if(i < 10)
				buf.Append('0');
			buf.Append(i.ToString());
			buf.Append(':');
			i = now.Second;
			if(i < 10)
				buf.Append('0');
			buf.Append(i.ToString());

			return buf.ToString();
		}

		/// <summary>
		/// Errors are written regardless of verbosity. The first line carries the numeric code in
		/// brackets, and a non-null specific adds a second line with the same timestamp.
		/// </summary>
		public void Error(string msg, string specific, ErrorCodes code)
		{
			StringBuilder buf = new StringBuilder();

			lock(writeLock)
			{
				string ts = GetTimestamp();
				if(outputFile == null)
				{
					buf.Append("E. ");
					buf.Append(ts);
					buf.Append(". [");
					buf.Append((int)code);
					buf.Append("] ");
					buf.Append(msg);
					System.Console.WriteLine(buf);
					if(specific != null)
					{
						buf = new StringBuilder();
						buf.Append("E. ");
						buf.Append(ts);
						buf.Append(". ");
						buf.Append(specific);
						System.Console.WriteLine(buf.ToString());
					}
				}
				else 
				{
					StreamWriter sw = new StreamWriter(this.outputFile, true);
					buf.Append("E. ");
					buf.Append(ts);
					buf.Append(". [");
					buf.Append((int)code);
					buf.Append("] ");
					buf.Append(msg);
					sw.WriteLine(buf.ToString());
					if(specific != null)
					{
						buf = new StringBuilder();
						buf.Append("E. ");
						buf.Append(ts);
						buf.Append(". ");
						buf.Append(specific);
						sw.WriteLine(buf.ToString());
					}
					sw.Flush();
					sw.Close();
				}
			}
		}

		public void Info(string msg, int logType)
		{
			StringBuilder buf = new StringBuilder();

			lock(writeLock)
			{
				// Written only when logType does not exceed verbosity: with verbosity 1, level 1
				// appears and level 2 does not, and verbosity 0 silences the one-argument Info.
				if(verbosity >= logType)
				{
					string ts = GetTimestamp();
					if(outputFile == null)
					{
						buf.Append("I. ");
						buf.Append(ts);
						buf.Append(". ");
						buf.Append(msg);
						System.Console.WriteLine(buf.ToString());
					}
					else
					{
						StreamWriter sw = new StreamWriter(this.outputFile, true);
						buf.Append("I. ");
						buf.Append(ts);
						buf.Append(". ");
						buf.Append(msg);
						sw.WriteLine(buf.ToString());
						sw.Flush();
						sw.Close();
					}
				}
			}
		}

		public void Info(string msg)
		{
			Info(msg, 1);
		}

		internal void PrintBanner()
		{
			string banner;
			banner = ResMan.GetString( ResID.SA_VERSION_BANNER ) + ResMan.GetString( ResID.SA_COPYRIGHT_BAR ) + "12.0.1.4086";
			Info( banner );

			// Increments the ResID from SA_COPYRIGHT twelve times, so those twelve IDs must be
			// consecutive in the enum.
			ResID rid = ResID.SA_COPYRIGHT;
			for (int i = 0; i < 12; i++) 
			{
				Info( ResMan.GetString( rid ) );
				rid++;
			}
		}

	}

	internal class CompressHelper
	{
		/// <summary>
		/// Holds a native stream only for the incremental Uncompress path; CompressAll and
		/// UncompressAll create and delete their own stream on each call.
		/// </summary>
		IntPtr compPtr = IntPtr.Zero;
		byte[] source;
		int srcOffset;

		[System.Runtime.InteropServices.DllImport("qazlib.dll")]
		internal static extern IntPtr createStream(int level);

		[System.Runtime.InteropServices.DllImport("qazlib.dll")]
		internal static extern void deleteStream(IntPtr strm);

		[System.Runtime.InteropServices.DllImport("qazlib.dll")]
		internal static extern bool beginRead(IntPtr strm);

		[System.Runtime.InteropServices.DllImport("qazlib.dll")]
		internal static extern bool beginWrite(IntPtr strm);

		[System.Runtime.InteropServices.DllImport("qazlib.dll")]
		internal static extern bool endRead(IntPtr strm);

		[System.Runtime.InteropServices.DllImport("qazlib.dll")]
		internal static extern bool endWrite([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] byte[] dst, ref int dstOffset, int dstlen, ref bool bytesLeft, IntPtr strm);

		[System.Runtime.InteropServices.DllImport("qazlib.dll")]
		internal static extern int readContent([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] byte[] src, ref int srcOffset, int srclen, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] byte[] dst, ref int dstOffset, int dstlen, IntPtr strm);

		[System.Runtime.InteropServices.DllImport("qazlib.dll")]
		internal static extern bool writeContent([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] byte[] src, ref int srcOffset, int srclen, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] byte[] dst, ref int dstOffset, int dstlen, IntPtr strm);

		bool isReading = false;

		public CompressHelper(byte[] source)
		{
			this.source = source;
			srcOffset = 0;
		}

		public CompressHelper()
		{
		}

		public bool HasMoreSource()
		{
			// False for a null source or a fully consumed one; an empty array counts as consumed
			// from the start.
			return source != null && srcOffset != source.Length;
		}

		public void SetSource(byte[] source)
		{
			this.source = source;
			srcOffset = 0;
		}

		public byte[] CompressAll(int compLevel) 
		{
			// Clamps the level to 1–9, so 0 becomes 1 and 12 becomes 9.
			if(compLevel <= 0)
				compLevel = 1;
			if(compLevel > 9)
				compLevel = 9;
			// A null, empty or already consumed source is returned as is; call SetSource to
			// process the same buffer again.
			if(!HasMoreSource())
				return source;	// nothing to compress
			// compressed will have about 0.1*source.Length + 12 bytes more than the original length
			byte[] comp =new byte[(int)(source.Length*1.1+15)];
			MemoryStream mem = new MemoryStream(comp.Length);
			BinaryWriter writer = new BinaryWriter(mem);
			int dOff = 0;
			IntPtr strm = createStream(compLevel);
			beginWrite(strm);
			do 
			{
				dOff = 0;
				writeContent(source, ref srcOffset, source.Length, comp, ref dOff, comp.Length, strm);
				writer.Write(comp, 0, dOff);
			}
			while(HasMoreSource());
			// Once the source is consumed, endWrite is called until it reports nothing left,
			// draining output still held in the native stream.
			bool left = true;
			while(left)
			{
				dOff = 0;
				endWrite(comp, ref dOff, comp.Length, ref left, strm);
				writer.Write(comp, 0, dOff);
			}
			writer.Flush();
			comp =mem.ToArray();
			deleteStream(strm);
			return comp;
		}

		public byte[] UncompressAll()
		{
			if(!HasMoreSource())
				return source;	// nothing to uncompress
			byte[] un =new byte[(int)(source.Length*1.1+15)];
			MemoryStream mem = new MemoryStream(un.Length);
			BinaryWriter writer = new BinaryWriter(mem);
			int dOff = 0;
			IntPtr strm = createStream(0);
			beginRead(strm);
			do 
			{
				dOff = 0;
				readContent(source, ref srcOffset, source.Length, un, ref dOff, un.Length, strm);
				writer.Write(un, 0, dOff);
			}
			while(HasMoreSource());
			writer.Flush();
			un =mem.ToArray();
			deleteStream(strm);
			return un;
		}

		/// <summary>
		/// Allows uncompressing in pieces: the stream is created on the first call and kept, and
		/// each call fills dest from dstOffset until the source ends or dest is full. It returns
		/// the count written, so starting at 10 and ending at 50 returns 40; a null dest or an
		/// exhausted source returns 0.
		/// </summary>
		public int Uncompress(byte[] dest, int dstOffset)
		{
			if(dest == null || !HasMoreSource())
				return 0;
			if(compPtr == IntPtr.Zero)
			{
				compPtr = createStream(0);
				beginRead(compPtr);
				isReading = true;
			}
			int dstStart = dstOffset;
			int res;
			do 
			{
				res = readContent(source, ref srcOffset, source.Length, dest, ref dstOffset, dest.Length, compPtr);
			}
			while(HasMoreSource() && dstOffset != dest.Length);
			return dstOffset - dstStart;
		}

		/// <summary>
		/// Releases only the stream created by Uncompress; the per-call streams are already
		/// deleted.
		/// </summary>
		~CompressHelper()
		{
			if(isReading && compPtr != IntPtr.Zero)
			{
				endRead(compPtr);
				deleteStream(compPtr);
			}
		}
	}

	enum ArithOpType : byte
	{
		DivideType,
		MinusType,
		MultiplyType,
		PlusType
	}

	interface BaseMessageObject : BaseObj
	{
		string MsgId{get;set;}
	}
}
