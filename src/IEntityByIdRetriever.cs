/*
 * Looks up a match entity by its string ID.
 */
namespace MatchLogic;

public interface IEntityByIdRetriever
{
    public MatchEntity GetEntityById(string id);
}
