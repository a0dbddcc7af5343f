/*
 * Adds nothing to BaseRepository; only gives the history table its own type.
 */
namespace iAnywhere.QAnywhere.ClientImpl
{
    abstract class HistoryRepository : BaseRepository
    {
    }
}
