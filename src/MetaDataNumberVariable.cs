/*
 * Sums one integer metadata entry across every entity in the grouping, so an empty grouping gives
 * 0. An entity without the entry adds -1, so two such entities give -2.
 */
namespace MatchLogic {
    using System;

    using Newtonsoft.Json;

    [Serializable]
    public class MetaDataNumberVariable : NumberVariable {
        [JsonProperty]
        [System.ComponentModel.DefaultValue(MetaDataKey.GameCurrentPlayer)]
        public MetaDataKey metaDataKey;

        [JsonProperty]
        public EntityGrouping entityGrouping = new EntityGrouping();

        [JsonConstructor]
        public MetaDataNumberVariable() { }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation) {
            var total = 0;
            foreach (MatchEntity entity in entityGrouping.GetEntities(selfEntity, stateInformation)) {
                total += entity.GetMetaData<int>(metaDataKey, -1);
            }

            return new MetaDataNumberVariableValue(total);
        }
    }
}
