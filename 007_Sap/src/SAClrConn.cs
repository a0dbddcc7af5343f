/*
 * Wraps one database connection for the managed method environment and keeps a fixed table of data
 * readers that user methods return as result sets. Calls return 0 on success or -1 with an SQL
 * state taken from the first error. Connect marks the connection server-side before opening it,
 * and Fini clears that mark before closing. Result sets are consumed in order:
 * DescribeNextResultSet reports the reader at the cursor, ExecuteImmediateUsingResultSet feeds its
 * rows into a statement and advances once the reader is exhausted, and ResetDataReaders closes
 * what is left and rewinds.
 */
using System;
using System.Data;
using System.Reflection;
using Sap.Data.SQLAnywhere;
using System.Text;

namespace Sap
{
    /// <summary>
    /// manages details of connections to databases.
    /// </summary>
    internal sealed class SAClrConn
    {
        SAConnection _conn;
        /// <summary>
        /// Cursor into _dataReaders for the next result set to describe and consume.
        /// </summary>
        int _nextDataReader = 0;
        /// <summary>
        /// Fixed 100 slots; the loader hands this array to user methods to fill.
        /// </summary>
        IDataReader[] _dataReaders = new IDataReader[100];

        public SAClrConn( out String sqlstate )
        {
            Init( out sqlstate );
        }

        public SAConnection Connection { get { return _conn;} }


        public int Init( out String sqlstate ) { sqlstate = ""; return 0; }

        /// <summary>
        /// Readers are closed and the array is dropped before the connection is closed.
        /// </summary>
        public int Fini( out String sqlstate )
        {
            sqlstate = "";
            ResetDataReaders();
            _dataReaders = null;
            if( _conn != null )
            {
                // The server-side flag is an internal method of the provider, so it is reached by
                // reflection.
                Type type = _conn.GetType();
                type.InvokeMember( "IsServerSideConnection",
                    BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, _conn, new Object[]{false} );
                _conn.Close();
                _conn.Dispose();
                _conn = null;
            }
            return 0;
        }

