/*
 * Plain JSON-serializable snapshots of derived match values: per-card figures with a per-action
 * usability map, and per-player limits, grouped into one object per operation.
 * MatchOperation.GetExtraMatchOperationData fills it, and duplicate checks compare its serialized
 * text, so field order and contents decide equality.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class ExtraCardEntityData
    {
        [JsonProperty]
        public string cardName;

        [JsonProperty]
        public int baseHp;
        [JsonProperty]
        public int modifiedHp;
        [JsonProperty]
        public int prizeVal;
        [JsonProperty]
        public int toolLimit;
        [JsonProperty]
        public int resistanceVal;
        [JsonProperty]
        public int weaknessVal;
        [JsonProperty]
        public int retreatCost;
        /// <summary>
        /// Keyed by action GUID; true when a dry run of that action on a copied operation could be
        /// performed.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, bool> testCardUseActions = new Dictionary<string, bool>();
    }

    [Serializable]
    public class ExtraPlayerEntityData
    {
        [JsonProperty]
        public string userName;

        [JsonProperty]
        public int supporterLimit;
        [JsonProperty]
        public int energyLimit;
        [JsonProperty]
        public int benchLimit;
    }

    [Serializable]
    public class ExtraMatchOperationData
    {
        [JsonProperty]
        public List<ExtraCardEntityData> extraCardEntityData = new List<ExtraCardEntityData>();
        [JsonProperty]
        public List<ExtraPlayerEntityData> extraPlayerEntityData = new List<ExtraPlayerEntityData>();
    }
}
