/*
 * Returns the name of one serialized enum field, picked by staticStringType. Entity and match
 * state are not used, which allows the parameterless GetValue for IStaticStringVariable callers.
 * GameEndReason is the only case wrapped in brackets.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    public class StaticStringVariable : StringVariable, IStaticStringVariable {
        [JsonConstructor]
        public StaticStringVariable() { }
        
        /// <summary>
        /// Members have fixed numbers: NONE through CardFormat are 0 to 6, CoinFlipOutcome is set
        /// to 8, and the rest follow as 9 to 12, so no member has 7.
        /// </summary>
        public enum StaticStringType {
            NONE,
            ActionType,
            MatchEventType,
            EntityCategory,
            EntityCategoryPlayerSubset,
            EntityPosition,
            CardFormat,
            CoinFlipOutcome = 8,
            MatchMode,
            GameEndReason,
            ActionVFX,
            CardSpecializedState,
        }

        /// <summary>
        /// Selects which of the following fields GetValue reads; the others are ignored.
        /// </summary>
        [JsonProperty, DefaultValue(StaticStringType.ActionType)]
        public StaticStringType staticStringType;

        [JsonProperty, DefaultValue(ActionType.Ability)]
        public ActionType actionType;

        [JsonProperty, DefaultValue(CardFormat.Daldedor)]
        public CardFormat cardFormat;

        [JsonProperty, DefaultValue(MatchEventType.DuringEndTurn)]
        public MatchEventType matchEventType;

        [JsonProperty, DefaultValue(EntityCategory.OperationOrigin)]
        public EntityCategory entityCategory;

        [JsonProperty, DefaultValue(EntityCategoryPlayerSubset.Both)]
        public EntityCategoryPlayerSubset entityCategoryPlayerSubset;

        [JsonProperty, DefaultValue(EntityPosition.Active)]
        public EntityPosition entityPosition;

        [JsonProperty, DefaultValue(CoinFlipOutcome.Heads)]
        public CoinFlipOutcome coinFlipOutcome;

        [JsonProperty, DefaultValue(MatchMode.NONE)]
        public MatchMode matchMode;

        [JsonProperty, DefaultValue(GameEndReason.NONE)]
        public GameEndReason gameEndReason;

        [JsonProperty, DefaultValue(ActionVFX.NONE)]
        public ActionVFX actionVfx;

        [JsonProperty, DefaultValue(CardSpecializedState.NONE)]
        public CardSpecializedState cardSpecializedState;

        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
            return GetValue();
        }

        public string GetValue() {
            switch (staticStringType) {
                case StaticStringType.NONE:
                    // Returns the literal member name "NONE".
                    return staticStringType.ToString();
                case StaticStringType.ActionType:
                    return actionType.ToString();
                case StaticStringType.CardFormat:
                    return cardFormat.ToString();
                case StaticStringType.MatchEventType:
                    return matchEventType.ToString();
                case StaticStringType.EntityCategory:
                    return entityCategory.ToString();
                case StaticStringType.EntityCategoryPlayerSubset:
                    return entityCategoryPlayerSubset.ToString();
                case StaticStringType.EntityPosition:
                    return entityPosition.ToString();
                case StaticStringType.CoinFlipOutcome:
                    return coinFlipOutcome.ToString();
                case StaticStringType.MatchMode:
                    return matchMode.ToString();
                case StaticStringType.GameEndReason:
                    // The only bracketed case, e.g. "[NONE]" for the NONE reason.
                    return $"[{gameEndReason.ToString()}]";
                case StaticStringType.ActionVFX:
                    return actionVfx.ToString();
                case StaticStringType.CardSpecializedState:
                    return cardSpecializedState.ToString();
                default:
                    // Any number without a member, such as 7, throws here.
                    throw new ArgumentOutOfRangeException(nameof(staticStringType), $"Unhandled StaticStringType: {staticStringType.ToString()}");
            }
        }
    }
}
