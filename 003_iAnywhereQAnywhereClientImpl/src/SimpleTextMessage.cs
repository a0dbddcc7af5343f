/*
 * Holds a text message body in two forms: a StringBuilder that WriteText and the Text setter fill
 * while writing, and a string that Reset moves the text into for reading. ReadText hands the text
 * out in pieces no larger than the caller's buffer capacity, tracking progress in readIndex as a
 * UTF-8 byte offset. In-memory bodies re-encode readOnlyText on every call, while other bodies are
 * fetched through ReadContent in chunks and decoded. ClearBody drops both forms along with the
 * lazily created UTF-8 encoder and decoder.
 */
using System;
using System.Text;
using iAnywhere.Data.UltraLite;

using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
	internal class SimpleTextMessage : SimpleMessage, QATextMessage
    {
        //member vars-------------------------------------------------        

        StringBuilder writeOnlyText;
        string readOnlyText;

        //decoding helpers
        System.Text.Decoder decoder;
        System.Text.Encoder encoder;
        
        //--------------------------------------------------------------------------------
        //constructors
        //--------------------------------------------------------------------------------
        internal SimpleTextMessage(String agentId, RepositoryManagerBase mgrBase)
            : base(agentId, mgrBase)
        {
            ClearBody();
        }

        public override void ClearBody()
        {
            base.ClearBody();
            readOnlyText = null;
            writeOnlyText = null;
            decoder = null;
            encoder = null;
        }

        public string Text
        {
            get 
            {
                // Bodies not held in memory give null here; their text is reachable only through
                // ReadText.
                if (!InternalInMemory)
                {
                    return null;
                }
                else if (readOnlyText != null)
                {
                    return readOnlyText;
                }
                else if (writeOnlyText != null)
                {
                    return writeOnlyText.ToString();
                }
                return null;
            }
            set 
            {
                CheckIsWriteable();
                // Replaces, rather than appends to, any text written so far.
                writeOnlyText = (value == null) ? null : (new StringBuilder(value));
            }
        }

        public void WriteText(String val)
        {
            CheckIsWriteable();
            if (val == null)
            {
                return;
            }
            
            if (writeOnlyText == null)
            {
                writeOnlyText = new StringBuilder(val);
            } 
            else 
            {
                writeOnlyText.Append(val);
            }
        }

        public int ReadText(StringBuilder buf)
        {
            CheckIsReadable();

            if (decoder == null)
            {
                decoder = System.Text.Encoding.UTF8.GetDecoder(); 
            }
            if (encoder == null)
            {
                encoder = System.Text.Encoding.UTF8.GetEncoder();
            }
            //all other cases we just return 0
            if (buf == null || buf.Capacity == 0)
            {
                return 0;
            }
            
            // From here on, the buffer's Capacity, not its free space, caps how many characters
            // one call appends.
            int numCharsRead = 0;
            if (InternalInMemory)
            {
                if (TextLength == 0)
                {
                    return 0;
                }
                
                //text is empty...return -1
                if (readOnlyText == null)
                {
                    return -1;
                }

                char[] chars = readOnlyText.ToCharArray();
                byte[] bytes = new byte[encoder.GetByteCount(chars, 0, chars.Length, true)];                
                // readIndex is a byte offset into the UTF-8 form; once it reaches the encoded
                // length, the text is used up and -1 is returned.
                if (readIndex >= bytes.Length)
                {
                    return -1;
                }
                encoder.GetBytes(chars, 0, chars.Length, bytes, 0, true);
                char[] c = new char[decoder.GetCharCount(bytes, 0, bytes.Length)];
                // Example: "héllo" encodes to 6 bytes. With a fresh capacity-3 buffer on each
                // call, the first call appends "hél" and moves readIndex to 4. The second appends
                // "lo" and moves it to 6, and the third returns -1.
                int num = decoder.GetChars(bytes, (int)readIndex, (int)(bytes.Length-readIndex), c, 0);
                
                //number of chars read will always be less than the length of c
                //check if it can fit into the users buffer
                if (buf.Capacity < num)
                {
                    numCharsRead = buf.Capacity;
                } 
                else 
                {
                    numCharsRead = num;
                }
                buf.Append(c, 0, numCharsRead);
                readIndex += encoder.GetByteCount(c, 0, numCharsRead, true);
            }            
            else
            {
                int total = buf.Capacity;
                StringBuilder sb = new StringBuilder();
                
                //take 1 MB as max size of characters we can read in memory at a time
                long maxReadSize = 1048576;

                if (mgrBase.GetProperty("MAX_IN_MEMORY_MESSAGE_SIZE") != null)
                {
                    // A configured MAX_IN_MEMORY_MESSAGE_SIZE replaces the 1 MB default and is
                    // rounded up to an even number, so 1001 becomes 1002.
                    maxReadSize = long.Parse((String)mgrBase.GetProperty("MAX_IN_MEMORY_MESSAGE_SIZE"));
                    //even number 
                    maxReadSize += maxReadSize % 2;
                }
                
                byte[] b = null;
                int bytesRead;
                String s;
                int n;
                long readIndexBackup = readIndex;
                while (numCharsRead != total)
                {
                    if (props["ias_Status"] != null && (int)props["ias_Status"] > 20)
                    {
                        return -1;
                    }
                    // Fetches four bytes per requested character, capped at maxReadSize, so a
                    // capacity of 10 asks for 40 bytes per chunk.
                    int size = (total * 4 < maxReadSize) ? (total * 4) : ((int)maxReadSize);
                                        
                    b = new byte[size];
                    bytesRead = (int)ReadContent(b);
                    if (bytesRead <= 0)
                    {
                        break;
                    }
                    n = total  - numCharsRead;
                    char[] c = new char[decoder.GetCharCount(b, 0, bytesRead)];
                    decoder.GetChars(b, 0, bytesRead, c, 0);
                    s = new string(c);
                    // Decoded characters beyond the remaining room n are dropped; the byte offset
                    // is recomputed afterwards from the characters kept.
                    s = s.Substring(0, ((n < c.Length)  ? n : c.Length));
                    c = s.ToCharArray();
                    numCharsRead += c.Length;
                    sb.Append(c);
                }
                // readIndex becomes its starting value plus the UTF-8 byte count of the text
                // appended. The decoder is then reset so no partial state carries into the next
                // call.
                readIndex = readIndexBackup + encoder.GetByteCount(sb.ToString().ToCharArray(), 0, sb.Length, true);
                decoder.Reset();
                buf.Append(sb.ToString());
            }

            return numCharsRead;
        }

        public override void Reset()
        {
            if (ContentMode == ContentModeType.WRITING) {
                // Only in writing mode does the text move to readOnlyText. InternalContentSize
                // becomes its character count, or -1 when nothing was written.
                readOnlyText = (writeOnlyText == null ) ? null : writeOnlyText.ToString();
                writeOnlyText = null;                

                InternalContentSize = (readOnlyText == null) ? -1 : readOnlyText.Length;                
            }
            // The decoder is cleared in every mode, so the next ReadText creates a fresh one.
            decoder = null;            
            base.Reset();
        }

        public long TextLength 
        {
            get 
            {
                if (ContentMode == ContentModeType.WRITING)
                {
                    // While writing, the length is the builder's character count, or -1 if nothing
                    // was written; otherwise it is InternalContentSize.
                    return (writeOnlyText == null) ? -1 : writeOnlyText.Length;
                }
                return InternalContentSize;
            }
        }
    }
}
