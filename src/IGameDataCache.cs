/*
 * Game data cache that is filled from cache messages, cleared, and checked for initialization.
 */
namespace MatchLogic;

public interface IGameDataCache
{
    bool IsInitialized();

    void Clear();

    void AddCachedObjects(GameDataCacheMessage obj);

}
