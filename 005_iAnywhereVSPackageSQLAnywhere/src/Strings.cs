/*
 * Looks up localized strings by key from embedded resources, choosing the resource set from a
 * language code read once from the registry. GetLanguage fills the Language field when the type is
 * initialized. GetString then maps that code through GetResourceName to a resource base name, and
 * retries with the invariant resources if the lookup throws.
 */
using System;
using System.Resources;
using System.Reflection;
using Microsoft.Win32;

namespace iAnywhere.VSPackage.SQLAnywhere
{
   class Strings {
      /// <summary>
      /// Each constant is a resource key passed to GetString, so its value must match an entry name
      /// in the resources, which is not always the constant's name.
      /// </summary>
      public const string Err              = "Err";
      public const string ErrDupOpt                    = "ErrDupOpt";
      public const string ErrExclusiveOptMultiSpecified = "ErrExclusiveOptMultiSpecified";
      public const string ErrExclusiveOptMissing       = "ErrExclusiveOptMissing";
      public const string ErrOptArgMissing             = "ErrOptArgMissing";
      public const string ErrOptMissing                = "ErrOptMissing";
      public const string ErrSALocationNotFound        = "ErrSALocationNotFound";
      public const string ErrSARegKeyNotFound          = "ErrSARegKeyNotFound";
      public const string ErrUnrecognizedOpt           = "ErrUnrecognizedOpt";
      public const string MiscCancelled                = "MiscCancelled";
      public const string MiscExample                  = "MiscExample";
      public const string MiscFailed                   = "Failed";
      public const string MiscFoundVSInstance          = "MiscFoundVSInstance";
      public const string MiscInstalling               = "MiscInstalling";
      public const string MiscOptKey                   = "MiscOptKey";
      public const string MiscOpts                     = "MiscOpts";
      public const string MiscSucceeded                = "MiscSucceeded";
      public const string MiscUninstalling             = "MiscUninstalling";
      public const string OptUsageHelp                 = "OptUsageHelp";
      public const string OptUsageInstall              = "OptUsageInstall";
      public const string OptUsageLang                 = "OptUsageLang";
      public const string OptUsageLog                  = "OptUsageLog";
      public const string OptUsageSilent               = "OptUsageSilent";
      public const string OptUsageUninstall            = "OptUsageUninstall";
      public const string OptUsageUninstallAll         = "OptUsageUninstallAll";
      public const string OptUsageSaLocation           = "OptUsageSaLocation";
      public const string OptUsageVersion              = "OptUsageVersion";
      public const string VSNotFound                   = "VSNotFound";

      /// <summary>
      /// Set once, when the class is first used. Static initializers run in textual order, so
      /// GetLanguage runs before c_resourceName is assigned and must not read it.
      /// </summary>
      static public string Language = GetLanguage();

      /// <summary>
      /// Creates a new ResourceManager on every call; a key with no entry yields null rather than
      /// an exception.
      /// </summary>
      static public string GetString( string name ) {
         string s;
         ResourceManager rm;
         try {
            rm = new ResourceManager( GetResourceName(), Assembly.GetExecutingAssembly() );
            s = rm.GetString( name );
         } catch( Exception ) {
            // Any failure with the language-specific name retries once against the invariant base
            // resources; an exception thrown here reaches the caller.
            rm = new ResourceManager( c_resourceName, Assembly.GetExecutingAssembly() );
            s = rm.GetString( name );
         }
         return s;
      }

      static private string GetResourceName() {
         // Matching ignores case, so a Language of "FR" yields the base name plus ".fr", while
         // "en" or any unlisted value falls through to the base name.
         string[] langs = { "de", "fr", "ja", "zh" }; // invariant language goes in the base resource
         foreach( string lang in langs ) {
            if( 0 == String.Compare( lang, Language, true ) )
               return String.Format( "{0}.{1}", c_resourceName, lang );
         }
         return c_resourceName; // revert to using the invariant resource strings, which happened to be English (en).
      }

      /// <summary>
      /// Fetches the language registry string.
      /// </summary>
      static public string GetLanguage() {
         // The registry subkey to read is named by the assembly's major and minor version, e.g.
         // version 12.0.1.3152 gives "12.0".
         Version ver = Assembly.GetExecutingAssembly().GetName().Version;
         string version = ver.Major + "." + ver.Minor;

         // The current-user hive is searched before the machine hive, so a per-user Language
         // setting wins; either key may be absent and come back null.
         RegistryKey[] regkeys = {
            Registry.CurrentUser.OpenSubKey( @"SOFTWARE\Sybase\SQL Anywhere", false ),
            Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Sybase\SQL Anywhere", false )
         };

         foreach( RegistryKey key in regkeys ) {
            if( null != key ) {
               foreach( string subkeyname in key.GetSubKeyNames() ) {
                  // A subkey name must equal the version string exactly, with nothing extra after
                  // it.
                  if( version.Equals( subkeyname ) ) {
                     RegistryKey subkey = key.OpenSubKey( subkeyname );
                     if( null != subkey ) {
                        object oValue = subkey.GetValue( "Language" );
                        if( null != oValue  &&  oValue is string ) {
                           string language = (string)oValue;
                           // Recognized codes are compared without case and returned in lowercase,
                           // so "DE" in the registry becomes "de".
                           if ( 0 == String.Compare( "en", language, true ) ) {
                              return "en";
                           } else if ( 0 == String.Compare( "zh", language, true ) ) {
                              return "zh";
                           } else if ( 0 == String.Compare( "fr", language, true ) ) {
                              return "fr";
                           } else if ( 0 == String.Compare( "de", language, true ) ) {
                              return "de";
                           } else if ( 0 == String.Compare( "ja", language, true ) ) {
                              return "ja";
                           } else {
                              // Don't recognize it, keep enumerating
                              continue;
                           }
                        }
                     }
                  }
               }
            }
         }

         // Reached when no hive has a matching version subkey with a recognized string Language
         // value; "en" then selects the invariant resources in GetResourceName.
         return "en";
      }

      // member variables:

      static private string c_resourceName = "iAnywhere.VSPackage.SQLAnywhere.Strings";
   }
}
