/*
 * Runs one statement's text on a connection and moves values through a collection of descriptors.
 * Set calls fill descriptors before execution. Each execution builds a new command from the input
 * descriptors. ExecuteQuery keeps a reader, and each FetchRow copies one row into the output
 * descriptors, which Get calls then read as text or integers. CloseCursor, Drop and Fini all
 * release that reader. Errors are returned as -1 together with a SQLSTATE instead of being thrown.
 */
using System;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using Sap.Data.SQLAnywhere;

namespace Sap
{
    /// <summary>
    /// a statement on a connection: its input descriptors bind the '?' parameters in order, and a
    /// fetched row fills its output descriptors in order.
    /// </summary>
    internal sealed class SAClrStmt
    {
        SAClrConn _conn;
        String _stmtText;
        DescriptorCollection _desc;
        /// <summary>
        /// This is set only between ExecuteQuery and CloseCursor.
        /// </summary>
        IDataReader _reader;

        /// <summary>
        /// Nothing is sent to the server here, so the SQLSTATE is always empty.
        /// </summary>
        public SAClrStmt( SAClrConn conn, String stmtText, DescriptorCollection desc, out String sqlstate )
        {
            _conn = conn;
            _stmtText = stmtText;
            _desc = desc;
            sqlstate = "";
        }

        public int Fini( out String sqlstate )
        {
            return Drop( out sqlstate );
        }

        private SACommand CreateCommand()
        {
            SACommand cmd = _conn.Connection.CreateCommand();
            cmd.CommandText = _stmtText;
            // Only input descriptors become parameters, in descriptor order. Descriptors [IN a,
            // OUT b, IN c] bind a to the first '?' and c to the second.
            for( int i = 0; i < _desc.Count; ++i )
            {
                if( _desc[i].Direction == Descriptor.INPUT )
                {
                    SAParameter parm = cmd.CreateParameter();
                    parm.Direction = ParameterDirection.Input;
                    parm.Value = _desc[i].Value;
                    cmd.Parameters.Add( parm );
                }
            }
            return cmd;
        }

