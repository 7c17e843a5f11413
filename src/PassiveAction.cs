/*
 * Serializable data for a passive action built around one status effect, exposing its name, IDs,
 * type and flags through getters. It carries no conditions or sub-actions and no validity check of
 * its own.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class PassiveAction : IPassiveAction
    {
        /// <summary>
        /// Each new instance gets a fresh random GUID; on deserialization a stored actionGuid
        /// overwrites it after construction.
        /// </summary>
        [JsonProperty]
        public string actionGuid = Guid.NewGuid().ToString();

        [JsonProperty]
        public string actionSourceID = "";

        [JsonProperty]
        public string Notes { get; set; } = "";

        [JsonProperty]
        [DefaultValue(ActionType.Ability)] 
        public ActionType actionType;

        [JsonProperty]
        public string EffectName = "";

        [JsonProperty]
        public string overrideBodyLocID = "";

        [JsonProperty]
        public StatusEffect passiveEffect;

        [JsonProperty]
        public bool worksInSetup;

        [JsonProperty]
        public bool worksOutOfPlay;

        /// <summary>
        /// Marked NonSerialized, so it is not written out with the rest and a deserialized instance
        /// starts with it null.
        /// </summary>
        [NonSerialized] public AppliedStatusEffect originAppliedStatusEffect;

        public string GetName()
        {
            return EffectName;
        }

        public string GetActionGUID()
        {
            return actionGuid;
        }

        public string GetActionSourceID()
        {
            return actionSourceID;
        }

        public ActionType GetActionType()
        {
            return actionType;
        }

        public StatusEffect GetPassiveEffect()
        {
            return passiveEffect;
        }

        public bool GetWorksOutOfPlay()
        {
            return worksOutOfPlay;
        }

        public bool GetWorksInSetup()
        {
            return worksInSetup;
        }
    }
}
