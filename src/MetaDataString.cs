/*
 * Joins the metaDataKey metadata of each entity in entityGrouping into a ';'-separated list. Each
 * value is wrapped in brackets unless it already starts with '[' and ends with ']'. Entities with
 * empty or null metadata add nothing, not even a separator, so values "a", "" and "[b]" give
 * "[a];[b]".
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    
    public class MetaDataString : StringVariable {
        [JsonProperty, DefaultValue(MetaDataKey.GameCurrentPlayer)]
        public MetaDataKey metaDataKey;
        
        [JsonProperty]
        public EntityGrouping entityGrouping = new EntityGrouping();

        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
            string strVal = "";
            foreach (MatchEntity matchEntity in entityGrouping.GetEntities(selfEntity, stateInformation)) {
                string metaData = matchEntity.GetMetaData<string>(metaDataKey);
                if (!string.IsNullOrEmpty(strVal) && !string.IsNullOrEmpty(metaData)) {
                    strVal += ";";
                }

                if (!string.IsNullOrEmpty(metaData)) {
                    if (metaData.StartsWith("[") && metaData.EndsWith("]")) {
                        strVal += metaData;
                    }
                    else {
                        strVal += "[" + metaData + "]";
                    }
                }
            }

            return strVal;
        }
    }
}
