/*
 * Adds nothing to BaseRepository; only gives the message property table its own type.
 */
namespace iAnywhere.QAnywhere.ClientImpl
{
    abstract class MessagePropsRepository : BaseRepository
    {
    }
}
