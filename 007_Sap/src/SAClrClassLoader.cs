/*
 * Runs .NET methods on behalf of the database through a native glue library. The constructor gets
 * a native loader handle, creates a child AppDomain with a MarshalToAppDomain proxy, and sends
 * console output to the glue. Execute parses a method signature, loads the assembly bytes into the
 * child domain once per path, and connects once. It then pulls argument values from a native
 * descriptor, invokes the method through the proxy and writes arguments and the return value back
 * into the output descriptor. Failures are reported through SetError with -1; Dispose tears down
 * the glue and the domain.
 */
#region Using directives
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security;
using System.Security.Policy;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Sap.Data.SQLAnywhere;
using System.Threading;
#endregion

namespace Sap
{
    internal class SAClrClassLoader
    {
        private const int IDS_EE_CLR_INVALID_METHOD_SIGNATURE = 17572;
        private const int IDS_EE_CLR_INVALID_TYPE = 17573;

        /// <summary>
        /// Native loader handle from SAClrGlue_InitLoader; every glue call below takes it.
        /// </summary>
        private IntPtr _parent;
        private AppDomain _appDomain;
        private MarshalToAppDomain _marshal;
        /// <summary>
        /// Assembly paths already loaded into the child domain, keyed by the exact path text from
        /// the signature.
        /// </summary>
        private ArrayList _loadedAssemblies;
        private Regex _methodMatcher;
        private TextWriter _textWriter;
        private bool _setUpConnection;
        private SAClrConn _conn;
        private Thread _myThread;
        private Type _saRes;

        /// <summary>
        /// Glue entry points return a negative code or zero-or-more status, which Execute passes
        /// straight back to its caller.
        /// </summary>
        [DllImport( SAClrConsts.c_GlueDll, CharSet = CharSet.Unicode )]
        extern static IntPtr SAClrGlue_InitLoader( IntPtr sdkHandle );
        [DllImport( SAClrConsts.c_GlueDll, CharSet = CharSet.Unicode )]
        extern static void SAClrGlue_FiniLoader( IntPtr parent );
        [DllImport( SAClrConsts.c_GlueDll, CharSet = CharSet.Unicode )]
        extern static IntPtr SAClrGlue_GetConnection( IntPtr parent );
        [DllImport( SAClrConsts.c_GlueDll, CharSet = CharSet.Unicode )]
        extern unsafe static byte * SAClrGlue_GetAssembly( IntPtr loader, String assemblyName,
                                                            out int assemblySize );
        [DllImport( SAClrConsts.c_GlueDll, CharSet = CharSet.Unicode )]
        extern static int SAClrGlue_FreeAssembly( IntPtr loader );
        [DllImport( SAClrConsts.c_GlueDll, CharSet = CharSet.Unicode )]
        extern static int SAClrGlue_GetParameters( IntPtr loader, SADbType[] argTypes,
                                           int numArgs, SADbType returnType,
                                           out IntPtr parmArray );
        [DllImport( SAClrConsts.c_GlueDll, CharSet = CharSet.Unicode )]
        extern static int SAClrGlue_GetOutputDescriptor( IntPtr parent,
                                              out IntPtr parms );
        [DllImport( SAClrConsts.c_GlueDll, CharSet = CharSet.Unicode )]
        extern static int SAClrGlue_SetOutputDescriptor( IntPtr parent );
        [DllImport( SAClrConsts.c_GlueDll, CharSet = CharSet.Unicode )]
        extern static int SAClrGlue_SetError( IntPtr parent, String error );

