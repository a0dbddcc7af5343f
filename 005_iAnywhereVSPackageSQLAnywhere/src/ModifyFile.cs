/*
 * Says whether a file change adds or removes an entry.
 */
namespace iAnywhere.VSPackage.SQLAnywhere
{
   enum ModifyFile {
      Add,
      Remove,
   }
}
