/*
 * Turns a grouping of match entities into one number by reading the chosen card field from each
 * card and adding the results. GetVariableValue resolves the grouping and walks its entities. For
 * the two energy fields it defers to GetEnergyCount, which filters the card's energy string by the
 * configured energy types. When every entity is a card, the result carries the grouping, the
 * stored group filters the grouping reported, the field used, and whether any counted card is
 * private to the evaluating player.
 */
namespace MatchLogic {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Newtonsoft.Json;

    [Serializable]
    public class CardDataNumber : NumberVariable {
        /// <summary>
        /// Selects which per-card number GetVariableValue reads; NONE contributes nothing and any
        /// member not handled in the switch throws.
        /// </summary>
        public enum CardField {
            NONE,
            CardTotalHP,
            CardRemainingHP,
            CardCurrentDamageCounters,
            CardRetreatCost,
            CardToolLimit,
            CardAttachedTools,
            CardRemainingTools,
            CardPrizeValue,
            CardPreviousDamageApplied,
            CardPreviousDamageRecv,
            CardRemainingDamageCounters,
            CardPendingDamageApplied,
            CardPendingDamageRecv,
            CardAttachedEnergyCount,
            CardTimesEvolved,
            CardEnergyCount,
            CardPreviousDamageRecvThisTurn,
            CardPrizeValueSet,
            CardPrizeValueModification,
            CardPrizeValueFromCardSource
        }

        /// <summary>
        /// Without an initializer this starts as NONE, the enum's zero member, when the object is
        /// built in code.
        /// </summary>
        [JsonProperty]
        [DefaultValue(CardField.CardRetreatCost)]
        public CardField cardField;

        [JsonProperty]
        public EntityGrouping entityGrouping = new EntityGrouping();

        /// <summary>
        /// Filter for the two energy-count fields; only GetEnergyCount reads it.
        /// </summary>
        [JsonProperty]
        public List<EnergyType> energyTypes = new List<EnergyType>();

        [JsonConstructor]
        public CardDataNumber() { }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation) {
            EntityGroupingCalculationResult result = entityGrouping.CalculateEntitiesInGrouping(selfEntity, stateInformation);
            List<MatchEntity> cards = result.EntitiesInGrouping;
            List<EntityFilter> previousStoredGroupFilters = result.UsePreviousStoredGroupFilters;
            // An empty grouping yields 0 tagged with NONE, without any privacy check.
            if (cards.Count == 0) {
                return new CardDataNumberValue(0, entityGrouping, previousStoredGroupFilters, CardField.NONE);
            }
            int calcValue = 0;
            foreach (MatchEntity entity in cards) {
                // The first entity that is not a card stops the walk: the total summed so far is
                // returned, tagged NONE and without the private-card flag.
                if (!(entity is CardEntity)) {
                    return new CardDataNumberValue(calcValue, entityGrouping, previousStoredGroupFilters, CardField.NONE);
                }

                CardEntity card = entity as CardEntity;
                switch (cardField) {
                    case CardField.CardTotalHP:
                        calcValue += card.GetTotalHP(stateInformation);
                        break;

                    case CardField.CardRemainingHP:
                        calcValue += card.GetRemainingHP(stateInformation);
                        break;

                    case CardField.CardCurrentDamageCounters:
                        calcValue += card.damageCounters;
                        break;

                    case CardField.CardRetreatCost:
                        calcValue += card.GetRetreatCost(stateInformation);
                        break;

                    case CardField.CardToolLimit:
                        calcValue += card.GetToolLimit(stateInformation);
                        break;

                    case CardField.CardAttachedTools:
                        calcValue += card.attachedTools.Count;
                        break;
                    case CardField.CardRemainingTools:
                        // This goes negative when more tools are attached than the limit allows; a
                        // limit of 1 with 2 attached adds -1.
                        calcValue += card.GetToolLimit(stateInformation) - card.attachedTools.Count;
                        break;
                    case CardField.CardPrizeValue:
                        calcValue += card.GetPrizeValue(stateInformation);
                        break;
                    case CardField.CardPrizeValueSet:
                        calcValue += card.GetPrizeValueSetByStatusEffects(stateInformation);
                        break;

                    case CardField.CardPrizeValueModification:
                        calcValue += card.GetPrizeValueModificationsByStatusEffects(stateInformation);
                        break;
                    case CardField.CardPrizeValueFromCardSource:
                        calcValue += card.GetPrizeValueFromCardSource();
                        break;

                    // Metadata reads fall back to -1, so a card with no stored value lowers the
                    // total by one, and two such cards give -2.
                    case CardField.CardPreviousDamageApplied:
                        calcValue += card.GetMetaData<int>(MetaDataKey.CardPreviousDamageApplied, -1);
                        break;

                    case CardField.CardPreviousDamageRecv:
                        calcValue += card.GetMetaData<int>(MetaDataKey.CardPreviousDamageRecv, -1);
                        break;
                    case CardField.CardRemainingDamageCounters:
                        // Integer division drops the remainder, so 75 remaining HP adds 7.
                        calcValue += card.GetRemainingHP(stateInformation) / 10;
                        break;
                    case CardField.CardPendingDamageApplied:
                        calcValue += card.GetMetaData<int>(MetaDataKey.CardPendingDamageApplied, -1);
                        break;
                    case CardField.CardPendingDamageRecv:
                        calcValue += card.GetMetaData<int>(MetaDataKey.CardPendingDamageRecv, -1);
                        break;

                    case CardField.CardPreviousDamageRecvThisTurn:
                        calcValue += card.GetMetaData<int>(MetaDataKey.CardPreviousDamageRecvThisTurn, -1);
                        break;

                    case CardField.CardAttachedEnergyCount:
                        // Passing true counts symbols from GetTotalEnergy; the next case passes
                        // false and counts from GetEnergyValue.
                        calcValue += GetEnergyCount(card, stateInformation, true);
                        break;

                    case CardField.CardEnergyCount:
                        calcValue += GetEnergyCount(card, stateInformation, false);
                        break;

                    case CardField.CardTimesEvolved:
                        // Follows the chain of pre-evolution names through the attached cards in
                        // list order, counting each step.
                        string evolvesFrom = card.evolvesFrom;
                        int count = 0;
                        // This is a single pass. With evolvesFrom "B" and attached [B (from "A"),
                        // A (from "")], both match and the count is 2; if A came before B, A is
                        // skipped and the count is 1.
                        for (int i = 0; i < card.attachedDaldedor.Count; i++) {
                            CardEntity evolution = card.attachedDaldedor[i];
                            if (evolution.cardName.Equals(evolvesFrom)) {
                                evolvesFrom = evolution.evolvesFrom;
                                count++;
                                // An empty evolvesFrom marks the start of the chain, so the walk
                                // stops here.
                                if (evolvesFrom.Equals(string.Empty)) {
                                    break;
                                }
                            }
                        }
                        calcValue = count;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(cardField), "Unhandled CardField: " + cardField.ToString());
                    case CardField.NONE:
                        break;
                }
            }