        public SAClrClassLoader( IntPtr sdkHandle )
        {
            _parent = SAClrGlue_InitLoader( sdkHandle );

            _appDomain = AppDomain.CreateDomain("");
            // The proxy type is instantiated from the entry assembly, so that assembly must be
            // able to load in the child domain.
            _marshal = (MarshalToAppDomain)_appDomain.CreateInstanceAndUnwrap(
                       Assembly.GetEntryAssembly().FullName,
                       typeof(MarshalToAppDomain).FullName );

            _loadedAssemblies = new ArrayList();
            // The pattern skips any eight leading characters, then captures the assembly path
            // before the last usable "::", the class up to the final dot, the method name, the
            // text inside the parentheses and whatever follows them as the return type. For
            // example, "12345678C:\lib\Tools.dll::Tools.Math.Add(int, int)int" gives
            // "C:\lib\Tools.dll", "Tools.Math", "Add", "int, int" and "int".
            _methodMatcher = new Regex( @"^(........)(.*)\:\:(.*)\.([^\.]*)\(([^\)]*)\)(.*)",
                RegexOptions.Compiled );
            _textWriter = new SAClrTextWriter( _parent );
            Assembly saDataAssembly = Assembly.GetAssembly(typeof(SAConnection));
            // The resource class is non-public, so it is fetched by name with throwOnError true,
            // and GetResString calls it through reflection.
            _saRes = saDataAssembly.GetType( "Sap.Data.SQLAnywhere.SARes", true );
            Console.SetOut( _textWriter );
            Console.SetError( _textWriter );
        }

        public void Dispose()
        {
            // Once the proxy has set up a connection this returns at once; otherwise it pushes a
            // null connection into the child domain.
            _marshal.SetupServerSideConnection(null);
            SAClrGlue_FiniLoader( _parent );
            // Unload failures of every kind are swallowed so that Dispose always finishes clearing
            // the fields.
            try
            {
                AppDomain.Unload( _appDomain );
            }
            catch( ThreadInterruptedException )
            {
                //ignore
            }
            catch( CannotUnloadAppDomainException )
            {
                //ignore
            }
            catch( Exception )
            {
                //ignore
            }

            _appDomain = null;
            _loadedAssemblies = null;
            _methodMatcher = null;
            _textWriter = null;
            _saRes = null;
        }

