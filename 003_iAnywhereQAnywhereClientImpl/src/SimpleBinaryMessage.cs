/*
 * Holds a binary message body in a MemoryStream shared by a BinaryWriter and a BinaryReader, so
 * typed values written in order are read back in the same order once Reset rewinds the stream.
 * Write methods call CheckIsWriteable and append little-endian values. Typed Read methods call
 * CheckIsReadable and CheckInMemory, and report an end-of-stream error to mgrBase with the EOF
 * code. ReadBinary alone also serves bodies not held in memory, pulling bytes through ReadContent.
 * ClearBody discards the stream and rebuilds reader and writer, while BodyLength and ContentBytes
 * expose the body's size and a copy of its bytes.
 */
using System;
using System.IO;
using System.Text;
using iAnywhere.Data.UltraLite;

using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
	internal class SimpleBinaryMessage : SimpleMessage, QABinaryMessage    
    {
        // Construction -------------------------------------------------        
        internal SimpleBinaryMessage(String agentId, RepositoryManagerBase mgrBase)
            : base(agentId, mgrBase)
        {
            // Runs ClearBody so the reader, writer and stream exist before any read or write.
            ClearBody();
        }

        public override void ClearBody()
        {
            base.ClearBody();
            if (reader != null)
            {
                // Closing the old reader and writer also closes the stream they wrapped. The new
                // stream then starts the body empty at position zero.
                reader.Close();
            }
            if (writer != null)
            {
                writer.Close();
            }
            contentBytes = new MemoryStream();
            // Reader and writer wrap the same stream and so share one position; Reset moves it
            // back to the start before reading.
            writer = new BinaryWriter(contentBytes);
            reader = new BinaryReader(contentBytes);
        }

        // Reading methods ----------------------------------------------------        
        public bool ReadBoolean() 
        {
            CheckIsReadable();
            CheckInMemory();
            try
            {
                return reader.ReadBoolean();
            }
            catch (EndOfStreamException)
            {                
                mgrBase.ThrowError(ResMan.GetString(ResID.ERR_MSG_END_OF_MESSAGE),ErrorCodes.EOF);                
            }
            return false;
        }

        public sbyte ReadSbyte() 
        {
            CheckIsReadable();
            CheckInMemory();
            try 
            {
                // The byte is reinterpreted as signed, so a stored 0xFF reads back as -1.
                return (sbyte)reader.ReadByte();                
            }
            catch (EndOfStreamException)
            {
                mgrBase.ThrowError(ResMan.GetString(ResID.ERR_MSG_END_OF_MESSAGE), ErrorCodes.EOF);                
            }
            return -1;
        }

        public char ReadChar() 
        {
            CheckIsReadable();
            CheckInMemory();
            try
            {
                // BinaryReader decodes the char as UTF-8 by default, matching WriteChar, so a
                // character such as é consumes two bytes.
                return reader.ReadChar();
            }
            catch (EndOfStreamException)
            {
                mgrBase.ThrowError(ResMan.GetString(ResID.ERR_MSG_END_OF_MESSAGE), ErrorCodes.EOF);                                
            }
            return '0';
        }

        public short ReadShort() 
        {
            CheckIsReadable();
            CheckInMemory();
            try 
            {
                return reader.ReadInt16();                
            }
            catch (EndOfStreamException)
            {
                mgrBase.ThrowError(ResMan.GetString(ResID.ERR_MSG_END_OF_MESSAGE), ErrorCodes.EOF);                
            }
            return -1;
        }

        public int ReadInt() 
        {
            CheckIsReadable();
            CheckInMemory();
            try
            {
                // Values are little-endian: WriteInt(1) stores the bytes 01 00 00 00, and ReadInt
                // takes exactly four bytes or hits end of stream.
                return reader.ReadInt32();
            }
            catch (EndOfStreamException)
            {                
                mgrBase.ThrowError(ResMan.GetString(ResID.ERR_MSG_END_OF_MESSAGE), ErrorCodes.EOF);                
            }
            return -1;
        }

        public long ReadLong() 
        {
            CheckIsReadable();
            CheckInMemory();
            try 
            {
                return reader.ReadInt64();                
            }
            catch (EndOfStreamException)
            {
                mgrBase.ThrowError(ResMan.GetString(ResID.ERR_MSG_END_OF_MESSAGE), ErrorCodes.EOF);                
            }
            return -1L;
        }

        public float ReadFloat() 
        {
            CheckIsReadable();
            CheckInMemory();
            try
            {
                return reader.ReadSingle();
            }
            catch (EndOfStreamException)
            {
                mgrBase.ThrowError(ResMan.GetString(ResID.ERR_MSG_END_OF_MESSAGE), ErrorCodes.EOF);                                
            }
            return -1.0f;
        }

        public double ReadDouble() 
        {
            CheckIsReadable();
            CheckInMemory();
            try
            {
                return reader.ReadDouble();
            }
            catch (EndOfStreamException)
            {
                mgrBase.ThrowError(ResMan.GetString(ResID.ERR_MSG_END_OF_MESSAGE), ErrorCodes.EOF);                
            }
            return -1.0;
        }

        public String ReadString() 
        {
            CheckIsReadable();
            CheckInMemory();
            try 
            {
                // Reads the two-byte unsigned length written by WriteString, then that many UTF-8
                // bytes. If fewer bytes remain, ReadBytes returns a shorter array, giving a
                // truncated string rather than an EOF error.
                int len = reader.ReadUInt16();
                byte[] buf = reader.ReadBytes(len);
                return (buf == null ? null : System.Text.Encoding.UTF8.GetString(buf, 0, buf.Length));                
            }
            catch (EndOfStreamException)
            {
                mgrBase.ThrowError(ResMan.GetString(ResID.ERR_MSG_END_OF_MESSAGE), ErrorCodes.EOF);                                
            }
            return null;
        }

        public int ReadBinary(byte[] dest, int offset, int len)
        {
            // Unlike the typed reads, this skips CheckInMemory, because it can also pull bytes
            // from a body held outside memory.
            CheckIsReadable();

            if (dest == null) throw new ArgumentNullException();
            // Example: a 4-byte dest with offset 2 and len 3 is rejected, since 2 + 3 exceeds 4.
            if (((len < 0) || (offset < 0)) || ((len + offset) > dest.Length))
            {
                throw new ArgumentOutOfRangeException();
            }
            if ((dest.Length == 0) || (len == 0))
            {
                return 0;
            }
            if (InternalInMemory)
            {
                // Near the end of the body, ReadBytes returns fewer than len bytes. At the end it
                // returns none, which is reported as -1.
                byte[] bytes = reader.ReadBytes(len);
                for (int i = 0; i < bytes.Length; i++)
                {
                    dest[i + offset] = bytes[i];
                }
                return ((bytes.Length > 0) ? bytes.Length : -1);
            }

            // Returns -1 without reading content when the stored ias_Status property exceeds 20.
            if (props["ias_Status"] != null && (int)props["ias_Status"] > 20)
            {
                return -1;
            }

            // ReadContent fills a temporary buffer of len bytes, and only the count it returns is
            // copied into dest at offset. A count of zero or less gives -1.
            byte[] foo = new byte[len];
            int c = (int)ReadContent(foo);
            if (c <= 0) return -1;
            for (int i = 0; i < c; i++)
            {
                dest[i + offset] = foo[i];
            }
            return c; 
        }

        public int ReadBinary(byte[] bytes) 
        {
            // Asks for as many bytes as the whole array holds, starting at index 0.
            return ReadBinary(bytes, bytes.Length);
        }

        public int ReadBinary(byte[] bytes, int length)
        {
            return ReadBinary(bytes, 0, length);
        }

        // Writing methods
        public void WriteBoolean(bool val) 
        {
            CheckIsWriteable();
            writer.Write(val);
        }

        public void WriteSbyte(sbyte val) 
        {
            CheckIsWriteable();
            writer.Write(val);
        }

        public void WriteChar(char val) 
        {
            CheckIsWriteable();
            writer.Write(val);            
        }

        public void WriteShort(short val) 
        {
            CheckIsWriteable();
            writer.Write(val);
        }

        public void WriteInt(int val) 
        {
            CheckIsWriteable();
            writer.Write(val);            
        }

        public void WriteLong(long val) 
        {
            CheckIsWriteable();
            writer.Write(val);
        }

        public void WriteFloat(float val) 
        {
            CheckIsWriteable();
            writer.Write(val);
        }

        public void WriteDouble(double val) 
        {
            CheckIsWriteable();
            writer.Write(val);
        }

        public void WriteString(String val) 
        {
            CheckIsWriteable();
            // A null string writes nothing, not even a length prefix, so ReadString will find no
            // matching entry.
            if (val == null)
            {
                return;
            }
            //16 bit unsigned to support strings of up to 64k
            byte[] b = System.Text.Encoding.UTF8.GetBytes(val);
            // Strings whose UTF-8 form exceeds 65535 bytes are rejected, since the length prefix
            // is a ushort. For example, "héllo" is written as 06 00 followed by six bytes.
            if (b.Length > ushort.MaxValue) throw new ArgumentOutOfRangeException();
            writer.Write((ushort)b.Length);
            writer.Write(b);            
        }

        public void WriteBinary(byte[] val, int offset, int len)
        {
            CheckIsWriteable();
            if (val == null) throw new ArgumentNullException();
            if ((len < 0) || (offset < 0) || ((len + offset) > val.Length))
            {
                throw new ArgumentOutOfRangeException();
            }
            // A zero length writes nothing, but only after the range checks have passed.
            if (len == 0)
            {
                return;
            }
            writer.Write(val, offset, len);            
        }

        public void WriteBinary(byte[] val) 
        {
            WriteBinary(val, 0, val.Length);
        }

        public void WriteBinary(byte[] val, int len) 
        {
            WriteBinary(val, 0, len);
        }

        public override void Reset()
        {
            // Flushes pending writes, rewinds to the start and records the full body length as
            // InternalContentSize, all before the base class resets.
            writer.Flush();
            contentBytes.Seek(0, SeekOrigin.Begin);
            InternalContentSize = contentBytes.Length;
            base.Reset();
        }

        public long BodyLength 
        {
            get 
            {
                // In reading mode the size is InternalContentSize, which Reset sets; otherwise it
                // is the current stream length.
                if (ContentMode == ContentModeType.READING)
                    return InternalContentSize;
                else
                    return contentBytes.Length;
            }
        }

        internal byte[] ContentBytes 
        {
            get 
            {
                // Flushes first in writing mode; ToArray copies the whole stream regardless of the
                // current read position.
                if (ContentMode == ContentModeType.WRITING) 
                {
                    writer.Flush();
                }
                return contentBytes.ToArray();
            }
        }

        private void CheckInMemory() 
        {
            // Typed reads need the body in memory; otherwise an error with the EOF code is sent to
            // mgrBase.
            if (!InternalInMemory) 
            {                
                mgrBase.ThrowError(ResMan.GetString(ResID.ERR_MSG_NOT_IN_MEMORY), ErrorCodes.EOF);                
            }
        }

        //--------------------------------------------------------------------------------
        //private members
        //--------------------------------------------------------------------------------
        private BinaryReader reader;
        private BinaryWriter writer;
        private MemoryStream contentBytes;
    } 
}
