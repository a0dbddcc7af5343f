/*
 * Forwards everything written to it, as UTF-16 text, to the native glue's console function along
 * with the parent handle it was given. The other TextWriter writes reach these overrides.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Sap
{
    /// <summary>
    /// the console of the methods the server runs: hands their text to the server.
    /// </summary>
    internal sealed class SAClrTextWriter : TextWriter
    {
        private IntPtr _parent;

        [DllImport( SAClrConsts.c_GlueDll, CharSet = CharSet.Unicode )]
        extern static void SAClrGlue_WriteConsole( IntPtr parent, String text );

        public SAClrTextWriter( IntPtr parent )
        {
            _parent = parent;
        }

        public override Encoding Encoding { get { return Encoding.Unicode; } }

        public override void Write( char value )
        {
            SAClrGlue_WriteConsole( _parent, value.ToString() );
        }

        public override void Write( String value )
        {
            if( value != null )
                SAClrGlue_WriteConsole( _parent, value );
        }

        /// <summary>
        /// Returning null gives this remoting object a lease that never expires.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
