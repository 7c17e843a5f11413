/*
 * Caches card sources and evolution entries keyed by string ID. Initialize loads both
 * dictionaries, CacheCards adds more sources, and Clear empties the cache. Callers can check
 * IsInitialized and IsCacheValid, read the cached data through read-only dictionaries, and query
 * the HP thresholds, a release date and a server flag.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic;

public interface ICardCache
{
    public void Initialize(Dictionary<string, CardSource> cardData,
        Dictionary<string, CardEvolutionEntry> evolutionData);
    public void Clear();
    public CardSource Get(string cardId);
    void CacheCards(params CardSource[] cardSources);
    void CacheCards(IEnumerable<CardSource> cardSources);
    bool IsInitialized();
    bool IsCacheValid();
    DateTime CardDataReleaseDate { get; set; }
    IReadOnlyDictionary<string, CardSource> CachedCards { get; }
    IReadOnlyDictionary<string, CardEvolutionEntry> CachedEvolutionEntries { get; }
    int LowestHPThreshold { get; }
    int HighestHPThreshold { get; }
    bool IsServer { get; }
}
