using Newtonsoft.Json;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MatchLogic
{
    /// <summary>
    /// Evolution links for one card name, together with the earliest release date seen for that
    /// name.
    /// </summary>
    [Serializable]
    public class CardEvolutionEntry
    {
        [JsonProperty, DefaultValue("")]
        public string releaseDate;

        // This is a collection of what a Daldedor (the key) will evolve from
        // Multiple; if it has multiple possible pre-evolutions to evolve from
        [JsonProperty]
        public HashSet<string> evolvesFrom = new HashSet<string>();

        // This is a collection of base cards that this Daldedor can evolve from (at least)
        [JsonProperty]
        public HashSet<string> evolvesFromBase = new HashSet<string>();

        // This is a collection of evolutions that a Daldedor (the key) can evolve into
        // Multiple; see bidoof; has multiple evolution paths
        [JsonProperty]
        public HashSet<string> evolvesInto = new HashSet<string>();
        
        [JsonConstructor]
        public CardEvolutionEntry()
        {
        }

        /// <summary>
        /// The sets are shared with the source entry rather than copied, so adding to one changes
        /// the other.
        /// </summary>
        public CardEvolutionEntry(CardEvolutionEntry cardEvolutionEntry)
        {
            evolvesFrom = cardEvolutionEntry.evolvesFrom;
            evolvesFromBase = cardEvolutionEntry.evolvesFromBase;
            evolvesInto = cardEvolutionEntry.evolvesInto;
            releaseDate = cardEvolutionEntry.releaseDate;
        }
        
        /// <summary>
        /// A null or empty evolvesFrom and null lists are ignored, which leaves the sets empty.
        /// </summary>
        public CardEvolutionEntry(
            string evolvesFrom,
            List<string> evolvesFromBase,
            List<string> evolvesInto,
            string releaseDate)
        {
            AddEvolvesFrom(evolvesFrom);
            AddEvolvesFromBase(evolvesFromBase);
            AddEvolvesInto(evolvesInto);
            SetReleaseDate(releaseDate);
        }

        /// <summary>
        /// MaxValue means "not parsed yet". A date that cannot be parsed also stays MaxValue, which
        /// sorts as latest.
        /// </summary>
        [NonSerialized]
        private DateTime releaseDateTime = DateTime.MaxValue;

        public void SetReleaseDate(string date)
        {
            releaseDate = date;
            // Resets the cache so the next GetReleaseDateTime parses the new string.
            releaseDateTime = DateTime.MaxValue; // invalidate the date
        }

        public void AddEvolvesFrom(string evolution)
        {
            if (String.IsNullOrEmpty(evolution))
            {
                return;
            }
            evolvesFrom.Add(evolution);
        }
        
        public void AddEvolvesInto(IEnumerable<string> evolutions)
        {
            if (evolutions == null)
            {
                return;
            }
            evolvesInto.UnionWith(evolutions);
        }
        
        public void AddEvolvesFromBase(IEnumerable<string> evolutions)
        {
            if (evolutions == null)
            {
                return;
            }
            evolvesFromBase.UnionWith(evolutions);
        }

        public DateTime GetReleaseDateTime()
        {
            // Parses once with the invariant culture and caches the result. An empty or
            // unparseable string returns MaxValue and is tried again on each call.
            if (releaseDateTime == DateTime.MaxValue &&
                !string.IsNullOrEmpty(releaseDate) &&
                DateTime.TryParse(releaseDate, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal, out var parsedDateTime))
            {
                releaseDateTime = parsedDateTime;
            }
            return releaseDateTime;
        }
    }
}