            // A card counts as private when IsPrivate says so for the evaluating entity's owner,
            // and one such card marks the whole result.
            bool calculationInvolvedPrivateCards = cards.Any(entity => entity.IsPrivate(stateInformation.isActionOutcome, selfEntity.ownerPlayerId));
            return new CardDataNumberValue(calcValue, entityGrouping, previousStoredGroupFilters, cardField, calculationInvolvedPrivateCards);
        }

        /// <summary>
        /// Counts the energy symbols on a card that match energyTypes. The types are first mapped
        /// to single-letter codes. The card's energy string, in the form "{R}{W}{R}", is then
        /// stripped of "{" and split on "}", giving one symbol per entry.
        /// </summary>
        public int GetEnergyCount(CardEntity cardEntity, StateInformation stateInformation, bool attachedEnergy) {
            List<string> comparison = new List<string>();
            // NONE and Rainbow add no code, so a list holding only those behaves like an empty
            // filter and every symbol counts.
            foreach (EnergyType type in energyTypes) {
                switch (type) {
                    case EnergyType.Colorless:
                        comparison.Add("C");
                        break;

                    case EnergyType.Fire:
                        comparison.Add("R");
                        break;

                    case EnergyType.Grass:
                        comparison.Add("G");
                        break;

                    case EnergyType.Water:
                        comparison.Add("W");
                        break;

                    case EnergyType.Fighting:
                        comparison.Add("F");
                        break;

                    case EnergyType.Fairy:
                        comparison.Add("Y");
                        break;

                    case EnergyType.Darkness:
                        comparison.Add("D");
                        break;

                    case EnergyType.Lightning:
                        comparison.Add("L");
                        break;

                    case EnergyType.Dragon:
                        comparison.Add("N");
                        break;

                    case EnergyType.Metal:
                        comparison.Add("M");
                        break;

                    case EnergyType.Psychic:
                        comparison.Add("P");
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), "Unhandled EnergyType: " + type.ToString());
                    case EnergyType.NONE:
                    case EnergyType.Rainbow:
                        break;
                }
            }

            string totalEnergy = string.Empty;
            if (attachedEnergy) {
                totalEnergy = cardEntity.GetTotalEnergy(stateInformation);
            } else {
                totalEnergy = cardEntity.GetEnergyValue(stateInformation);
            }

            // "{R}{W}{R}" becomes "R}W}R}" and splits into R, W, R and a trailing empty entry.
            List<string> energySymbol = new List<string>(totalEnergy.Replace("{", "").Split('}'));
            // Remove drops only the first empty entry, which is the trailing one left by the final
            // "}"; an empty energy string leaves no entries at all.
            energySymbol.Remove("");
            energySymbol.RemoveAll(x => {
                // An empty filter keeps every symbol.
                if (comparison.Count == 0) {
                    return false;
                }

                foreach (var item in comparison) {
                    // A symbol is kept when it contains any filter code, and Colorless in the
                    // filter keeps every symbol. With the filter [Fire] and the symbols R, W, R,
                    // the count is 2.
                    if (x.Contains(item) || item.Equals("C")) {
                        return false;
                    }
                }

                return true;
            });
            return energySymbol.Count;
        }
    }
}