        public int Connect( String eng, String dbn, String uid,
                            String pwd, String name, out String sqlstate )
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append( "eng=" );
                sb.Append( eng );
                sb.Append( ";dbn=" );
                sb.Append( dbn );
                sb.Append( ";uid=" );
                sb.Append( uid );
                sb.Append( ";pwd=" );
                sb.Append( pwd );
                sb.Append( ";con=" );
                sb.Append( name );
                // Pooling is turned off so that each wrapper gets its own physical connection.
                sb.Append( ";pooling=false" );
                _conn = new SAConnection( sb.ToString() );
                Type type = _conn.GetType();
                type.InvokeMember( "IsServerSideConnection",
                    BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, _conn, new Object[] { true } );
                _conn.Open();
            }
            catch (SAException e)
            {
                // A failed Open leaves no half-built connection behind, so Connection is null
                // again.
                if( _conn != null )
                    _conn.Dispose();
                _conn = null;
                sqlstate = e.Errors[0].SqlState;
                return -1;
            }
            sqlstate = "";
            return 0;
        }

        public int ExecuteImmediate( String stmtText, out String sqlstate )
        {
            sqlstate = "";
            SACommand cmd = null;
            try
            {
                cmd = _conn.CreateCommand();
                cmd.CommandText = stmtText;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch( SAException e )
            {
                if( cmd != null )
                    cmd.Dispose();
                sqlstate = e.Errors[0].SqlState;
                return -1;
            }
            return 0;
        }

        public IDataReader[] DataReaders { get { return _dataReaders; } set { _dataReaders = value; } }

        /// <summary>
        /// readerIndex is the handle that DescribeNextResultSet returned, cast back to a table
        /// index.
        /// </summary>
        public int ExecuteImmediateUsingResultSet( String stmtText, IntPtr readerIndex, out String sqlstate )
        {
            sqlstate = "";
            SACommand cmd = null;
            try
            {
                IDataReader reader = _dataReaders[(int)readerIndex];
                cmd = _conn.CreateCommand();
                cmd.CommandText = stmtText;
                cmd.Prepare();
                // One unnamed input parameter is added per reader column, so the statement must
                // take its placeholders in column order.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    SAParameter parm = cmd.CreateParameter();
                    parm.Direction = ParameterDirection.Input;
                    cmd.Parameters.Add(parm);
                }
                // The statement runs once per row, with that row's values bound.
                while (reader.Read())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                        cmd.Parameters[i].Value = reader.GetValue(i);
                    cmd.ExecuteNonQuery();
                }
                // If another result set follows, the reader stays in place so that the next
                // describe reports it. Otherwise the cursor slot is cleared and the cursor
                // advances to the next reader.
                if (!reader.NextResult())
                {
                    reader.Close();
                    _dataReaders[_nextDataReader] = null;
                    _nextDataReader++;
                }
                cmd.Dispose();
            }
            catch (SAException e)
            {
                if( cmd != null )
                    cmd.Dispose();
                sqlstate = e.Errors[0].SqlState;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// A handle of -1 with zero columns means there are no more result sets, either because the
        /// table is gone or because the cursor slot is empty.
        /// </summary>
        public int DescribeNextResultSet(out int numCols, out ManagedColDesc[] types, out IntPtr dataReaderHandle, out String sqlstate)
        {
            sqlstate = "";
            if (_dataReaders == null)
            {
                numCols = 0;
                types = null;
                dataReaderHandle = new IntPtr(-1);
                return 0;
            }
            IDataReader reader = _dataReaders[_nextDataReader];
            if (reader == null)
            {
                numCols = 0;
                types = null;
                dataReaderHandle = new IntPtr(-1);
                return 0;
            }
            // Column metadata comes from the reader's schema table, one row per column in order.
            numCols = reader.FieldCount;
            types = new ManagedColDesc[numCols];
            DataTable schemaTable = reader.GetSchemaTable();
            for (int i = 0; i < numCols; i++)
            {
                types[i].Type = (int)ConvertTypeToSAType((Type)schemaTable.Rows[i]["DataType"]);
                types[i].Len = (short)((int)schemaTable.Rows[i]["ColumnSize"]);
                types[i].Nullable = ((bool)schemaTable.Rows[i]["AllowDBNull"]) ? (byte)1 : (byte)0;
                types[i].Name = (String)schemaTable.Rows[i]["ColumnName"];
            }
            // The handle is the cursor position, which the caller passes back as readerIndex.
            dataReaderHandle = new IntPtr(_nextDataReader);
            return 0;
        }

        /// <summary>
        /// Types with no match yield (SADbType)(-1).
        /// </summary>
        private SADbType ConvertTypeToSAType(Type type)
        {
            if (type == typeof(Byte))
                return SADbType.TinyInt;
            if (type == typeof(Int16))
                return SADbType.SmallInt;
            if (type == typeof(UInt16))
                return SADbType.UnsignedSmallInt;
            if (type == typeof(Int32))
                return SADbType.Integer;
            if (type == typeof(UInt32))
                return SADbType.UnsignedInt;
            if (type == typeof(Int64))
                return SADbType.BigInt;
            if (type == typeof(UInt64))
                return SADbType.UnsignedBigInt;
            if (type == typeof(Decimal))
                return SADbType.Decimal;
            if (type == typeof(String))
                return SADbType.LongVarchar;
            if (type == typeof(Byte[]))
                return SADbType.LongBinary;
            if (type == typeof(DateTime))
                return SADbType.DateTime;
            if (type == typeof(Single))
                return SADbType.Float;
            if (type == typeof(Double))
                return SADbType.Double;
            if (type == typeof(Boolean))
                return SADbType.Bit;
            return (SADbType)(-1);
        }

        /// <summary>
        /// numArgs sets the allocated slots and numArgsUsed sets the Count.
        /// </summary>
        public int AllocateDescriptor(out DescriptorCollection output,
                                            int numArgs, int numArgsUsed, out String sqlstate )
        {
            output = null;

            output = new DescriptorCollection(numArgs, numArgsUsed);
            sqlstate = "";
            return 0;
        }

        public int FreeDescriptor( DescriptorCollection desc, out String sqlstate ) 
        { 
            sqlstate = ""; 
            return 0;
        }

        /// <summary>
        /// Fills in one slot; index must be below the descriptor's capacity.
        /// </summary>
        public int DescribeParameter( DescriptorCollection desc, int index,
                             int dir, int type,
                             out String sqlstate )
        {
            desc[index].Type = (SADbType)type;
            desc[index].Direction = dir;
            sqlstate = "";
            return 0;
        }

        /// <summary>
        /// Only slots from the cursor onward are closed and cleared; the cursor then returns to 0.
        /// </summary>
        internal void ResetDataReaders()
        {
            for (int i = _nextDataReader; i < _dataReaders.Length; i++)
            {
                if (_dataReaders[i] != null)
                {
                    _dataReaders[i].Close();
                    _dataReaders[i] = null;
                }
            }
            _nextDataReader = 0;
        }
    }

    internal sealed class SAClrConsts
    {
        public const string c_GlueDll = "dbclrenv17.dll";
    }
}
