// Stand-in for the database server's ADO.NET provider: a command on PostgreSQL. '?' markers
// are numbered into Npgsql's named parameters in order; a reader holds all its rows, so that
// the connection is free for the next command while it is open.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Npgsql;

namespace Sap.Data.SQLAnywhere
{
    public sealed class SACommand : MarshalByRefObject, IDisposable
    {
        SAConnection _conn;
        List<SAParameter> _parms = new List<SAParameter>();
        SAParameterCollection _parameters;

        internal SACommand( SAConnection conn )
        {
            _conn = conn;
            _parameters = new SAParameterCollection( _parms );
        }

        public string CommandText { get; set; }

        public SATransaction Transaction { get; set; }

        public SAParameterCollection Parameters { get { return _parameters; } }

        public SAParameter CreateParameter()
        {
            return new SAParameter();
        }

        /// <summary>
        /// This does nothing in this stub, whereas the provider's Prepare prepares the statement on
        /// the server.
        /// </summary>
        public void Prepare()
        {
        }

        public int ExecuteNonQuery()
        {
            using( NpgsqlCommand cmd = Build() )
            {
                try
                {
                    return cmd.ExecuteNonQuery();
                }
                catch( Exception e )
                {
                    throw SAException.From( e );
                }
            }
        }

        public object ExecuteScalar()
        {
            using( NpgsqlCommand cmd = Build() )
            {
                try
                {
                    return cmd.ExecuteScalar();
                }
                catch( Exception e )
                {
                    throw SAException.From( e );
                }
            }
        }

        /// <summary>
        /// The stub reads every row of every result set before returning, whereas the provider's
        /// reader fetches rows as they are read.
        /// </summary>
        public IDataReader ExecuteReader()
        {
            using( NpgsqlCommand cmd = Build() )
            {
                try
                {
                    List<DataTable> tables = new List<DataTable>();
                    using( NpgsqlDataReader reader = cmd.ExecuteReader() )
                    {
                        while( !reader.IsClosed )
                        {
                            DataTable table = new DataTable();
                            table.Load( reader );
                            tables.Add( table );
                        }
                    }
                    return new DataTableReader( tables.ToArray() );
                }
                catch( Exception e )
                {
                    throw SAException.From( e );
                }
            }
        }

        public void Dispose()
        {
        }

        NpgsqlCommand Build()
        {
            StringBuilder sql = new StringBuilder();
            int count = 0;
            char quote = '\0';
            foreach( char c in CommandText )
            {
                if( quote != '\0' )
                {
                    if( c == quote )
                        quote = '\0';
                }
                else if( c == '\'' || c == '"' )
                {
                    quote = c;
                }
                else if( c == '?' )
                {
                    sql.Append( "@p" + ++count );
                    continue;
                }
                sql.Append( c );
            }
            NpgsqlCommand cmd = new NpgsqlCommand( sql.ToString(), _conn._conn );
            // The Transaction property is never passed on here, and every parameter is bound as an
            // input whatever its Direction, unlike the provider.
            for( int i = 0; i < _parms.Count; i++ )
                cmd.Parameters.AddWithValue( "p" + ( i + 1 ), _parms[i].Value ?? DBNull.Value );
            return cmd;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public sealed class SAParameter : MarshalByRefObject
    {
        public ParameterDirection Direction { get; set; }

        public object Value { get; set; }
    }

    public sealed class SAParameterCollection : MarshalByRefObject
    {
        List<SAParameter> _parms;

        internal SAParameterCollection( List<SAParameter> parms )
        {
            _parms = parms;
        }

        public SAParameter this[int index] { get { return _parms[index]; } }

        public void Add( SAParameter parm )
        {
            _parms.Add( parm );
        }
    }

    public sealed class SATransaction
    {
        NpgsqlTransaction _trans;

        public void Rollback()
        {
            _trans.Rollback();
        }
    }
}
