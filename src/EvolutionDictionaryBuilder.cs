/*
 * Merges CardSource records into one CardEvolutionEntry per card name. BuildEvolutionDictionary
 * fills a fresh dictionary, and AddCardToDictionary can also be called one card at a time on a
 * caller's dictionary, as CardData does.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    /// <summary>
    /// A class to assemble a evolution dictionary from a set of CardSources
    /// </summary>
    public class EvolutionDictionaryBuilder
    {
        public Dictionary<string, CardEvolutionEntry> BuildEvolutionDictionary(List<CardSource> cards)
        {
            var tempEvolutionDictionary = new Dictionary<string, CardEvolutionEntry>();
            
            foreach (var cardSource in cards)
            {
                AddCardToDictionary(cardSource, tempEvolutionDictionary);
            }
            
            return tempEvolutionDictionary;
        }

        public void AddCardToDictionary(
            CardSource card,
            Dictionary<string, CardEvolutionEntry> evolutionDictionary)
        {
            // The key is cardName, not the source ID, so cards sharing a name merge: their
            // evolvesFrom, evolvesFromBase and evolvesInto sets are unioned.
            if (evolutionDictionary.TryGetValue(card.cardName, out var existingEntry))
            {
                existingEntry.AddEvolvesFrom(card.evolvesFrom);
                existingEntry.AddEvolvesFromBase(card.evolvesFromBase);
                existingEntry.AddEvolvesInto(card.evolvesInto);
                // Keeps the earliest date. The entry's date is DateTime.MaxValue while unset or
                // unparsable, so it is replaced only when the card's date is earlier.
                if (existingEntry.GetReleaseDateTime() > card.GetReleaseDateTime())
                {
                    existingEntry.SetReleaseDate(card.ReleaseDate);
                }
            }
            else
            {
                // Only a card listing evolvesFromBase creates an entry. A card without it is
                // skipped when first seen, but it still merges into an entry made earlier by
                // another card with the same name.
                if (card.evolvesFromBase == null || card.evolvesFromBase.Count <= 0)
                {
                    return;
                }
                
                evolutionDictionary.TryAdd(card.cardName, 
                    new CardEvolutionEntry(
                        card.evolvesFrom, 
                        card.evolvesFromBase, 
                        card.evolvesInto,
                        card.ReleaseDate));
            }
        }
    }
}
