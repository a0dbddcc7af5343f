/*
 * Repository failures carry an optional numeric code, which stays -1 when none is given.
 * NotFoundException narrows this to a missing database and always keeps the -1 code.
 */
using System;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Thrown when a bean repository operation fails
    /// </summary>
    internal class BeanRepositoryException : Exception
    {
	/// <summary>
	/// -1 means no code was supplied; only the two-argument constructor replaces it.
	/// </summary>
	private int errorCode = -1;

	public BeanRepositoryException(string msg) : base(msg)
	{
	}

	public BeanRepositoryException(string msg, int errorCode)
	    : base(msg)
	{
	    this.errorCode = errorCode;
	}

	public int ErrorCode
	{
	    get { return errorCode; }
	}
    }

    /// <summary>
    /// Thrown when the underlying db does not exist
    /// </summary>
    internal class NotFoundException : BeanRepositoryException
    {
        public NotFoundException(string msg) : base(msg)
        {
        }
    }
}
