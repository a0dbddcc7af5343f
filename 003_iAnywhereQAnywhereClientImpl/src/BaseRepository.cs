/*
 * Forwards every add, update, upsert, remove, get, scalar and raw-statement call to the one
 * BeanRepository in primaryRepos, passing the caller's transaction through unchanged.
 * Table-specific repositories derive from it and may override any of these virtual methods.
 */
using System;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Implements common functionality for every table.
    /// </summary>
    class BaseRepository
    {
        /// <summary>
        /// Not assigned in this class; a subclass must set it before any method runs, or each call
        /// throws a NullReferenceException.
        /// </summary>
        protected BeanRepository primaryRepos;
        
        // ------------------------------------------------------------
        //  Constructors
        // ------------------------------------------------------------

        public BaseRepository()
        {
        }

        // ------------------------------------------------------------
        //  Methods
        // ------------------------------------------------------------

        public virtual void Add(Object reposObject, BeanRepositoryTransaction trans)
        {
            primaryRepos.Add(reposObject, trans);
        }

        public virtual void Update(Object reposObject, BeanRepositoryTransaction trans)
        {
            primaryRepos.Update(reposObject, trans);
        }

        public virtual void Upsert(Object reposObject, BeanRepositoryTransaction trans)
        {
            primaryRepos.Upsert(reposObject, trans);
        }

        public virtual void Remove(Object reposObject, BeanRepositoryTransaction trans)
        {
            primaryRepos.Remove(reposObject, trans);
        }

        public virtual void Get(Object reposObject, BeanRepositoryTransaction trans)
        {
            primaryRepos.Get(reposObject, trans);
        }

        /// <summary>
        /// Returns whatever the primary repository yields for valueExpr under srchFilter, with
        /// paramz filling the filter's placeholders.
        /// </summary>
        public virtual object GetScalar(
            string valueExpr, Filter srchFilter, object[] paramz, BeanRepositoryTransaction trans)
        {
            return primaryRepos.GetScalar(valueExpr, srchFilter, paramz, trans);
        }

        /// <summary>
        /// Nothing is returned from here, even when isQuery is true.
        /// </summary>
        public virtual void CustomStatement(String sql, object[] paramz, bool isQuery, BeanRepositoryTransaction trans)
        {
            primaryRepos.CustomStatement(sql, paramz, isQuery, trans);
        }
    }
}
