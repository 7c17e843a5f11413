/*
 * Describes cards from entityGrouping as text, writing for each card the one property chosen by
 * cardField and joining cards with ';'. Only the first entity is used unless checkEntireGroup is
 * set, and non-card entities are skipped. During an action outcome with passPrivateConditions, a
 * card private to the current account writes "[PRIVATE]" instead. Each card's text is built
 * separately in tempStr, then bracketed when checkEntireGroup is set and the text does not already
 * start with '['.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using MatchLogic.Utils;
using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    public class CardDataStrings : StringVariable {
        /// <summary>
        /// Selects the property written per card. Most list-valued fields write each element as
        /// "[x]" joined with ';', while single values are written bare.
        /// </summary>
        public enum CardField {
            NONE,
            CardName,
            CardAttackNamesOnCard,
            Position,
            PrevPosition,
            PrevPositionThisTurn,
            EvolvesFrom,
            EvolvesFromBase,
            EvolvedFrom,
            EvolvedFromThisTurn,
            PossibleAttackNames,
            EnergyType,
            CardEntityID,
            CardRetreatCost,
            EvolvesInto,
            EvolveOverride,
            Resistance,
            Weakness,
            CardActiveSpecialConditionsLocIds,
            LastUsedAttackName,
        }
        
        [JsonConstructor]
        public CardDataStrings() { }

        [JsonProperty, DefaultValue(CardField.CardName)]
        public CardField cardField;

        /// <summary>
        /// False keeps only the first grouped entity and writes its text without added brackets.
        /// </summary>
        [JsonProperty]
        public bool checkEntireGroup;

        [JsonProperty]
        public EntityGrouping entityGrouping = new EntityGrouping();

        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
            List<MatchEntity> entities = entityGrouping.GetEntities(selfEntity, stateInformation);
            // No entities gives an empty string.
            if (entities.Count == 0) {
                return "";
            }

            StringBuilder str = new StringBuilder("");
            if (!checkEntireGroup && entities.Count > 1) {
                // Keeps index 0 only, so cards later in the group are never reached.
                entities.RemoveRange(1, entities.Count - 1);
            }

            foreach (MatchEntity matchEntity in entities) {
                if (matchEntity is CardEntity card) {
                    // A separator is added only if the text does not already end in ';'. For
                    // example, a first card writing "[a]", an empty second card and a third
                    // writing "[c]" give "[a];[c]". An empty last card leaves a trailing ';'.
                    if (str.Length > 0) {
                        if (!str[str.Length - 1].Equals(';')) {
                            str.Append(';');
                        }
                    }
                    
                    // All three conditions must hold; the card is then masked with "[PRIVATE]" and
                    // its field is not read.
                    if (stateInformation.isActionOutcome && stateInformation.passPrivateConditions && matchEntity.IsPrivate(stateInformation.isActionOutcome,stateInformation.matchOperation.playerOperation.accountID)) {
                        str.Append("[PRIVATE]");
                        continue;
                    }
                    
                    StringBuilder tempStr = new StringBuilder("");
                    switch (cardField) {
                        case CardField.NONE:
                            break;
                        case CardField.Position:
                            // Converts the card's current board position to a location before
                            // writing it.
                            tempStr.Append(EntityLocation.GetLocationFromBoardPos(card.currentPos).ToString());
                            break;
                        case CardField.CardName:
                            if (!string.IsNullOrEmpty(tempStr.ToString())) {
                                tempStr.Append(';');
                            }

                            tempStr.Append(card.cardName);
                            break;
                        case CardField.CardAttackNamesOnCard:
                            // Takes the card's own use actions (argument false), keeping only
                            // attacks, each written as "[name]".
                            foreach (MatchAction action in card.GetUseActions(false)) {
                                if (action.actionType == ActionType.Attack) {
                                    if (!string.IsNullOrEmpty(tempStr.ToString())) {
                                        tempStr.Append(';');
                                    }
                                    tempStr.Append("[");
                                    tempStr.Append(action.actionName);
                                    tempStr.Append("]");
                                }
                            }
                            break;
                        case CardField.CardEntityID:
                            tempStr.Append(card.entityID);
                            break;
                        case CardField.PrevPositionThisTurn:
                            // The metadata string is parsed as a BoardPos. If it is missing or
                            // does not parse, TryParse leaves pos at the default BoardPos, and
                            // that location is written.
                            Enum.TryParse(card.GetMetaData<string>(MetaDataKey.CardPrevBoardPosTurn), out BoardPos pos);
                            tempStr.Append(EntityLocation.GetLocationFromBoardPos(pos).ToString());
                            break;
                        case CardField.PrevPosition:
                            tempStr.Append(EntityLocation.GetLocationFromBoardPos(card.previousPos).ToString());
                            break;
                        case CardField.EvolvesFrom:
                            // Written as stored, without brackets.
                            tempStr.Append(card.evolvesFrom);
                            break;
                        case CardField.EvolvesFromBase:
                            // Each base name becomes "[name]", joined with ';'.
                            foreach (string evolveCard in card.evolvesFromBase) {
                                if (!string.IsNullOrEmpty(tempStr.ToString())) {
                                    tempStr.Append(';');
                                }
                                tempStr.Append("[");
                                tempStr.Append(evolveCard);
                                tempStr.Append("]");
                            }
                            break;
                        case CardField.EvolvedFrom:
                            // Reads the first attachedDaldedor entry; a card with none adds
                            // nothing.
                            if (card.attachedDaldedor.Count > 0) {
                                tempStr.Append(card.attachedDaldedor[0].cardName);
                            }
                            break;
                        case CardField.EvolvedFromThisTurn:
                            // The metadata value is written as stored.
                            tempStr.Append(card.GetMetaData<string>(MetaDataKey.CardEvolveThisTurn));
                            break;
                        case CardField.EvolvesInto:
                            foreach (string evolveCard in card.evolvesInto)
                            {
                                if (!string.IsNullOrEmpty(tempStr.ToString()))
                                {
                                    tempStr.Append(';');
                                }
                                
                                tempStr.Append("[");
                                tempStr.Append(evolveCard);
                                tempStr.Append("]");
                            }
                            break;
                        case CardField.EnergyType:
                            // The card may have more than one energy type; each is bracketed and
                            // joined with ';'.
                            foreach (EnergyType energyType in card.GetCardType(stateInformation)) {
                                if (!string.IsNullOrEmpty(tempStr.ToString())) {
                                    tempStr.Append(';');
                                }

                                tempStr.Append("[");
                                tempStr.Append(energyType);
                                tempStr.Append("]");
                            }
                            break;
                        case CardField.CardRetreatCost:
                            // Writes one "{C}" per point of retreat cost, so 2 gives "{C}{C}";
                            // zero or less writes nothing.
                            int retreatcost = card.GetRetreatCost(stateInformation);
                            for (int i = 0; i < retreatcost; i++) {
                                tempStr.Append("{C}");
                            }
                            break;
                        case CardField.EvolveOverride:
                            // Each active EvolveEffects strVal is bracketed with no ';' between
                            // them, e.g. "[x][y]".
                            foreach (AppliedStatusEffect appliedEvolveOverride in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(EvolveEffects), card, stateInformation)) {
                                tempStr.Append("[");
                                tempStr.Append(appliedEvolveOverride.strVal);
                                tempStr.Append("]");
                            }
                            break;
                        case CardField.Resistance:
                            foreach (EnergyType energyType in card.GetCardResistance(stateInformation)) {
                                if (!string.IsNullOrEmpty(tempStr.ToString())) {
                                    tempStr.Append(';');
                                }
                                tempStr.Append("[");
                                tempStr.Append(energyType);
                                tempStr.Append("]");
                            }
                            break;
                        case CardField.Weakness:
                            foreach (EnergyType energyType in card.GetCardWeakness(stateInformation)) {
                                if (!string.IsNullOrEmpty(tempStr.ToString())) {
                                    tempStr.Append(';');
                                }

                                tempStr.Append("[");
                                tempStr.Append(energyType);
                                tempStr.Append("]");
                            }
                            break;
                        case CardField.CardActiveSpecialConditionsLocIds:
                            // Only effects whose statusEffect is a SpecialConditionEffect are
                            // written, each as the ID that LocIdProvider returns for its
                            // effectTag.
                            foreach (AppliedStatusEffect condition in card.GetStatusEffectsOriginatingFromEntity(stateInformation, false, true, false)) {
                                if (condition.statusEffect is SpecialConditionEffect effect) {
                                    if (!string.IsNullOrEmpty(tempStr.ToString())) {
                                        tempStr.Append(';');
                                    }

                                    tempStr.Append("[");
                                    string locId = LocIdProvider.GetSpecialConditionLocId(effect.effectTag);

                                    tempStr.Append(locId);
                                    tempStr.Append("]");
                                }
                            }
                            break;
                        case CardField.LastUsedAttackName:
                            // The stored GUID may carry surrounding brackets, which are trimmed
                            // before the lookup. An empty value or an unknown GUID writes nothing.
                            string action_guid = card.GetMetaData<string>(MetaDataKey.CardLastUsedAttackID);
                            if (!string.IsNullOrEmpty(action_guid)) {
                                MatchAction usedAction = stateInformation.matchOperation.workingBoard.GetActionByGUID(action_guid.TrimStart('[').TrimEnd(']'));
                                if (usedAction != null) {
                                    tempStr.Append(usedAction.actionName);
                                }
                            }
                            break;
                        default:
                            // A cardField outside the listed members throws.
                            throw new ArgumentOutOfRangeException(nameof(cardField), $"Unhandled CardField: {cardField.ToString()}");
                    }

                    if (checkEntireGroup) {
                        if (tempStr.Length > 0) {
                            // Text already starting with '[' is left as is, so "Foo" becomes
                            // "[Foo]" but "[A];[B]" is unchanged; empty text stays empty.
                            if (!tempStr[0].Equals('[')) {
                                tempStr.Insert(0,"[");
                                tempStr.Append("]");
                            }
                        }
                    }

                    str.Append(tempStr);
                }
            }

            return str.ToString();
        }
    }
}
