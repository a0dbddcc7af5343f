// Stand-in for the database server's ADO.NET provider: its message resources, with the two
// messages the external environment looks up.
namespace Sap.Data.SQLAnywhere
{
    internal static class SARes
    {
        static string GetString( int id )
        {
            switch( id )
            {
                case 17572: return "Invalid method signature: '{0}'";
                case 17573: return "Invalid data type: '{0}'";
            }
            return null;
        }
    }
}
