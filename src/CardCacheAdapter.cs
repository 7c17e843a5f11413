/*
 * Exposes the static CardCache through the ICardCache interface, so every instance reads and
 * writes the same shared state. Each instance also records, at construction, whether a given build
 * time is no later than the release date stored in CardCache.buildDate. IsCacheValid combines that
 * with CardCache's initialized flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace MatchLogic
{
    [System.Serializable]
    public class CardCacheAdapter : ICardCache
    {
        /// <summary>
        /// The release date is stored in CardCache.buildDate as text at whole-second precision, so
        /// any sub-second part is lost.
        /// </summary>
        [NonSerialized] 
        internal const string CardDataReleaseDateFormatString = "M/d/yyyy h:mm:ss tt";

        /// <summary>
        /// Computed once in a constructor; later changes to the stored release date leave it
        /// unchanged.
        /// </summary>
        [JsonProperty]
        private readonly bool _isDateProvidedIsBeforeOrEqualToCardCacheDate;
        
        [JsonIgnore]
        public IReadOnlyDictionary<string, CardSource> CachedCards => CardCache.CachedCards;

        [JsonIgnore]
        public IReadOnlyDictionary<string, CardEvolutionEntry> CachedEvolutionEntries => CardCache.CachedEvolutionData;
        public int LowestHPThreshold => CardCache.LowestHPThreshold;
        public int HighestHPThreshold => CardCache.HighestHPThreshold;
        
        [JsonConstructor]
        public CardCacheAdapter()
        {
            // DateTime.MinValue is no later than any date, so this is always true.
            _isDateProvidedIsBeforeOrEqualToCardCacheDate = DateTime.MinValue <= CardDataReleaseDate;
        }
        
        public CardCacheAdapter(DateTime buildTimeFromDataProvider)
        {
            // When buildDate is missing or unparsable, the release date reads as
            // DateTime.MinValue, so only a MinValue argument passes.
            _isDateProvidedIsBeforeOrEqualToCardCacheDate = buildTimeFromDataProvider <= CardDataReleaseDate;
        }

        public void Initialize(Dictionary<string, CardSource> cardData, Dictionary<string, CardEvolutionEntry> evolutionData)
        {
            CardCache.SetCache(cardData, evolutionData);
        }

        public void Clear()
        {
            CardCache.Clear();
        }
    
        public CardSource Get(string cardId)
        {
            return CardCache.Get(cardId);
        }

        public void CacheCards(params CardSource[] cardSources)
        {
            CacheCards(cardSources as IEnumerable<CardSource>);
        }

        public void CacheCards(IEnumerable<CardSource> cardSources)
        {
            CardCache.Add(cardSources);
        }

        public bool IsInitialized()
        {
            return CardCache.IsInitialized();
        }

        public bool IsCacheValid()
        {
            return CardCache.IsInitialized() && _isDateProvidedIsBeforeOrEqualToCardCacheDate;
        }

        public bool IsServer => CardCache.isServer;

        public DateTime CardDataReleaseDate
        {
            get => ParseBuildDate(CardCache.buildDate);
            set => CardCache.buildDate = value.ToString(CardDataReleaseDateFormatString, CultureInfo.InvariantCulture);
        }

        public static DateTime ParseBuildDate(string buildDateString)
        {
            // Parsing uses the exact format and the invariant culture; any mismatch yields
            // DateTime.MinValue instead of an exception.
            return DateTime.TryParseExact( buildDateString, CardDataReleaseDateFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime releaseDate ) ? releaseDate : DateTime.MinValue;
        }
    }
}