        /// <summary>
        /// Returns a format string whose {0} is filled with the offending signature or type name.
        /// </summary>
        private String GetResString( int id )
        {
            return ((String)(_saRes.InvokeMember(  "GetString", BindingFlags.InvokeMethod |
                                                  BindingFlags.NonPublic | BindingFlags.Static,
                                                  null, null, new object[]{id} )));
        }
        /// <summary>
        /// Returns the glue's status, or -1 after any exception, with the message already passed to
        /// SAClrGlue_SetError.
        /// </summary>
        public int Execute( String methodSig )
        {
            int retCode = 0;
            Match match = null;

            try
            {
                match = _methodMatcher.Match(methodSig);
                if( !match.Success )
                {
                    throw new ArgumentException(
                        String.Format( GetResString( IDS_EE_CLR_INVALID_METHOD_SIGNATURE  ), methodSig ) );
                }
                GroupCollection groups = match.Groups;
                String assemblyName = groups[2].ToString();
                String className = groups[3].ToString();
                String methodName = groups[4].ToString();
                String argString = groups[5].ToString();
                String returnString = groups[6].ToString();

                 // First we have to ensure that the assembly has been
                 // properly loaded into the AppDomain. We also keep track
                 // of which aseemblies have been loaded in the current
                 // session.

                if( !_loadedAssemblies.Contains( assemblyName ) )
                    LoadAssembly( assemblyName );

                // Now we have to set up the ServerSideConnection in the AppDomain.

                if( !_setUpConnection )
                    SetupServerSideConnection();

                SADbType[] argTypes;
                bool hasReturn;
                bool hasResults;

                ParseArgTypes( argString, returnString,
                               out argTypes, out hasReturn, out hasResults );
                // The return type and the IDataReader[] marker take slots in argTypes but are not
                // passed as input arguments. For example, "(int, int)int" gives 3 types and 2
                // actual arguments.
                int actualArgs = argTypes.Length;
                if( hasReturn ) actualArgs--;
                if( hasResults ) actualArgs--;
                // With results, one extra trailing slot holds the data reader array that the
                // method fills.
                object[] args = new Object[hasResults?actualArgs+1:actualArgs];
                IntPtr descriptorPtr;

                // The return type is sent separately, or -1 when there is none, and the native
                // side returns the input values through descriptorPtr.
                retCode = SAClrGlue_GetParameters( _parent, argTypes, actualArgs,
                                                   hasReturn ? argTypes[argTypes.Length - 1] :
                                                     (SADbType)(-1),  out descriptorPtr );
                if( retCode < 0 )
                    return retCode;
                DescriptorCollection desc = SAClrMain.GetDescriptor( descriptorPtr );

                // The loop runs over desc.Count, which must not exceed args.Length. DBNull becomes
                // a plain null for the managed method.
                for( int i = 0; i < desc.Count; ++i )
                {
                    if( desc[i].Value == DBNull.Value )
                        args[i] = null;
                    else
                        args[i] = desc[i].Value;
                }              
                // Readers left from an earlier call are closed and the cursor is rewound before
                // the method gets the shared array.
                if (hasResults)
                {
                    _conn.ResetDataReaders();
                    args[args.Length - 1] = _conn.DataReaders;
                }
                object retValue = null;
                // Reduces a path such as "C:\lib\Tools.dll" to "Tools" (case-insensitive
                // extension), which FindType matches against loaded assembly names.
                Match fileMatch = Regex.Match(assemblyName, @".*\\([^\\]*)\.dll$", RegexOptions.IgnoreCase);
                String assemblyFileOnly = fileMatch.Groups[1].ToString();
                _marshal.SetupServerSideConnection(_conn.Connection);
                retValue = _marshal.ExecuteMethod(assemblyFileOnly, className, _textWriter, methodName, ref args );
                // Rolls back any transaction reported by a new command on the connection, so the
                // invoked method's uncommitted work is not kept.
                SAConnection conn = _conn.Connection;
                // If there is an open transaction, do a rollback on it
                SACommand cmd = conn.CreateCommand();
                if (cmd.Transaction != null)
                    cmd.Transaction.Rollback();
                cmd.Dispose();
                // The output descriptor is filled only if the glue returns one; argument values,
                // now possibly changed by out or ref parameters, are copied back positionally.
                retCode = SAClrGlue_GetOutputDescriptor( _parent, out descriptorPtr );
                if( descriptorPtr != IntPtr.Zero )
                {
                    desc = SAClrMain.GetDescriptor( descriptorPtr );
                    for( int i = 0; i < desc.Count; ++i )
                    {
                        desc[i].Value = args[i];
                        desc[i].Direction = Descriptor.INPUT;
                    }
                    if( hasReturn )
                    {
                        // The return value goes in the slot just past the arguments.
                        desc[args.Length].Value = retValue;
                        desc[args.Length].Direction = Descriptor.INPUT;
                    }
                }
                // The method may have replaced the array, so the connection keeps whatever it now
                // holds for DescribeNextResultSet.
                if (hasResults)
                    _conn.DataReaders = (IDataReader[])args[args.Length - 1];

                retCode = SAClrGlue_SetOutputDescriptor( _parent );
            }
            catch( Exception exc )
            {
                // The innermost exception is used because reflection invocation wraps the method's
                // own exception.
                while (exc.InnerException != null)
                    exc = exc.InnerException;
                // Console is redirected to the glue writer, so the trace and message go to the
                // database side.
                Console.WriteLine(exc.StackTrace);
                Console.WriteLine( exc.Message );
                SAClrGlue_SetError( _parent, exc.Message );
                retCode = -1;
            }
            return retCode;
        }

        /// <summary>
        /// Reads the whole file and passes raw bytes, so the child domain loads from memory rather
        /// than the path; the path is recorded only after a successful load.
        /// </summary>
        private void LoadAssembly( String assemblyName )
        {
            FileInfo file = new FileInfo(assemblyName);
            long fileSize = file.Length;
            BinaryReader reader = new BinaryReader( new FileStream(assemblyName,FileMode.Open,FileAccess.Read));
            byte[] bArray = reader.ReadBytes((int)fileSize);
            reader.Close();
            _marshal.Load( bArray );
            _loadedAssemblies.Add( assemblyName );
        }

