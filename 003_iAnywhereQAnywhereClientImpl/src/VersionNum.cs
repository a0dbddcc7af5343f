/*
 * Holds the client version string as a compile-time constant.
 */
namespace iAnywhere.QAnywhere.ClientImpl
{
    public class VersionNum
    {
        public const string NUM = "12.0.1.4086";
    }
}
