// Stand-in for the database server's ADO.NET provider: the server's data types. The native glue
// stand-in (stubs/dbclrenv) knows them by these numbers.
namespace Sap.Data.SQLAnywhere
{
    public enum SADbType
    {
        BigInt = 1,
        Bit,
        DateTime,
        Decimal,
        Double,
        Float,
        Integer,
        LongBinary,
        LongVarchar,
        SmallInt,
        TinyInt,
        UniqueIdentifier,
        UnsignedBigInt,
        UnsignedInt,
        UnsignedSmallInt
    }
}
