using System;
using System.Text;
using System.Collections;
using System.IO;

using iAnywhere.QAnywhere.StandAloneClient;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Implementation of the QAManagerFactory.
    /// </summary>
    public sealed class QAManagerFactoryImpl : QAManagerFactory
    {
        public QAManagerFactoryImpl()
        {
        }

        /// <summary>
        /// Creates a QAManager instance.
        /// </summary>
        /// <returns>an empty QAManager instance</returns>
        public override QAManager CreateQAManager(string iniFile)
        {
            QAManager mgr = new RepositoryManager();
            InitManager(mgr, iniFile);
            return mgr;            
        }

        /// <summary>
        /// Creates a QAManager instance.
        /// </summary>
        /// <returns>an empty QAManager instance</returns>
        public override QAManager CreateQAManager(Hashtable properties)
        {
            QAManager mgr = new RepositoryManager();
            InitManager(mgr, properties);
            return mgr;            
        }

        /// <summary>
        /// Creates a QAManager instance.
        /// </summary>
        /// <returns>an empty QAManager instance</returns>
        public override QAManager CreateQAManager()
        {
            return new RepositoryManager();
        }

        /// <summary>
        /// Creates a QATransactionalManager instance.
        /// </summary>
        /// <returns>an empty QATransactionalManager instance</returns>
        public override QATransactionalManager CreateQATransactionalManager(string iniFile)
        {
            QATransactionalManager mgr = new RepositoryTransactionalManager();
            InitManager(mgr, iniFile);
            return mgr;            
        }

        /// <summary>
        /// Creates a QATransactionalManager instance.
        /// </summary>
        /// <returns>an empty QATransactionalManager instance</returns>
        public override QATransactionalManager CreateQATransactionalManager(Hashtable properties)
        {
            QATransactionalManager mgr = new RepositoryTransactionalManager();
            InitManager(mgr, properties);
            return mgr;            
        }

        /// <summary>
        /// Creates a QATransactionalManager instance.
        /// </summary>
        /// <returns>an empty QATransactionalManager instance</returns>
        public override QATransactionalManager CreateQATransactionalManager()
        {
            return new RepositoryTransactionalManager();
        }

        /// <summary>
        /// Initializes the given QAManager with the values defined in an INI file.
        ///
        /// newMgr: manager to initialize.
        /// iniFile: path of the INI file used to initialize the manager.
        /// </summary>
        private void InitManager(QAManagerBase newMgr, string iniFile)
        {
            if (iniFile == null || iniFile.Length == 0)
                return;

            // Prepare to read the INI File.
            INIScanner iniScanner = new INIScanner();
            iniScanner.SetINIScannerListener(
                new ManagerFactoryINIScannerListener(newMgr, this));

            StreamReader iniStream;
            try
            {
                iniStream = new StreamReader(iniFile);
            }
            catch (Exception)
            {
                throw new QAExceptionImpl(ResMan.GetString(ResID.QAWIN_INI_READ_FAILURE), 1002);
            }

            // Read and parse the INI file.
            try
            {
                iniScanner.Parse(iniStream);
            }
            catch (QAException e)
            {
                throw e;
            }
            catch (INIScannerException)
            {
                throw new QAExceptionImpl(ResMan.GetString(ResID.QAWIN_INI_PARSE_EXCEPTION), 1010);
            }
            finally
            {
                iniStream.Close();
            }
        }

        /// <summary>
        /// Initializes the given QAManager with the values defined in an Hashtable.
        ///
        /// newMgr: manager to initialize.
        /// properties: Hashtable used to initialize the manager.
        /// </summary>
        private void InitManager(QAManagerBase newMgr, Hashtable properties)
        {
            if (properties == null)
                return;

            foreach (DictionaryEntry property in properties)
            {
                newMgr.SetProperty(property.Key.ToString(), property.Value.ToString());
            }
        }
    }

    /// <summary>
    /// Internal use only. QAManagerFactory implementation follows.
    /// </summary>
    class ManagerFactoryINIScannerListener : INIScannerListener
    {
        private QAManagerBase mgr;
        private QAManagerFactoryImpl fact;
        public ManagerFactoryINIScannerListener(QAManagerBase mgr, QAManagerFactoryImpl fact)
        {
            this.mgr = mgr;
            this.fact = fact;
        }

        public void NewSection(string sectionName)
        {
            QAExceptionImpl e =
                new QAExceptionImpl(ResMan.GetString(ResID.QAWIN_INI_PARSE_EXCEPTION), 1010);
            throw e;
        }

        public void KeyValue(string key, string val)
        {
            if (mgr == null)
                return;
            
            mgr.SetProperty(key, val);
        }
    }
}
