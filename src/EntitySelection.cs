/*
 * Builds and checks a player's choice of cards for the current action. The constructor filters the
 * offered entities into selection groups, clamps per-group and total min/max counts, then picks a
 * presentation method and fills localisation parameters. Each group holds its valid options and
 * the addresses the player selected. Validate checks a response against those limits, uniqueness
 * tags and energy rules, while the auto, timeout, AI, min and max fillers write selectedOptions
 * without player input. The constructor steps run in a fixed order because later steps read fields
 * that earlier ones set, such as forPlayer1, allValidEntities and the totals.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    [Serializable]
    public class EntitySelection : VariableSelection
    {
        /// <summary>
        /// Addresses of every entity passed to the constructor, whether or not it passed any
        /// group's filters; GetReferencedEntities reports these IDs.
        /// </summary>
        [JsonProperty]
        public List<CardAddress> allOptions = new List<CardAddress>();
        /// <summary>
        /// Bounds on the number of selections summed across all groups. The totals provider in
        /// CreateSelectionGroups sets them, then the constructor clamps them so that -1 or an
        /// over-large value becomes the valid-entity count.
        /// </summary>
        [JsonProperty]
        public int totalMinAmount { get; internal set; }
        /// <summary>
        /// Validate checks this together with totalMinAmount, and AISelection stops adding picks
        /// once this many are chosen across groups.
        /// </summary>
        [JsonProperty]
        public int totalMaxAmount { get; internal set; }
        /// <summary>
        /// Addresses of the distinct entities that passed at least one group's filters, in the
        /// order allValidEntities holds them.
        /// </summary>
        [JsonProperty]
        public List<CardAddress> allValidOptions = new List<CardAddress>();
        [JsonProperty]
        public bool returnToSource { get; private set; }

        /// <summary>
        /// One group per SelectionGroupSettings entry, in settings order. Loc parameters number the
        /// groups selection0, selection1 and so on by this order.
        /// </summary>
        [JsonProperty]
        public List<SelectionGroup> selectionGroups = new List<SelectionGroup>();
        /// <summary>
        /// Set when every offered card sits in a deck, prize or hidden pending zone or in the
        /// opponent's hand. PerformAutoSelection then declines unless
        /// allowAutoSelectForPrivateCards is set.
        /// </summary>
        [JsonIgnore]
        public bool allPrivateStack;
        /// <summary>
        /// Computed by DetermineIfAllValidEntitiesHaveSameParent from PerformAutoSelection, not in
        /// the constructor, so it stays false until auto-selection runs.
        /// </summary>
        [JsonIgnore]
        public bool allSimilarCardParent;
        /// <summary>
        /// Distinct entities accepted by any group. CreateSelectionGroups rebuilds it; it is not
        /// serialised, so it is null on an instance made through the JSON constructor.
        /// </summary>
        [JsonIgnore]
        public List<MatchEntity> allValidEntities;

        [JsonIgnore]
        public List<string> AllOptionIDs
        {
            get
            {
                // Projects a new list on every read, so callers may change the result without
                // touching allOptions.
                return allOptions.Select(ca => ca.entityID).ToList();
            }
        }

        [JsonIgnore]
        public List<string> AllValidOptionIDs
        {
            get
            {
                return allValidOptions.Select(ca => ca.entityID).ToList();
            }
        }

        [JsonProperty]
        public bool disableCardStacking { get; private set; } = false;

        [JsonProperty]
        public bool showAllOptionsByDefault { get; private set; } = false;

        /// <summary>
        /// True when every offered card is in the selecting player's own hand; this drives the hand
        /// branch of PerformAutoSelection.
        /// </summary>
        [JsonIgnore]
        public bool selectionIsFromHand;
        /// <summary>
        /// Copied from the settings in the constructor; this is the only thing that lets
        /// auto-selection proceed when allPrivateStack is set.
        /// </summary>
        [JsonIgnore]
        private bool allowAutoSelectForPrivateCards = false;

        /// <summary>
        /// Parameterless constructor for Json.NET. It runs none of the setup, so groups, totals and
        /// options come only from the serialised data.
        /// </summary>
        [JsonConstructor]
        public EntitySelection()
        {
        }

        /// <summary>
        /// Order matters here. Playable filtering and the selecting player come first, then groups
        /// and valid options, then total clamping. The method and loc params come last because they
        /// read the clamped totals and forPlayer1.
        /// </summary>
        public EntitySelection(MatchEntity selfEntity, StateInformation stateInformation,
                               EntitySelectionSettings entitySelectionSettings,
                               List<MatchEntity> entities, EntityGrouping grouping)
        {
            subActionType = stateInformation.currentAction.GetSubActionType(-1);
            returnToSource = entitySelectionSettings.returnToSource;
            disableCardStacking = entitySelectionSettings.disableCardStacking;
            showAllOptionsByDefault = entitySelectionSettings.showAllOptionsByDefault;
            allowAutoSelectForPrivateCards = entitySelectionSettings.allowAutoSelectForPrivateCards;
            variableSelectionSettings = entitySelectionSettings;

            // Filters a copy of entities. The full list is still used below for allOptions, the
            // privacy checks and the selection method.
            List<MatchEntity> playableEntities = RetrievePlayableEntities(selfEntity, entities, stateInformation);
            DetermineSelectionPlayer(selfEntity, stateInformation);
            // The loop variable is typed CardEntity, so each entity passed in must be a CardEntity
            // or the cast throws InvalidCastException.
            foreach (CardEntity item in entities)
            {
                // In an action outcome, cards for which IsPrivate returns true get their hash code
                // appended to entityID before the address is built. The address and any later ID
                // lookups therefore carry the altered ID.
                if ((stateInformation.isActionOutcome && item.IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID)))
                {
                    item.entityID += item.GetHashCode();
                }
                allOptions.Add(new CardAddress(item, stateInformation));
            }
            // Reads forPlayer1, so it must follow DetermineSelectionPlayer.
            DetermineIfAllCardsArePrivateToSelectingPlayer(entities);
            // Fills selectionGroups, allValidEntities and the raw totals; everything after this
            // line depends on them.
            CreateSelectionGroups(selfEntity, entitySelectionSettings, playableEntities, stateInformation);

            foreach (MatchEntity allValidEntity in allValidEntities)
            {
                // Only card entities become valid option addresses.
                if (allValidEntity is CardEntity allValidCardEntity)
                {
                    allValidOptions.Add(new CardAddress(allValidCardEntity, stateInformation));
                }
            }

            // A total of -1 means no limit. For example, a provider max of 5 with 3 valid entities
            // gives 3, and a max of -1 also gives 3.
            if (totalMaxAmount > allValidEntities.Count || totalMaxAmount == -1)
            {
                totalMaxAmount = allValidEntities.Count;
            }
            // Min is clamped after max so it can never exceed it. For example, min -1 with max
            // clamped to 3 gives 3, and min 4 also gives 3.
            if (totalMinAmount > totalMaxAmount || totalMinAmount == -1)
            {
                totalMinAmount = totalMaxAmount;
            }
            DetermineCardFocus(selfEntity, stateInformation);
            // Receives both the valid entities and the full offered list; the offered list matters
            // only when nothing is valid.
            SetSelectionMethod(selfEntity, stateInformation, allValidEntities, entities);
            // Uses the clamped totals set above, so this call must stay after the clamping.
            SetEntityLocParams(selfEntity, stateInformation, grouping, entities);

            // CreateSelectionGroups set EntityFilterCard to each accepted card in turn; clearing
            // it here keeps it from staying set after construction.
            stateInformation.ClearEntityCategory(EntityCategory.EntityFilterCard);
        }

        /// <summary>
        /// Sets allPrivateStack and selectionIsFromHand from where the offered cards sit; an empty
        /// list leaves both false.
        /// </summary>
        private void DetermineIfAllCardsArePrivateToSelectingPlayer(List<MatchEntity> entities)
        {
            if (entities.Any())
            {
                // Each entity is cast with as and then dereferenced, so every entry must be a
                // CardEntity. Hand positions count as private only when they belong to the other
                // player.
                if (entities.All(x => { CardEntity cardEntity = x as CardEntity;
                    return cardEntity.currentPos == BoardPos.Player1Deck ||
                        cardEntity.currentPos == BoardPos.Player2Deck ||
                        cardEntity.currentPos == BoardPos.Player1Prize ||
                        cardEntity.currentPos == BoardPos.Player2Prize ||
                        cardEntity.currentPos == BoardPos.Player1HiddenPending ||
                        cardEntity.currentPos == BoardPos.Player2HiddenPending ||
                        (forPlayer1 && cardEntity.currentPos == BoardPos.Player2Hand) ||
                        (!forPlayer1 && cardEntity.currentPos == BoardPos.Player1Hand);
                }))
                {
                    allPrivateStack = true;
                }
                // The two checks are independent, so a list made only of own-hand cards sets
                // selectionIsFromHand and not allPrivateStack.
                if (entities.All(x => { CardEntity cardEntity = x as CardEntity;
                    return (forPlayer1 && cardEntity.currentPos == BoardPos.Player1Hand) ||
                    (!forPlayer1 && cardEntity.currentPos == BoardPos.Player2Hand);
                }))
                {
                    selectionIsFromHand = true;
                }
            }
        }

        /// <summary>
        /// Sets allSimilarCardParent when every valid entity is a card with the first card's
        /// archetype, none sits in a position private to the selecting player, and all in-play ones
        /// share one parent. A card with no parent counts as its own parent.
        /// </summary>
        private void DetermineIfAllValidEntitiesHaveSameParent()
        {
            if (allValidEntities.Any())
            {
                // If the first valid entity is not a card, the flag stays false.
                if (allValidEntities.First() is not CardEntity cardEntity)
                {
                    return;
                }
                string archId = cardEntity.cardArchetypeID;
                // Filled in from the first in-play card the predicate reaches. Cards not in play
                // skip the parent test and only need the same archetype.
                string parentID = "";
                if (allValidEntities.All(x =>
                    {
                        if (x is not CardEntity validCardEntity)
                        {
                            return false;
                        }
                        if (MatchUtils.IsPosPrivateToPlayer(validCardEntity.currentPos, forPlayer1))
                        {
                            return false;
                        }

                        bool allSameArch = validCardEntity.cardArchetypeID == archId;
                        bool allSameParent = true;
                        // For example, two in-play cards attached to parent P plus a
                        // same-archetype card not in play all match. A third in-play card with no
                        // parent compares its own ID with P and fails.
                        if (validCardEntity.IsInPlay())
                        {
                            if (string.IsNullOrEmpty(parentID))
                            {
                                if (!string.IsNullOrEmpty(validCardEntity.currentParentEntityID))
                                {
                                    parentID = validCardEntity.currentParentEntityID;
                                }
                                else
                                {
                                    parentID = validCardEntity.entityID;
                                }
                            }

                            string validParentID = "";
                            if (!string.IsNullOrEmpty(validCardEntity.currentParentEntityID))
                            {
                                validParentID = validCardEntity.currentParentEntityID;
                            }
                            else
                            {
                                validParentID = validCardEntity.entityID;
                            }
                            allSameParent = (parentID == validParentID);
                        }

                        return allSameArch && allSameParent;
                    }))
                {
                    allSimilarCardParent = true;
                }
            }
        }

        /// <summary>
        /// Evaluates the group's configured bounds and clamps them to the option count.
        /// validOptions must already be set, as CreateSelectionGroups does before calling this.
        /// </summary>
        private void SetMinMaxAmounts(SelectionGroup selectionGroup, SelectionGroupSettings selectionGroupSetting,
                                      MatchEntity selfEntity, StateInformation stateInformation)
        {
            // A missing setting yields 0, and -1 means take every valid option.
            selectionGroup.maxAmount = (selectionGroupSetting.maxSelectionAmount?.GetValue(selfEntity, stateInformation) ?? 0);
            if (selectionGroup.maxAmount == -1)
            {
                selectionGroup.maxAmount = selectionGroup.validOptions.Count;
            }
            // The originals are kept before clamping because SetEntityLocParams shows them in
            // text. For example, a max setting of 3 with 2 options keeps originalMaxAmount at 3
            // while maxAmount becomes 2.
            selectionGroup.originalMaxAmount = selectionGroup.maxAmount;

            selectionGroup.minAmount = (selectionGroupSetting.minSelectionAmount?.GetValue(selfEntity, stateInformation) ?? 0);
            if (selectionGroup.minAmount == -1)
            {
                // A min of -1 means as many as the group can take, bounded by both max and the
                // option count.
                selectionGroup.minAmount = Math.Min(selectionGroup.maxAmount, selectionGroup.validOptions.Count);
            }
            selectionGroup.originalMinAmount = selectionGroup.minAmount;

            // Clamping happens after the originals are saved, so only the working bounds shrink.
            if (selectionGroup.maxAmount > selectionGroup.validOptions.Count)
            {
                selectionGroup.maxAmount = selectionGroup.validOptions.Count;
            }

            if (selectionGroup.minAmount > selectionGroup.validOptions.Count)
            {
                selectionGroup.minAmount = selectionGroup.validOptions.Count;
            }

            // Reached only when the configured min exceeds max. The case is logged as an error and
            // min is lowered to max so the group can still be satisfied.
            if (selectionGroup.minAmount > selectionGroup.maxAmount)
            {
                string actionName = stateInformation.currentAction?.parentAction?.actionName ?? "Unknown Action";
                PelnetorServiceLogger.Log("The min selection amount was greater than the max for Action: " + actionName + ". " + string.Format("Min = {0}, Max = {1}", selectionGroup.minAmount, selectionGroup.maxAmount), PelnetorServiceLogger.LogLevel.ERROR);
                selectionGroup.minAmount = selectionGroup.maxAmount;
            }
        }

        /// <summary>
        /// Checks the response stored in each group's selectedOptions and returns false at the
        /// first rule that fails, logging why for most rules. It returns true only when every group
        /// and the overall total pass.
        /// </summary>
        public override bool Validate()
        {
            PelnetorServiceLogger.Log("Validate EntitySelection", PelnetorServiceLogger.LogLevel.LOG);
            int totalAmountSelected = 0;
            bool exclusiveGroupings = variableSelectionSettings is EntitySelectionSettings entitySelectionSettings &&
                                      entitySelectionSettings.exclusiveGroupings;

            bool hasSelectedGroup = false;
            foreach (SelectionGroup group in selectionGroups)
            {
                // An empty allowedSelectionAmounts list accepts any count within min and max;
                // otherwise the count must be one of the listed values.
                if (group.allowedSelectionAmounts.Count > 0)
                {
                    int count = group.selectedOptions.Count;
                    if (!group.allowedSelectionAmounts.Contains(count))
                    {
                        return false;
                    }
                }

                // Uniqueness is per group: tags collected from one group's selections do not carry
                // into the next group.
                HashSet<string> uniqueData = new HashSet<string>();
                foreach (CardAddress option in group.selectedOptions)
                {
                    // Each selected address must match a valid option by entityID, so a response
                    // naming an entity that was not offered or was filtered out fails.
                    EntityOption checkedEntityOption = group.validOptions.FirstOrDefault(x => x.entityID == option.entityID);
                    if (checkedEntityOption == null)
                    {
                        PelnetorServiceLogger.Log("response not found in options", PelnetorServiceLogger.LogLevel.LOG);
                        return false;
                    }
                    // uniqueData holds semicolon-separated tags with empty tags dropped, and two
                    // selections sharing any tag fail. For example, tags a;b and b;c collide on b.
                    foreach (string uniqueString in checkedEntityOption.uniqueData.Split(';', StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!uniqueData.Contains(uniqueString))
                        {
                            uniqueData.Add(uniqueString);
                        }
                        else
                        {
                            PelnetorServiceLogger.Log("response not unique", PelnetorServiceLogger.LogLevel.LOG);
                            return false;
                        }
                    }
                }
                // Added before the range check. The sum is compared with the totals only after
                // every group passes.
                totalAmountSelected += group.selectedOptions.Count;
                if (group.selectedOptions.Count < group.minAmount || group.selectedOptions.Count > group.maxAmount)
                {
                    PelnetorServiceLogger.Log(string.Format("Selection group count out of range. Count = {0}. Min/Max = {1}/{2}", group.selectedOptions.Count, group.minAmount, group.maxAmount), PelnetorServiceLogger.LogLevel.LOG);
                    return false;
                }
                // With exclusive groupings, at most one group may hold any selection. Empty groups
                // are still checked against their own min above.
                if (exclusiveGroupings && group.selectedOptions.Count > 0)
                {
                    if (!hasSelectedGroup)
                    {
                        hasSelectedGroup = true;
                    }
                    else
                    {
                        PelnetorServiceLogger.Log("Multiple selection groups were chosen despite exclusiveGroupings being enabled.", PelnetorServiceLogger.LogLevel.LOG);
                        return false;
                    }
                }

                // Energy rules are left to the group and checked after the count rules.
                if (group.IsEnergySelection())
                {
                    if (!group.EnergySelectionIsValid())
                    {
                        return false;
                    }
                }
            }

            // Uses the totals clamped in the constructor, so a response can satisfy every group
            // and still fail here.
            if (totalAmountSelected < totalMinAmount || totalAmountSelected > totalMaxAmount)
            {
                PelnetorServiceLogger.Log(string.Format("Response count out of range. Count = {0}. Min/Max = {1}/{2}", totalAmountSelected, totalMinAmount, totalMaxAmount), PelnetorServiceLogger.LogLevel.LOG);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds key/value pairs for localised prompt text: whose cards, in-play status, each
        /// group's original min/max and filter text, and the totals. Overrides from the settings
        /// then edit the list before SetParams applies it.
        /// </summary>
        private void SetEntityLocParams(MatchEntity parentEntity, StateInformation stateInformation,
                                        EntityGrouping grouping, List<MatchEntity> allOptions)
        {
            List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();
            int selectionIndex = 0;

            // All returns true on an empty list, so with no options target_player reads mine or
            // theirs from forPlayer1 and in_play_status reads in.
            if (allOptions.All(x => x.isPlayer1))
            {
                // Relative to the selecting player: player 1's cards are mine when forPlayer1 is
                // true.
                locParams.Add(new Tuple<string, string>("target_player", forPlayer1 ? "mine" : "theirs"));
            }
            else if (allOptions.All(x => !x.isPlayer1))
            {
                locParams.Add(new Tuple<string, string>("target_player", forPlayer1 ? "theirs" : "mine"));
            }
            else
            {
                locParams.Add(new Tuple<string, string>("target_player", "any"));
            }

            if (allOptions.All(x => x.IsInPlay()))
            {
                locParams.Add(new Tuple<string, string>("in_play_status", "in"));
            }
            else if (allOptions.All(x => x.IsOutOfPlay()))
            {
                locParams.Add(new Tuple<string, string>("in_play_status", "out"));
            }
            else
            {
                locParams.Add(new Tuple<string, string>("in_play_status", "any"));
            }

            foreach (SelectionGroup selectionGroup in selectionGroups)
            {
                // Keys follow each group's position, such as selection0_min and selection0_max for
                // the first group. Originals are used rather than clamped values, so the text
                // shows the configured amount even when fewer options exist.
                locParams.Add(new Tuple<string, string>($"selection{selectionIndex}_min", selectionGroup.originalMinAmount.ToString()));
                locParams.Add(new Tuple<string, string>($"selection{selectionIndex}_max", selectionGroup.originalMaxAmount.ToString()));

                locParams.AddRange(grouping.GetFilterLocParams($"selection{selectionIndex}", selectionIndex));
                selectionIndex++;
            }

            locParams.Add(new Tuple<string, string>("selectiontotal_min", totalMinAmount.ToString()));
            locParams.Add(new Tuple<string, string>("selectiontotal_max", totalMaxAmount.ToString()));

            // Overrides run after all defaults are added, so they may change any of them.
            foreach (LocDynamicVariableOverride locDynamicVariableOverride in variableSelectionSettings.locDynamicVariableOverrides)
            {
                locDynamicVariableOverride.OverrideLocParams(locParams);
            }

            SetParams(locParams, parentEntity, stateInformation);
        }

        /// <summary>
        /// An explicitly configured method wins. Otherwise the method is inferred from where the
        /// valid options sit, testing the cases in a fixed order where the first match wins.
        /// </summary>
        public void SetSelectionMethod(MatchEntity parentEntity, StateInformation stateInformation,
                                       List<MatchEntity> validOptions, List<MatchEntity> allOptions)
        {
            if (variableSelectionSettings.selectionMethod != VariableSelectionSettings.SelectionMethod.NONE)
            {
                selectionMethod = variableSelectionSettings.selectionMethod;
                return;
            }

            // With nothing valid, only the first offered entity decides between Hand and Pile, and
            // an empty offer gives Pile.
            if (validOptions.Count == 0)
            {
                if (allOptions.Count == 0)
                {
                    selectionMethod = VariableSelectionSettings.SelectionMethod.Pile;
                }
                else if ((allOptions[0].currentPos == BoardPos.Player1Hand && forPlayer1) ||
                         (allOptions[0].currentPos == BoardPos.Player2Hand && !forPlayer1))
                {
                    selectionMethod = VariableSelectionSettings.SelectionMethod.Hand;
                }
                else
                {
                    selectionMethod = VariableSelectionSettings.SelectionMethod.Pile;
                }
                return;
            }

            // Hand needs every valid option to be in the selecting player's own hand.
            if ((validOptions.All(x => x.currentPos == BoardPos.Player1Hand) && forPlayer1) ||
                (validOptions.All(x => x.currentPos == BoardPos.Player2Hand) && !forPlayer1))
            {
                selectionMethod = VariableSelectionSettings.SelectionMethod.Hand;
            }
            else if (validOptions.All(x => x.IsInPlay() && string.IsNullOrEmpty(((CardEntity)x).currentParentEntityID)))
            {
                
                // Board is used when every valid option is in play and attached to nothing.
                selectionMethod = VariableSelectionSettings.SelectionMethod.Board;
            }
            else
            {
                // From here each valid option is cast to CardEntity. The first option's parent
                // decides the Attached case, which requires every option to be in play under that
                // same parent.
                string parentID = ((CardEntity)validOptions[0]).currentParentEntityID;
                if (!string.IsNullOrEmpty(parentID) && validOptions.All(x => x.IsInPlay() && parentID.Equals(((CardEntity)x).currentParentEntityID)))
                {
                    selectionMethod = VariableSelectionSettings.SelectionMethod.Attached;
                }
                else if (validOptions[0].currentPos == BoardPos.Player1Prize ||
                         validOptions[0].currentPos == BoardPos.Player2Prize)
                {
                    // Prize is chosen when the first option is a prize card. Any non-prize option
                    // is logged as an error, but the method is still Prize.
                    foreach (MatchEntity validEntity in validOptions)
                    {
                        if (validEntity.currentPos != BoardPos.Player1Prize && validEntity.currentPos != BoardPos.Player2Prize)
                        {
                            string parentDebugString = (parentEntity is CardEntity compoundCardEntity) ? compoundCardEntity.cardName : parentEntity.currentPos.ToString();
                            PelnetorServiceLogger.Log($"Non-prize card in Prize Selection. Entity: {parentDebugString} w/Action {stateInformation.matchOperation.operationSelectedAction.actionName}", PelnetorServiceLogger.LogLevel.ERROR);
                        }
                    }
                    selectionMethod = VariableSelectionSettings.SelectionMethod.Prize;
                }
                else if (validOptions.All(x => x.IsInPlay()) && validOptions.Any(x => !string.IsNullOrEmpty(((CardEntity)x).currentParentEntityID)))
                {
                    // BoardAttached covers in-play sets where at least one card has a parent but
                    // they do not all share one.
                    selectionMethod = VariableSelectionSettings.SelectionMethod.BoardAttached;
                }
                else
                {
                    // Everything else falls back to Pile.
                    selectionMethod = VariableSelectionSettings.SelectionMethod.Pile;
                }
            }
        }

        /// <summary>
        /// Replaces the method without checking the settings or the options.
        /// </summary>
        public void OverrideSelectionMethod(VariableSelectionSettings.SelectionMethod overrideMethod)
        {
            selectionMethod = overrideMethod;
        }

        /// <summary>
        /// Returns a copy of every offered ID, valid or not.
        /// </summary>
        internal override List<string> GetReferencedEntities()
        {
            return new List<string>(AllOptionIDs);
        }

        /// <summary>
        /// Returns the selected entities found in the parameter list, in selection order.
        /// A null is appended for each selected option that was not found in the parameter list.
        /// </summary>
        /// <param name="allEntityList">The list of entities to fill with.</param>
        public List<MatchEntity> GetUniqueSelection(List<MatchEntity> allEntityList)
        {
            // The Contains check stops one entity from being returned twice when two selected
            // addresses share an ID; the second address then counts as not found.
            List<MatchEntity> returnList = new List<MatchEntity>();
            int nullCount = 0;
            foreach (SelectionGroup group in selectionGroups)
            {
                foreach (CardAddress option in group.selectedOptions)
                {
                    bool found = false;
                    foreach (MatchEntity entity in allEntityList)
                    {
                        if (entity.entityID == option.entityID && !returnList.Contains(entity))
                        {
                            returnList.Add(entity);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        nullCount++;
                    }
                }
            }

            // Nulls go at the end, not at the missing option's position. For example, selections
            // A, X and B with X absent give [A, B, null].
            while (nullCount > 0)
            {
                nullCount--;
                returnList.Add(null);
            }

            return returnList;
        }

        /// <summary>
        /// Fills selections without player input and returns true only when the choice is forced or
        /// interchangeable. It first declines when auto-select is off for the selecting player, the
        /// cards are private, or it is a tutorial prize pick. A first pass decides whether every
        /// group qualifies; a second fills the groups and sets the operation to InProgress.
        /// </summary>
        public override bool PerformAutoSelection(StateInformation stateInformation)
        {
            int requiredEnergies = 0;
            int selectionEnergyAmount = 0;
            bool singleEnergyPerCard = true;
            // Set only for one trigger event type. It makes energy groups decline when any brace
            // token other than {C} remains in the requirement.
            bool registeringTimeout = stateInformation.triggerEvent?.matchEventType == MatchEventType.RetreatingDaldedor;
            EntitySelectionSettings entitySelectionSettings = variableSelectionSettings as EntitySelectionSettings;

            if (forPlayer1 && !stateInformation.matchOperation.p1UseAutoSelect)
            {
                return false;
            }

            if (!forPlayer1 && !stateInformation.matchOperation.p2UseAutoSelect)
            {
                return false;
            }

            if (allPrivateStack && !allowAutoSelectForPrivateCards)
            {
                return false;
            }

            if (stateInformation.matchOperation.workingBoard.BoardMatchModeIsTutorial() && IsPrizeSelection())
            {
                return false;
            }
            // Must run before the loop, which reads allSimilarCardParent.
            DetermineIfAllValidEntitiesHaveSameParent();

            foreach (SelectionGroup selectionGroup in selectionGroups)
            {
                // For the first energy group this pass either breaks, leaving later groups
                // unchecked, or returns false. requiredEnergies and selectionEnergyAmount keep
                // that group's values for the fill pass.
                if (selectionGroup.IsEnergySelection())
                {
                    if (registeringTimeout && selectionGroup.energyValue.Replace("{C}", "").Contains('{'))
                    {
                        return false;
                    }

                    // Energy amounts are counted by closing braces, one per token. For example, a
                    // two-token requirement against options holding one, one and two tokens gives
                    // required 2, offered 4 and singleEnergyPerCard false.
                    requiredEnergies = selectionGroup.energyValue.Count(f => f == '}');
                    foreach (EntityOption validEntity in selectionGroup.validOptions)
                    {
                        int energyValue = validEntity.energyValue.Count(f => f == '}');
                        if (energyValue > 1)
                        {
                            singleEnergyPerCard = false;
                        }
                        selectionEnergyAmount += energyValue;
                    }
                    // A group that may be left empty is not auto-filled while any of its options
                    // offers energy.
                    if (selectionGroup.maySelectNoEnergy && selectionEnergyAmount > 0)
                    {
                        return false;
                    }
                    // Auto-select applies if all offered energy is needed, or if the options share
                    // one archetype and parent and either each card gives one energy or only one
                    // is required.
                    if (selectionEnergyAmount <= requiredEnergies)
                    {
                        break;
                    }
                    else if (allSimilarCardParent && singleEnergyPerCard)
                    {
                        break;
                    }
                    else if (allSimilarCardParent && requiredEnergies == 1)
                    {
                        break;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (selectionIsFromHand)
                {
                    // Hand groups auto-fill only when every offered card is valid in this group
                    // and min, max and the option count are all equal and above zero. With ordered
                    // placement this also needs allSimilarCardParent.
                    if ((selectionGroup.minAmount > 0 && allOptions.Count == selectionGroup.validOptions.Count && selectionGroup.validOptions.Count == selectionGroup.minAmount && selectionGroup.minAmount == selectionGroup.maxAmount) &&
                        (entitySelectionSettings == null || !entitySelectionSettings.orderedPlacement || allSimilarCardParent)) { // If we are working with ordered placement, we want to make sure a player chooses. Usually, the player can Auto-choose here.
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (selectionGroup.validOptions.Count == selectionGroup.minAmount && (entitySelectionSettings == null || !entitySelectionSettings.orderedPlacement))
                {
                    // Other groups auto-fill when the options exactly meet the minimum and
                    // placement order does not matter, or when min equals max and the options
                    // share archetype and parent.
                    continue;
                }
                else if (selectionGroup.minAmount == selectionGroup.maxAmount && allSimilarCardParent)
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }

            // The fill pass mirrors the branch chosen in the first pass, so both passes must
            // change together.
            foreach (SelectionGroup selectionGroup in selectionGroups)
            {
                // Each energy branch below ends in break, so groups after the first energy group
                // are left unfilled.
                if (selectionGroup.IsEnergySelection())
                {
                    if (selectionEnergyAmount <= requiredEnergies)
                    {
                        // Takes every option that carries any energy value.
                        for (int i = 0; i < selectionGroup.validOptions.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(selectionGroup.validOptions[i].energyValue))
                            {
                                selectionGroup.selectedOptions.Add(selectionGroup.validOptions[i].cardAddress);
                            }
                        }
                        break;
                    }
                    else if (allSimilarCardParent && singleEnergyPerCard)
                    {
                        // Takes the first requiredEnergies options; with one energy per card, that
                        // is exactly the amount needed.
                        for (int i = 0; i < requiredEnergies; i++)
                        {
                            if (!string.IsNullOrEmpty(selectionGroup.validOptions[i].energyValue))
                            {
                                selectionGroup.selectedOptions.Add(selectionGroup.validOptions[i].cardAddress);
                            }
                        }
                        break;
                    }
                    else if (allSimilarCardParent && requiredEnergies == 1)
                    {
                        for (int i = 0; i < requiredEnergies; i++)
                        {
                            if (!string.IsNullOrEmpty(selectionGroup.validOptions[i].energyValue))
                            {
                                selectionGroup.selectedOptions.Add(selectionGroup.validOptions[i].cardAddress);
                            }
                        }
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    // Non-energy groups take their first minAmount options in option order.
                    for (int i = 0; i < selectionGroup.minAmount && i < selectionGroup.validOptions.Count; i++)
                    {
                        selectionGroup.selectedOptions.Add(selectionGroup.validOptions[i].cardAddress);
                    }
                }

            }

            // Marks the operation as in progress once the selections are filled.
            stateInformation.matchOperation.status = OperationStatus.InProgress;
            return true;
        }

        /// <summary>
        /// Fills a minimal selection group by group; with exclusive groupings only the first group
        /// is filled.
        /// </summary>
        public override void TimeOutAutoSelection()
        {
            foreach (SelectionGroup selectionGroup in selectionGroups)
            {
                if (!selectionGroup.IsEnergySelection())
                {
                    for (int i = 0; i < selectionGroup.minAmount && i < selectionGroup.validOptions.Count; i++)
                    {
                        selectionGroup.selectedOptions.Add(selectionGroup.validOptions[i].cardAddress);
                    }
                }
                else
                {
                    int requiredEnergies = selectionGroup.energyValue.Count(f => f == '}');
                    int totalEnergyChosen = 0;
                    // Energy groups take options in order until their tokens reach the requirement
                    // or minAmount options are taken. For example, required 3 with options of 2
                    // and 2 tokens and a min of 2 takes both, for a total of 4.
                    for (int i = 0; i < selectionGroup.minAmount && i < selectionGroup.validOptions.Count; i++)
                    {
                        int energyValue = selectionGroup.validOptions[i].energyValue.Count(f => f == '}');
                        totalEnergyChosen += energyValue;
                        selectionGroup.selectedOptions.Add(selectionGroup.validOptions[i].cardAddress);
                        if (totalEnergyChosen >= requiredEnergies)
                        {
                            break;
                        }
                    }
                }

                if ((variableSelectionSettings as EntitySelectionSettings).exclusiveGroupings)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Makes a random AI choice. Groups with the most valid options go first, each picks up to
        /// maxAmount random options, and a shared ID list keeps two groups from picking the same
        /// entity.
        /// </summary>
        public override void AISelection(MatchBoard board)
        {
            Random r = new Random();
            bool exclusiveGroupings = variableSelectionSettings is EntitySelectionSettings entitySelectionSettings &&
                          entitySelectionSettings.exclusiveGroupings;

            int totalCardsChosen = 0;

            List<string> allValidEntityIDs = new List<string>(AllValidOptionIDs);

            // A sorted copy; selectionGroups keeps its own order for loc params and Validate.
            List<SelectionGroup> groupsOrderedByValidEntityCount = selectionGroups.OrderByDescending(sg => sg.validOptions.Count).ToList();

            foreach (SelectionGroup selectionGroup in groupsOrderedByValidEntityCount) {
                List<EntityOption> relevantOptions = new List<EntityOption>(selectionGroup.validOptions);

                // Each pass removes one option from relevantOptions, so picks within a group are
                // without replacement. An option whose entity another group already took is
                // dropped without counting.
                for (int i = 0; i < selectionGroup.maxAmount; i++)
                {
                    // Ends the whole selection, not just this group, once the overall maximum is
                    // reached.
                    if(totalCardsChosen == totalMaxAmount)
                    {
                        return;
                    }

                    if ((relevantOptions.Count == 0) || (allValidEntityIDs.Count == 0))
                    {
                        break;
                    }
                    int nextIndex = r.Next(0, relevantOptions.Count);
                    CardAddress choice = relevantOptions[nextIndex].cardAddress;
                    relevantOptions.RemoveAt(nextIndex);
                    if (allValidEntityIDs.Contains(choice.entityID))
                    {
                        selectionGroup.selectedOptions.Add(choice);
                        totalCardsChosen++;
                        allValidEntityIDs.Remove(choice.entityID);
                    }
                }
                // With exclusive groupings, only one group may keep selections. The first group
                // that satisfies IsAISatisfiedWithGroup ends the method; otherwise its picks
                // return to the pool and the next group tries.
                if (exclusiveGroupings) {
                    if (IsAISatisfiedWithGroup(selectionGroup))
                    {
                        return;
                    }
                    else
                    {
                        // Add the selected IDs back into our available ID list and reset for the next selection group
                        allValidEntityIDs.AddRange(selectionGroup.SelectedOptionIDs);
                        selectionGroup.selectedOptions.Clear();
                        totalCardsChosen = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Non-energy groups need at least one pick, within min and max and any allowed amounts.
        /// Energy groups need the tokens of their first minAmount picks to reach the requirement.
        /// </summary>
        private bool IsAISatisfiedWithGroup(SelectionGroup group)
        {
            if(!group.IsEnergySelection())
            {
                if (group.allowedSelectionAmounts.Count > 0)
                {
                    int count = group.selectedOptions.Count;
                    if (!group.allowedSelectionAmounts.Contains(count))
                    {
                        return false;
                    }
                }
                return ((group.selectedOptions.Count > 0) && (group.selectedOptions.Count >= group.minAmount) && (group.selectedOptions.Count <= group.maxAmount));
            }

            int requiredEnergies = group.energyValue.Count(f => f == '}');
            int totalEnergyChosen = 0;

            // If minAmount is 0 or nothing is selected, the loop never runs and the group is
            // rejected, even when no energy is required.
            for (int i = 0; i < group.minAmount && i < group.selectedOptions.Count; i++)
            {
                EntityOption selection = group.validOptions.FirstOrDefault(o => o.entityID == group.selectedOptions[i].entityID); 
                if(selection != null)
                {
                    int energyValue = selection.energyValue.Count(f => f == '}');
                    totalEnergyChosen += energyValue;
                }


                // Checked after each pick, so success can come before minAmount picks are counted.
                if (totalEnergyChosen >= requiredEnergies)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends the first maxAmount options of each group without clearing earlier selections.
        /// </summary>
        public void MaxSelection()
        {
            foreach (SelectionGroup selectionGroup in selectionGroups)
            {
                for (int i = 0; i < selectionGroup.maxAmount && i < selectionGroup.validOptions.Count; i++)
                {
                    selectionGroup.selectedOptions.Add(selectionGroup.validOptions[i].cardAddress);
                }
            }
        }

        /// <summary>
        /// Same as MaxSelection but uses minAmount; calling it on empty selections gives exactly
        /// the minimum.
        /// </summary>
        public void MinSelection()
        {
            foreach (SelectionGroup selectionGroup in selectionGroups)
            {
                for (int i = 0; i < selectionGroup.minAmount && i < selectionGroup.validOptions.Count; i++)
                {
                    selectionGroup.selectedOptions.Add(selectionGroup.validOptions[i].cardAddress);
                }
            }
        }

        /// <summary>
        /// Returns a filtered copy of entities; a null input gives an empty list.
        /// </summary>
        private List<MatchEntity> RetrievePlayableEntities(MatchEntity selfEntity, IEnumerable<MatchEntity> entities,
                                                           StateInformation stateInformation)
        {
            if (entities == null)
            {
                return new List<MatchEntity>();
            }

            List<MatchEntity> playableEntities = new List<MatchEntity>(entities);

            QueuedSubAction currentQueuedSubAction = stateInformation.currentAction.GetCurrentSubAction();
            // Playability checks apply only when the current sub-action moves cards to Bench or
            // Active, or swaps cards into play.
            bool removeUnplayableCardEntities = ((currentQueuedSubAction.subAction is MoveCards moveCards &&
                                                  (moveCards.moveToPos == EntityPosition.Bench ||
                                                   moveCards.moveToPos == EntityPosition.Active)) ||
                                                  IsSwapToInPlay(selfEntity, currentQueuedSubAction));
            if (removeUnplayableCardEntities)
            {
                // Iterates backwards so RemoveAt does not skip the next entry; only card entities
                // are tested, and any other entity stays.
                for (int i = playableEntities.Count - 1; i >= 0; i--)
                {
                    if (playableEntities[i] is CardEntity playableCardEntity)
                    {
                        bool shouldRemove = !playableCardEntity.IsPlayableConsideringFragment() ||
                                            !playableCardEntity.IsPlayableConsideringBreak();

                        if (shouldRemove)
                        {
                            playableEntities.RemoveAt(i);
                        }
                    }
                }
            }

            // BlockCardPlay effects also filter attach and evolve sub-actions. A card is dropped
            // when an active BlockCardPlay with the BlockCardPlay tag matches it and either names
            // no card or names this card's cardName.
            if (currentQueuedSubAction.subAction is AttachCards || currentQueuedSubAction.subAction is EvolveCard ||
                removeUnplayableCardEntities)
            {
                playableEntities.RemoveAll(x =>
                {
                    foreach (AppliedStatusEffect appliedStatusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardPlay), x, stateInformation))
                    {
                        if (appliedStatusEffect.statusEffect is BlockCardPlay blockCardPlay)
                        {
                            if (x is CardEntity cardEntity && blockCardPlay.effectTag == BlockCardPlay.EffectTag.BlockCardPlay &&
                                blockCardPlay.DoesIncomingMeetConditions(cardEntity, stateInformation))
                            {
                                if (!string.IsNullOrEmpty(appliedStatusEffect.strVal) && appliedStatusEffect.strVal.Equals(cardEntity.cardName))
                                {
                                    return true;
                                }
                                else if (string.IsNullOrEmpty(appliedStatusEffect.strVal))
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    return false;
                });
            }

            return playableEntities;
        }

        /// <summary>
        /// True when any swap destination lists only in-play positions, or, failing that, when a
        /// destination is the Self category and selfEntity is in play.
        /// </summary>
        private bool IsSwapToInPlay(MatchEntity selfEntity, QueuedSubAction currentQueuedSubAction)
        {
            if (currentQueuedSubAction.subAction is SwapCards swapCards && swapCards.to != null && swapCards.to.entityLocations != null)
            {
                // Destinations with a null or empty position list are skipped in this first test.
                if (swapCards.to.entityLocations.Any(location =>
                        location?.entityPositions != null &&
                        location.entityPositions.Any() &&
                        location.entityPositions.All(position => MatchUtils.IsInPlay(position))))
                {
                    return true;
                }
                else if (swapCards.to.entityLocations.Any(location => location?.category == EntityCategory.Self))
                {
                    return selfEntity.IsInPlay();
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one group per settings entry. Each group filters a copy of the playable entities,
        /// keeps only cards, wraps them as options, sets bounds and allowed amounts, caps max by
        /// uniqueness tags, records energy data and merges its entities into allValidEntities. The
        /// totals provider runs last and receives the completed groups.
        /// </summary>
        private void CreateSelectionGroups(MatchEntity selfEntity, EntitySelectionSettings entitySelectionSettings,
                                           List<MatchEntity> playableEntities, StateInformation stateInformation)
        {
            allValidEntities = new List<MatchEntity>();
            foreach (SelectionGroupSettings choice in entitySelectionSettings.selectionGroupSettings)
            {
                // Each group filters its own copy, so filters in one group never narrow another
                // group's candidates.
                List<MatchEntity> playableFilteredEntities = new List<MatchEntity>(playableEntities);
                foreach (EntityFilter filter in choice.choiceFilters)
                {
                    filter.FilterList(ref playableFilteredEntities, selfEntity, stateInformation);
                }
                SelectionGroup selectionGroup = new SelectionGroup();
                selectionGroup.PopulateGroupingFormats(choice.choiceFilters);

                // Iterates backwards so removal is index-safe. Non-card entities are always
                // dropped, and cards without an energy value are dropped when the group selects by
                // energy value.
                for (int i = playableFilteredEntities.Count - 1; i >= 0; i--)
                {
                    if (playableFilteredEntities[i] is CardEntity cardEntity)
                    {
                        if(choice.energyValueSelection && string.IsNullOrEmpty(cardEntity.GetEnergyValue(stateInformation)))
                        {
                            playableFilteredEntities.RemoveAt(i);
                        }
                    }
                    else
                    {
                        playableFilteredEntities.RemoveAt(i);
                        continue;
                    }

                }

                List<EntityOption> validCardEntityOptions = new List<EntityOption>();

                // Both flags start true, so an empty group reports all-P1 and all-P2 at once.
                bool allAreP1 = true;
                bool allAreP2 = true;
                foreach (CardEntity cardChoice in playableFilteredEntities)
                {
                    if (allAreP1 && !cardChoice.isPlayer1)
                    {
                        allAreP1 = false;
                    }

                    if (allAreP2 && cardChoice.isPlayer1)
                    {
                        allAreP2 = false;
                    }

                    EntityOption entityOption = new EntityOption(cardChoice, stateInformation);
                    validCardEntityOptions.Add(entityOption);
                    // Each accepted card is recorded in the state as a targeted entity and set as
                    // the EntityFilterCard category; the constructor clears the latter after all
                    // groups are built.
                    stateInformation.UpdateParentEntityCategory(EntityCategory.TargetedEntity, false, cardChoice.isPlayer1, cardChoice.entityID);
                    stateInformation.SetEntityCategory(EntityCategory.EntityFilterCard, cardChoice.entityID);

                    // Evaluated per card after EntityFilterCard is set to that card. Moving this
                    // line above the previous one changes what the provider sees if it reads that
                    // category.
                    string uniqueDataNumber = choice.uniquenessFilters?.GetValue(selfEntity, stateInformation) ?? "";
                    if(!string.IsNullOrEmpty(uniqueDataNumber))
                    {
                        entityOption.uniqueData = uniqueDataNumber;
                    }
                }
                selectionGroup.allCardsAreP1 = allAreP1;
                selectionGroup.allCardsAreP2 = allAreP2;

                // Options are wrapped read-only, so later pruning replaces the collection instead
                // of editing it.
                selectionGroup.validOptions = new System.Collections.ObjectModel.ReadOnlyCollection<EntityOption>(validCardEntityOptions);
                selectionGroup.selectedOptions = new List<CardAddress>();
                // Needs validOptions set above, since -1 handling and clamping use its count.
                SetMinMaxAmounts(selectionGroup, choice, selfEntity, stateInformation);

                selectionGroup.allowedSelectionAmounts = new List<int>();
                // Configured amounts outside the clamped min and max are dropped. For example,
                // allowed 1, 3 and 5 with min 1 and max 3 keep 1 and 3.
                foreach (int value in choice.allowedSelectionAmounts)
                {
                    if (value >= selectionGroup.minAmount && value <= selectionGroup.maxAmount)
                    {
                        selectionGroup.allowedSelectionAmounts.Add(value);
                    }
                }

                // Adds a value only when a list already exists, so a group without allowed amounts
                // stays unrestricted. The added value is the filtered card count, when it fits
                // within min and max.
                if (choice.allowMaxAvailable && selectionGroup.allowedSelectionAmounts.Count > 0)
                {
                    int maxValidCount = playableFilteredEntities.Count;
                    if (maxValidCount >= selectionGroup.minAmount &&
                        maxValidCount <= selectionGroup.maxAmount &&
                        !selectionGroup.allowedSelectionAmounts.Contains(maxValidCount))
                    {
                        selectionGroup.allowedSelectionAmounts.Add(maxValidCount);
                    }
                }

                HashSet<string> uniqueCardStringList = new HashSet<string>();
                foreach (EntityOption entityoption in validCardEntityOptions)
                {
                    if (!string.IsNullOrEmpty(entityoption.uniqueData))
                    {
                        // Split keeps empty entries here, unlike in Validate, and the distinct
                        // tags cap how many options can be chosen. For example, tags a;b, b and c
                        // give three tags, so a max of 5 drops to 3.
                        foreach (string uniqueString in entityoption.uniqueData.Split(';', StringSplitOptions.None))
                        {
                            if (!uniqueCardStringList.Contains(uniqueString))
                            {
                                uniqueCardStringList.Add(uniqueString);
                            }
                        }

                    }
                }
                // This cap comes after allowedSelectionAmounts was filtered against the larger
                // max.
                if (uniqueCardStringList.Count > 0 && selectionGroup.maxAmount > uniqueCardStringList.Count)
                {
                    selectionGroup.maxAmount = uniqueCardStringList.Count;
                }

                selectionGroup.energyGain = choice.energyGain;
                selectionGroup.maySelectNoEnergy = choice.maySelectNoEnergy;
                EntitySelectionEnergyRequirementsProvider energyRequirementsProvider = new EntitySelectionEnergyRequirementsProvider(choice, selfEntity, stateInformation);
                selectionGroup.energyValue = energyRequirementsProvider.GetEnergyRequirements();

                // Distinct after each merge keeps each entity once, in first-seen order, even when
                // several groups accept it.
                allValidEntities.AddRange(playableFilteredEntities);
                allValidEntities = allValidEntities.Distinct().ToList();

                selectionGroups.Add(selectionGroup);
            }

            EntitySelectionTotalMinMaxProvider totalMinMaxProvider = new EntitySelectionTotalMinMaxProvider(selfEntity, entitySelectionSettings, stateInformation, selectionGroups);
            // Raw totals; the constructor clamps them once allValidEntities is complete.
            totalMinAmount = totalMinMaxProvider.GetTotalMinAmountForSelection();
            totalMaxAmount = totalMinMaxProvider.GetTotalMaxAmountForSelection();
        }

        /// <summary>
        /// Drops entities ruled out by the blocked-sub-action check or, for moves to Active or
        /// Bench, by a matching BlockCardPlay effect. It then prunes each group's options to the
        /// remaining entities and re-clamps min and max.
        /// </summary>
        private void RemoveBlockedSubActionEntities(MatchEntity selfEntity, StateInformation stateInformation)
        {
            bool hasChange = MatchUtils.RemoveBlockedSubActionEntities(allValidEntities, stateInformation.currentAction.GetSubActionType(-1),
                                                                     selfEntity, stateInformation.currentAction.parentAction,
                                                                     false, stateInformation).Count > 0;

            if (stateInformation.currentAction.GetSubActionType(-1) == SubAction.SubActionType.MoveCards)
            {
                MoveCards moveCardsSubAction = stateInformation.currentAction.GetActiveSubAction() as MoveCards;
                if (moveCardsSubAction.moveToPos == EntityPosition.Active ||
                    moveCardsSubAction.moveToPos == EntityPosition.Bench)
                {
                    // Iterates backwards and breaks after a removal, so each index is removed at
                    // most once.
                    for (int i = allValidEntities.Count - 1; i >= 0; i--)
                    {
                        foreach (AppliedStatusEffect appliedStatusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardPlay), allValidEntities[i], stateInformation))
                        {
                            if (appliedStatusEffect.statusEffect is BlockCardPlay blockCardPlay)
                            {
                                if (blockCardPlay.effectTag == BlockCardPlay.EffectTag.BlockCardPlay &&
                                    blockCardPlay.DoesIncomingMeetConditions(allValidEntities[i], stateInformation))
                                {
                                    allValidEntities.RemoveAt(i);
                                    hasChange = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (hasChange)
            {
                foreach (SelectionGroup selectionGroup in selectionGroups)
                {
                    List<EntityOption> tempOptions = selectionGroup.validOptions.ToList();
                    // Keeps an option only if some remaining entity has its ID.
                    tempOptions.RemoveAll(x => allValidEntities.All(entity => entity.entityID != x.entityID));

                    selectionGroup.validOptions = new System.Collections.ObjectModel.ReadOnlyCollection<EntityOption>(tempOptions);
                    if (selectionGroup.maxAmount > selectionGroup.validOptions.Count)
                    {
                        selectionGroup.maxAmount = selectionGroup.validOptions.Count;
                    }

                    if (selectionGroup.minAmount > selectionGroup.validOptions.Count)
                    {
                        selectionGroup.minAmount = selectionGroup.validOptions.Count;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike removal, this leaves options and bounds intact and only records which addresses
        /// are blocked in each group's blockedOptions.
        /// </summary>
        public void MarkBlockedSubActionEntities(MatchEntity selfEntity, StateInformation stateInformation)
        {
            List<MatchEntity> blockedEntities = MatchUtils.RemoveBlockedSubActionEntities(allValidEntities,
                stateInformation.currentAction.GetSubActionType(-1),
                selfEntity, stateInformation.currentAction.parentAction,
                false, stateInformation);

            if (blockedEntities.Count > 0)
            {
                foreach (SelectionGroup selectionGroup in selectionGroups)
                {
                    List<CardAddress> blockedOptions = new List<CardAddress>();
                    foreach (EntityOption option in selectionGroup.validOptions)
                    {
                        if (blockedEntities.Any(x => x.entityID.Equals(option.entityID)))
                        {
                            blockedOptions.Add(option.cardAddress);
                        }
                    }

                    // A group with no blocked options keeps whatever blockedOptions it already
                    // had.
                    if (blockedOptions.Count > 0)
                    {
                        selectionGroup.blockedOptions = new System.Collections.ObjectModel.ReadOnlyCollection<CardAddress>(blockedOptions);
                    }
                }
            }
        }

        /// <summary>
        /// Looks only at the first option of the first group, so a mixed group counts as a prize
        /// pick whenever that option sits in a prize position.
        /// </summary>
        public bool IsPrizeSelection()
        {
            return selectionGroups.Count > 0 &&
                   selectionGroups[0].validOptions.Count > 0 &&
                   MatchUtils.IsPrize(selectionGroups[0].validOptions[0].cardAddress.pos);
        }

        /// <summary>
        /// A Prize method always counts as hidden. Otherwise a prize pick is hidden only when the
        /// settings set keepHidden, and settings of another type give false.
        /// </summary>
        public bool IsHiddenPrizeSelection()
        {
            if (selectionMethod == VariableSelectionSettings.SelectionMethod.Prize)
            {
                return true;
            }

            if (IsPrizeSelection())
            {
                if (variableSelectionSettings is EntitySelectionSettings entitySelectionSettings)
                {
                    return entitySelectionSettings.keepHidden;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing for entity selections.
        /// </summary>
        public override void MatchInputUpdateSimulation(MatchOperation operation, StateInformation stateInformation, ref List<ActionModification> actionModifications)
        {
        }
    }
}
