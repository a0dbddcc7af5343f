/*
 * Reads an INI-style text stream line by line and reports each section header and each key/value
 * line to an optional listener as soon as it is complete. Lines are trimmed, and lines beginning
 * with # or ; are skipped. A trailing backslash is dropped and the next line is joined onto the
 * current one before the joined text is interpreted.
 */
using System;
using System.IO;
using System.Text;

namespace iAnywhere.QAnywhere.ClientImpl
{
	internal class INIScanner
	{
		StreamReader rdr;
		INIScannerListener listener;

		public INIScanner() { }

		public INIScanner(StreamReader rdr) { 
			this.rdr = rdr;
		}

		public void SetINIScannerListener(INIScannerListener listener) {
			this.listener = listener;
		}

		public void Parse()
		{
			Parse(rdr);
		}

		/// <summary>
		/// Read errors surface as INIScannerException, and reading stops silently at end of stream.
		/// </summary>
		public void Parse(StreamReader reader) {
			StringBuilder buf = new StringBuilder();
			bool eventActive = false;
			while(true) {
				string line = null;
				try {
					line = reader.ReadLine();
				}
				catch(IOException e) {
					throw new INIScannerException(e.Message);
				}
				if(line == null) return;
				line = line.Trim();
				if( line.Length == 0) {
					eventActive = false;
					if( buf.Length == 0 )
						continue;
				}else if( eventActive ) {
					if( line[line.Length-1] == '\\' ) {
						buf.Append( line.Substring( 0, line.Length-1 ) );
						continue;
					}else {
						eventActive = false;
						buf.Append(line);
					}
				}else {
					if( line[0]=='#' || line[0]== ';' )
						continue;
					if( line[line.Length-1] == '\\' )
					{
						buf.Append( line.Substring( 0, line.Length-1 ) );
						eventActive = true;
						continue;
					}else {
						buf.Append(line);
					}
				}

				line = buf.ToString();
				buf.Remove(0, buf.Length);
				if(line.Length == 0) continue;
				if( line[0]=='[' )
				{
					int cb = line.IndexOf("]");
					if( cb==(-1) ) {
						throw new INIScannerException("Unterminated section");
					}
					// Text after the first ']' is ignored, e.g. "[ main ] x" reports the section
					// "main".
					string secName = line.Substring(1, cb-1).Trim();
					if( listener != null ) {
						listener.NewSection(secName);
					}
				}else {
					// Splits at the first '=' without trimming either side, so "a = b" gives key
					// "a " and value " b". A line with no '=' gives an empty key and the whole
					// line as the value.
					int ce = line.IndexOf("=");
					string key;
					string val;
					if( ce==(-1) ) {
						key = "";
						val = line;
					}else {
						key = line.Substring(0, ce);
						val = line.Substring(ce+1);
					}
					if( listener != null ) {
						listener.KeyValue(key,val);
					}
				}
			}
		}
	}
}
