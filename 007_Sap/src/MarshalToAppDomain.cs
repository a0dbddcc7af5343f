/*
 * Runs user methods inside a separate AppDomain: the loader creates this object there and calls it
 * through a remoting proxy. Load puts raw assembly bytes into that domain.
 * SetupServerSideConnection hands the database connection, once, to whichever server-side
 * connection type is found. ExecuteMethod then finds the class by assembly-name prefix and invokes
 * a public static method, caching the last type it found.
 */
using System;
using System.IO;
using System.Reflection;
using Sap.Data.SQLAnywhere;

namespace Sap
{
    public class MarshalToAppDomain : MarshalByRefObject
    {
        /// <summary>
        /// Cache key and value for the last lookup; ExecuteMethod reuses previous_type only when
        /// both strings match.
        /// </summary>
        string previous_className = null;
        string previous_str = null;
        Type previous_type = null;
        bool did_SetupServerSideConnection = false;
        /// <summary>
        /// Loads into the domain this object lives in, which is the child domain when reached
        /// through the proxy.
        /// </summary>
        public void Load(byte[] clsarray)
        {
            AppDomain.CurrentDomain.Load( clsarray );
        }
        /// <summary>
        /// args is passed by ref so that values the invoked method writes to out or ref parameters
        /// come back in the caller's array.
        /// </summary>
        internal object ExecuteMethod( String str, String className, TextWriter textWriter,
                                       String methodName, ref Object[] args )
        {
            Type type = null;
            if (previous_type == null || !previous_className.Equals(className) || !previous_str.Equals(str))
            {
                // The cache is cleared before the lookup so that it is not left half-updated if
                // FindType throws.
                previous_type = null;
                previous_className = null;
                type = FindType(str, className);
                previous_className = className;
                previous_str = str;
                previous_type = type;
            }
            else
            {
                type = previous_type;
            }
            // Console settings are per domain, so output is redirected here as well as in the
            // loader's domain.
            Console.SetOut(textWriter);
            Console.SetError(textWriter);
            // No target object is given, so only public static methods can be called.
            return type.InvokeMember( methodName,
                                      BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
                                      null, null, args );

        }
        /// <summary>
        /// The flag makes every call after the first a no-op, whatever connection is passed.
        /// </summary>
        internal void SetupServerSideConnection( SAConnection conn )
        {
            if (did_SetupServerSideConnection)
                return;

            //first figure out what .net version our server side connection lives in, so we know
            // what type to look for, then call the proper client-side SetConnection() function
            Assembly assembly = Assembly.GetAssembly(typeof(SAConnection));
            // Loads the provider assembly into this domain by name so that FindType can see it
            // among the loaded assemblies.
            AppDomain.CurrentDomain.Load(assembly.FullName);
            // The candidate assembly names are tried in order v4.5, v4.0, v3.5; the first one that
            // is loaded wins.
            Type serverSideConnType = FindType("Sap.Data.SQLAnywhere.v4.5", "Sap.SQLAnywhere.Server.SAServerSideConnection");
            if (serverSideConnType == null)
                serverSideConnType = FindType("Sap.Data.SQLAnywhere.v4.0", "Sap.SQLAnywhere.Server.SAServerSideConnection");
            if (serverSideConnType == null)
                serverSideConnType = FindType("Sap.Data.SQLAnywhere.v3.5", "Sap.SQLAnywhere.Server.SAServerSideConnection");
            serverSideConnType.InvokeMember("SetConnection",
                BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, new Object[] { conn });
            did_SetupServerSideConnection = true;
        }
        /// <summary>
        /// The match is on the full name followed by a comma. For example, "Tools" matches "Tools,
        /// Version=..." but not "ToolsExtra, ...". The first loaded assembly that matches is used.
        /// </summary>
        private Type FindType( String str, String className )
        {
            foreach( Assembly asm in AppDomain.CurrentDomain.GetAssemblies() )
            {
                if( asm.FullName.StartsWith( str + "," ) )
                {
                    // The second argument is true, so GetType throws if the assembly matches but
                    // lacks the class. A null result therefore means no assembly matched.
                    return asm.GetType( className, true );
                }
            }
            return null;
        }
        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the loader's proxy stays usable
        /// for its whole life.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
