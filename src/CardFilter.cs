/*
 * Decides whether a match entity passes one card-based check, chosen by filterType and set up
 * through fields that Json.NET serializes. ContainedInFilter runs its steps in order. It handles
 * owner checks first, then rejects entities that are not cards and applies the private-card rules.
 * Next it lets the injected ICardFilterEvaluator decide, and runs its large switch only when that
 * evaluator is a NullCardFilterEvaluator. Set-based cases build a working set from the filter's
 * own lists or, with useEntityGrouping, from the cards in comparisonEntityGrouping, then test the
 * card against that set. Two further methods pass the filter's type and lists into
 * ConditionParameters and build localisation parameters that describe the filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using static MatchLogic.NumberConditional;

namespace MatchLogic
{
    /// <summary>
    /// One instance configures a single check through filterType, and most fields matter only to
    /// some types; for example, energyTypes serves as the local list for three different cases.
    /// </summary>
    public class CardFilter : EntityFilter
    {
        /// <summary>
        /// Supplies the evaluator that is consulted before the switch; it is assigned once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly ICardFilterEvaluatorFactory _cardFilterEvaluatorFactory;

        /// <summary>
        /// When true, the set-based cases (properties, energy type, format, stage and the two other
        /// energy-list cases) build their match set from the cards that comparisonEntityGrouping
        /// resolves and ignore the matching local list; PlayableAsCardFormat always uses
        /// cardFormats.
        /// </summary>
        [JsonProperty]
        public bool useEntityGrouping;
        /// <summary>
        /// The DefaultValue attribute is metadata for Json.NET's default-value handling and does
        /// not initialise the field, so a CardFilter built in code starts at the enum's zero value,
        /// NONE.
        /// </summary>
        [JsonProperty]
        [DefaultValue(CardFilterType.CardFormat)] 
        public CardFilterType filterType;
        /// <summary>
        /// Operator for the numeric cases and CardToolSlotsRemaining; the card's number is the left
        /// operand and the resolved compareValueTotal is the right one.
        /// </summary>
        [JsonProperty]
        public NumberConditional.ConditionalType numberConditionalType = NumberConditional.ConditionalType.Equal;
        /// <summary>
        /// Resolved against selfEntity on every evaluation; if this field is null, the card's
        /// number is compared with 0.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal compareValueTotal = new NumberVariableTotal();
        /// <summary>
        /// Passed through to NumberCompare in every numeric comparison.
        /// </summary>
        [JsonProperty]
        public List<int> containedValueList = new List<int>();
        [JsonProperty]
        public List<CardProperty> cardProperties = new List<CardProperty>();
        [JsonProperty]
        public List<EnergyType> energyTypes = new List<EnergyType>();
        [JsonProperty]
        public List<CardStage> cardStages = new List<CardStage>();
        [JsonProperty]
        public List<CardFormat> cardFormats = new List<CardFormat>();
        /// <summary>
        /// Operator for the name cases and CardSourceID; the value from the card is the left
        /// operand.
        /// </summary>
        [JsonProperty]
        public StringConditional.ConditionalType stringConditionalType = StringConditional.ConditionalType.Equal;
        /// <summary>
        /// Right-hand value for the string cases; it also feeds the BelongsToTrainer evaluator
        /// built by the factory and the text that GetFilterLocParams produces.
        /// </summary>
        [JsonProperty]
        public StringVariableTotal stringVariableTotal = new StringVariableTotal();

        /// <summary>
        /// Selects which player's cards pass a CardOwner filter and which wording
        /// GetFilterLocParams emits; as with filterType, the attribute does not set the field.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EntityCategoryPlayerSubset.Both)]
        public EntityCategoryPlayerSubset player;
        /// <summary>
        /// Target for the three position cases, which compare it for exact equality; the attribute
        /// does not initialise it to Hand.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EntityPosition.Hand)]
        public EntityPosition entityPosition;
        /// <summary>
        /// Resolved again against selfEntity on each check, but only when useEntityGrouping is
        /// true.
        /// </summary>
        [JsonProperty]
        public EntityGrouping comparisonEntityGrouping = new EntityGrouping();
        /// <summary>
        /// Sub actions that CardWouldBeKnockedOutByAction runs in a simulation before it asks
        /// whether the card is knocked out.
        /// </summary>
        [JsonProperty]
        public List<SubAction> koCheckSubActions = new List<SubAction>();

        /// <summary>
        /// Json.NET uses this constructor, so every deserialized filter gets the default
        /// CardFilterEvaluatorFactory.
        /// </summary>
        [JsonConstructor]
        public CardFilter()
            : this(new CardFilterEvaluatorFactory())
        {
        }

        /// <summary>
        /// Lets callers inject another factory; ContainedInFilter calls it for every card entity
        /// that gets past the private-card checks, so it must not be null.
        /// </summary>
        public CardFilter(ICardFilterEvaluatorFactory cardFilterEvaluatorFactory)
        {
            _cardFilterEvaluatorFactory = cardFilterEvaluatorFactory;
        }

        /// <summary>
        /// Gives the raw answer for one entity; notFilter is applied by FilterList, not here. The
        /// order of steps matters: owner check, card type test, private-card rules, injected
        /// evaluator, and then the per-type switch.
        /// </summary>
        public override bool ContainedInFilter(MatchEntity comparisonEntity, MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            // Checked before the card type test so that owner filters also work on entities that
            // are not cards.
            if (this.filterType == CardFilterType.CardOwner)
            {
                return MatchUtils.IsPlayerMatch(player, comparisonEntity, selfEntity, stateInformation);
            }

            // Every remaining filter type needs card data, so any entity that is not a card fails.
            if (!(comparisonEntity is CardEntity ce))
            {
                return false;
            }

            // A private card in an action outcome skips all card checks and passes when
            // passPrivateConditions is set; this test must come before the next one, which would
            // otherwise reject the same card.
            if (stateInformation.isActionOutcome && stateInformation.passPrivateConditions && ce.IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID))
            {
                return true; // if this private card is involved in the outcome and we're checking private conditions, count it
            }

            if (stateInformation.isActionOutcome && ce.IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID))
            {
                return false; // private cards aren't in hand or elsewhere (deck!)
            }
            
            // With the default factory only BelongsToTrainer gets a real evaluator. Any evaluator
            // other than NullCardFilterEvaluator decides the result on its own, and the switch is
            // skipped.
            ICardFilterEvaluator cardFilterEvaluator = _cardFilterEvaluatorFactory.GetCardFilterEvaluator(this, selfEntity, stateInformation);

            if (!(cardFilterEvaluator is NullCardFilterEvaluator))
            {
                return cardFilterEvaluator.CardMatchesFilter(ce);
            }

            switch (filterType)
            {
                case CardFilterType.CardProperties:
                {
                    // A card with no property list fails regardless of what the working set holds.
                    if (ce.cardProperties == null)
                    {
                        return false;
                    }

                    // Collects the properties to accept: the union over every grouped card,
                    // skipping cards whose list is null, or else the local cardProperties. If the
                    // set is empty, no card can pass.
                    HashSet<CardProperty> workingSet = new HashSet<CardProperty>();
                    if (useEntityGrouping)
                    {
                        foreach (var eg in comparisonEntityGrouping.GetEntities(selfEntity, stateInformation))
                        {
                            if (eg is CardEntity cardEntity && cardEntity.cardProperties != null)
                            {
                                foreach (var cp in cardEntity.cardProperties)
                                {
                                    workingSet.Add(cp);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Use local entity
                        foreach (var cp in cardProperties)
                        {
                            workingSet.Add(cp);
                        }
                    }

                    // The card passes on its first property that is in the set or that one of the
                    // two umbrella rules below covers.
                    foreach (var cardProp in ce.cardProperties)
                    {
                        if (workingSet.Contains(cardProp))
                        {
                            return true;
                        }

                        // Asking for V also accepts VMax, VUnion and VStar; for example, the set
                        // {V} and a card whose only property is VStar passes.
                        if (workingSet.Contains(CardProperty.V)
                            && (cardProp == CardProperty.VMax || cardProp == CardProperty.VUnion || cardProp == CardProperty.VStar))
                        {
                            return true;
                        }

                        // In the same way, ExLower accepts MegaEvolutionEx, but a set holding only
                        // MegaEvolutionEx does not accept ExLower.
                        if (workingSet.Contains(CardProperty.ExLower) && cardProp == CardProperty.MegaEvolutionEx)
                        {
                            return true;
                        }
                    }

                    return false;
                }
                case CardFilterType.CardEnergyType: // Type (fire)
                {
                    // Energy types to accept come from every grouped card's GetCardType or from
                    // the local energyTypes. The card passes if its own types share at least one
                    // member with this set, and fails if either side is empty.
                    HashSet<EnergyType> workingSet = new HashSet<EnergyType>();
                    if (useEntityGrouping)
                    {
                        foreach (var eg in comparisonEntityGrouping.GetEntities(selfEntity, stateInformation))
                        {
                            if (eg is CardEntity cardEntity)
                            {
                                foreach (var energyType in cardEntity.GetCardType(stateInformation))
                                {
                                    workingSet.Add(energyType);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Use local entity
                        foreach (var eType in energyTypes)
                        {
                            workingSet.Add(eType);
                        }
                    }

                    foreach (var eType in ce.GetCardType(stateInformation))
                    {
                        if (workingSet.Contains(eType))
                        {
                            return true;
                        }
                    }

                    return false;
                }
                case CardFilterType.CardFormat:
                {
                    // Formats to accept; with grouping, each grouped card adds the single format
                    // it has on the working board.
                    HashSet<CardFormat> entityFormatTypes = new HashSet<CardFormat>();
                    if (useEntityGrouping)
                    {
                        foreach (var eg in comparisonEntityGrouping.GetEntities(selfEntity, stateInformation))
                        {
                            if (eg is CardEntity cardEntity)
                            {
                                entityFormatTypes.Add(cardEntity.GetCardFormat(stateInformation.matchOperation.workingBoard));
                            }
                        }
                    }
                    else
                    {
                        // Use local entity
                        foreach (var cf in cardFormats)
                        {
                            entityFormatTypes.Add(cf);
                        }
                    }

                    // AllTrainers directly accepts the five trainer formats listed below; for
                    // example, the set {AllTrainers} and a TrainerTool card passes here. Every
                    // other card still goes on to IsCardFormat.
                    if (entityFormatTypes.Contains(CardFormat.AllTrainers))
                    {
                        var cardFormat = ce.GetCardFormat(stateInformation.matchOperation.workingBoard);

                        if (entityFormatTypes.Contains(cardFormat) || cardFormat == CardFormat.TrainerItem
                            || cardFormat == CardFormat.TrainerStadium || cardFormat == CardFormat.TrainerSupporter ||
                            cardFormat == CardFormat.TrainerTool || cardFormat == CardFormat.TrainerItemDaldedor)
                        {
                            return true;
                        }
                    }

                    // For every card not accepted above, the checker for the current rule set
                    // decides.
                    return IsCardFormat(stateInformation, ce, entityFormatTypes);
                }
                case CardFilterType.PlayableAsCardFormat:
                {
                    // Always uses the local cardFormats, so useEntityGrouping has no effect on
                    // this case.
                    HashSet<CardFormat> entityFormatTypes = new HashSet<CardFormat>();
                    foreach (var cf in cardFormats)
                    {
                        entityFormatTypes.Add(cf);
                    }

                    // A card that already has an accepted format passes. Otherwise it passes if
                    // MatchUtils.IsPlayable says it can be played as any one of the listed
                    // formats. If cardFormats is empty, only the IsCardFormat result counts.
                    if (IsCardFormat(stateInformation, ce, entityFormatTypes))
                    {
                        return true;
                    }

                    foreach (var entityFormatType in entityFormatTypes)
                    {
                        if (MatchUtils.IsPlayable(ce, stateInformation, entityFormatType))
                        {
                            return true;
                        }
                    }

                    return false;
                }
                case CardFilterType.CardStage:
                {
                    // Stages to accept, taken from the grouped cards' stages or from the local
                    // cardStages.
                    HashSet<CardStage> entityStageTypes = new HashSet<CardStage>();
                    if (useEntityGrouping)
                    {
                        foreach (var eg in comparisonEntityGrouping.GetEntities(selfEntity, stateInformation))
                        {
                            if (eg is CardEntity cardEntity)
                            {
                                entityStageTypes.Add(cardEntity.GetCardStage(stateInformation));
                            }
                        }
                    }
                    else
                    {
                        // Use local entity
                        foreach (var cStage in cardStages)
                        {
                            entityStageTypes.Add(cStage);
                        }
                    }

                    var ceStage = ce.GetCardStage(stateInformation);
                    if (entityStageTypes.Contains(ceStage))
                    {
                        return true;
                    }

                    // Evolution acts as an umbrella and accepts every stage except Basic and
                    // VUnion; for example, the set {Evolution} with a Basic card does not pass
                    // here.
                    if (entityStageTypes.Contains(CardStage.Evolution) && ceStage != CardStage.Basic && ceStage != CardStage.VUnion)
                    {
                        // V-UNION and Basics are excluded
                        return true;
                    }

                    // Evolved checks board state rather than the stage. The card passes if any
                    // entry in attachedDaldedor has attachedFragmentCard set to false, which is
                    // the same test the IsEvolved case uses.
                    if (entityStageTypes.Contains(CardStage.Evolved))
                    {
                        if (ce.attachedDaldedor.Any(attachedDaldedor => !attachedDaldedor.attachedFragmentCard))
                        {
                            return true;
                        }
                    }

                    // Reads the CardPlayEffects active for the comparison entity. An effect tagged
                    // PlayableAsBasic makes the card count as Basic, but only when Basic is in the
                    // set.
                    var activeStatusEffectsByType = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(CardPlayEffects), comparisonEntity, stateInformation);
                    foreach (var statusEffectItem in activeStatusEffectsByType)
                    {
                        if (statusEffectItem.statusEffect is CardPlayEffects cardPlayEffect)
                        {
                            if (cardPlayEffect.effectTag == CardPlayEffects.EffectTag.PlayableAsBasic)
                            {
                                if (entityStageTypes.Contains(CardStage.Basic))
                                {
                                    // This card can be played as a basic card so satisfies the card filter
                                    return true;
                                }
                            }
                        }
                    }

                    return false;
                }
                // Numeric cases: compute one number from the card, then compare it with the
                // resolved compare value.
                case CardFilterType.CardMaxHp:
                case CardFilterType.CardHpDamage:
                case CardFilterType.CardHpRemaining:
                case CardFilterType.CardDamageCounters:
                case CardFilterType.CardDamageCountersRemaining:
                {
                    int cardAmount = 0;
                    switch (filterType)
                    {
                        case CardFilterType.CardMaxHp:
                            cardAmount = ce.GetTotalHP(stateInformation);
                            break;
                        case CardFilterType.CardHpDamage:
                            cardAmount = ce.GetTotalDamage();
                            break;
                        // For example, a total HP of 120 and a total damage of 50 give 70, so with
                        // Equal and a compare value of 70 the card passes.
                        case CardFilterType.CardHpRemaining:
                            cardAmount = ce.GetTotalHP(stateInformation) - ce.GetTotalDamage();
                            break;
                        case CardFilterType.CardDamageCounters:
                            cardAmount = ce.damageCounters;
                            break;
                        case CardFilterType.CardDamageCountersRemaining:
                            // Converts total HP to damage counters with MatchUtils, then subtracts
                            // the counters already on the card.
                            cardAmount = MatchUtils.ConvertDamageToDC(ce.GetTotalHP(stateInformation)) - ce.damageCounters;
                            break;
                        // Cannot be reached while the outer case labels match these five types.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(filterType), "Unhandled CardFilterType: "+ filterType);
                    }

                    var compareValue = compareValueTotal?.GetValue(selfEntity, stateInformation) ?? 0;
                    return NumberConditional.NumberCompare(numberConditionalType, cardAmount, compareValue, containedValueList);
                }
                case CardFilterType.CardName:
                case CardFilterType.CardEvolvesFrom:
                case CardFilterType.CardEvolvesFromBase:
                case CardFilterType.CardEvolvesInto:
                {
                    // A null total or an empty value becomes the placeholder V2NULL.
                    string stringToCompareTo = stringVariableTotal?.GetValue(selfEntity, stateInformation) ?? "";
                    if (string.IsNullOrEmpty(stringToCompareTo))
                    {
                        stringToCompareTo = "V2NULL";
                    }

                    string toCompare = "";
                    switch (filterType)
                    {
                        case CardFilterType.CardName:
                            toCompare = ce.cardName;
                            break;
                        case CardFilterType.CardEvolvesFrom:
                            toCompare = ce.evolvesFrom;
                            break;
                        case CardFilterType.CardEvolvesFromBase:
                            toCompare = ce.evolvesFromBaseString;
                            break;
                        case CardFilterType.CardEvolvesInto:
                            toCompare = ce.evolvesIntoString;
                            break;
                    }
                    // An empty card string becomes V1NULL, a different placeholder from the
                    // compare side, so an empty card string and an empty compare value never reach
                    // StringCompare as the same string.
                    if (string.IsNullOrEmpty(toCompare))
                    {
                        toCompare = "V1NULL";
                    }

                    var comparisonResult = StringConditional.StringCompare(stringConditionalType, toCompare,
                        stringToCompareTo);
                    return comparisonResult;
                }
                case CardFilterType.Position:
                case CardFilterType.PreviousPosition:
                case CardFilterType.PreviousPositionThisTurn:
                {
                    // Each case turns a board position into the coarser EntityPosition before
                    // comparing it with entityPosition.
                    EntityPosition positionCompare = EntityPosition.NONE;

                    switch (filterType)
                    {
                        case CardFilterType.Position:
                            positionCompare = EntityLocation.GetLocationFromBoardPos(ce.currentPos);
                            break;
                        case CardFilterType.PreviousPosition:
                            positionCompare = EntityLocation.GetLocationFromBoardPos(ce.previousGamePos);
                            break;
                        case CardFilterType.PreviousPositionThisTurn:
                            // The previous position for this turn is stored as a string in the
                            // card's metadata. If the value is missing or does not parse as a
                            // BoardPos, the card fails instead of being compared.
                            var boardPosPrevThisTurn = ce.GetMetaData<string>(MetaDataKey.CardPrevBoardPosTurn, -1, true);
                            BoardPos result;
                            if (!Enum.TryParse(boardPosPrevThisTurn, out result ))
                            {
                                return false; // This card hasn't moved positions this turn yet 
                            }
                            positionCompare = EntityLocation.GetLocationFromBoardPos(result);
                            break;
                    }
                    return positionCompare == this.entityPosition;
                }
                case CardFilterType.CardIsPlayable:
                {
                    // Only BlockCardPlay effects that are active for this card are checked, one at
                    // a time, in the order they are returned.
                    var activeStatusEffectsByType = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardPlay), ce, stateInformation);
                    foreach (var statusEffectItem in activeStatusEffectsByType)
                    {
                        if (statusEffectItem.statusEffect is BlockCardPlay cardPlayEffect)
                        {
                            if (cardPlayEffect.effectTag == BlockCardPlay.EffectTag.BlockCardPlay)
                            {
                                // For an effect whose conditions the card meets, a block on all
                                // attach targets fails the card. If the partial-target grouping
                                // resolves any entity, the card passes at once. Otherwise the card
                                // fails when the effect's strVal is empty or equals the card's
                                // name, and an effect that names a different card is passed over.
                                if (cardPlayEffect.DoesIncomingMeetConditions(ce, stateInformation))
                                {
                                    if (cardPlayEffect.blockAllAttachTargets)
                                    {
                                        return false;
                                    }

                                    if (cardPlayEffect.blockPartialAttachTargets.GetEntities(comparisonEntity, stateInformation).Count > 0)
                                        return true;
                                    else if (!string.IsNullOrEmpty(statusEffectItem.strVal) && statusEffectItem.strVal.Equals(ce.cardName))
                                        return false;
                                    else if (string.IsNullOrEmpty(statusEffectItem.strVal))
                                        return false;
                                }

                            }

                        }
                    }

                    // Reached when no effect decided the result, which includes the case where
                    // there are no BlockCardPlay effects at all.
                    return true;
                }
                case CardFilterType.CardWeakness:
                {
                    // Follows the same pattern as the energy-type case: both the grouped cards and
                    // the tested card are read through the getter used below, and the local
                    // entries come from energyTypes.
                    HashSet<EnergyType> workingSet = new HashSet<EnergyType>();
                    if (useEntityGrouping)
                    {
                        foreach (var eg in comparisonEntityGrouping.GetEntities(selfEntity, stateInformation))
                        {
                            if (eg is CardEntity cardEntity)
                            {
                                foreach (var energyType in cardEntity.GetCardWeakness(stateInformation))
                                {
                                    workingSet.Add(energyType);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Use local entity
                        foreach (var eType in energyTypes)
                        {
                            workingSet.Add(eType);
                        }
                    }

                    foreach (var eType in ce.GetCardWeakness(stateInformation))
                    {
                        if (workingSet.Contains(eType))
                        {
                            return true;
                        }
                    }

                    return false;
                }
                case CardFilterType.CardResistance:
                {
                    // This case keeps a list rather than a set, so duplicates stay in it, but the
                    // result is unchanged: the card passes on any shared member.
                    List<EnergyType> workingSet = new List<EnergyType>();
                    if (useEntityGrouping)
                    {
                        foreach (var eg in comparisonEntityGrouping.GetEntities(selfEntity, stateInformation))
                        {
                            if (eg is CardEntity cardEntity)
                            {
                                foreach (var energyType in cardEntity.GetCardResistance(stateInformation))
                                {
                                    workingSet.Add(energyType);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Use local entity
                        foreach (var eType in energyTypes)
                        {
                            workingSet.Add(eType);
                        }
                    }

                    foreach (var eType in ce.GetCardResistance(stateInformation))
                    {
                        if (workingSet.Contains(eType))
                        {
                            return true;
                        }

                    }

                    return false;
                }
                case CardFilterType.IsEvolutionDaldedor:
                {
                    // True when the card names a card it evolves from and that name differs from
                    // its own; an empty evolvesFrom fails.
                    return !string.IsNullOrEmpty(ce.evolvesFrom) && !ce.cardName.Equals(ce.evolvesFrom);
                }
                case CardFilterType.IsEvolved:
                {
                    return ce.attachedDaldedor.Any(attachedDaldedor => !attachedDaldedor.attachedFragmentCard);
                }
                case CardFilterType.FirstTurnPlayableSupporter:
                {
                    return ce.IsFirstTurnPlayableSupporter();
                }
                case CardFilterType.CardHasRuleBox:
                {
                    return ce.HasRuleBox();
                }
                case CardFilterType.CardSourceID:
                {
                    // Compares cardSourceID with the resolved stringVariableTotal; unlike the name
                    // cases, empty values get no placeholder.
                    return StringConditional.StringCompare(stringConditionalType, ce.cardSourceID, stringVariableTotal.GetValue(selfEntity, stateInformation));
                }
                case CardFilterType.CardToolSlotsRemaining:
                {
                    // For example, a tool limit of 2 with one tool attached leaves 1 slot, which
                    // is then compared just as in the numeric cases.
                    int slotsRemaining = ce.GetToolLimit(stateInformation) - ce.attachedTools.Count;
                    var compareValue = compareValueTotal?.GetValue(selfEntity, stateInformation) ?? 0;
                    return NumberConditional.NumberCompare(numberConditionalType, slotsRemaining, compareValue, containedValueList);
                }
                case CardFilterType.CardWouldBeKnockedOutByAction:
                {
                    // Runs koCheckSubActions through an OperationSimulator. It passes the
                    // comparison entity twice and uses the current action's parent, or null when
                    // there is no current action. It then looks the card up by ID on the simulated
                    // board and asks KnockedOutProvider whether that card is knocked out.
                    var simulator = new OperationSimulator();
                    var simulationOutcome = simulator.Simulate(stateInformation.matchOperation, comparisonEntity, comparisonEntity, stateInformation.triggerEvent, stateInformation.currentAction?.parentAction, koCheckSubActions);
                    var simulatedCard = simulationOutcome.workingBoard.GetEntityByID(comparisonEntity.entityID) as CardEntity;
                    var koProvider = new MatchLogic.source.MatchLogic.KnockedOutProvider();
                    return koProvider.IsKnockedOut(simulatedCard);
                }
                // NONE and any type without its own case here pass every card that reached the
                // switch.
                case CardFilterType.NONE:
                default:
                    return true;
            }
        }

        /// <summary>
        /// Reads the card's format from the working board and lets a checker decide it against the
        /// accepted set; the 2023 rule set uses CardFormatChecker2023 and all others use
        /// CardFormatChecker.
        /// </summary>
        private static bool IsCardFormat(StateInformation stateInformation, CardEntity comparisonCardEntity, HashSet<CardFormat> entityFormatTypes)
        {
            CardFormat entityFormat = comparisonCardEntity.GetCardFormat(stateInformation.matchOperation.workingBoard);

            MatchLogic.source.MatchLogic.Utils.Helpers.ICardFormatChecker checker = null;
            if (stateInformation.IsRuleSet2023())
            {
                checker = new MatchLogic.source.MatchLogic.Utils.Helpers.CardFormatChecker2023();
            }
            else
            {
                checker = new MatchLogic.source.MatchLogic.Utils.Helpers.CardFormatChecker();
            }
            return checker.SatisfiesCardFormat(entityFormatTypes, entityFormat);
        }

        /// <summary>
        /// Always records filterType in parameterCardFilters, and for the four list-based types
        /// also copies the local list. This happens even when useEntityGrouping is set, in which
        /// case the copied list may be empty. Every other type contributes only its type.
        /// </summary>
        public override void GetEntityFiltersForConditionalParameters(ConditionParameters result)
        {
            result.parameterCardFilters.Add(this.filterType);
            switch (filterType)
            {
                case CardFilterType.CardProperties:
                    foreach (var cardProperty in cardProperties)
                    {
                        result.parameterProperties.Add(cardProperty);
                    }
                    break;
                case CardFilterType.CardEnergyType:
                    foreach (var energyType in energyTypes)
                    {
                        result.parameterTypes.Add(energyType);
                    }
                    break;
                case CardFilterType.CardFormat:
                    foreach (var cardFormat in cardFormats)
                    {
                        result.parameterFormats.Add(cardFormat);
                    }
                    break;
                case CardFilterType.CardStage:
                    foreach (var cardStage in cardStages)
                    {
                        result.parameterStages.Add(cardStage);
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Adds localisation parameters that describe the filter. With isNotFilter, bracketed
        /// tokens get the prefix non; for example, CardStage with cardStages [Basic] gives
        /// [nonbasic]. List types call AddOrAppendToParameter once per entry, single-valued types
        /// call AddOrUpdateParameter, and types not handled here add nothing.
        /// </summary>
        public void GetFilterLocParams(LocParameterCollection locParameterCollection,
            LocParameterNameProvider locParameterNameProvider, bool isNotFilter)
        {
            string notString = isNotFilter ? @"non" : "";
            switch (filterType)
            {
                case CardFilterType.CardProperties:
                {
                    foreach (var cardProperty in cardProperties)
                    {
                        locParameterCollection.AddOrAppendToParameter(locParameterNameProvider.GetFilterPropertiesLocParameterName(), "["+notString+$"{cardProperty.ToString().ToLowerInvariant()}]");
                    }
                    break;
                }
                case CardFilterType.CardEnergyType:
                {
                    foreach (var energyType in energyTypes)
                    {
                        locParameterCollection.AddOrAppendToParameter(locParameterNameProvider.GetFilterTypeLocParameterName(), "[" + notString + $"{energyType.ToString().ToLowerInvariant()}]");
                    }
                    break;
                }
                case CardFilterType.CardFormat:
                {
                    foreach (var cardFormat in cardFormats)
                    {
                        locParameterCollection.AddOrAppendToParameter(locParameterNameProvider.GetFilterFormatLocParameterName(), "[" + notString + $"{cardFormat.ToString().ToLowerInvariant()}]");
                    }
                    break;
                }
                case CardFilterType.CardStage:
                {
                    foreach (var cardStage in cardStages)
                    {
                        locParameterCollection.AddOrAppendToParameter(locParameterNameProvider.GetFilterStageLocParameterName(), "[" + notString + $"{cardStage.ToString().ToLowerInvariant()}]");
                    }
                    break;
                }
                case CardFilterType.BelongsToTrainer:
                {
                    // Text is produced only for a single static string, lowercased with its spaces
                    // removed; for example, "Some Name" becomes [somename].
                    if (stringVariableTotal is SingleStringTotal sst)
                    {
                        if (sst.stringVariable is IStaticStringVariable ssv)
                        {
                            locParameterCollection.AddOrAppendToParameter(
                                locParameterNameProvider.GetFilterPropertiesLocParameterName(),
                                $"[" + notString + $"{RemoveSpaces(ssv.GetValue().ToLowerInvariant())}]");
                        }
                    }
                    break;
                }
                case CardFilterType.CardOwner:
                {
                    // Self-side player subsets map to mine and opponent-side subsets map to
                    // theirs. Any other subset, such as Both, adds no parameter, and the not
                    // prefix is never applied here.
                    if (player == EntityCategoryPlayerSubset.SelfPlayer
                        || player == EntityCategoryPlayerSubset.ActionPlayer
                        || player == EntityCategoryPlayerSubset.OperationPlayer
                        || player == EntityCategoryPlayerSubset.EventTriggerPlayer)
                    {
                        locParameterCollection.AddOrUpdateParameter(locParameterNameProvider.GetPlayerLocParameterName(), "mine");
                    } else if (player == EntityCategoryPlayerSubset.SelfOpponent
                        || player == EntityCategoryPlayerSubset.ActionOpponent
                        || player == EntityCategoryPlayerSubset.OperationOpponent
                        || player == EntityCategoryPlayerSubset.EventTriggerOpponent)
                    {
                        locParameterCollection.AddOrUpdateParameter(locParameterNameProvider.GetPlayerLocParameterName(), "theirs");
                    }
                    break;
                }
                case CardFilterType.IsEvolutionDaldedor:
                {
                    locParameterCollection.AddOrUpdateParameter(locParameterNameProvider.GetFilterStageLocParameterName(), $"[" + notString + $"evolution]");
                    break;
                }
                case CardFilterType.IsEvolved:
                {
                    locParameterCollection.AddOrUpdateParameter(locParameterNameProvider.GetFilterStageLocParameterName(), $"[" + notString + $"evolved]");
                    break;
                }
                case CardFilterType.Position:
                {
                    // Plain lowercased position name, with no brackets and no not prefix.
                    locParameterCollection.AddOrUpdateParameter(locParameterNameProvider.GetLocationLocParameterName(), $"{entityPosition.ToString().ToLowerInvariant()}");
                    break;
                }
            }
        }

        private string RemoveSpaces(string toRemoveFrom)
        {
            return toRemoveFrom.Replace(" ", string.Empty);
        }

        /// <summary>
        /// Declaration order is not numeric order, since CardEvolvesInto is 17 and sits before 13.
        /// Add new members with unused numbers and leave existing ones as they are, because
        /// Json.NET writes enums as integers unless a string converter is configured.
        /// </summary>
        public enum CardFilterType
        {
            NONE = 0,
            CardMaxHp = 1,
            CardHpDamage = 2,
            CardHpRemaining = 3,
            CardDamageCounters = 4,
            CardDamageCountersRemaining = 5,
            CardProperties = 6,
            CardEnergyType = 7,
            CardFormat = 8,
            CardStage = 9,
            CardName = 10,
            CardEvolvesFrom = 11,
            CardEvolvesFromBase = 12,
            CardEvolvesInto = 17,
            CardOwner = 13,
            Position = 14,
            PreviousPosition = 15,
            PreviousPositionThisTurn = 16,
            CardIsPlayable = 18,
            CardWeakness = 19,
            CardResistance = 20,
            IsEvolutionDaldedor = 21,
            IsEvolved  = 22,
            FirstTurnPlayableSupporter  = 23,
            CardHasRuleBox = 24,
            CardSourceID = 25,
            CardToolSlotsRemaining = 26,
            PlayableAsCardFormat = 27,
            CardWouldBeKnockedOutByAction = 28,
            BelongsToTrainer = 29
        }
    }
}
