// Stand-in for the database server's ADO.NET provider: the connection that the server hands to
// the methods it runs in its external environment.
using Sap.Data.SQLAnywhere;

namespace Sap.SQLAnywhere.Server
{
    public static class SAServerSideConnection
    {
        public static SAConnection Connection { get; private set; }

        public static void SetConnection( SAConnection conn )
        {
            Connection = conn;
        }
    }
}