        /// <summary>
        /// Runs once per loader; later calls to Execute reuse _conn.
        /// </summary>
        private void SetupServerSideConnection()
        {
            // Get the connection object from the database and convert it
            // to our C# object.

            IntPtr ptrConn = SAClrGlue_GetConnection( _parent );
            _conn = SAClrMain.GetConnection( ptrConn );

            _setUpConnection = true;
        }

        /// <summary>
        /// Matching ignores case. Any type not listed, including IDataReader[], throws here, so
        /// ParseArgTypes must filter that marker first.
        /// </summary>
        private SADbType GetTypeFromString( String str )
        {
            switch( str.ToLower() )
            {
                case "long":
                    return SADbType.BigInt;
                case "byte[]":
                    return SADbType.LongBinary;
                case "bool":
                    return SADbType.Bit;
                case "datetime":
                    return SADbType.DateTime;
                case "double":
                    return SADbType.Double;
                case "float":
                    return SADbType.Float;
                case "int":
                    return SADbType.Integer;
                case "short":
                    return SADbType.SmallInt;
                case "decimal":
                    return SADbType.Decimal;
                case "string":
                    return SADbType.LongVarchar;
                case "byte":
                    return SADbType.TinyInt;
                case "guid":
                    return SADbType.UniqueIdentifier;
                case "ulong":
                    return SADbType.UnsignedBigInt;
                case "uint":
                    return SADbType.UnsignedInt;
                case "ushort":
                    return SADbType.UnsignedSmallInt;
                default:
                    throw new ArgumentException(
                            String.Format( GetResString( IDS_EE_CLR_INVALID_TYPE ), str ) );
            }
        }

        /// <summary>
        /// The IDataReader[] entry leaves its slot at the default type, and the offsets in Execute
        /// rely on it being the last listed parameter. For example, "int, IDataReader[]" with no
        /// return gives a 2-slot array with hasResults true.
        /// </summary>
        private void ParseArgTypes( String argString, String returnString,
                                    out SADbType[] argTypes, out bool hasReturn, out bool hasResults )
        {
            argTypes = null;
            hasResults = false;
            hasReturn = ( (returnString != null) && (returnString.Length > 0) );
            argString = argString.Trim();
            if( argString.Length > 0 )
            {
                // Types are split on commas only, so each piece is trimmed and any "out " or "ref
                // " prefix is stripped before lookup.
                String[] strTypes = argString.Split(",".ToCharArray());
                if( hasReturn )
                    argTypes = new SADbType[strTypes.Length+1];
                else
                    argTypes = new SADbType[strTypes.Length];
                for( int i = 0; i < strTypes.Length; ++i )
                {
                    String str = strTypes[i].Trim();
                    if( str == "IDataReader[]" )
                    {
                        hasResults = true;
                    }
                    else if( str.StartsWith("out ") == true ||
                             str.StartsWith("ref ") == true )
                    {
                        argTypes[i] = GetTypeFromString( str.Substring(4) );
                    }
                    else
                    {
                        argTypes[i] = GetTypeFromString( str );
                    }
                }
            }
            if( hasReturn )
            {
                // With no parameters and a return type, the array holds just the return slot.
                if( argTypes == null  )
                    argTypes = new SADbType[1];
                argTypes[argTypes.Length-1] = GetTypeFromString( returnString.Trim() );
            }
            else
            {
                if( argTypes == null )
                    argTypes = new SADbType[0];
            }
        }

        /// <summary>
        /// Interrupts the thread last recorded by SetThread, so SetThread must have been called
        /// first.
        /// </summary>
        internal int Interrupt()
        {
            _myThread.Interrupt();
            return 0;
        }

        /// <summary>
        /// The native argument is ignored; the calling managed thread is what gets recorded.
        /// </summary>
        internal int SetThread( IntPtr currentThread )
        {
            _myThread = Thread.CurrentThread;
            return 0;
        }
    }
}
