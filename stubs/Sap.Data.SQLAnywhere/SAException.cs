// Stand-in for the database server's ADO.NET provider: its error, carrying the SQLSTATE of
// PostgreSQL's error (08001 when no connection could be made).
using System;
using System.Runtime.Serialization;
using Npgsql;

namespace Sap.Data.SQLAnywhere
{
    [Serializable]
    public sealed class SAException : Exception
    {
        SAError[] _errors;

        SAException( string message, string sqlstate, Exception inner ) : base( message, inner )
        {
            // In this stub Errors always holds exactly one error, whereas the provider's exception
            // can list several.
            _errors = new SAError[] { new SAError( sqlstate, message ) };
        }

        SAException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
            _errors = (SAError[])info.GetValue( "Errors", typeof(SAError[]) );
        }

        public SAError[] Errors { get { return _errors; } }

        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData( info, context );
            info.AddValue( "Errors", _errors );
        }

        internal static SAException From( Exception e )
        {
            PostgresException pe = e as PostgresException;
            return new SAException( pe != null ? pe.MessageText : e.Message, pe != null ? pe.SqlState : "08001", e );
        }
    }

    [Serializable]
    public sealed class SAError
    {
        internal SAError( string sqlstate, string message )
        {
            SqlState = sqlstate;
            Message = message;
        }

        public string SqlState { get; private set; }

        public string Message { get; private set; }
    }
}
