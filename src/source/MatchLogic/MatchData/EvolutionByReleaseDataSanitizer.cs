using System;
using System.Collections.Generic;

namespace MatchLogic.source.MatchLogic.MatchData
{
    /// <summary>
    /// Hides evolution links to cards whose release time is after CurrentDateTime, or that have no
    /// entry in the dictionary.
    /// </summary>
    public class EvolutionByReleaseDataSanitizer : IEvolutionDataSanitizer
    {
        public DateTime CurrentDateTime { get; }

        private readonly IReadOnlyDictionary<string, CardEvolutionEntry> _evolutionDictionary;            

        public EvolutionByReleaseDataSanitizer(IReadOnlyDictionary<string, CardEvolutionEntry> evolutionDictionary, DateTime currentDateTime)
        {
            _evolutionDictionary = evolutionDictionary;
            CurrentDateTime = currentDateTime;
        }

        /// <summary>
        /// Returns the source unchanged when nothing needs hiding, a sanitized clone when some
        /// links are removed, and null for a null source, a card with no entry, or an unreleased
        /// card.
        /// </summary>
        public CardSource RetrieveSanitizeData(CardSource originalCardSource)
        {
            if (originalCardSource == null)
            {
                return null;
            }

            // If the card doesn't have an evolution requirement ignore it.
            if (originalCardSource.evolvesFromBase == null || originalCardSource.evolvesFromBase.Count == 0)
            {
                return originalCardSource;
            }

            // Check if the un-sanitized card evolution entry is available
            if (!_evolutionDictionary.TryGetValue(originalCardSource.cardName, out CardEvolutionEntry cardEvolution))
            {
                return null;
            }

            // If the card entry is not supposed to be out yet, ignore all evolution entries!
            if (cardEvolution.GetReleaseDateTime() > CurrentDateTime)
            {
                return null;
            }

            // Then sanitize all the entries that were not considered valid
            var cardSourceSanitizeEvolutionInto = new List<string>(cardEvolution.evolvesInto);
            bool hasBeenSanitized = false;
            // The loop runs over the entry's lists, not the card source's, so the clone gets the
            // dictionary's evolution lists, filtered.
            foreach (string evolvesIntoSubstring in cardEvolution.evolvesInto)
            {
                // If the card doesn't exist or it was releases in the future, remove it from the list
                if (!_evolutionDictionary.TryGetValue(evolvesIntoSubstring, out CardEvolutionEntry result) ||
                    result.GetReleaseDateTime() > CurrentDateTime)
                {
                    // RemoveAll also drops duplicates of the same name in one step.
                    cardSourceSanitizeEvolutionInto.RemoveAll(evoString => evoString == evolvesIntoSubstring);
                    hasBeenSanitized = true;
                }
            }

            var cardSourceSanitizeEvolutionBaseFrom = new List<string>(cardEvolution.evolvesFromBase);
            foreach (string evolvesFromBaseSubstring in cardEvolution.evolvesFromBase)
            {
                // If the card doesn't exist or it was releases in the future, remove it from the list
                if (!_evolutionDictionary.TryGetValue(evolvesFromBaseSubstring, out CardEvolutionEntry result) ||
                    result.GetReleaseDateTime() > CurrentDateTime)
                {
                    cardSourceSanitizeEvolutionBaseFrom.RemoveAll(evoString => evoString == evolvesFromBaseSubstring);
                    hasBeenSanitized = true;
                }
            }

            // A null or empty evolvesFrom has no entry unless "" is a key, so it normally resets
            // to empty and forces a clone.
            string evolvesFromString = originalCardSource.evolvesFrom ?? string.Empty;
            if (!_evolutionDictionary.TryGetValue(evolvesFromString, out CardEvolutionEntry singleResult) ||
                singleResult.GetReleaseDateTime() > CurrentDateTime)
            {
                evolvesFromString = string.Empty;
                hasBeenSanitized = true;
            }

            // Set all the validations
            if (!hasBeenSanitized)
            {
                // This card doesn't need sanitization, just return it
                return originalCardSource;
            }

            // The original is never mutated, so shared card sources stay intact.
            var copyCardSource = originalCardSource.Clone();
            copyCardSource.evolvesFromBase = cardSourceSanitizeEvolutionBaseFrom;
            copyCardSource.evolvesFrom = evolvesFromString;
            copyCardSource.evolvesInto = cardSourceSanitizeEvolutionInto;

            return copyCardSource;
        }
    }
}
