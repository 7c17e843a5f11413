/*
 * Base for values that evaluate to a string from an entity and match state. Subclasses override
 * GetValue, and this base version returns an empty string. The conditions, notes and
 * editorSettings fields are serialized here but not read by this class.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    public class StringVariable {
        /// <summary>
        /// Members carry explicit numbers that do not follow declaration order:
        /// SavedOperationVariable is 14 yet listed before OptionSelection at 11, and no member uses
        /// 2 to 5.
        /// </summary>
        public enum StringVariableType {
            NONE = 0,
            Explicit = 1,
            StatusEffect = 6,
            MetaData = 7,
            StaticStrings = 8,
            CardData = 9,
            UserData = 10,
            SavedOperationVariable = 14,
            OptionSelection = 11,
            ActionData = 12,
            Loc = 13,
            VFXAssetIdentifier = 15,
            SharedExplicit = 16,
            CoinFlipContextualOptionSelection = 17,
        }
            
        [JsonConstructor]
        public StringVariable() { }

        [JsonProperty]
        public List<ConditionalVariable> conditions = new List<ConditionalVariable>();

        [JsonProperty]
        public string notes = string.Empty;

        [JsonProperty]
        public string editorSettings = string.Empty;

        public virtual string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
            return string.Empty;
        }
    }
}
