// Stand-in for the embedded store's data provider: a connection to a store, which is one SQLite
// file named by the connection string's DBF (or "database file") parameter. The store keeps its
// options and publications in two tables of its own (ul_options, ul_publications).
using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace iAnywhere.Data.UltraLite
{
    public enum ULRuntimeType
    {
        STANDALONE_UL
    }

    public static class ULDatabaseManager
    {
        public static ULRuntimeType RuntimeType { get; set; }

        public static void CreateDatabase(string connectionString, string createParms)
        {
            string file = ULConnection.FileOf(connectionString);
            if (File.Exists(file))
                throw new ULException("Database file already exists: " + file, ULSQLCode.SQLE_DATABASE_EXISTS);
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + file))
            {
                conn.Open();
                using (SqliteCommand cmd = new SqliteCommand("pragma journal_mode = wal; create table ul_options (name varchar(128) primary key, value varchar(2048)); create table ul_publications (name varchar(128) primary key)", conn))
                    cmd.ExecuteNonQuery();
            }
        }
    }

    public sealed class ULConnection : IDbConnection
    {
        internal SqliteConnection conn;
        internal ULTransaction transaction;

        public ULConnection()
        {
            ConnectionString = "";
            SyncParms = new ULSyncParms();
        }

        public string ConnectionString { get; set; }

        public int ConnectionTimeout { get { return 0; } }

        public string Database { get { return FileOf(ConnectionString); } }

        public ConnectionState State { get { return conn == null ? ConnectionState.Closed : conn.State; } }

        public ULDatabaseSchema Schema { get { return new ULDatabaseSchema(this); } }

        public ULSyncParms SyncParms { get; private set; }

        public ULSyncResult SyncResult { get; private set; }

        // the store file of a connection string: its DBF or "database file" parameter
        internal static string FileOf(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                    continue;
                string key = part.Substring(0, eq).Trim().ToLower();
                if (key == "dbf" || key == "database file" || key == "database_file")
                    return part.Substring(eq + 1).Trim();
            }
            throw new ULException("No database file in the connection string", ULSQLCode.SQLE_ULTRALITE_DATABASE_NOT_FOUND);
        }

        public void Open()
        {
            string file = FileOf(ConnectionString);
            if (!File.Exists(file))
                throw new ULException("Database not found: " + file, ULSQLCode.SQLE_ULTRALITE_DATABASE_NOT_FOUND);
            SqlDialect.RegisterFunctions();
            // Mono's provider sets the journal mode back to its default on each open unless told
            conn = new SqliteConnection("Data Source=" + file + ";Journal Mode=Wal");
            conn.Open();
        }

        public void Close()
        {
            if (conn != null)
                conn.Close();
        }

        public void Dispose()
        {
            Close();
        }

        public void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public ULTransaction BeginTransaction()
        {
            transaction = new ULTransaction(this);
            return transaction;
        }

        IDbTransaction IDbConnection.BeginTransaction()
        {
            return BeginTransaction();
        }

        IDbTransaction IDbConnection.BeginTransaction(IsolationLevel il)
        {
            return BeginTransaction();
        }

        public ULCommand CreateCommand()
        {
            return new ULCommand(this);
        }

        IDbCommand IDbConnection.CreateCommand()
        {
            return CreateCommand();
        }

        // a store file has no users of its own: every connection may open it
        public void GrantConnectTo(string userName, string password)
        {
        }

        // nothing in the client reads a notification queue: creating one has nothing to keep
        public void CreateNotificationQueue(string name, string parameters)
        {
        }

        public void StartSynchronizationDelete()
        {
        }

        public void StopSynchronizationDelete()
        {
        }

        // The sync server can't be had: this stand-in accepts the upload and downloads nothing.
        public void Synchronize()
        {
            SyncResult = new ULSyncResult(true);
        }
    }

    // The SQLite transaction begins at the transaction's first write, which takes the write lock
    // there; reads before it see what is committed (as the store's read_committed isolation does),
    // so no transaction holds a snapshot that the other connection has changed since it was taken.
    public sealed class ULTransaction : IDbTransaction
    {
        private ULConnection conn;
        private SqliteTransaction transaction;

        internal ULTransaction(ULConnection conn)
        {
            this.conn = conn;
        }

        // the SQLite transaction a statement runs in, begun if the statement writes
        internal static SqliteTransaction Begun(ULConnection conn, string sql)
        {
            ULTransaction trans = conn.transaction;
            if (trans == null)
                return null;
            if (trans.transaction == null && !sql.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase))
                trans.transaction = conn.conn.BeginTransaction(IsolationLevel.Serializable);
            return trans.transaction;
        }

        public IDbConnection Connection { get { return conn; } }

        public IsolationLevel IsolationLevel { get { return IsolationLevel.Serializable; } }

        public void Commit()
        {
            if (transaction != null)
                transaction.Commit();
            conn.transaction = null;
        }

        public void Rollback()
        {
            if (transaction != null)
                transaction.Rollback();
            conn.transaction = null;
        }

        public void Dispose()
        {
            if (conn.transaction == this)
                Rollback();
        }
    }

    // the store's options and publications
    public sealed class ULDatabaseSchema
    {
        private ULConnection conn;

        internal ULDatabaseSchema(ULConnection conn)
        {
            this.conn = conn;
        }

        public int PublicationCount
        {
            get { return Convert.ToInt32(Scalar("select count(*) from ul_publications")); }
        }

        // publications are numbered from 1
        public string GetPublicationName(int index)
        {
            return (string)Scalar("select name from ul_publications order by rowid limit 1 offset ?", index - 1);
        }

        public void SetDatabaseOption(string name, string value)
        {
            Scalar("insert or replace into ul_options (name, value) values (?, ?)", name, value);
        }

        public string GetDatabaseProperty(string name)
        {
            return (string)Scalar("select value from ul_options where name = ?", name);
        }

        private object Scalar(string sql, params object[] values)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, conn.conn))
            {
                cmd.Transaction = ULTransaction.Begun(conn, sql);
                foreach (object value in values)
                    cmd.Parameters.Add(new SqliteParameter { Value = value });
                object result = cmd.ExecuteScalar();
                return result is DBNull ? null : result;
            }
        }
    }

    public enum ULStreamType
    {
        TCPIP,
        TLS,
        HTTP,
        HTTPS
    }

    public sealed class ULSyncParms
    {
        public ULStreamType Stream { get; set; }
        public string StreamParms { get; set; }
        public string Version { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Publications { get; set; }
        public bool UploadOnly { get; set; }
        public bool DownloadOnly { get; set; }
        public bool SendColumnNames { get; set; }
        public bool SendDownloadAck { get; set; }
        public bool PingOnly { get; set; }
        public string AdditionalParms { get; set; }
    }

    public sealed class ULSyncResult
    {
        internal ULSyncResult(bool uploadOK)
        {
            UploadOK = uploadOK;
        }

        public bool UploadOK { get; private set; }

        public int StreamErrorCode { get { return 0; } }
    }

    // the store's error codes, which ULException.NativeError carries
    public static class ULSQLCode
    {
        public const int SQLE_NOERROR = 0;
        public const int SQLE_NOTFOUND = 100;
        public const int SQLE_ERROR = -1;
        public const int SQLE_TABLE_NOT_FOUND = -141;
        public const int SQLE_PRIMARY_KEY_NOT_UNIQUE = -193;
        public const int SQLE_DATABASE_EXISTS = -203;
        public const int SQLE_ULTRALITE_DATABASE_NOT_FOUND = -954;
    }

    public sealed class ULException : Exception
    {
        public ULException(string message, int nativeError) : base(message)
        {
            NativeError = nativeError;
        }

        public int NativeError { get; private set; }
    }
}
