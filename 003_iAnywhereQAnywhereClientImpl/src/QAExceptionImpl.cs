/*
 * Carries a QAnywhere error code, an optional native error code and an optional detailed message,
 * with the error code prefixed onto the message text.
 */
using iAnywhere.QAnywhere.StandAloneClient;


namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// Implementation of the QAException.
	/// </summary>
	class QAExceptionImpl : QAException
	{
		private int errCode;
		/// <summary>
		/// Stays -1 when the constructor used supplies no native code.
		/// </summary>
		private int nativeErrorCode = -1;
		/// <summary>
		/// Null unless the four-argument constructor is used.
		/// </summary>
		private string detailedMsg;

		/// <summary>
		/// For example, error code 1002 with message "read failed" gives the base message "[1002]
		/// read failed".
		/// </summary>
		public QAExceptionImpl(string message, int errorCode) : base("[" + errorCode + "] " + message)
		{
			errCode = errorCode;
		}

		public QAExceptionImpl(string message, int errorCode, int nativeErrorCode) : base("[" + errorCode + "] " + message)
		{
			errCode = errorCode;
			this.nativeErrorCode = nativeErrorCode;
		}
		
		public QAExceptionImpl(string message, int errorCode, int nativeErrorCode, string detailedMsg) : base("[" + errorCode + "] " + message)
		{
			errCode = errorCode;
			this.nativeErrorCode = nativeErrorCode;
			this.detailedMsg = detailedMsg;
		}

		public override int ErrorCode
		{
			get
			{
				return errCode;
			}
		}

		public override int NativeErrorCode
		{
			get
			{
				return nativeErrorCode;
			}
		}

		public override string DetailedMessage
		{
			get
			{
				return detailedMsg;
			}
		}
	}
}
