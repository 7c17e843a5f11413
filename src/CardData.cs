/*
 * Serializable card catalog that keeps card sources keyed by cardSourceID and an evolution
 * dictionary keyed by card name. Both are built from one card list, or restored by Json.NET
 * through the empty constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class CardData
    {
        [JsonProperty("buildDate")]
        public string CardDataReleaseDate = string.Empty;

        [JsonProperty]
        private Dictionary<string, CardSource> cardDictionary = new Dictionary<string, CardSource>();

        [JsonProperty]
        private Dictionary<string, CardEvolutionEntry> evolutionDictionary = new Dictionary<string, CardEvolutionEntry>();

        [JsonConstructor]
        public CardData()
        {
        }

        public CardData(List<CardSource> cards)
        {
            cardDictionary.Clear();
            evolutionDictionary.Clear();
            var evolutionDictionaryBuilder = new EvolutionDictionaryBuilder();
            
            foreach (CardSource cardSource in cards)
            {
                // TryAdd keeps the first card with a given ID and skips later duplicates here, but
                // every card, duplicates included, still goes to the evolution builder.
                cardDictionary.TryAdd(cardSource.cardSourceID, cardSource);
                evolutionDictionaryBuilder.AddCardToDictionary(cardSource, evolutionDictionary);
            }
        }

        public Dictionary<string, CardSource> GetCardDictionary()
        {
            return cardDictionary;
        }

        public Dictionary<string, CardEvolutionEntry> GetEvolutionDictionary()
        {
            // A null read from JSON is replaced with an empty dictionary, which is stored and
            // returned.
            evolutionDictionary ??= new Dictionary<string, CardEvolutionEntry>();
            return evolutionDictionary;
        }
    }
}
