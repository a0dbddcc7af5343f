using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;

namespace iAnywhere.VSIntegration.SQLAnywhere {

   /// <summary>
   /// A utility class to handle 64-bit versus 32-bit registry in 64-bit operating systems.
   /// </summary>
   class RegKeyUtil64 {
      // constants:

      const int KEY_READ = 131097;
      const int KEY_WRITE = 131078;
      const int KEY_WOW64_32KEY = 0x0200;
      const int KEY_WOW64_64KEY = 0x0100;
      public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr( 0x80000002 );
      public static UIntPtr HKEY_CURRENT_USER = new UIntPtr( 0x80000001 );

      // member methods:

      /// <summary>
      /// Native registry open, used since the RegistryKey constructor does not support a RegistryView.
      /// </summary>
      [DllImport( "advapi32.dll", CharSet = CharSet.Auto )]
      static extern int RegOpenKeyEx( UIntPtr hKey, string subKey, int ulOptions, int samDesired, out IntPtr hkResult );

      /// <summary>
      /// Indicates whether the operating system is 64-bit.
      /// </summary>
      static public bool IsWin64() {
         string arch64 = Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine );
         string arch32 = Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITEW6432", EnvironmentVariableTarget.Process );
         // cover both AMD64 and Itanium Processor Family
         if( 0 == String.Compare( "AMD64", arch64, true )
            || 0 == String.Compare( "IA64", arch64, true )
            || 0 == String.Compare( "AMD64", arch32, true ) // 32-bit wow, see Environment.Is64BitProcess property in .NET 4.0
            || 0 == String.Compare( "IA64", arch32, true ) // 32-bit wow
         )
            return true;
         return false;
      }

      /// <summary>
      /// Opens the requested sub-key of the specified registry key after modifying the sam access for Win64 platforms.
      /// </summary>
      static public RegistryKey RegKeyOpenEx64( UIntPtr hKeyRoot, string strKey, bool writable ) {
         return RegKeyOpenEx( hKeyRoot, strKey, KEY_READ | KEY_WOW64_64KEY, writable );
      }

      /// <summary>
      /// Opens the requested sub-key of the specified registry key after modifying the sam access for Win64 platforms.
      /// </summary>
      static public RegistryKey RegKeyOpenEx32( UIntPtr hKeyRoot, string strKey, bool writable ) {
         return RegKeyOpenEx( hKeyRoot, strKey, KEY_READ | KEY_WOW64_32KEY, writable );
      }

      /// <summary>
      /// Opens the requested sub-key of the specified registry key after modifying the sam access for Win64 platforms.
      /// </summary>
      static public RegistryKey RegKeyOpenEx( UIntPtr hKeyRoot, string strKey, int samDesired, bool writable ) {
         // P/Invoke into the Win32 registry API because the registry KEY constructor
         // from the .NET framework does not support the KEY_WOW64_ options.
         IntPtr hkResult;
         object rkey = null;
         int err = RegOpenKeyEx( hKeyRoot, strKey, 0, writable ? samDesired | KEY_WRITE : samDesired, out hkResult );
         if( err == 0 ) {

            // Using reflection we get around the protected constructor problem, this code creates:
            // private RegistryKey( Microsoft.Win32.SafeHandles.SafeRegistryHandle hkey, bool writable, RegistryView regView )

            Assembly asm = typeof( RegistryKey ).Assembly;
            Type type = asm.GetType( "Microsoft.Win32.SafeHandles.SafeRegistryHandle" );
            ConstructorInfo ci = FindConstructorInfo( type, "IntPtr", "Boolean" );
            object safeRegHandle = ci.Invoke( new object[] { hkResult, true } );

            type = typeof( RegistryKey );
            ci = FindConstructorInfo( type, "SafeRegistryHandle", "Boolean", "RegistryView" );
            if( HasRegistryView( ci ) ) {
               object regView = Enum.Parse( asm.GetType( "Microsoft.Win32.RegistryView" ), ( samDesired & KEY_WOW64_32KEY ) != 0 ? "Registry32" : "Registry64" );
               rkey = ci.Invoke( new object[] { safeRegHandle, writable, regView } );
            } else {
               rkey = ci.Invoke( new object[] { safeRegHandle, writable } );
            }
         }
         return rkey as RegistryKey;
      }

      static ConstructorInfo FindConstructorInfo( Type type, params string[] parmTypes ) {
         ConstructorInfo[] objConstructors = type.GetConstructors( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
         for( int i = 0; i < objConstructors.Length; i++ ) {
            ParameterInfo[] objParamInfo = objConstructors[i].GetParameters();
            if( objParamInfo.Length == parmTypes.Length || objParamInfo.Length == ( parmTypes.Length - 1 ) ) {
               for( int j = 0; j < objParamInfo.Length; j++ ) {
                  if( ! objParamInfo[j].ParameterType.Name.Equals( parmTypes[j] ) ) {
                     // The parameters don't match, so do not use this constructor..
                     return null;
                  }
               }
               return objConstructors[i];
            }
         }
         return null;
      }

      static bool HasRegistryView( ConstructorInfo ci ) {
         foreach( ParameterInfo pi in ci.GetParameters() )
            if( pi.ParameterType.Name.Equals( "RegistryView" ) )
               return true;
         return false;
      }
   }
}
