/*
 * Base for every number source: subclasses override GetVariableValue, and the base version returns
 * 0.
 */
using System;

using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    public class NumberVariable {
        /// <summary>
        /// Add new Numbers/String options as needed
        /// </summary>
        public enum NumberVariableType {
            /// <summary>
            /// Each member has an explicit integer, so reordering the list does not change any
            /// member's value.
            /// </summary>
            NONE = 0,
            CardGroupCount = 4,
            Explicit = 5,
            MetaData = 6,
            SavedOperationVariable = 9,
            OptionSelection = 10,
            StatusEffect = 11,
            ActionData = 21,
            CardData = 14,
            UserData = 15,
            CoinFlip = 16,
            Addition = 17,
            Difference = 18,
            Multiplication = 19,
            EnumNumberVariable = 22,
            GameDataNumber = 23,
        }

        #region JSON_SETTINGS

        /// <summary>
        /// Free-text fields carried through JSON; nothing here reads them during evaluation.
        /// </summary>
        [JsonProperty]
        public string notes = "";

        [JsonProperty]
        public string editorSettings = "";

        #endregion

        public virtual NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation) {
            return new DefaultVariableValue(0);
        }
    }
}
