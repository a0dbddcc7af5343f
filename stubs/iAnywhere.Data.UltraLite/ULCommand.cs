// Stand-in for the embedded store's data provider: a command on a store. Its SQL is translated
// from the store's dialect to SQLite's (SqlDialect) when it runs; '?' parameters bind in order.
using System;
using System.Collections;
using System.Data;
using Mono.Data.Sqlite;

namespace iAnywhere.Data.UltraLite
{
    public sealed class ULParameterCollection : ArrayList, IDataParameterCollection
    {
        /// <summary>
        /// The name is dropped and parameters bind by position only, so the by-name members below
        /// do not find a parameter by the name given here. The store's collection keeps that name.
        /// </summary>
        public void Add(string name, object value)
        {
            Add(new SqliteParameter { Value = value ?? DBNull.Value });
        }

        public object this[string parameterName]
        {
            get { return this[IndexOf(parameterName)]; }
            set { this[IndexOf(parameterName)] = value; }
        }

        public bool Contains(string parameterName)
        {
            return IndexOf(parameterName) >= 0;
        }

        public int IndexOf(string parameterName)
        {
            for (int i = 0; i < Count; i++)
                if (((IDataParameter)this[i]).ParameterName == parameterName)
                    return i;
            return -1;
        }

        public void RemoveAt(string parameterName)
        {
            RemoveAt(IndexOf(parameterName));
        }
    }

    public sealed class ULCommand : IDbCommand
    {
        private ULConnection conn;
        private ULParameterCollection parameters = new ULParameterCollection();
        private string translatedFrom;
        private string translated;

        internal ULCommand(ULConnection conn)
        {
            this.conn = conn;
        }

        public string CommandText { get; set; }

        public int CommandTimeout { get; set; }

        public CommandType CommandType { get; set; }

        public IDbConnection Connection { get { return conn; } set { conn = (ULConnection)value; } }

        public ULParameterCollection Parameters { get { return parameters; } }

        IDataParameterCollection IDbCommand.Parameters { get { return parameters; } }

        // commands run in the connection's current transaction
        public IDbTransaction Transaction { get; set; }

        public UpdateRowSource UpdatedRowSource { get; set; }

        public void Cancel()
        {
        }

        public IDbDataParameter CreateParameter()
        {
            // Gives a SqliteParameter, not one of the store's own parameter objects. Only its
            // Value is read when the command is built.
            return new SqliteParameter();
        }

        public void Prepare()
        {
        }

        public int ExecuteNonQuery()
        {
            string publication = SqlDialect.PublicationName(CommandText);
            if (publication != null)
            {
                using (ULCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "insert into ul_publications (name) values (?)";
                    cmd.Parameters.Add("", publication);
                    return cmd.ExecuteNonQuery();
                }
            }
            using (SqliteCommand cmd = Build())
            {
                try
                {
                    return cmd.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    throw SqlDialect.Error(e);
                }
            }
        }

        public ULDataReader ExecuteReader()
        {
            SqliteCommand cmd = Build();
            try
            {
                return new ULDataReader(cmd.ExecuteReader(), SqlDialect.SelectsIf(CommandText));
            }
            catch (SqliteException e)
            {
                throw SqlDialect.Error(e);
            }
        }

        IDataReader IDbCommand.ExecuteReader()
        {
            return ExecuteReader();
        }

        IDataReader IDbCommand.ExecuteReader(CommandBehavior behavior)
        {
            return ExecuteReader();
        }

        // the first column of the first row, or null where there is no row
        public object ExecuteScalar()
        {
            using (ULDataReader reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        public void Dispose()
        {
        }

        private SqliteCommand Build()
        {
            // a command is run again and again with the same text: translate it once
            if (translatedFrom != CommandText)
            {
                translated = SqlDialect.Translate(CommandText);
                translatedFrom = CommandText;
            }
            SqliteCommand cmd = new SqliteCommand(translated, conn.conn);
            cmd.Transaction = ULTransaction.Begun(conn, translated);
            foreach (IDataParameter parm in parameters)
                cmd.Parameters.Add(new SqliteParameter { Value = parm.Value });
            return cmd;
        }
    }
}
