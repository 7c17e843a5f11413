/*
 * Forwards IGameDataCache calls to the static GameDataCache, so every instance shares one cache
 * state.
 */
namespace MatchLogic
{
    public class LegacyGameDataCache : IGameDataCache
    {
        public bool IsInitialized()
        {
            return GameDataCache.IsInitialized();
        }

        public void Clear()
        {
            GameDataCache.Clear();
        }

        public void AddCachedObjects( GameDataCacheMessage obj )
        {
            GameDataCache.AddCachedObjects( obj );
        }
    }
}
