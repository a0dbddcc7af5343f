// Stand-in for the database server's ADO.NET provider: a connection in the server's connection
// string form (eng, dbn, uid, pwd, con, pooling), handed on to PostgreSQL through Npgsql. The
// host and port come from PGHOST and PGPORT (default localhost:5432); PGUSER and PGPASSWORD
// stand in for a missing uid and pwd.
using System;
using Npgsql;

namespace Sap.Data.SQLAnywhere
{
    public sealed class SAConnection : MarshalByRefObject, IDisposable
    {
        internal NpgsqlConnection _conn;

        public SAConnection( string connectionString )
        {
            NpgsqlConnectionStringBuilder sb = new NpgsqlConnectionStringBuilder();
            sb.Host = Environment.GetEnvironmentVariable( "PGHOST" ) ?? "localhost";
            sb.Port = Int32.Parse( Environment.GetEnvironmentVariable( "PGPORT" ) ?? "5432" );
            sb.Username = Environment.GetEnvironmentVariable( "PGUSER" );
            sb.Password = Environment.GetEnvironmentVariable( "PGPASSWORD" );
            foreach( string part in connectionString.Split( ';' ) )
            {
                int eq = part.IndexOf( '=' );
                if( eq < 0 )
                    continue;
                string value = part.Substring( eq + 1 ).Trim();
                switch( part.Substring( 0, eq ).Trim().ToLower() )
                {
                    case "dbn": case "databasename": sb.Database = value; break;
                    case "uid": case "userid": sb.Username = value; break;
                    case "pwd": case "password": sb.Password = value; break;
                    case "con": case "connectionname": sb.ApplicationName = value; break;
                    case "pooling": sb.Pooling = Boolean.Parse( value ); break;
                }
            }
            _conn = new NpgsqlConnection( sb.ConnectionString );
        }

        public void Open()
        {
            try
            {
                _conn.Open();
            }
            catch( Exception e )
            {
                throw SAException.From( e );
            }
        }

        public void Close()
        {
            _conn.Close();
        }

        public void Dispose()
        {
            _conn.Dispose();
        }

        public SACommand CreateCommand()
        {
            return new SACommand( this );
        }

        // the server marks the connection it hands to its external environment; on PostgreSQL
        // such a connection is an ordinary one
        void IsServerSideConnection( bool serverSide )
        {
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
