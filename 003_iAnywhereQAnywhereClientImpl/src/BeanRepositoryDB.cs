/*
 * Maps objects to rows of one or more database tables, using reflection and generated SQL run
 * through ADO.NET IDbCommand objects. initialize must run first. It records the schema helpers and
 * a standing filter, sorts the bean type's properties into key, loaded and stored lists, and
 * builds fixed SQL text from those lists. Most data operations come in two forms: one starts its
 * own transaction from the factory and commits it or rolls it back, and the other works inside a
 * caller's transaction, whose connection keys a cache of prepared commands. Vetoable listeners
 * hear about writes before any SQL runs and change listeners after, and unexpected errors go to a
 * shared handler, with optional retry.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using System.Reflection;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Each instance serves one bean type over one fixed set of tables, described by schemaHelpers;
    /// nothing here works until initialize has run.
    /// </summary>
    class BeanRepositoryDB : BeanRepository
    {
        /// <summary>
        /// Supplies the transactions for the self-contained operations; GetSubSelect also casts it
        /// to BeanRepositoryFactoryDB to borrow a pooled connection.
        /// </summary>
        private BeanRepositoryFactory factory;
        /// <summary>
        /// Receives every exception that is neither an InvalidOperationException nor a veto; if
        /// Handle returns instead of throwing, methods with a result fall back to null, false or 0.
        /// </summary>
        private DbExceptionHandler errHandler;
        /// <summary>
        /// A command belongs to the connection that created it, so each of these caches is keyed by
        /// IDbConnection and holds one prepared command per connection.
        /// </summary>
        private Hashtable insertStatementMap = new Hashtable();
        private Hashtable deleteOneStatementMap = new Hashtable();
        /// <summary>
        /// Filter-driven statements differ by filter, so this map and the other filter maps below
        /// hold, per connection, a second Hashtable keyed by the full SQL text.
        /// </summary>
        private Hashtable deleteStatementMap = new Hashtable();
        private Hashtable updateStatementMap = new Hashtable();
        private Hashtable existsStatementMap = new Hashtable();
        private Hashtable selectOneStatementMap = new Hashtable();
        private Hashtable getByFilterStatementMap = new Hashtable();
        private Hashtable getFirstByFilterStatementMap = new Hashtable();
        private Hashtable getValuesStatementMap = new Hashtable();
        private Hashtable getScalarStatementMap = new Hashtable();
        private Hashtable getBytesStatementMap = new Hashtable();
        /// <summary>
        /// Element 0 is the only table that insert, update and delete touch; all elements, in
        /// order, make up the from clause and the selected column lists.
        /// </summary>
        private SchemaHelper[] schemaHelpers;
        /// <summary>
        /// When set, this filter is written as the opening where condition of every generated
        /// select, and caller filters are joined to it with " and ".
        /// </summary>
        private Filter standardFilter;
        /// <summary>
        /// Holds " select " plus the key and loaded columns but no from clause; each query appends
        /// its own from, where and order text.
        /// </summary>
        private String selectStatementStr;
        private String selectOneStatementStr;
        private String existsStatementStr;
        private String insertStatementStr;
        /// <summary>
        /// The insert statement with an "on existing update" clause between the column list and the
        /// values list.
        /// </summary>
        private String upsertStatementStr;
        private String updateStatementStr;
        private String deleteStatementStr;
        private String deleteOneStatementStr;

        /// <summary>
        /// Properties are read from beanType, while objects built from result rows are instances of
        /// objType.
        /// </summary>
        private Type beanType;
        private Type objType;
        /// <summary>
        /// Parameterless constructor of objType, used to create one object per fetched row.
        /// </summary>
        private ConstructorInfo constructor;
        /// <summary>
        /// Indexed like schemaHelpers. Writable non-key properties, which are the columns loaded
        /// from rows into objects.
        /// </summary>
        private ArrayList[] nonKeyWriteProps;
        /// <summary>
        /// Readable non-key properties, whose values are read from objects and written by insert
        /// and update.
        /// </summary>
        private ArrayList[] nonKeyReadProps;
        /// <summary>
        /// Writable properties named in a helper's Keys; they drive every where clause that finds a
        /// single row.
        /// </summary>
        private ArrayList[] keyProps;

        /// <summary>
        /// Keyed by the delegate itself, so registering an equal delegate twice leaves a single
        /// entry.
        /// </summary>
        private Hashtable changeListeners = new Hashtable();
        private Hashtable vetoableChangeListeners = new Hashtable();

        /// <summary>
        /// Only stores collaborators; initialize must be called before any data operation.
        /// </summary>
        public BeanRepositoryDB(BeanRepositoryFactory factory, DbExceptionHandler errHandler)
        {
            this.factory = factory;
            this.errHandler = errHandler;
        }

        /// <summary>
        /// Single-table form with no standing filter.
        /// </summary>
        internal void initialize(SchemaHelper schemaHelper, Type beanType, Type objType)
        {
            initialize(new SchemaHelper[] { schemaHelper }, beanType, objType, null);
        }

        /// <summary>
        /// AnalyzeType must run before ConstructSQL, because the SQL text is generated from the
        /// property lists it fills.
        /// </summary>
        internal void initialize(SchemaHelper[] schemaHelpers, Type beanType, Type objType, Filter filter)
        {
            this.beanType = beanType;
            this.objType = objType;
            this.schemaHelpers = schemaHelpers;
            this.standardFilter = filter;

            AnalyzeType();
            ConstructSQL();
        }

        /// <summary>
        /// ok becomes true only after Commit returns, so the finally block rolls back when either
        /// the work or the commit throws, and the exception still reaches the caller.
        /// </summary>
        public void Add(Object obj)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                Add(obj, transaction);
                transaction.Commit();
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Same commit-or-rollback wrapper as Add, around the key-based update.
        /// </summary>
        public void Update(Object obj)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                Update(obj, transaction);
                transaction.Commit();
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Same wrapper around the filter-based update with per-column expressions.
        /// </summary>
        public void Update(String[] propsToUpdate, String[] exprs, Object[] exprParamz, Filter srchFilter, Object[] paramz)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                Update(propsToUpdate, exprs, exprParamz, srchFilter, paramz, transaction);
                transaction.Commit();
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Same wrapper around Upsert; the existence check and the write share one transaction.
        /// </summary>
        public void Upsert(Object obj)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                Upsert(obj, transaction);
                transaction.Commit();
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Same wrapper around deleting one row by key.
        /// </summary>
        public void Remove(Object obj)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                Remove(obj, transaction);
                transaction.Commit();
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Same wrapper around deleting every row matched by a filter.
        /// </summary>
        public void Remove(Filter srchFilter, Object[] paramz)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                Remove(srchFilter, paramz, transaction);
                transaction.Commit();
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }


        /// <summary>
        /// Same wrapper around running caller-supplied SQL.
        /// </summary>
        public void CustomStatement(String sql, Object[] paramz, bool isQuery)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                CustomStatement(sql, paramz, isQuery, transaction);
                transaction.Commit();
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Rows are copied into a list before the commit, so the returned enumerator remains usable
        /// after the transaction has ended.
        /// </summary>
        public IEnumerator GetAll()
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                IEnumerator result = GetAll(transaction);
                transaction.Commit();
                ok = true;
                return result;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Same wrapper as GetAll; the result is fully read before the commit.
        /// </summary>
        public IEnumerator GetByFilter(Filter filter, Object[] paramz)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                IEnumerator result = GetByFilter(filter, paramz, transaction);
                transaction.Commit();
                ok = true;
                return result;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Same wrapper around loading an object's non-key properties by its key.
        /// </summary>
        public void Get(Object obj)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                Get(obj, transaction);
                transaction.Commit();
                ok = true;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Same wrapper around fetching the first object matched by a filter.
        /// </summary>
        public Object GetFirstByFilter(Filter filter, Object[] paramz)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                Object result = GetFirstByFilter(filter, paramz, transaction);
                transaction.Commit();
                ok = true;
                return result;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Same wrapper around reading one column's values; results are buffered before the commit.
        /// </summary>
        public IEnumerator GetValues(String valueExpr, Filter filter, Object[] paramz, bool distinct)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                IEnumerator result = GetValues(valueExpr, filter, paramz, distinct, transaction);
                transaction.Commit();
                ok = true;
                return result;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Same wrapper around reading one value from the first matching row.
        /// </summary>
        public Object GetScalar(String valueExpr, Filter filter, Object[] paramz)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                Object result = GetScalar(valueExpr, filter, paramz, transaction);
                transaction.Commit();
                ok = true;
                return result;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// The inner call returns a long, which is boxed into result and cast back here.
        /// </summary>
        public long GetBytes(String valueExpr, Filter filter, Object[] paramz, long offset, long length, byte[] dest)
        {
            bool ok = false;

            BeanRepositoryTransaction transaction = factory.StartTransaction();

            try
            {
                Object result = GetBytes(valueExpr, filter, paramz, offset, length, dest, transaction);
                transaction.Commit();
                ok = true;
                return (long)result;
            }
            finally
            {
                if (!ok)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Binds key values first and stored values second, matching the column order of
        /// insertStatementStr. With key Id and stored Name, Size, the insert lists Id, Name, Size,
        /// and the parameters are bound in that same order.
        /// </summary>
        public void Add(Object obj, BeanRepositoryTransaction transaction)
        {
            // A single event object is passed to both the vetoable and the change listeners.
            ChangeEvent evt = new ChangeEvent(ChangeEventType.ADD, obj);

            try
            {
                // A vetoing listener throws before the connection is touched, so no SQL runs.
                NotifyVetoableChangeListeners(evt);
                                
                IDbConnection conn = GetConnection(transaction);
                IDbCommand cmd = (IDbCommand)insertStatementMap[conn];

                if (cmd == null)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = insertStatementStr;
                    // Prepared once per connection; later calls reuse the cached command.
                    cmd.Prepare();
                    insertStatementMap[conn] = cmd;
                }

                // Rebound on every call, because a cached command may last have run under an
                // earlier transaction on the same connection.
                cmd.Transaction = transaction.GetTransaction();
                // Binding appends parameters, so values left from the previous use must be cleared
                // first.
                cmd.Parameters.Clear();

                int index = 0;
                // The offset arguments are not consulted; parameters are positional, so the order
                // of these two calls fixes which ? each value fills.
                index += BindProperties(cmd, obj, keyProps[0], index);
                index += BindProperties(cmd, obj, nonKeyReadProps[0], index);
                StandardExecuteNonQuery(cmd);
                NotifyChangeListeners(evt);
            }
            catch (InvalidOperationException e)
            {
                // Connection and command state errors are rethrown as repository errors carrying
                // the same message.
                throw new BeanRepositoryException(e.Message);
            }
            catch (ChangeVetoException)
            {
                throw new BeanRepositoryException("Object add vetoed");
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
            }
        }

        /// <summary>
        /// Deletes the single row whose first-table key columns equal the object's key values.
        /// </summary>
        public void Remove(Object obj, BeanRepositoryTransaction transaction)
        {
            ChangeEvent evt = new ChangeEvent(ChangeEventType.REMOVE, obj);

            try
            {
                NotifyVetoableChangeListeners(evt);

                IDbConnection conn = GetConnection(transaction);
                IDbCommand cmd = (IDbCommand)deleteOneStatementMap[conn];

                if (cmd == null)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = deleteOneStatementStr;
                    cmd.Prepare();
                    deleteOneStatementMap[conn] = cmd;
                }

                cmd.Transaction = transaction.GetTransaction();
                cmd.Parameters.Clear();

                // Only the first table's keys are bound, matching the where clause of
                // deleteOneStatementStr.
                BindProperties(cmd, obj, keyProps[0], 0);
                StandardExecuteNonQuery(cmd);
                NotifyChangeListeners(evt);
            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (ChangeVetoException)
            {
                throw new BeanRepositoryException("Object removal vetoed");
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
            }
        }

        /// <summary>
        /// The event carries no object because the rows affected are not known in advance.
        /// </summary>
        public void Remove(Filter srchFilter, Object[] paramz, BeanRepositoryTransaction transaction)
        {
            ChangeEvent evt = new ChangeEvent(ChangeEventType.REMOVE_FILTER, null);

            try
            {
                NotifyVetoableChangeListeners(evt);

                StringBuilder buf = new StringBuilder();
                buf.Append(deleteStatementStr);
                // A FilterByKeys with keys A and B makes "delete from T where A = ? and B = ?",
                // plus any order by text.
                AddFilterToStatement(buf, srchFilter, true);
                
                IDbConnection conn = GetConnection(transaction);
                Hashtable connCmdMap = (Hashtable)deleteStatementMap[conn];

                if (connCmdMap == null)
                {
                    connCmdMap = new Hashtable();
                    deleteStatementMap[conn] = connCmdMap;
                }

                // Each distinct SQL text gets its own prepared command on this connection.
                IDbCommand cmd = (IDbCommand)connCmdMap[buf.ToString()];

                if (cmd == null)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = buf.ToString();
                    cmd.Prepare();
                    connCmdMap[buf.ToString()] = cmd;
                }

                cmd.Transaction = transaction.GetTransaction();
                cmd.Parameters.Clear();

                // Values fill the filter's ? placeholders in array order; a null array binds
                // nothing.
                for (int i = 0; paramz != null && i < paramz.Length; i++)
                {
                    BindParameter(cmd, paramz[i]);
                }

                StandardExecuteNonQuery(cmd);
                NotifyChangeListeners(evt);
            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch(ChangeVetoException)
            {
                throw new BeanRepositoryException("Objects update vetoed");
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
            }
        }

        /// <summary>
        /// The command is built fresh and disposed by the using block, because the SQL is arbitrary
        /// and is not cached.
        /// </summary>
        public void CustomStatement(String sql, Object[] paramz, bool isQuery, BeanRepositoryTransaction transaction)
        {
            try
            {
                IDbConnection conn = GetConnection(transaction);

                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Transaction = transaction.GetTransaction();
                    BindParameters(cmd, paramz, 0);

                    if (isQuery)
                    {
                        using (IDataReader reader = StandardExecuteQuery(cmd))
                        {
                            try
                            {
                                // For a query, the first row is read and its first column is
                                // fetched as a string; failures while reading go to the error
                                // handler.
                                reader.Read();                                
                                String result = reader.GetString(0);
                            }
                            catch (Exception e)
                            {
                                errHandler.Handle(e);
                            }
                        }
                    }
                    else
                    {
                        StandardExecuteNonQuery(cmd);
                    }

                }
            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
            }

        }

        /// <summary>
        /// Writes the object's stored properties to its first-table row, located by key.
        /// </summary>
        public void Update(Object obj, BeanRepositoryTransaction transaction)
        {
            ChangeEvent evt = new ChangeEvent(ChangeEventType.UPDATE, obj);

            try
            {
                NotifyVetoableChangeListeners(evt);

                IDbConnection conn = GetConnection(transaction);
                IDbCommand cmd = (IDbCommand)updateStatementMap[conn];

                if (cmd == null)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = updateStatementStr;
                    cmd.Prepare();
                    updateStatementMap[conn] = cmd;
                }

                cmd.Transaction = transaction.GetTransaction();
                cmd.Parameters.Clear();

                int index = 0;
                // The set clause comes before the where clause, so stored values are bound before
                // key values. With stored Name, Size and key Id, the parameters are Name, Size,
                // Id.
                index += BindProperties(cmd, obj, nonKeyReadProps[0], index);
                index += BindProperties(cmd, obj, keyProps[0], index);
                StandardExecuteNonQuery(cmd);
                NotifyChangeListeners(evt);
            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (ChangeVetoException)
            {
                throw new BeanRepositoryException("Object update vetoed");
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
            }
        }

        /// <summary>
        /// Builds "update T set ..." over the first table only. The command is made for this one
        /// call and then disposed, not cached.
        /// </summary>
        public void Update(String[] propsToUpdate, String[] exprs, Object[] exprParamz, Filter srchFilter, Object[] paramz, BeanRepositoryTransaction transaction)
        {
            ChangeEvent evt = new ChangeEvent(ChangeEventType.UPDATE_FILTER, null);

            try
            {
                NotifyVetoableChangeListeners(evt);
                StringBuilder buf = new StringBuilder();
                buf.Append("update " + schemaHelpers[0].TableName);
                buf.Append(" set ");

                bool firstSet = true;

                // propsToUpdate and exprs are matched by index; a missing or null expression makes
                // that column take a ? parameter instead.
                for (int i = 0; i < propsToUpdate.Length; i++)
                {
                    if (!firstSet)
                    {
                        buf.Append(',');
                    }
                    
                    firstSet = false;
                    buf.Append(propsToUpdate[i] + " = ");

                    if (exprs != null && exprs[i] != null)
                    {
                        buf.Append(exprs[i]);
                    }
                    else
                    {
                        buf.Append('?');
                    }
                }

                // Passing true always opens with " where ", since this statement has no standing
                // filter of its own.
                AddFilterToStatement(buf, srchFilter, true);
                IDbConnection conn = GetConnection(transaction);

                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = buf.ToString();
                    cmd.Transaction = transaction.GetTransaction();

                    // Null entries are skipped so that slots belonging to computed expressions can
                    // be left null. With props A, B, exprs {null, "B+1"}, exprParamz {5, null} and
                    // filter "X = ?" with paramz {7}, the SQL is "update T set A = ?,B = B+1 where
                    // X = ?" and binds 5, then 7.
                    for (int i = 0; exprParamz != null && i < exprParamz.Length; i++)
                    {
                        if (exprParamz[i] == null)
                        {
                            continue;
                        }

                        BindParameter(cmd, exprParamz[i]);
                    }

                    for (int i = 0; paramz != null && i < paramz.Length; i++)
                    {
                        BindParameter(cmd, paramz[i]);
                    }

                    StandardExecuteNonQuery(cmd);
                }

                NotifyChangeListeners(evt);
            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (ChangeVetoException)
            {
                throw new BeanRepositoryException("Objects update vetoed");
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
            }
        }

        /// <summary>
        /// Produces a condition such as "compColumn NOT IN ( select c.inColumn from ... where ... )
        /// " for use as a filter on another repository's query.
        /// </summary>
        public Filter GetSubSelect(Filter filter, Object[] paramz, String compColumn, String inColumn, int inColumnOwner, bool notIn)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(compColumn);

            if (notIn)
            {
                buf.Append(" NOT ");
            }

            buf.Append(" IN ( select ");
            // inColumnOwner picks the schema helper whose correlation name qualifies the selected
            // column.
            buf.Append(schemaHelpers[inColumnOwner].CorrelationName + "." + inColumn);
           
            if (filter is FilterBySelector)
            {
                GetBySelector(buf, (FilterBySelector)filter);
            }
            else
            {
                AddDefaultFromClause(buf);
                AddDefaultFilter(buf);
                // When a standing filter has already written " where ", the caller's filter is
                // joined with " and " instead.
                AddFilterToStatement(buf, filter, (standardFilter == null));
            }

            buf.Append(" ) ");
            String condition = null;

            try
            {
                // The borrowed connection is only used to create a command that yields the text;
                // nothing is executed.
                IDbConnection conn = ((BeanRepositoryFactoryDB)factory).dataSource.GetConnection();

                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = buf.ToString();
                    BindParameters(cmd, paramz, 0);
                    // Binding parameters does not change CommandText, so the condition keeps its ?
                    // placeholders.
                    condition = cmd.CommandText;
                }

                ((BeanRepositoryFactoryDB)factory).dataSource.ReturnConnection(conn);
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
            }

            // The new filter receives the condition text and the count of placeholders; the paramz
            // values themselves are not passed to it.
            return new FilterByCondition(condition, paramz == null ? 0 : paramz.Length, null);
        }
        
        /// <summary>
        /// Chooses between update and insert by checking whether the key exists; the nested Add and
        /// Update also fire their own ADD or UPDATE events to both kinds of listener.
        /// </summary>
        public void Upsert(Object obj, BeanRepositoryTransaction transaction)
        {
            ChangeEvent evt = new ChangeEvent(ChangeEventType.UPSERT, obj);
            
            try
            {
                // The veto check stands outside the retry loop, so a veto stops the operation
                // before any existence check.
                NotifyVetoableChangeListeners(evt);
            }
            catch(ChangeVetoException)
            {
                throw new BeanRepositoryException("Object upsert vetoed");
            }

            IDbConnection conn = GetConnection(transaction);

            // The loop repeats until a write succeeds. A NotFoundException from Update sends it
            // round to check existence again.
            while (true)
            {
                if (Exists(obj, conn, transaction))
                {
                    try
                    {
                        Update(obj, transaction);
                        break;
                    }
                    catch (NotFoundException) { }
                }
                else
                {
                    try
                    {
                        Add(obj, transaction);
                        break;
                    }
                    catch (BeanRepositoryException e)
                    {
                        // A failed insert is retried as an update only if the row now exists,
                        // which covers another writer inserting the same key in between; otherwise
                        // the original exception is rethrown.
                        if (!Exists(obj, conn, transaction))
                        {
                            // something is wrong.  it was an index violation, but now the
                            // object doesn't exist.  rethrow exception.
                            throw e;
                        }
                    }
                }
            }

            // The UPSERT change event fires only after the inner write has succeeded.
            NotifyChangeListeners(evt);
        }

        /// <summary>
        /// A null filter adds no where text beyond the standing filter.
        /// </summary>
        public IEnumerator GetAll(BeanRepositoryTransaction transaction)
        {
            return GetByFilter(null, null, transaction);
        }

        /// <summary>
        /// Returns a buffered enumerator of new objects, one per row, with key and loaded
        /// properties set.
        /// </summary>
        public IEnumerator GetByFilter(Filter filter, Object[] paramz, BeanRepositoryTransaction transaction)
        {
            StringBuilder buf = new StringBuilder(selectStatementStr);

            // A selector filter may add extra from text after the default tables, and its own
            // conditions follow.
            if(filter is FilterBySelector)
            {
                GetBySelector(buf, (FilterBySelector)filter);
            }
            else
            {
                AddDefaultFromClause(buf);
                AddDefaultFilter(buf);
                AddFilterToStatement(buf, filter, (standardFilter == null));
            }

            // Every generated select ends with FOR READ ONLY.
            buf.Append(" FOR READ ONLY ");
            IDbCommand cmd = null;

            try
            {
                IDbConnection conn = GetConnection(transaction);

                // Selector queries are neither prepared nor cached; the command is built here and
                // disposed in the finally block.
                if (filter is FilterBySelector)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = buf.ToString();
                }
                else
                {
                    Hashtable connCmdMap = (Hashtable)getByFilterStatementMap[conn];

                    if (connCmdMap == null)
                    {
                        connCmdMap = new Hashtable();
                        getByFilterStatementMap[conn] = connCmdMap;
                    }

                    cmd = (IDbCommand)connCmdMap[buf.ToString()];

                    if (cmd == null)
                    {
                        cmd = conn.CreateCommand();
                        cmd.CommandText = buf.ToString();
                        cmd.Prepare();
                        connCmdMap[buf.ToString()] = cmd;
                    }

                    cmd.Transaction = transaction.GetTransaction();
                    cmd.Parameters.Clear();
                }

                // The filter's parameter values fill its ? placeholders in order.
                BindParameters(cmd, paramz, 0);

                using (IDataReader reader = StandardExecuteQuery(cmd))
                {
                    ArrayList objList = new ArrayList();

                    while (reader.Read())
                    {
                        // Column reading has to follow selectStatementStr's order: every helper's
                        // key columns first, then every helper's loaded columns.
                        Object obj = constructor.Invoke(null);
                        int index = 0;

                        for (int i = 0; i < keyProps.Length; i++)
                        {
                            ArrayList list = keyProps[i];
                            // Each call returns the number of columns it consumed, which advances
                            // index to the next group.
                            index += ReadBoundProperties(reader, obj, list, index);
                        }

                        for (int i = 0; i < nonKeyWriteProps.Length; i++)
                        {
                            ArrayList list = nonKeyWriteProps[i];
                            index += ReadBoundProperties(reader, obj, list, index);
                        }

                        objList.Add(obj);
                    }

                    return objList.GetEnumerator();
                }
            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
                return null;
            }
            finally
            {
                if (filter is FilterBySelector)
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Fills the given object's loaded properties from the row matching its key; key properties
        /// are not re-read.
        /// </summary>
        public void Get(Object obj, BeanRepositoryTransaction transaction)
        {
            try
            {
                IDbConnection conn = GetConnection(transaction);
                IDbCommand cmd = (IDbCommand)selectOneStatementMap[conn];

                if (cmd == null)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = selectOneStatementStr;
                    cmd.Prepare();
                    selectOneStatementMap[conn] = cmd;
                }

                cmd.Transaction = transaction.GetTransaction();
                cmd.Parameters.Clear();

                // Keys are bound helper by helper, matching the key conditions that ConstructSQL
                // joined with " and ".
                for (int i = 0; i < keyProps.Length; i++)
                {
                    ArrayList propsList = keyProps[i];
                    BindProperties(cmd, obj, propsList, 0);
                }

                using (IDataReader reader = StandardExecuteQuery(cmd))
                {

                    if (reader.Read())
                    {
                        // selectOneStatementStr selects only loaded columns, so reading starts at
                        // column 0.
                        int index = 0;

                        for (int i = 0; i < nonKeyWriteProps.Length; i++)
                        {
                            ArrayList propsList = nonKeyWriteProps[i];
                            index += ReadBoundProperties(reader, obj, propsList, index);
                        }
                    }
                    else
                    {
                        // The not-found exception is thrown inside the try block, so it reaches
                        // the error handler like other failures.
                        throw new NotFoundException(obj.ToString());
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
            }
        }

        /// <summary>
        /// Same query as GetByFilter but limited to the first row, and only that row is turned into
        /// an object.
        /// </summary>
        public Object GetFirstByFilter(Filter filter, Object[] paramz, BeanRepositoryTransaction transaction)
        {
            StringBuilder buf = new StringBuilder(selectStatementStr);
            // selectStatementStr starts with " select ", so index 7 is just after "select": "
            // select Id as Id" becomes " select first  Id as Id".
            buf.Insert(7, " first ");
            // Removes any distinct that AddPropsToSelectClause wrote before MsgId.
            buf.Replace("distinct", "");

            if (filter is FilterBySelector)
            {
                GetBySelector(buf, (FilterBySelector)filter);
            }
            else
            {
                AddDefaultFromClause(buf);
                AddDefaultFilter(buf);
                AddFilterToStatement(buf, filter, (standardFilter == null));
            }
  
            buf.Append(" FOR READ ONLY ");
            IDbCommand cmd = null;

            try
            {
                IDbConnection conn = GetConnection(transaction);

                if (filter is FilterBySelector)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = buf.ToString();
                }
                else
                {
                    Hashtable connCmdMap = (Hashtable)getFirstByFilterStatementMap[conn];

                    if (connCmdMap == null)
                    {
                        connCmdMap = new Hashtable();
                        getFirstByFilterStatementMap[conn] = connCmdMap;
                    }

                    cmd = (IDbCommand)connCmdMap[buf.ToString()];

                    if (cmd == null)
                    {
                        cmd = conn.CreateCommand();
                        cmd.CommandText = buf.ToString();
                        cmd.Prepare();
                        connCmdMap[buf.ToString()] = cmd;
                    }
                    
                    cmd.Transaction = transaction.GetTransaction();
                    cmd.Parameters.Clear();
                }

                BindParameters(cmd, paramz, 0);

                using (IDataReader reader = StandardExecuteQuery(cmd))
                {
                    bool found = false;

                    try
                    {
                        // Errors from the first Read are translated here, before the code decides
                        // whether a row exists.
                        found = reader.Read();
                    }
                    catch (InvalidOperationException e)
                    {
                        throw new BeanRepositoryException(e.Message);
                    }
                    catch (Exception e)
                    {
                        errHandler.Handle(e);
                    }

                    if (found)
                    {
                        Object obj = constructor.Invoke(null);
                        int index = 0;

                        for (int i = 0; i < keyProps.Length; i++)
                        {
                            ArrayList list = keyProps[i];
                            index += ReadBoundProperties(reader, obj, list, index);
                        }

                        for (int i = 0; i < nonKeyWriteProps.Length; i++)
                        {
                            ArrayList list = nonKeyWriteProps[i];
                            index += ReadBoundProperties(reader, obj, list, index);
                        }

                        return obj;
                    }
                    else
                    {
                        // Uses the text "null" when no filter was given.
                        throw new NotFoundException((filter == null) ? "null" : filter.ToString());
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
                return null;
            }
            finally
            {
                if (filter is FilterBySelector)
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Appends the default tables, the selector's extra from text, the standing filter and the
        /// selector's own conditions, in that order.
        /// </summary>
        private void GetBySelector(StringBuilder builder, FilterBySelector filter)
        {
            AddDefaultFromClause(builder);

            if (filter.ExtendedFrom != null)
            {
                builder.Append(filter.ExtendedFrom);
            }
            
            AddDefaultFilter(builder);
            AddFilterToStatement(builder, filter, (standardFilter == null));
        }

        /// <summary>
        /// Selects a single expression and returns its non-null values; a null expression falls
        /// back to full objects via GetByFilter.
        /// </summary>
        public IEnumerator GetValues(String valueExpr, Filter filter, Object[] paramz, bool distinct, BeanRepositoryTransaction transaction)
        {
            if (valueExpr == null)
            {
                return GetByFilter(filter, paramz, transaction);
            }

            StringBuilder buf = new StringBuilder();

            if (distinct)
            {
                buf.Append("select distinct ");
            }
            else
            {
                buf.Append("select ");
            }

            buf.Append(valueExpr);

            if (filter is FilterBySelector)
            {
                GetBySelector(buf, (FilterBySelector)filter);
            }
            else
            {
                AddDefaultFromClause(buf);
                AddDefaultFilter(buf);
                AddFilterToStatement(buf, filter, (standardFilter == null));
            }

            buf.Append(" FOR READ ONLY ");
            IDbCommand cmd = null;

            try
            {
                IDbConnection conn = GetConnection(transaction);

                if (filter is FilterBySelector)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = buf.ToString();
                }
                else
                {
                    Hashtable connCmdMap = (Hashtable)getValuesStatementMap[conn];

                    if (connCmdMap == null)
                    {
                        connCmdMap = new Hashtable();
                        getValuesStatementMap[conn] = connCmdMap;
                    }

                    cmd = (IDbCommand)connCmdMap[buf.ToString()];

                    if (cmd == null)
                    {
                        cmd = conn.CreateCommand();
                        cmd.CommandText = buf.ToString();
                        cmd.Prepare();
                        connCmdMap[buf.ToString()] = cmd;
                    }

                    cmd.Transaction = transaction.GetTransaction();
                    cmd.Parameters.Clear();
                }

                BindParameters(cmd, paramz, 0);

                using (IDataReader reader = StandardExecuteQuery(cmd))
                {
                    ArrayList objList = new ArrayList();

                    while (reader.Read())
                    {
                        Object val = reader.GetValue(0);

                        // Null and DBNull values are dropped, so the list can hold fewer items
                        // than rows returned.
                        if (val == null || val == DBNull.Value)
                        {
                            continue;
                        }

                        objList.Add(val);
                    }

                    return objList.GetEnumerator();
                }
            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
                return null;
            }
            finally
            {
                if (filter is FilterBySelector)
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row. The filter is applied through the default
        /// from and where path, even for selector filters.
        /// </summary>
        public Object GetScalar(String valueExpr, Filter filter, Object[] paramz, BeanRepositoryTransaction transaction)
        {
            if (valueExpr == null)
            {
                // With no expression, the buffered object enumerator from GetByFilter is returned
                // as the value.
                return GetByFilter(filter, paramz, transaction);
            }

            StringBuilder buf = new StringBuilder();
            buf.Append("select ");
            buf.Append(valueExpr);
            AddDefaultFromClause(buf);
            AddDefaultFilter(buf);
            AddFilterToStatement(buf, filter, (standardFilter == null));
            buf.Append(" FOR READ ONLY ");
            IDbCommand cmd = null;

            try
            {
                IDbConnection conn = GetConnection(transaction);

                if (filter is FilterBySelector)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = buf.ToString();
                }
                else
                {
                    Hashtable connCmdMap = (Hashtable)getScalarStatementMap[conn];

                    if (connCmdMap == null)
                    {
                        connCmdMap = new Hashtable();
                        getScalarStatementMap[conn] = connCmdMap;
                    }

                    cmd = (IDbCommand)connCmdMap[buf.ToString()];

                    if (cmd == null)
                    {
                        cmd = conn.CreateCommand();
                        cmd.CommandText = buf.ToString();
                        cmd.Prepare();
                        connCmdMap[buf.ToString()] = cmd;
                    }

                    cmd.Transaction = transaction.GetTransaction();
                    cmd.Parameters.Clear();
                }


                BindParameters(cmd, paramz, 0);

                using (IDataReader reader = StandardExecuteQuery(cmd))
                {
                    if (reader.Read())
                    {
                        return reader.GetValue(0);
                    }
                    else
                    {
                        throw new NotFoundException(filter.ToString());
                    }
                }

            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
                return null;
            }
            finally
            {
                if (filter is FilterBySelector)
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies part of a binary column from the first matching row into dest and returns the
        /// count that IDataReader.GetBytes reports.
        /// </summary>
        public long GetBytes(String valueExpr, Filter filter, Object[] paramz, long offset, long length, byte[] dest, BeanRepositoryTransaction transaction)
        {
            if (valueExpr == null)
            {
                // -1 means no expression was given; a SQL NULL column returns -1 as well.
                return -1;
            }

            StringBuilder buf = new StringBuilder();
            buf.Append("select ");
            buf.Append(valueExpr);
            AddDefaultFromClause(buf);
            AddDefaultFilter(buf);
            AddFilterToStatement(buf, filter, (standardFilter == null));
            buf.Append(" FOR READ ONLY ");
            IDbCommand cmd = null;

            try
            {
                IDbConnection conn = GetConnection(transaction);

                if (filter is FilterBySelector)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = buf.ToString();
                }
                else
                {
                    Hashtable connCmdMap = (Hashtable)getBytesStatementMap[conn];

                    if (connCmdMap == null)
                    {
                        connCmdMap = new Hashtable();
                        getBytesStatementMap[conn] = connCmdMap;
                    }

                    cmd = (IDbCommand)connCmdMap[buf.ToString()];

                    if (cmd == null)
                    {
                        cmd = conn.CreateCommand();
                        cmd.CommandText = buf.ToString();
                        cmd.Prepare();
                        connCmdMap[buf.ToString()] = cmd;
                    }

                    cmd.Transaction = transaction.GetTransaction();
                    cmd.Parameters.Clear();
                }

                BindParameters(cmd, paramz, 0);

                using (IDataReader reader = StandardExecuteQuery(cmd))
                {
                    if (reader.Read())
                    {
                        if (reader.IsDBNull(0))
                        {
                            dest = null;
                            return -1;
                        }

                        // Reading starts at byte offset within the field and writes from dest[0].
                        // With offset 100 and length 50, source bytes 100 to 149 land in dest[0]
                        // to dest[49], and fewer are copied if the field is shorter.
                        return reader.GetBytes(0, offset, dest, 0, (int)length);
                    }
                    else
                    {
                        throw new NotFoundException(filter.ToString());
                    }

                }

            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
                return 0;
            }
            finally
            {
                if (filter is FilterBySelector)
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a parameter array for a FilterByKeys by reading each key name from the object, in
        /// the filter's key order, so the values line up with the ? placeholders that FlattenFilter
        /// writes.
        /// </summary>
        public Object[] ExtractValues(FilterByKeys filter, Object obj)
        {
            Object[] result = new Object[filter.Keys.Length];
            int i = 0;

            foreach (String key in filter.Keys)
            {
                result[i++] = ((BaseObj)obj).GetVal(key);
            }

            return result;
        }

        /// <summary>
        /// The delegate is both key and value, so adding it again has no effect.
        /// </summary>
        public void AddChangeListener(ChangeListener listener)
        {
            changeListeners[listener] = listener;
        }

        public void RemoveChangeListener(ChangeListener listener)
        {
            changeListeners.Remove(listener);
        }

        public void AddVetoableChangeListener(VetoableChangeListener listener)
        {
            vetoableChangeListeners[listener] = listener;
        }

        public void RemoveVetoableChangeListener(VetoableChangeListener listener)
        {
            vetoableChangeListeners.Remove(listener);
        }

        /// <summary>
        /// Listeners are called in Hashtable order, which need not match the order they were added.
        /// </summary>
        protected void NotifyChangeListeners(ChangeEvent evt)
        {
            IDictionaryEnumerator values = changeListeners.GetEnumerator();

            while (values.MoveNext())
            {
                ChangeListener listener = (ChangeListener)values.Value;
                listener(evt);
            }
        }


        /// <summary>
        /// A listener that throws stops the remaining listeners, and the write, before any SQL
        /// runs.
        /// </summary>
        protected void NotifyVetoableChangeListeners(ChangeEvent evt)
        {
            IDictionaryEnumerator values = vetoableChangeListeners.GetEnumerator();

            while (values.MoveNext())
            {
                VetoableChangeListener listener = (VetoableChangeListener)values.Value;
                listener(evt);
            }
        }

        /// <summary>
        /// Only BeanRepositoryTransactionDB is accepted, because its connection is both the place
        /// commands run and the key for the command caches.
        /// </summary>
        internal IDbConnection GetConnection(BeanRepositoryTransaction transaction)
        {
            if (transaction == null)
            {
                throw new BeanRepositoryException("Null transaction");
            }

            if(transaction is BeanRepositoryTransactionDB)
            {
                return ((BeanRepositoryTransactionDB)transaction).Connection;
            }
            else
            {
                throw new BeanRepositoryException("Unsupported transaction");
            }
        }

        /// <summary>
        /// Runs "select 1 ... where key = ?" on the connection given; true when at least one row
        /// comes back.
        /// </summary>
        private bool Exists(Object obj, IDbConnection conn, BeanRepositoryTransaction transaction)
        {
            try
            {
                IDbCommand cmd = (IDbCommand)existsStatementMap[conn];

                if (cmd == null)
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = existsStatementStr;
                    cmd.Prepare();
                    existsStatementMap[conn] = cmd;
                }

                cmd.Transaction = transaction.GetTransaction();
                cmd.Parameters.Clear();

                // Keys are bound helper by helper in the same order the where clause lists them.
                for (int i = 0; i < keyProps.Length; i++)
                {
                    ArrayList propsList = keyProps[i];
                    BindProperties(cmd, obj, propsList, 0);
                }

                using (IDataReader reader = StandardExecuteQuery(cmd))
                {                    
                    return reader.Read();
                }
            }
            catch (InvalidOperationException e)
            {
                throw new BeanRepositoryException(e.Message);
            }
            catch (Exception e)
            {
                errHandler.Handle(e);
                return false;
            }
        }

        /// <summary>
        /// Writes a filter's conditions with a leading space: keys become " A = ? and B = ?", a
        /// condition is appended as given, and other filter types raise an exception.
        /// </summary>
        private void FlattenFilter(StringBuilder buf, Filter filter)
        {
            if (filter == null)
            {
                return;
            }

            if (filter is FilterByKeys)
            {
                String[] keys = ((FilterByKeys)filter).Keys;

                if (keys != null)
                {
                    bool firstSet = true;

                    foreach (String key in keys)
                    {
                        if (firstSet)
                        {
                            firstSet = false;
                            buf.Append(' ');
                        }
                        else
                        {
                            buf.Append(" and ");
                        }

                        buf.Append(key + " = ?");
                    }
                }
            }
            else if (filter is FilterByCondition)
            {
                String condition = ((FilterByCondition)filter).Condition;

                if (condition != null)
                {
                    buf.Append(" " + condition);
                }
            }
            else
            {
                throw new BeanRepositoryException(filter.GetType() + " is supported filter type");
            }
        }

        /// <summary>
        /// Adds " order by a,b" from the filter's list; a null or empty list adds nothing.
        /// </summary>
        private void OrderBy(StringBuilder buf, Filter filter)
        {
            if(filter.OrderBy == null || filter.OrderBy.Length == 0)
            {
                return;
            }

            buf.Append(" order by ");
            bool firstSet = true;

            foreach(String order in filter.OrderBy)
            {
                if(!firstSet)
                {
                    buf.Append(",");
                }

                firstSet = false;
                buf.Append(order);
            }
        }


        /// <summary>
        /// Appends one positional parameter per value and returns how many were bound; a null array
        /// binds none.
        /// </summary>
        private int BindParameters(IDbCommand cmd, Object[] paramz, int offset)
        {
            if (paramz == null)
            {
                return 0;
            }

            foreach (Object obj in paramz)
            {
                BindParameter(cmd, obj);
            }

            return paramz.Length;
        }

        /// <summary>
        /// Values are fetched through BaseObj.GetVal by property name, so obj must be a BaseObj;
        /// the returned count is the number of parameters added.
        /// </summary>
        private int BindProperties(IDbCommand cmd, Object obj, ArrayList props, int offset)
        {
            foreach (PropertyInfo info in props)
            {
                Object val = ((BaseObj)obj).GetVal(info.Name);
                BindParameter(cmd, val);
            }

            return props.Count;
        }

        private void BindParameter(IDbCommand cmd, Object val)
        {
            IDbDataParameter param = cmd.CreateParameter();
            IDataParameter dataParam = param;

            // Null values and zero-length byte arrays are both sent as DBNull.
            if (val == null || (val.GetType().Equals(typeof(byte[])) && ((byte[]) val).Length == 0))
            {
                dataParam.Value = DBNull.Value;
            }
            else
            {
                dataParam.Value = val;
            }

            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// Reads one column per property, starting at offset, and stores each value through
        /// BaseObj.SetVal; returns the count of columns consumed.
        /// </summary>
        private int ReadBoundProperties(IDataRecord row, Object obj, ArrayList props, int offset)
        {
            foreach (PropertyInfo info in props)
            {
                Object val;

                // An int column read into a long property is widened explicitly, so a 32-bit value
                // such as 42 arrives as the long 42.
                if (info.PropertyType == typeof(long) && row.GetFieldType(offset) == typeof(int))
                {
                    long temp = row.GetInt32(offset++);
                    val = temp;
                }
                else
                {
                    val = row.GetValue(offset++);
                }

                ((BaseObj)obj).SetVal(info.Name, (val == DBNull.Value) ? null : val);
            }

            return props.Count;
        }

        /// <summary>
        /// String form of the builder overload below.
        /// </summary>
        private String AddFilterToStatement(String statementStr, Filter filter, bool first)
        {
            StringBuilder buf = new StringBuilder(statementStr);
            AddFilterToStatement(buf, filter, first);
            return buf.ToString();
        }

        /// <summary>
        /// first selects " where " when nothing has opened a where clause yet and " and "
        /// otherwise; the order by text always comes last. A null filter adds nothing, not even
        /// order by.
        /// </summary>
        private void AddFilterToStatement(StringBuilder builder, Filter filter, bool first)
        {
            if (filter == null)
            {
                return;
            }

            if (!first)
            {
                builder.Append(" and ");
            }
            else
            {
                builder.Append(" where ");
            }

            FlattenFilter(builder, filter);
            OrderBy(builder, filter);
        }

        /// <summary>
        /// Fills three parallel lists per schema helper, each from the same bean type's properties
        /// but filtered by that helper's settings.
        /// </summary>
        private void AnalyzeType()
        {
            constructor = objType.GetConstructor(new Type[] { });
            keyProps = new ArrayList[schemaHelpers.Length];
            nonKeyReadProps = new ArrayList[schemaHelpers.Length];
            nonKeyWriteProps = new ArrayList[schemaHelpers.Length];

            for (int i = 0; i < schemaHelpers.Length; i++)
            {
                keyProps[i] = new ArrayList();
                nonKeyReadProps[i] = new ArrayList();
                nonKeyWriteProps[i] = new ArrayList();
                AnalyzeType(schemaHelpers[i], keyProps[i], nonKeyReadProps[i], nonKeyWriteProps[i]);
            }
        }

        /// <summary>
        /// Turns a name list into a set for lookups; a null list stays null, which later means no
        /// include or exclude rule was given.
        /// </summary>
        private Hashtable CopyStringArrayToHashtable(String[] source)
        {
            if (source == null)
            {
                return null;
            }
            
            Hashtable dest = new Hashtable();
            foreach (String item in source)
            {
                dest[item] = item;
            }

            return dest;
        }
        
        /// <summary>
        /// Lookups use the property name, and a missing Keys list means no property is a key.
        /// </summary>
        private void AnalyzeType(SchemaHelper schemaHelper, ArrayList keyProps, ArrayList nonKeyReadProps, ArrayList nonKeyWriteProps)
        {
            Hashtable includeReadableProps = CopyStringArrayToHashtable(schemaHelper.IncludeReadableProps);
            Hashtable excludeReadableProps = CopyStringArrayToHashtable(schemaHelper.ExcludeReadableProps);
            Hashtable includeWritableProps = CopyStringArrayToHashtable(schemaHelper.IncludeWritableProps);
            Hashtable excludeWritableProps = CopyStringArrayToHashtable(schemaHelper.ExcludeWritableProps);
            Hashtable keys = CopyStringArrayToHashtable(schemaHelper.Keys);

            if (keys == null)
            {
                keys = new Hashtable();
            }

            PropertyInfo[] propInfos = beanType.GetProperties();

            for (int i = 0; i < propInfos.Length; i++)
            {
                PropertyInfo info = propInfos[i];

                if (info.CanWrite)
                {
                    // A writable key property goes only to keyProps, whatever the include and
                    // exclude lists say.
                    if (keys[info.Name] != null)
                    {
                        keyProps.Add(info);
                    }
                    else
                    {
                        // When an include list is present it alone decides and any exclude list is
                        // ignored; otherwise every property not excluded is taken.
                        if (includeWritableProps != null)
                        {
                            if (includeWritableProps[info.Name] != null)
                            {
                                nonKeyWriteProps.Add(info);
                            }
                        }
                        else
                        {
                            if (excludeWritableProps == null || excludeWritableProps[info.Name] == null)
                            {
                                nonKeyWriteProps.Add(info);
                            }
                        }
                    }
                }

                // Readable and writable are judged separately, so one property can be both loaded
                // and stored.
                if (info.CanRead)
                {
                    // Key properties are never in the stored list, so insert and update bind them
                    // through keyProps.
                    if (keys[info.Name] == null)
                    {
                        if (includeReadableProps != null)
                        {
                            if (includeReadableProps[info.Name] != null)
                            {
                                nonKeyReadProps.Add(info);
                            }
                        }
                        else
                        {
                            if (excludeReadableProps == null || excludeReadableProps[info.Name] == null)
                            {
                                nonKeyReadProps.Add(info);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two helpers make " from T1 a,T2 b" for a cross join, or " from T1 a left outer join T2 b
        /// on( cond)" for a left outer join.
        /// </summary>
        private void AddDefaultFromClause(StringBuilder builder)
        {
            builder.Append(" from ");
            bool start = true;

            foreach (SchemaHelper helper in schemaHelpers)
            {
                if (!start)
                {
                    if (helper.JoinType == JoinTypeType.CROSS)
                    {
                        builder.Append(',');
                    }
                    else if (helper.JoinType == JoinTypeType.LOJ)
                    {
                        builder.Append(" left outer join ");
                    }
                }
                else
                {
                    start = false;
                }

                builder.Append(helper.TableName + " " + helper.CorrelationName);

                if (helper.JoinType == JoinTypeType.LOJ && helper.JoinCondition != null)
                {
                    builder.Append(" on( " + helper.JoinCondition + ")");
                }
            }
        }

        /// <summary>
        /// Writes "Name = ?" for each property, joined by " and "; passing firstSet as false puts "
        /// and " before the first condition too.
        /// </summary>
        private void AddParametersToWhereClause(StringBuilder builder, ArrayList props, bool firstSet)
        {
            foreach (PropertyInfo info in props)
            {
                if (!firstSet)
                {
                    builder.Append(" and ");
                }

                firstSet = false;
                builder.Append(info.Name);
                builder.Append(" = ?");
            }
        }

        /// <summary>
        /// Writes "corr.Name as Name" for each property, qualified by the correlation name of the
        /// helper at the same index.
        /// </summary>
        private void AddPropsToSelectClause(StringBuilder builder, ArrayList[] props, bool firstSet)
        {

            for (int i = 0; i < props.Length; i++)
            {
                foreach (PropertyInfo info in props[i])
                {
                    if (!firstSet)
                    {
                        builder.Append(',');
                    }

                    firstSet = false;

                    // A column named MsgId gets " distinct " written before it in the select list.
                    if (info.Name.Equals("MsgId"))
                    {
                        builder.Append(" distinct ");
                    }

                    builder.Append(schemaHelpers[i].CorrelationName);
                    builder.Append('.');
                    builder.Append(info.Name);
                    builder.Append(" as ");
                    builder.Append(info.Name);
                }
            }
        }

        /// <summary>
        /// Opens the where clause only when a standing filter exists, which is why callers pass
        /// standardFilter == null as the first flag.
        /// </summary>
        private void AddDefaultFilter(StringBuilder builder)
        {
            if (standardFilter == null)
            {
                return;
            }

            builder.Append(" where ");
            FlattenFilter(builder, standardFilter);
        }

        /// <summary>
        /// Builds every fixed statement from the property lists. Select, select-one and exists
        /// cover all tables, while insert, update and delete use only the first table.
        /// </summary>
        protected void ConstructSQL()
        {
            StringBuilder buf = new StringBuilder();
            StringBuilder tmpBuf = new StringBuilder();

            buf.Append(" select ");

            // handle case where cols for key and data are in different tables
            AddPropsToSelectClause(buf, keyProps, true);
            // Key columns come before loaded columns, and the row readers rely on that order.
            AddPropsToSelectClause(buf, nonKeyWriteProps, false);

            selectStatementStr = buf.ToString();
            buf.Remove(0, buf.Length);

            // The single-row select lists only loaded columns, because Get already holds the key
            // values.
            buf.Append("select first ");

            AddPropsToSelectClause(buf, nonKeyWriteProps, true);

            AddDefaultFromClause(buf);
            buf.Append(" where ");

            // The exists query shares the from and where text of the single-row select but returns
            // only a constant.
            tmpBuf.Append("select 1 ");
            AddDefaultFromClause(tmpBuf);
            tmpBuf.Append(" where ");

            bool firstSet = true;
            int i;

            for (i = 0; i < schemaHelpers.Length; i++)
            {
                // firstSet is cleared after the first helper, so later helpers' key conditions are
                // joined with " and ".
                AddParametersToWhereClause(buf, keyProps[i], firstSet);
                AddParametersToWhereClause(tmpBuf, keyProps[i], firstSet);
                firstSet = false;
            }

            buf.Append(" FOR READ ONLY ");
            tmpBuf.Append(" FOR READ ONLY ");
            selectOneStatementStr = buf.ToString();
            existsStatementStr = tmpBuf.ToString();

            buf.Remove(0, buf.Length);
            tmpBuf.Remove(0, tmpBuf.Length);

            // With key Id and stored Name, Size this builds "insert into T (Id,Name,Size) " and
            // later "values(?,?,?)".
            buf.Append("insert into ");
            buf.Append(schemaHelpers[0].TableName);
            buf.Append(" (");

            firstSet = true;
            PropertyInfo info;

            foreach (Object item in keyProps[0])
            {
                info = (PropertyInfo)item;
                if (!firstSet)
                {
                    buf.Append(',');
                }
                firstSet = false;
                buf.Append(info.Name);
            }

            foreach (Object item in nonKeyReadProps[0])
            {
                info = (PropertyInfo)item;
                buf.Append(',');
                buf.Append(info.Name);
            }

            buf.Append(") ");
            tmpBuf.Append("values(");

            // One placeholder per key and stored column, so the count matches what Add binds.
            for (i = 0; i < keyProps[0].Count + nonKeyReadProps[0].Count; i++)
            {
                if (i != 0)
                {
                    tmpBuf.Append(',');
                }

                tmpBuf.Append('?');
            }

            tmpBuf.Append(')');
            insertStatementStr = buf.ToString() + tmpBuf.ToString();
            upsertStatementStr = buf.ToString() + " on existing update " + tmpBuf.ToString();

            buf.Remove(0, buf.Length);
            tmpBuf.Remove(0, buf.Length);
            
            // With stored Name, Size and key Id this gives "update T set Name = ?,Size = ? where
            // Id = ?".
            buf.Append("update ");
            buf.Append(schemaHelpers[0].TableName);
            buf.Append(" set ");

            firstSet = true;

            foreach (Object item in nonKeyReadProps[0])
            {
                info = (PropertyInfo)item;
                if (!firstSet)
                {
                    buf.Append(',');
                }
                firstSet = false;
                buf.Append(info.Name);
                buf.Append(" = ?");
            }

            buf.Append(" where ");
            AddParametersToWhereClause(buf, keyProps[0], true);

            updateStatementStr = buf.ToString();
            buf.Remove(0, buf.Length);
            
            buf.Append("delete from ");
            buf.Append(schemaHelpers[0].TableName);

            // The bare "delete from T" is kept for filter-based deletes before the key where
            // clause is added for the single-row form.
            deleteStatementStr = buf.ToString();
            buf.Append(" where ");
            AddParametersToWhereClause(buf, keyProps[0], true);
            deleteOneStatementStr = buf.ToString();
        }

        /// <summary>
        /// Subclasses return true for errors that should be retried; this default retries nothing.
        /// </summary>
        protected virtual bool RetrySituation(Exception exception)
        {
            return false;
        }

        /// <summary>
        /// Runs the command until it succeeds. A retryable error waits five seconds and tries
        /// again, with no limit on attempts, and any other error goes to the handler.
        /// </summary>
        private void StandardExecuteNonQuery(IDbCommand cmd)
        {
            while (true)
            {
                try
                {
                    cmd.ExecuteNonQuery();
                    break;
                }
                catch (InvalidOperationException e)
                {
                    throw new BeanRepositoryException(e.Message);
                }
                catch (Exception e)
                {
                    bool retry = RetrySituation(e);

                    if (retry)
                    {
                        System.Threading.Thread.Sleep(5000);
                    }
                    else
                    {
                        errHandler.Handle(e);
                    }
                }
            }
        }

        /// <summary>
        /// Same retry rules as StandardExecuteNonQuery; the caller owns the returned reader and
        /// disposes it.
        /// </summary>
        private IDataReader StandardExecuteQuery(IDbCommand cmd)
        {
            while (true)
            {
                try
                {
                    return cmd.ExecuteReader();
                }
                catch (InvalidOperationException e)
                {
                    throw new BeanRepositoryException(e.Message);
                }
                catch (Exception e)
                {
                    bool retry = RetrySituation(e);

                    if (retry)
                    {
                        System.Threading.Thread.Sleep(5000);
                    }
                    else
                    {
                        errHandler.Handle(e);
                    }
                }
            }
        }
    }
}
