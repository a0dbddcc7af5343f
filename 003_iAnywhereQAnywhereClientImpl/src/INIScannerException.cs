/*
 * Error raised by INIScanner for read failures and unterminated section headers.
 */
using System;

namespace iAnywhere.QAnywhere.ClientImpl
{
	internal class INIScannerException : Exception
	{
		public INIScannerException(string s) : base(s) {}
		public INIScannerException(string s, Exception e) : base(s,e) {}
	}
}
