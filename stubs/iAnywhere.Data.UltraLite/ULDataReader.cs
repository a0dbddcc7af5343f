// Stand-in for the embedded store's data provider: the rows of a query. Values come in the types
// of their declared columns; a computed integer (a count, a sum) comes as the store's 32-bit int,
// and the value of an "if ... endif" of small numbers as a smallint.
using System;
using System.Data;
using Mono.Data.Sqlite;

namespace iAnywhere.Data.UltraLite
{
    public sealed class ULDataReader : IDataReader
    {
        private SqliteDataReader reader;
        private bool smallInts;

        internal ULDataReader(SqliteDataReader reader, bool smallInts)
        {
            this.reader = reader;
            this.smallInts = smallInts;
        }

        public bool MoveNext()
        {
            return Read();
        }

        // a new reader stands before its first row already
        public void MoveBeforeFirst()
        {
        }

        public bool Read()
        {
            try
            {
                return reader.Read();
            }
            catch (SqliteException e)
            {
                throw SqlDialect.Error(e);
            }
        }

        public object GetValue(int i)
        {
            object value = reader.GetValue(i);
            if (!(value is long) || reader.GetDataTypeName(i) != "")
                return value;
            long number = (long)value;
            if (smallInts && number <= Int16.MaxValue && number >= Int16.MinValue)
                return (short)number;
            if (number <= Int32.MaxValue && number >= Int32.MinValue)
                return (int)number;
            return value;
        }

        public Type GetFieldType(int i)
        {
            Type type = reader.GetFieldType(i);
            return type == typeof(long) && reader.GetDataTypeName(i) == "" ? typeof(int) : type;
        }

        public byte[] GetBytes(int i)
        {
            return IsDBNull(i) ? null : (byte[])reader.GetValue(i);
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            byte[] bytes = (byte[])reader.GetValue(i);
            if (buffer == null)
                return bytes.Length;
            long count = Math.Max(0, Math.Min(length, bytes.Length - fieldOffset));
            Array.Copy(bytes, fieldOffset, buffer, bufferoffset, count);
            return count;
        }

        public string GetString(int i) { return Convert.ToString(GetValue(i)); }
        public int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public short GetInt16(int i) { return Convert.ToInt16(GetValue(i)); }
        public long GetInt64(int i) { return Convert.ToInt64(GetValue(i)); }
        public DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i)); }
        public bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public char GetChar(int i) { return Convert.ToChar(GetValue(i)); }
        public decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i)); }
        public double GetDouble(int i) { return Convert.ToDouble(GetValue(i)); }
        public float GetFloat(int i) { return Convert.ToSingle(GetValue(i)); }
        public Guid GetGuid(int i) { return reader.GetGuid(i); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return reader.GetChars(i, fieldoffset, buffer, bufferoffset, length); }
        public IDataReader GetData(int i) { return reader.GetData(i); }
        /// <summary>
        /// Gives the type that SQLite declares for the column. That type is empty for a computed
        /// value such as count(*), where the store's reader names a type. GetValue and GetFieldType
        /// test for this empty name.
        /// </summary>
        public string GetDataTypeName(int i) { return reader.GetDataTypeName(i); }
        public string GetName(int i) { return reader.GetName(i); }
        public int GetOrdinal(string name) { return reader.GetOrdinal(name); }
        public int GetValues(object[] values) { for (int i = 0; i < values.Length && i < FieldCount; i++) values[i] = GetValue(i); return Math.Min(values.Length, FieldCount); }
        public bool IsDBNull(int i) { return reader.IsDBNull(i); }
        public int FieldCount { get { return reader.FieldCount; } }
        public object this[int i] { get { return GetValue(i); } }
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public int Depth { get { return reader.Depth; } }
        public bool IsClosed { get { return reader.IsClosed; } }
        public int RecordsAffected { get { return reader.RecordsAffected; } }
        public DataTable GetSchemaTable() { return reader.GetSchemaTable(); }
        public bool NextResult() { return reader.NextResult(); }
        public void Close() { reader.Close(); }
        public void Dispose() { reader.Dispose(); }
    }
}
