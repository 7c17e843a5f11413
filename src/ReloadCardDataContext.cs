/*
 * Carries the card sources to use for a card-data reload. The JSON constructor starts from an
 * empty sequence, and each constructor stores a new list built from the sequence it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class ReloadCardDataContext
    {
        [JsonProperty] public List<CardSource> UpdatedCardSources { get; }

        [JsonConstructor]
        public ReloadCardDataContext() : this(Array.Empty<CardSource>())
        {
        }

        public ReloadCardDataContext(IEnumerable<CardSource> updatedCardSources)
        {
            UpdatedCardSources = updatedCardSources.ToList();
        }
    }
}
