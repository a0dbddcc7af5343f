/*
 * Declares the global-property operations keyed by property name, each taking the caller's
 * transaction, on top of the generic calls inherited from BaseRepository.
 */
using System.Collections;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Repository for global properties.
    /// </summary>
    abstract class GlobalPropsRepository : BaseRepository
    {
        public abstract IEnumerator GetNames(BeanRepositoryTransaction trans);

        public abstract GlobalPropertyObject Get(string propName, BeanRepositoryTransaction trans);

        public abstract void Remove(string propName, BeanRepositoryTransaction trans);
    }
}
