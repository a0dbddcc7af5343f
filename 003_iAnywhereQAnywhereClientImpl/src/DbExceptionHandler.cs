using System;
using System.Runtime.InteropServices;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Associates a processor with a database that transforms DataException's into
    /// QAExceptions based on their contents per the given database type.
    /// </summary>
    interface DbExceptionHandler
    {        
        /// <summary>
        /// Transforms the given DataException into a QAException.
        /// </summary>
        void Handle(Exception ex);
        void Handle(COMException ex);
    }
}
