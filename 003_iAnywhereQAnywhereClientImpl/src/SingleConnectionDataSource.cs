using System;
using System.Data;
using System.Threading;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// A DataSource that hands out a single connection, one user at a time.
    /// </summary>
    class SingleConnectionDataSource : DataSource
    {
        private IDbConnection conn;
        private bool inUse;
        private bool closed;

        internal SingleConnectionDataSource(IDbConnection conn)
        {
            this.conn = conn;
            inUse = false;
            closed = false;
        }

        /// <summary>
        /// Waits until the connection is free and takes it.
        /// </summary>
        public IDbConnection GetConnection()
        {
            lock (this)
            {
                while (inUse && !closed)
                    Monitor.Wait(this);

                if (closed)
                    throw new ArgumentException("Connection closed");

                inUse = true;
            }
            return conn;
        }

        /// <summary>
        /// Gives the connection back and wakes up waiting users.
        /// </summary>
        public void ReturnConnection(IDbConnection conn)
        {
            lock (this)
            {
                if (conn != this.conn)
                    throw new ArgumentException("Connection not from this data source");

                if (!inUse)
                    throw new ArgumentException("Connection not in use");

                inUse = false;
                Monitor.PulseAll(this);
            }
        }

        public void Close()
        {
            lock (this)
            {
                closed = true;
                conn.Close();
                Monitor.PulseAll(this);
            }
        }
    }
}