        public int Execute( out String sqlstate )
        {
            sqlstate = "";
            try
            {
                SACommand cmd = CreateCommand();
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch( SAException e )
            {
                // Only the first error's SQLSTATE is reported. Exceptions that are not an
                // SAException are not caught here.
                sqlstate = e.Errors[0].SqlState;
                return -1;
            }
            return 0;
        }

        public int ExecuteIntoInt( out Int32 val, out String sqlstate )
        {
            sqlstate = "";
            val = 0;
            try
            {
                SACommand cmd = CreateCommand();
                // The first column of the first row is converted. A null result gives 0.
                val = Convert.ToInt32( cmd.ExecuteScalar() );
                cmd.Dispose();
            }
            catch( SAException e )
            {
                sqlstate = e.Errors[0].SqlState;
                return -1;
            }
            return 0;
        }

        public int ExecuteQuery( out String sqlstate )
        {
            sqlstate = "";
            try
            {
                SACommand cmd = CreateCommand();
                // The reader stays open in _reader after the command is disposed, so FetchRow can
                // step through it.
                _reader = cmd.ExecuteReader();
                cmd.Dispose();
            }
            catch( SAException e )
            {
                sqlstate = e.Errors[0].SqlState;
                return -1;
            }
            return 0;
        }

        public int FetchRow( out String sqlstate )
        {
            sqlstate = "";
            // Returns 02000 both before any query and after the last row.
            if( _reader == null || !_reader.Read() )
            {
                // no (more) rows
                sqlstate = "02000";
                return -1;
            }
            int col = 0;
            // Output descriptors take consecutive columns from left to right and input descriptors
            // are skipped. With [IN, OUT, OUT] and a one-column row, the second descriptor gets
            // column 0 and the third keeps its old value.
            for( int i = 0; i < _desc.Count && col < _reader.FieldCount; ++i )
            {
                if( _desc[i].Direction == Descriptor.OUTPUT )
                    _desc[i].Value = _reader.GetValue( col++ );
            }
            return 0;
        }

        public int CloseCursor( out String sqlstate )
        {
            sqlstate = "";
            if( _reader != null )
            {
                _reader.Close();
                _reader = null;
            }
            return 0;
        }

        public int Drop( out String sqlstate )
        {
            return CloseCursor( out sqlstate );
        }

        public int SetInt( Int32 pos, Int32 val, out String sqlstate )
        {
            sqlstate = "";
            // pos indexes all descriptors, inputs and outputs alike.
            _desc[pos].Value = val;
            return 0;
        }

        public int GetInt( Int32 pos, out Int32 val, out String sqlstate )
        {
            sqlstate = "";
            val = 0;
            try
            {
                // Returns 22018 for any value that does not convert, such as "abc" or DBNull.
                val = Convert.ToInt32( _desc[pos].Value );
            }
            catch( Exception )
            {
                // invalid character value for cast
                sqlstate = "22018";
                return -1;
            }
            return 0;
        }

        // sets the descriptor from the string form of a value of its type (bytes as hexadecimal)
        public int SetString( Int32 pos, String val, out String sqlstate )
        {
            sqlstate = "";
            try
            {
                // null becomes DBNull. Other types are converted with the invariant culture, so
                // "1.5" becomes the decimal 1.5 on every locale. LongVarchar and unlisted types
                // stay strings.
                if( val == null )
                    _desc[pos].Value = DBNull.Value;
                else if( _desc[pos].Type == SADbType.UniqueIdentifier )
                    _desc[pos].Value = new Guid( val );
                else if( _desc[pos].Type == SADbType.LongBinary )
                    _desc[pos].Value = FromHex( val );
                else
                    _desc[pos].Value = Convert.ChangeType( val, GetClrType( _desc[pos].Type ), CultureInfo.InvariantCulture );
            }
            catch( Exception )
            {
                sqlstate = "22018";
                return -1;
            }
            return 0;
        }

        public int GetString( Int32 pos, out String val, out String sqlstate )
        {
            sqlstate = "";
            object value = _desc[pos].Value;
            // Bytes become 0x-prefixed upper-case hexadecimal, which FromHex reads back: {0x0A,
            // 0xFF} gives "0x0AFF". FFFFFFF drops trailing zero fractions, so half a second is
            // written .5 and a whole second has no dot. null and DBNull give null.
            if( value is byte[] )
                val = "0x" + BitConverter.ToString( (byte[])value ).Replace( "-", "" );
            else if( value is DateTime )
                val = ( (DateTime)value ).ToString( "yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture );
            else
                val = ( value == null || value == DBNull.Value ) ? null : Convert.ToString( value, CultureInfo.InvariantCulture );
            return 0;
        }

        // bytes from their hexadecimal text, with or without 0x
        private static byte[] FromHex( String hex )
        {
            // The prefix is matched in either case, so "0x0aff" gives {0x0A, 0xFF}. Odd lengths
            // and non-hex digits throw FormatException, which SetString turns into 22018.
            if( hex.StartsWith( "0x", StringComparison.OrdinalIgnoreCase ) )
                hex = hex.Substring( 2 );
            if( hex.Length % 2 != 0 )
                throw new FormatException( hex );
            byte[] bytes = new byte[hex.Length / 2];
            for( int i = 0; i < bytes.Length; ++i )
                bytes[i] = Convert.ToByte( hex.Substring( 2 * i, 2 ), 16 );
            return bytes;
        }

        private static Type GetClrType( SADbType type )
        {
            switch( type )
            {
                case SADbType.BigInt: return typeof(Int64);
                case SADbType.Bit: return typeof(Boolean);
                case SADbType.DateTime: return typeof(DateTime);
                case SADbType.Decimal: return typeof(Decimal);
                case SADbType.Double: return typeof(Double);
                case SADbType.Float: return typeof(Single);
                case SADbType.Integer: return typeof(Int32);
                case SADbType.SmallInt: return typeof(Int16);
                case SADbType.TinyInt: return typeof(Byte);
                case SADbType.UnsignedBigInt: return typeof(UInt64);
                case SADbType.UnsignedInt: return typeof(UInt32);
                case SADbType.UnsignedSmallInt: return typeof(UInt16);
                // LongBinary and UniqueIdentifier also land here, but SetString handles them
                // before it calls this method.
                default: return typeof(String);
            }
        }
    }

    /// <summary>
    /// the description of one column of a result set, as the server reads it.
    /// </summary>
    [StructLayoutAttribute( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
    internal struct ManagedColDesc
    {
        /// <summary>
        /// Field order, types and the ANSI CharSet decide how the struct marshals. Name goes out as
        /// a single-byte string pointer, so reordering or retyping the fields changes what native
        /// code reads.
        /// </summary>
        public int Type;
        public short Len;
        public byte Nullable;
        public String Name;
    }
}
