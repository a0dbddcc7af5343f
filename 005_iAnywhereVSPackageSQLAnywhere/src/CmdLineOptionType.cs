/*
 * Lists the kinds of value a command-line option can take.
 */
namespace iAnywhere.VSPackage.SQLAnywhere
{
   enum CmdLineOptionType {
      Bool,
      String,
      StringArray,
   }
}
