/*
 * Signals a vetoed change. It carries only a message text, with no error code.
 */
using System;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Thrown when a Veto occurs.
    /// </summary>
    internal class ChangeVetoException : ApplicationException
    {
        public ChangeVetoException(string msg) : base(msg)
        {
        }
    }
}
