/*
 * Hands out managers through one shared factory. The first read of Instance creates the
 * implementation, and later reads return that same object. Callers then ask it for a plain or a
 * transactional manager, built from an ini file, a property table or defaults.
 */
namespace iAnywhere.QAnywhere.StandAloneClient
{
    using System.Collections;
    using iAnywhere.QAnywhere.ClientImpl;

    /// <summary>
    /// Factory for creating Manager instances.
    /// This is the entry point for getting hold of a Manager.
    /// </summary>
    public abstract class QAManagerFactory
    {
        private static QAManagerFactory instance = null;
        
        /// <summary>
        /// The only QAManagerFactory is the singleton accessed via this property
        /// </summary>
        public static QAManagerFactory Instance
        {
            get 
            { 
                // Nothing is built until Instance is first read. The field is never reset, so
                // every later read returns the object created here.
                if(instance == null)
                {
                    instance = new QAManagerFactoryImpl();
                }
                return instance;
            }
        }

        protected QAManagerFactory()
        {
        }

        public abstract QAManager CreateQAManager(string iniFile);
        public abstract QAManager CreateQAManager(Hashtable properties);
        public abstract QAManager CreateQAManager();

        public abstract QATransactionalManager CreateQATransactionalManager(string iniFile);
        public abstract QATransactionalManager CreateQATransactionalManager(Hashtable properties);
        public abstract QATransactionalManager CreateQATransactionalManager();
    }
}
