/*
 * Parse error whose Message is either the text given at construction or a resource string naming
 * the bad token; the parameterless form leaves Message null.
 */
using System;

namespace iAnywhere.QAnywhere.ClientImpl
{
	internal class ParserException : Exception
	{
		internal ParserException(){}
		internal ParserException( string errMsg) : base(errMsg)
		{
			_errMsg = errMsg;
		}
        internal ParserException(Token t)
        {
            _errMsg = ResMan.GetString(ResID.PARSE_EXCEPTION_BADTOKEN, t.Value);
        }

		public override string Message {
			get { return _errMsg;}
		}

		string _errMsg;
	}
}
