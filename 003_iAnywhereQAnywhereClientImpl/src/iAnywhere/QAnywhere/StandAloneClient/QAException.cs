/*
 * Base class for client exceptions. Each subclass must supply an error code, a native error code
 * and a detailed message, while the plain message goes through the ApplicationException base. The
 * codes are grouped: 0 means no error, and the common failures are numbered in order from 1000 up
 * to 1027. Callers tell failures apart by comparing ErrorCode with these constants.
 */
namespace iAnywhere.QAnywhere.StandAloneClient
{
    using System;

    /// <summary>
    /// Base class for exceptions raised by the messaging client.
    /// Provides an error code, a native error code and a detailed message.
    /// </summary>
    public abstract class QAException : ApplicationException
    {
	/// <summary>
	/// Zero is kept for success, and every failure constant below is 1000 or more.
	/// </summary>
	public const int QA_NO_ERROR                          = 0;

	public const int COMMON_INIT_ERROR                    = 1000;
	public const int COMMON_TERMINATE_ERROR               = 1001;

	public const int COMMON_GET_INIT_FILE_ERROR           = 1002;
	public const int COMMON_NO_DEST_ERROR                 = 1003;
	public const int COMMON_NO_IMPLEMENTATION             = 1004;
	public const int COMMON_MSG_NOT_WRITEABLE_ERROR       = 1005;

	public const int COMMON_MSG_STORE_ERROR               = 1006;
	public const int COMMON_MSG_RETRIEVE_ERROR            = 1007;
	public const int COMMON_INIT_THREAD_ERROR             = 1008;
	public const int COMMON_OPEN_ERROR                    = 1009;
	public const int COMMON_INVALID_PROPERTY              = 1010;
	public const int COMMON_OPEN_LOG_FILE_ERROR           = 1011;
	public const int COMMON_UNEXPECTED_EOM_ERROR          = 1012;

	public const int COMMON_MSG_STORE_TOO_LARGE           = 1013;
	public const int COMMON_MSG_STORE_NOT_INITIALIZED     = 1014;

	public const int COMMON_GETQUEUEDEPTH_ERROR           = 1015;

	/// <summary>
	/// These names mark narrower cases of COMMON_GETQUEUEDEPTH_ERROR (1015): a missing store ID and
	/// an invalid argument.
	/// </summary>
	public const int COMMON_GETQUEUEDEPTH_ERROR_NO_STORE_ID    =  1016;
	public const int COMMON_GETQUEUEDEPTH_ERROR_INVALID_ARG    =  1017;

	public const int COMMON_MSG_CANCEL_ERROR                   =  1018;
	public const int COMMON_MSG_CANCEL_ERROR_SENT              =  1019;
	public const int COMMON_MSG_ACKNOWLEDGE_ERROR              =  1020;

	public const int COMMON_NOT_OPEN_ERROR                     =  1021;
	public const int COMMON_ALREADY_OPEN_ERROR                 =  1022;
	public const int COMMON_SELECTOR_SYNTAX_ERROR              =  1023;
	public const int COMMON_UNREPRESENTABLE_TIMESTAMP          =  1024;
	public const int COMMON_OPEN_MAXTHREADS_ERROR              =  1025;

	public const int COMMON_GET_PROPERTY_ERROR                 =  1026;
	public const int COMMON_SET_PROPERTY_ERROR                 =  1027;


	/// <summary>
	/// These are abstract, so each subclass decides where its codes and detail come from; the base
	/// class stores none of them.
	/// </summary>
	public abstract int ErrorCode { get; }
	public abstract int NativeErrorCode { get; }
	public abstract string DetailedMessage { get; }

	/// <summary>
	/// Protected, so only subclasses can construct it; the message becomes Exception.Message.
	/// </summary>
	protected QAException(string message) : base(message)
	{
	}
    }
}
