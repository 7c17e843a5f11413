/*
 * Resolves a configurable group of match entities, either by reusing an earlier player selection
 * or target list, or by gathering entities from board locations and then excluding, filtering,
 * trimming to a size window and sorting them. When selection settings are present, the final list
 * becomes a new EntitySelection that is registered with the match operation and may be
 * auto-resolved, so evaluating a grouping can change operation state. The same configuration also
 * yields the player who owns the locations, plus localization and condition parameters for
 * describing the grouping. Most reads go through stateInformation.matchOperation and its
 * workingBoard, and excludedOptions nests a second grouping that is evaluated with the same
 * inputs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System;
using System.Text;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// Holds a grouping's configuration as public JSON-serialized fields. Evaluation writes to the
    /// match operation only through the selection step at the end of CalculateEntitiesInGrouping,
    /// which GetEntities and Includes also reach.
    /// </summary>
    [Serializable]
    public class EntityGrouping
    {
        /// <summary>
        /// Board locations whose entities GetEntitiesFromBoard concatenates in list order; an empty
        /// or null list makes IsEmpty return true.
        /// </summary>
        [JsonProperty] public List<EntityLocation> entityLocations = new List<EntityLocation>();
        /// <summary>
        /// Filters applied one after another to the gathered list, each receiving the current list
        /// by reference, so list order is the order of narrowing.
        /// </summary>
        [JsonProperty] public List<EntityFilter> groupFilters = new List<EntityFilter>();
        /// <summary>
        /// Chooses which slice of the filtered list is kept when it is longer than groupingSize:
        /// the first entries, the last entries, or a seeded random contiguous window.
        /// </summary>
        [JsonProperty, DefaultValue(GroupPosition.Front)] public GroupPosition groupingPosition;
        /// <summary>
        /// Evaluated on every call against selfEntity and the state. A negative value disables
        /// trimming, and a null reference counts as 0, which trims any non-empty result to nothing.
        /// </summary>
        [JsonProperty] public NumberVariableTotal groupingSize = new AllNumberVariableTotal();
        /// <summary>
        /// When not NONE, selects the measure used by SortGroupEntities after trimming: remaining
        /// HP, total HP or damage counters.
        /// </summary>
        [JsonProperty, DefaultValue(GroupSortingCategory.NONE)] public GroupSortingCategory groupSortingCategory;
        /// <summary>
        /// Selects how that measure is applied: keep only the tied minimum or maximum entries, or
        /// order all card entities ascending or descending.
        /// </summary>
        [JsonProperty, DefaultValue(GroupSortingMethod.NONE)]   public GroupSortingMethod   groupSortingMethod;

        /// <summary>
        /// When set, the result is taken from the earlier selection located by prevSelectionIndex
        /// and prevSubActionIndex instead of from the board; this flag is checked before
        /// usePreviousTarget and the selection settings.
        /// </summary>
        [JsonProperty] public bool usePreviousInput = false;
        /// <summary>
        /// Used only when usePreviousInput is false; the result is then the target list of the
        /// earlier reparent selection at the same index pair, or an empty list.
        /// </summary>
        [JsonProperty] public bool usePreviousTarget = false;
        /// <summary>
        /// When false, GetEntitiesFromBoard drops repeated entries, so an entity reachable from two
        /// locations appears once.
        /// </summary>
        [JsonProperty] public bool allowDuplicates = false;

        /// <summary>
        /// Together with prevSelectionIndex, locates the earlier selection through
        /// GetPlayerSelectionByIndex for usePreviousInput and usePreviousTarget; both start at -1.
        /// </summary>
        [JsonProperty, DefaultValue(-1)] public int prevSubActionIndex = -1;
        [JsonProperty, DefaultValue(-1)] public int prevSelectionIndex = -1;
        
        /// <summary>
        /// When non-null, the grouping becomes a player choice: an existing selection with this
        /// selectionID is reused, otherwise the board result is offered as a new EntitySelection.
        /// </summary>
        [JsonProperty] public EntitySelectionSettings entitySelectionSettings = null;
        [JsonProperty] public string notes = "";
        [JsonProperty] public string editorSettings = "";

        /// <summary>
        /// Nested grouping evaluated with the same selfEntity and state; every entity it yields is
        /// removed from the board result before groupFilters run. Because it is a full grouping,
        /// its own exclusions and selection settings apply as well.
        /// </summary>
        [JsonProperty] public EntityGrouping excludedOptions = null;
        
        /// <summary>
        /// Positions that do not name a card location. A player-category location whose positions
        /// are only these values cannot settle a card owner. Example: positions [User, NONE] leave
        /// nothing after Except, so GetPlayerOwnerForCardGrouping returns null.
        /// </summary>
        public static readonly List<EntityPosition> NON_CARD_POSITIONS = new List<EntityPosition>()
        {
            EntityPosition.NONE, EntityPosition.User
        };

        /// <summary>
        /// Empty constructor used by the JSON serializer; all defaults come from the field
        /// initializers.
        /// </summary>
        [JsonConstructor]
        public EntityGrouping()
        {

        }

        /// <summary>
        /// Tests membership by entityID rather than by reference, so a different object with the
        /// same ID counts as included. The full grouping is evaluated on each call, which for
        /// groupings with selection settings can register a new selection.
        /// </summary>
        internal bool Includes(MatchEntity comparedEntry, MatchEntity selfEntity, StateInformation stateInformation)
        {
            List<MatchEntity> entityList = GetEntities(selfEntity, stateInformation);
            // List.Remove drops only the first null entry it finds.
            entityList.Remove(null);
            if (entityList.Count > 0)
            {
                return entityList.Exists(obj => obj.entityID == comparedEntry.entityID);
            }

            return false;
        }


        /// <summary>
        /// Considers only the locations; filters, the previous-input flags and selection settings
        /// are ignored, so a usePreviousInput grouping with no locations still reports empty.
        /// </summary>
        public bool IsEmpty()
        {
            return
                entityLocations == null
                || !entityLocations.Any();
        }

        /// <summary>
        /// Checks only that selection settings exist, not that any selection has been made.
        /// </summary>
        internal bool HasSelection()
        {
            return
                entitySelectionSettings != null;
        }
        
        /// <summary>
        /// Gets the player who owns the cards of this grouping,
        /// or null if the locations point to different players or to no player
        /// </summary>
        internal PlayerEntity GetPlayerOwnerForCardGrouping(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // Tracks the single owner seen so far: -1 means none yet, 1 means player 1 and 2 means
            // player 2. The first location that names a side fixes it, and any later location
            // naming the other side makes the method return null.
            int currentPlayerIndex = -1;
            foreach (EntityLocation location in entityLocations)
            {
                switch (location.category)
                {
                    case EntityCategory.Stadium:
                        // The stadium card's owner counts; with no stadium card on the working
                        // board no owner can be given. No location is passed to the helper, so the
                        // stadium location's positions are not checked.
                        CardEntity stadiumCard = stateInformation.matchOperation.workingBoard.stadium;
                        if (stadiumCard == null)
                        {
                            return null;
                        }
                        if (InvalidPlayerIndexForDeterminingCardGroupOwner(ref currentPlayerIndex, stadiumCard.isPlayer1))
                        {
                            return null;
                        }

                        break;
                    // Player categories pass the location so its positions are checked too: a
                    // location listing only NONE or User yields null.
                    case EntityCategory.Player1:
                        if (InvalidPlayerIndexForDeterminingCardGroupOwner(ref currentPlayerIndex, true, location))
                        {
                            return null;
                        }
                        break;
                    case EntityCategory.Player2:
                        if (InvalidPlayerIndexForDeterminingCardGroupOwner(ref currentPlayerIndex, false, location))
                        {
                            return null;
                        }
                        break;
                    // Self uses the self entity's own side without checking positions, unlike
                    // SelfPlayer below.
                    case EntityCategory.Self:
                        if (selfEntity == null)
                        {
                            return null;
                        }
                        if (InvalidPlayerIndexForDeterminingCardGroupOwner(ref currentPlayerIndex, selfEntity.isPlayer1))
                        {
                            return null;
                        }
                        break;
                    case EntityCategory.SelfPlayer:
                        if (selfEntity == null)
                        {
                            return null;
                        }
                        if (InvalidPlayerIndexForDeterminingCardGroupOwner(ref currentPlayerIndex, selfEntity.isPlayer1, location))
                        {
                            return null;
                        }      
                        break;
                    case EntityCategory.SelfOpponent:
                        if (selfEntity == null)
                        {
                            return null;
                        }
                        // SelfOpponent flips the self entity's side. Example: with self on player
                        // 1 this location counts as player 2, so combining it with a Player1
                        // location returns null.
                        if (InvalidPlayerIndexForDeterminingCardGroupOwner(ref currentPlayerIndex, !selfEntity.isPlayer1, location))
                        {
                            return null;
                        }   
                        break;
                    case EntityCategory.ActionEntity:
                        // The action's origin parent is looked up on the working board; a missing
                        // current action falls back to an empty ID, and a failed lookup ends the
                        // method with null.
                        MatchEntity actionEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(
                            stateInformation.currentAction?.actionOriginParentEntityID ?? "");

                        if (actionEntity == null)
                        {
                            return null;
                        }
                        if (InvalidPlayerIndexForDeterminingCardGroupOwner(ref currentPlayerIndex, actionEntity.isPlayer1))
                        {
                            return null;
                        }
                        break;
                    case EntityCategory.ActionPlayer:
                        // Without a current action, ActionPlayer and ActionOpponent locations are
                        // skipped rather than failing, so they neither set the owner nor conflict
                        // with it.
                        if (stateInformation.currentAction == null)
                        {
                            continue;
                        }
                        if (InvalidPlayerIndexForDeterminingCardGroupOwner(ref currentPlayerIndex, stateInformation.currentAction.isFromPlayer1, location))
                        {
                            return null;
                        }
                        break;
                    case EntityCategory.ActionOpponent:
                        if (stateInformation.currentAction == null)
                        {
                            continue;
                        }
                        if (InvalidPlayerIndexForDeterminingCardGroupOwner(ref currentPlayerIndex, !stateInformation.currentAction.isFromPlayer1, location))
                        {
                            return null;
                        }
                        break;
                    // These categories leave the owner untouched; a grouping made only of them
                    // returns null through the unchanged -1 index.
                    case EntityCategory.NONE:
                    case EntityCategory.Board:
                    case EntityCategory.OperationOrigin:
                    case EntityCategory.OperationPlayer:
                        break; // No specific card pile to check directly
                    // Other categories are logged, flushed and then ignored in the same way.
                    default:
                        PelnetorServiceLogger.Log("EntityCategory " + location.category + " not currently handled by GetPlayerOwnerForCardGrouping.", PelnetorServiceLogger.LogLevel.ERROR);
                        PelnetorServiceLogger.Flush();
                        break; // Unexpected behavior, but no safeguards yet
                }
            }

            // Example: locations Player1 [Active] and SelfPlayer [Bench] with self on player 1
            // both give index 1, so the working board's player1 is returned.
            if (currentPlayerIndex == 1)
            {
                return stateInformation.matchOperation.workingBoard.player1;
            }
            else if (currentPlayerIndex == 2)
            {
                return stateInformation.matchOperation.workingBoard.player2;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true when the card's side conflicts with the recorded owner, or when a passed
        /// location has no card positions; otherwise records the side if none was recorded yet. The
        /// conflict test runs first, and the index is written only when both tests pass, so a
        /// rejected location never changes it.
        /// </summary>
        private bool InvalidPlayerIndexForDeterminingCardGroupOwner(ref int currentPlayerIndex, bool isPlayer1Card, EntityLocation entityLocation = null)
        {
            if (DifferentPlayerIndex(currentPlayerIndex, isPlayer1Card))
            {
                return true;
            }

            if (entityLocation != null
                && !LocationHasValidCardPositionsForPlayerCategory(entityLocation))
            {
                // This location doesn't point to entity positions in the player's position
                return true;
            }
            
            // Only the first accepted location writes the index; later matching ones leave it as
            // is.
            if (currentPlayerIndex == -1)
            {
                currentPlayerIndex = isPlayer1Card ? 1 : 2;
            }

            return false;
        }

        /// <summary>
        /// An unset index (-1) never conflicts; otherwise the side must match the recorded player.
        /// Example: index 2 with a player 1 card returns true.
        /// </summary>
        private bool DifferentPlayerIndex(int currentPlayerIndex, bool isPlayer1Card)
        {
            if (currentPlayerIndex == -1)
            {
                return false;
            }
            if (currentPlayerIndex == 1 && isPlayer1Card)
            {
                return false;
            }
            if (currentPlayerIndex == 2 && !isPlayer1Card)
            {
                return false;
            }

            return true;
        }

        private bool LocationHasValidCardPositionsForPlayerCategory(EntityLocation location)
        {
            // Set difference removes NONE and User, and any remaining position counts as a card
            // position. Example: [User, Bench] leaves [Bench] and returns true.
            return
                location.entityPositions
                    .Except(NON_CARD_POSITIONS)
                    .Any();
        }

        /// <summary>
        /// Gets a list of Match Entities that should be obtainable from the board
        /// </summary>
        internal List<MatchEntity> GetEntitiesFromBoard(MatchEntity selfEntity, StateInformation stateInformation, bool forceParents = false)
        {
            // Results keep location order, with each location's entities in the order
            // RetrieveEntitiesAtLocation returns them; forceParents is passed unchanged to every
            // location.
            List<MatchEntity> foundEntries = new List<MatchEntity>();
            foreach (EntityLocation location in entityLocations)
            {
                foundEntries.AddRange(location.RetrieveEntitiesAtLocation(selfEntity, stateInformation, forceParents));
            }

            // Walking backwards lets RemoveAt run without skipping the entry that shifts into the
            // removed index.
            for (int i = foundEntries.Count - 1; i >= 0; i--)
            {
                // Any null entries should be removed, otherwise Entity locations as simple as "self" can return one
                if (foundEntries[i] == null)
                {
                    foundEntries.RemoveAt(i);
                }
            }

            if (!allowDuplicates)
            {
                // Distinct uses MatchEntity's default equality comparer, and the list is replaced
                // with a new one.
                foundEntries = foundEntries.Distinct().ToList();
            }

            return foundEntries;
        }

        /// <summary>
        /// Reports whether the stored player selection left some options unchosen. It returns true
        /// when there are no selection settings or no selection with that ID, so "not found" counts
        /// as partial.
        /// </summary>
        internal bool WasAPartialSelection(StateInformation stateInformation)
        {
            if (entitySelectionSettings != null)
            {
                PlayerSelection selection = stateInformation.matchOperation.GetPlayerSelectionByID(entitySelectionSettings.selectionID);
                if (selection != null)
                {
                    EntitySelection entitySelection = (EntitySelection)selection.variableSelection;
                    // Sums chosen options across all groups. Example: 5 options with groups
                    // holding 2 and 3 choices total 5, giving false; with 2 and 1 the total is 3,
                    // giving true.
                    int selectionTotal = 0;
                    foreach (SelectionGroup sGroup in entitySelection.selectionGroups)
                    {
                        selectionTotal += sGroup.selectedOptions.Count;
                    }

                    return entitySelection.allOptions.Count != selectionTotal;

                }
            }

            return true;
        }

        /// <summary>
        /// Wrapper that keeps only the entity list of the result and drops the boolean flag and any
        /// attached filters or ordering setting.
        /// </summary>
        public List<MatchEntity> GetEntities(MatchEntity selfEntity, StateInformation stateInformation)
        {
            return CalculateEntitiesInGrouping(selfEntity, stateInformation).EntitiesInGrouping;
        }

        /// <summary>
        /// Sources are tried in a fixed order: previous input, previous targets, an existing
        /// selection with the configured ID, then the board pipeline. A usePreviousInput grouping
        /// whose earlier selection is missing or of another type skips the other two sources and
        /// goes straight to the board pipeline.
        /// </summary>
        public EntityGroupingCalculationResult CalculateEntitiesInGrouping(
            MatchEntity selfEntity
            , StateInformation stateInformation
        )
        {
            if (this.usePreviousInput)
            {
                // The earlier selection is found by the stored index pair, not by ID.
                PlayerSelection prevSelection = stateInformation.matchOperation.GetPlayerSelectionByIndex(this.prevSelectionIndex, this.prevSubActionIndex);
                if (prevSelection != null)
                {
                    // Entity selections return their unique chosen entities, resolved against
                    // every entity on the working board.
                    if (prevSelection.variableSelection is EntitySelection selection)
                    {
                        // Need SelectionGroupFilters minimum count here, like when creating an Entity selection, since we're not requiring the grouping size filter.
                        if (selection.variableSelectionSettings is EntitySelectionSettings uniqueSettings)
                        {
                            // Only the first selection group's choice filters are attached, since
                            // the loop returns on its first pass; with no groups the plain result
                            // below is used.
                            foreach (SelectionGroupSettings group in uniqueSettings.selectionGroupSettings)
                            {
                                return new EntityGroupingCalculationResult(
                                    selection.GetUniqueSelection(stateInformation.matchOperation.workingBoard.AllEntityList())
                                    , false
                                    , entityFilters: group.choiceFilters);                                
                            }
                        }
                        return new EntityGroupingCalculationResult(
                            selection.GetUniqueSelection(stateInformation.matchOperation.workingBoard.AllEntityList())
                            , false);
                    }
                    // Reparent selections return their chosen entities through GetSelection with
                    // the full state.
                    if (prevSelection.variableSelection is ReparentSelection reparentSelection)
                    {
                        return new EntityGroupingCalculationResult(
                            reparentSelection.GetSelection(stateInformation)
                            , false);
                    }
                }
            }
            else if (this.usePreviousTarget)
            {
                // Targets come from the reparent selection at the same index pair; any other
                // selection type gives an empty list rather than a fall-through to the board.
                return new EntityGroupingCalculationResult(
                    GetSelectionTargets(stateInformation.matchOperation)
                    , false);
            }
            else if(entitySelectionSettings != null)
            {
                // If no input, look for current input
                PlayerSelection curSelection = stateInformation.matchOperation
                    .GetPlayerSelectionByID(entitySelectionSettings.selectionID);
                // A selection already made for this grouping's ID is reused, keeping the
                // ordered-placement setting; without one, the board is queried and a new selection
                // is offered below. The cast expects the stored selection to be an
                // EntitySelection.
                if (curSelection != null)
                {
                    return 
                        new EntityGroupingCalculationResult(
                            ((EntitySelection)curSelection.variableSelection)
                            .GetUniqueSelection(stateInformation.matchOperation.workingBoard.AllEntityList())
                            , false
                            , entitiesAreInOrder: entitySelectionSettings.orderedPlacement);
                }
            }
            // Board pipeline: gather, exclude, filter, trim, sort, then optionally turn the list
            // into a selection; each step works on the output of the one before.
            List<MatchEntity> foundEntries = GetEntitiesFromBoard(selfEntity, stateInformation);
            
            if (excludedOptions != null)
            {
                // Exclusion is evaluated recursively, so an excluded grouping with its own
                // selection settings can itself register a selection.
                List<MatchEntity> excludedEntities =
                    excludedOptions.GetEntities(selfEntity, stateInformation);

                // Contains uses MatchEntity equality, so exclusion does not match by entityID as
                // Includes does.
                foundEntries.RemoveAll(x => excludedEntities.Contains(x));
            }
            
            foreach (EntityFilter gFilter in groupFilters)
            {
                gFilter.FilterList(ref foundEntries, selfEntity, stateInformation);
            }

            // The size is read on each call, so it can change with state; a null groupingSize
            // counts as 0, and any negative value skips trimming.
            int requiredAmount = groupingSize?.GetValue(selfEntity, stateInformation) ?? 0;
            if (requiredAmount >= 0 && foundEntries.Count > requiredAmount)
            {
                switch (groupingPosition)
                {
                    case GroupPosition.Front:
                        // Example: 5 entries and a size of 2 keep indices 0 and 1 here, and
                        // indices 3 and 4 in the Back case, whose start is 5 - 2 = 3.
                        foundEntries = foundEntries.GetRange(0, requiredAmount);
                        break;
                    case GroupPosition.Back:
                        foundEntries = foundEntries.GetRange(foundEntries.Count - requiredAmount, requiredAmount);
                        break;
                    case GroupPosition.Random:
                        // The seed comes from the match, so the same state picks the same window
                        // on every evaluation. Next's upper bound is exclusive, so with 7 entries
                        // and a size of 3 the window starts at 0, 1, 2, 3 or 4.
                        Random randomNumber = new Random(stateInformation.matchOperation.GetRandomSeed());
                        foundEntries = foundEntries.GetRange(randomNumber.Next(0, foundEntries.Count - requiredAmount + 1), requiredAmount);
                        break;
                    default:
                        // Unlisted positions throw instead of returning an untrimmed list.
                        throw new ArgumentOutOfRangeException(nameof(groupingPosition), "Unhandled GroupingPosition: " + groupingPosition.ToString());
                }
            }

            // Sorting runs after trimming, so it orders only the kept window and cannot change
            // which entries were kept.
            if (groupSortingCategory != GroupSortingCategory.NONE)
            {
                foundEntries = SortGroupEntities(foundEntries, stateInformation);
            }

            // The selection step runs only when there is something to offer; an empty list is
            // returned plain even when selection settings exist.
            if (entitySelectionSettings != null && foundEntries.Count > 0)
            {
                // This step expects a current action, and the hand check below expects a non-null
                // selfEntity.
                MatchAction currentMatchAction = stateInformation.currentAction.parentAction;
                SubAction currentSubAction = stateInformation.currentAction.GetActiveSubAction();
                // Whether the active sub-action is an attack resolution is passed on to the block
                // check.
                bool selectedFromAttack = currentSubAction is ResolveAttack;
                
                // Reject any blocked entities
                for (int i = foundEntries.Count - 1; i >= 0; i--)
                {
                    MatchEntity testEntity = foundEntries[i];
                    // Only cards in the hand of the player opposite selfEntity are tested; every
                    // other entity is kept without a block check. Example: with self on player 1,
                    // only cards at Player2Hand are tested.
                    if ((testEntity.currentPos == BoardPos.Player1Hand && !selfEntity.isPlayer1)
                        || (testEntity.currentPos == BoardPos.Player2Hand && selfEntity.isPlayer1))
                    {
                        // Each check builds a data object carrying only the active sub-action's
                        // type.
                        if (MatchUtils.IsSubActionBlocked(testEntity
                            , new SubAction.SubActionDataObject()
                            { SubActionType = currentSubAction.GetSubActionType() }
                            , currentMatchAction
                            , selectedFromAttack
                            , stateInformation))
                        {
                            foundEntries.RemoveAt(i);
                        }
                    }
                }
                    

                // The selection is built from the filtered, trimmed and sorted list, with this
                // grouping passed as its source.
                EntitySelection entitySelection = new EntitySelection(selfEntity, stateInformation, entitySelectionSettings, foundEntries, this);

                // For attached selection methods, a selection whose groups all lack valid options
                // is dropped before registration and the result is empty.
                if (entitySelection.selectionMethod == VariableSelectionSettings.SelectionMethod.Attached
                    || entitySelection.selectionMethod == VariableSelectionSettings.SelectionMethod.BoardAttached)
                {
                    bool hasAnyValidOptions = false;
                    foreach (SelectionGroup sg in entitySelection.selectionGroups)
                    {
                        if (sg.validOptions.Count > 0)
                        {
                            hasAnyValidOptions = true;
                            break;
                        }
                    }

                    if (!hasAnyValidOptions)
                    {
                        return new EntityGroupingCalculationResult();
                    }
                }
                

                // When the chooser's input is blocked, nothing is registered, so no selection with
                // this ID exists for later calls to reuse.
                if (stateInformation.PlayerInputIsBlocked(entitySelection.forPlayer1))
                {
                    // Cannot receive input from this player, get our selection later
                    return new EntityGroupingCalculationResult();
                }
                else
                {
                    // Registration precedes auto-selection; if auto-selection succeeds, the
                    // operation's previous selection is marked complete and the chosen entities
                    // are returned with the flag set to true, the only place this method passes
                    // true.
                    stateInformation.matchOperation.AddSelection(entitySelection);
                    
                    if (entitySelection.PerformAutoSelection(stateInformation))
                    {
                        stateInformation.matchOperation.GetPreviousSelection().MarkComplete();
                       return new EntityGroupingCalculationResult(
                            entitySelection.GetUniqueSelection(stateInformation.matchOperation.workingBoard.AllEntityList())
                            , true
                            , entitiesAreInOrder: entitySelectionSettings.orderedPlacement);
                    }
                    else
                    {
                        // When auto-selection does not finish, the selection stays registered and
                        // the result is empty.
                        return new EntityGroupingCalculationResult();
                    }
                }
            }

            return new EntityGroupingCalculationResult(foundEntries, false);
        }

        /// <summary>
        /// Dispatches on the sort category; NONE or an unlisted category returns the same list
        /// object unchanged.
        /// </summary>
        private List<MatchEntity> SortGroupEntities(List<MatchEntity> entitiesToSort, StateInformation stateInformation)
        {
            List<MatchEntity> sortedEntities = entitiesToSort;

            switch (groupSortingCategory)
            {
                case GroupSortingCategory.RemainingHP:
                    sortedEntities = SortByRemainingHP(entitiesToSort, stateInformation);
                    break;
                case GroupSortingCategory.TotalHP:
                    sortedEntities = SortByTotalHP(entitiesToSort, stateInformation);
                    break;
                case GroupSortingCategory.TotalDamage:
                    sortedEntities = SortByTotalDamage(entitiesToSort);
                    break;
                case GroupSortingCategory.NONE: // Default case handles no sorting
                default:
                    break;
            }
            
            return sortedEntities;
        }

        /// <summary>
        /// Least and Greatest keep only the entries tied at the extreme, in input order;
        /// LeastToGreatest and GreatestToLeast order every card. Every mode except NONE drops
        /// entities that are not CardEntity.
        /// </summary>
        private List<MatchEntity> SortByRemainingHP(List<MatchEntity> entitiesToSort, StateInformation stateInformation)
        {
            List<MatchEntity> sortedEntities = new List<MatchEntity>(entitiesToSort.Count);

            switch (groupSortingMethod)
            {
                case GroupSortingMethod.Least:
                    // Example: remaining HP 30, 10, 10 keeps the last two cards; any lower value
                    // later resets the list to that single card.
                    int minHp = Int32.MaxValue;
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity cardEntity)
                        {
                            int cardHp = cardEntity.GetRemainingHP(stateInformation);

                            if (cardHp < minHp)
                            {
                                minHp = cardHp;
                                // A new minimum replaces the list, discarding earlier ties.
                                sortedEntities = new List<MatchEntity>() { cardEntity };
                            }
                            else if (cardHp == minHp)
                            {
                                sortedEntities.Add(cardEntity);
                            }
                        }
                    }

                    break;
                case GroupSortingMethod.Greatest:
                    // Starting at the smallest int lets the first card always set the maximum.
                    int maxHp = Int32.MinValue;
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity cardEntity)
                        {
                            int cardHp = cardEntity.GetRemainingHP(stateInformation);

                            if (cardHp > maxHp)
                            {
                                maxHp = cardHp;
                                sortedEntities = new List<MatchEntity>() { cardEntity };
                            }
                            else if (cardHp == maxHp)
                            {
                                sortedEntities.Add(cardEntity);
                            }
                        }
                    }

                    break;
                case GroupSortingMethod.LeastToGreatest:
                    // Insertion sort: each card goes before the first placed card with strictly
                    // higher HP, so equal values keep input order. Example: inserting 20 into [10,
                    // 20, 40] places it before 40, giving [10, 20, 20, 40].
                    List<CardEntity> sortedLowestFirst = new List<CardEntity>();
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity unsortedCard)
                        {
                            if (sortedLowestFirst.Count == 0)
                            {
                                // The first card is placed without reading its HP.
                                sortedLowestFirst.Add(unsortedCard);
                            }
                            else
                            {
                                int unsortedRemainingHp = unsortedCard.GetRemainingHP(stateInformation);
                                int i;
                                for (i = 0; i < sortedLowestFirst.Count; i++)
                                {
                                    // HP of placed cards is read again on every comparison, so one
                                    // card's value may be computed many times per sort.
                                    if (unsortedRemainingHp < sortedLowestFirst[i].GetRemainingHP(stateInformation))
                                    {
                                        sortedLowestFirst.Insert(i, unsortedCard);
                                        break;
                                    }
                                }
                            
                                // If the loop finished, no card with greater remaining hp was found
                                if (i == sortedLowestFirst.Count)
                                {
                                    sortedLowestFirst.Add(unsortedCard);
                                }
                            }
                        }
                    }

                    // Copied into a MatchEntity list because the working list is typed CardEntity.
                    sortedEntities = new List<MatchEntity>(sortedLowestFirst);
                    break;
                case GroupSortingMethod.GreatestToLeast:
                    List<CardEntity> sortedGreatestFirst = new List<CardEntity>();
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity unsortedCard)
                        {
                            if (sortedGreatestFirst.Count == 0)
                            {
                                sortedGreatestFirst.Add(unsortedCard);
                            }
                            else
                            {
                                int unsortedRemainingHp = unsortedCard.GetRemainingHP(stateInformation);
                                int i;
                                for (i = 0; i < sortedGreatestFirst.Count; i++)
                                {
                                    // Mirror of the ascending case: a card goes before the first
                                    // placed card with strictly lower HP. Example: inserting 20
                                    // into [40, 20, 10] gives [40, 20, 20, 10].
                                    if (unsortedRemainingHp > sortedGreatestFirst[i].GetRemainingHP(stateInformation))
                                    {
                                        sortedGreatestFirst.Insert(i, unsortedCard);
                                        break;
                                    }
                                }
                            
                                // If the loop finished, no card with lower remaining hp was found
                                if (i == sortedGreatestFirst.Count)
                                {
                                    sortedGreatestFirst.Add(unsortedCard);
                                }
                            }
                        }
                    }

                    sortedEntities = new List<MatchEntity>(sortedGreatestFirst);
                    break;
                case GroupSortingMethod.NONE:
                default:
                    // Unlisted methods return the input list itself, not a copy.
                    sortedEntities = entitiesToSort;
                    break;
            }
            
            return sortedEntities;
        }

        /// <summary>
        /// Same keep and order rules as SortByRemainingHP, measured with GetTotalHP instead.
        /// </summary>
        private List<MatchEntity> SortByTotalHP(List<MatchEntity> entitiesToSort, StateInformation stateInformation)
        {
            List<MatchEntity> sortedEntities = new List<MatchEntity>(entitiesToSort.Count);

            switch (groupSortingMethod)
            {
                case GroupSortingMethod.Least:
                    int minHp = Int32.MaxValue;
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity cardEntity)
                        {
                            // Example: total HP 60, 60, 90 under Least keeps both 60 cards in
                            // input order.
                            int cardHp = cardEntity.GetTotalHP(stateInformation);

                            if (cardHp < minHp)
                            {
                                minHp = cardHp;
                                sortedEntities = new List<MatchEntity>() { cardEntity };
                            }
                            else if (cardHp == minHp)
                            {
                                sortedEntities.Add(cardEntity);
                            }
                        }
                    }

                    break;
                case GroupSortingMethod.Greatest:
                    int maxHp = Int32.MinValue;
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity cardEntity)
                        {
                            int cardHp = cardEntity.GetTotalHP(stateInformation);
                            
                            if (cardHp > maxHp)
                            {
                                maxHp = cardHp;
                                sortedEntities = new List<MatchEntity>() { cardEntity };
                            }
                            else if (cardHp == maxHp)
                            {
                                sortedEntities.Add(cardEntity);
                            }
                        }
                    }

                    break;
                case GroupSortingMethod.LeastToGreatest:
                    List<CardEntity> sortedLowestFirst = new List<CardEntity>();
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity unsortedCard)
                        {
                            if (sortedLowestFirst.Count == 0)
                            {
                                sortedLowestFirst.Add(unsortedCard);
                            }
                            else
                            {
                                int unsortedTotalHp = unsortedCard.GetTotalHP(stateInformation);
                                int i;
                                for (i = 0; i < sortedLowestFirst.Count; i++)
                                {
                                    // Strict less-than keeps cards with equal total HP in input
                                    // order.
                                    if (unsortedTotalHp < sortedLowestFirst[i].GetTotalHP(stateInformation))
                                    {
                                        sortedLowestFirst.Insert(i, unsortedCard);
                                        break;
                                    }
                                }
                            
                                // If the loop finished, no card with greater total hp was found
                                if (i == sortedLowestFirst.Count)
                                {
                                    sortedLowestFirst.Add(unsortedCard);
                                }
                            }
                        }
                    }

                    sortedEntities = new List<MatchEntity>(sortedLowestFirst);
                    break;
                case GroupSortingMethod.GreatestToLeast:
                    List<CardEntity> sortedGreatestFirst = new List<CardEntity>();
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity unsortedCard)
                        {
                            if (sortedGreatestFirst.Count == 0)
                            {
                                sortedGreatestFirst.Add(unsortedCard);
                            }
                            else
                            {
                                int unsortedTotalHp = unsortedCard.GetTotalHP(stateInformation);
                                int i;
                                for (i = 0; i < sortedGreatestFirst.Count; i++)
                                {
                                    // Example: inserting 70 into [90, 60] places it before 60,
                                    // giving [90, 70, 60].
                                    if (unsortedTotalHp > sortedGreatestFirst[i].GetTotalHP(stateInformation))
                                    {
                                        sortedGreatestFirst.Insert(i, unsortedCard);
                                        break;
                                    }
                                }
                            
                                // If the loop finished, no card with lower total hp was found
                                if (i == sortedGreatestFirst.Count)
                                {
                                    sortedGreatestFirst.Add(unsortedCard);
                                }
                            }
                        }
                    }

                    sortedEntities = new List<MatchEntity>(sortedGreatestFirst);
                    break;
                case GroupSortingMethod.NONE:
                default:
                    // Unlisted methods return the input list itself.
                    sortedEntities = entitiesToSort;
                    break;
            }
            
            return sortedEntities;
        }

        /// <summary>
        /// Same keep and order rules as the HP sorts, reading damageCounters directly, so no state
        /// is needed.
        /// </summary>
        private List<MatchEntity> SortByTotalDamage(List<MatchEntity> entitiesToSort)
        {
            List<MatchEntity> sortedEntities = new List<MatchEntity>(entitiesToSort.Count);

            switch (groupSortingMethod)
            {
                case GroupSortingMethod.Least:
                    int minHp = Int32.MaxValue;
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity cardEntity)
                        {
                            // Example: damage 0, 20, 0 under Least keeps the two undamaged cards.
                            int cardHp = cardEntity.damageCounters;

                            if (cardHp < minHp)
                            {
                                minHp = cardHp;
                                sortedEntities = new List<MatchEntity>() { cardEntity };
                            }
                            else if (cardHp == minHp)
                            {
                                sortedEntities.Add(cardEntity);
                            }
                        }
                    }

                    break;
                case GroupSortingMethod.Greatest:
                    int maxHp = Int32.MinValue;
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity cardEntity)
                        {
                            // Example: damage 20, 50, 50 under Greatest keeps both cards with 50.
                            int cardHp = cardEntity.damageCounters;
                            
                            if (cardHp > maxHp)
                            {
                                maxHp = cardHp;
                                sortedEntities = new List<MatchEntity>() { cardEntity };
                            }
                            else if (cardHp == maxHp)
                            {
                                sortedEntities.Add(cardEntity);
                            }
                        }
                    }

                    break;
                case GroupSortingMethod.LeastToGreatest:
                    List<CardEntity> sortedLowestFirst = new List<CardEntity>();
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity unsortedCard)
                        {
                            if (sortedLowestFirst.Count == 0)
                            {
                                sortedLowestFirst.Add(unsortedCard);
                            }
                            else
                            {
                                int unsortedTotalDamage = unsortedCard.damageCounters;
                                int i;
                                for (i = 0; i < sortedLowestFirst.Count; i++)
                                {
                                    // Strict less-than keeps cards with equal damage in input
                                    // order.
                                    if (unsortedTotalDamage < sortedLowestFirst[i].damageCounters)
                                    {
                                        sortedLowestFirst.Insert(i, unsortedCard);
                                        break;
                                    }
                                }
                            
                                // If the loop finished, no card with greater damage was found
                                if (i == sortedLowestFirst.Count)
                                {
                                    sortedLowestFirst.Add(unsortedCard);
                                }
                            }
                        }
                    }

                    sortedEntities = new List<MatchEntity>(sortedLowestFirst);
                    break;
                case GroupSortingMethod.GreatestToLeast:
                    List<CardEntity> sortedGreatestFirst = new List<CardEntity>();
                    foreach (MatchEntity entity in entitiesToSort)
                    {
                        if (entity is CardEntity unsortedCard)
                        {
                            if (sortedGreatestFirst.Count == 0)
                            {
                                sortedGreatestFirst.Add(unsortedCard);
                            }
                            else
                            {
                                int unsortedTotalDamage = unsortedCard.damageCounters;
                                int i;
                                for (i = 0; i < sortedGreatestFirst.Count; i++)
                                {
                                    // Example: inserting 30 into [50, 10] places it before 10,
                                    // giving [50, 30, 10].
                                    if (unsortedTotalDamage > sortedGreatestFirst[i].damageCounters)
                                    {
                                        sortedGreatestFirst.Insert(i, unsortedCard);
                                        break;
                                    }
                                }
                            
                                // If the loop finished, no card with lower damage was found
                                if (i == sortedGreatestFirst.Count)
                                {
                                    sortedGreatestFirst.Add(unsortedCard);
                                }
                            }
                        }
                    }

                    sortedEntities = new List<MatchEntity>(sortedGreatestFirst);
                    break;
                case GroupSortingMethod.NONE:
                default:
                    // Unlisted methods return the input list itself.
                    sortedEntities = entitiesToSort;
                    break;
            }
            
            return sortedEntities;
        }

        private List<MatchEntity> GetSelectionTargets(MatchOperation operation)
        {
            // Uses the stored index pair of this grouping.
            return GetSelectionTargets(operation, this.prevSelectionIndex, this.prevSubActionIndex);
        }

        private List<MatchEntity> GetSelectionTargets(MatchOperation operation, int selectionIndex, int subActionIndex)
        {
            // The type pattern fails both for a missing selection and for other selection types,
            // and either case gives an empty list.
            if (operation.GetPlayerSelectionByIndex(selectionIndex, subActionIndex)?.variableSelection is ReparentSelection targetSelection)
            {
                return targetSelection.GetTargets(operation.workingBoard);
            }

            return new List<MatchEntity>();
        }

        /// <summary>
        /// Builds localization parameters describing this grouping, named through a provider
        /// created for filteredObjectName. Filter parameters come first, then a default format, the
        /// location list, player side, energy flag and self flag.
        /// </summary>
        public List<Tuple<string, string>> GetFilterLocParams(string filteredObjectName, int selectionIndex = 0)
        {
            LocParameterCollection paramCollection = new LocParameterCollection();
            LocParameterNameProvider filterNameProvider = new LocParameterNameProvider(filteredObjectName);
            
            string locationLocParameterString = "";
            string playerLocParameterString = "";
            bool foundSelfCategory = false;

            // Get important LocParams from filters
            for (int filterIndex = 0; filterIndex < groupFilters?.Count; filterIndex++)
            {
                // Only CardFilter entries contribute; other filter types are skipped. The loop
                // bound is a lifted comparison, so a null groupFilters ends the loop at once.
                if (groupFilters[filterIndex] is CardFilter filter)
                {
                    filter.GetFilterLocParams(paramCollection, filterNameProvider, filter.notFilter);
                }
            }

            // A default format is set only when the filters gave none and the first location, the
            // only one checked, excludes attached entities, is not the stadium and lists no
            // positions, Active or Bench.
            if (!paramCollection.HasParameter(filterNameProvider.GetFilterFormatLocParameterName())
                && entityLocations.Count > 0
                && !entityLocations[0].includeAttached
                && entityLocations[0].category != EntityCategory.Stadium
                && (entityLocations[0].entityPositions.Count == 0
                    || entityLocations[0].entityPositions.Contains(EntityPosition.Active)
                    || entityLocations[0].entityPositions.Contains(EntityPosition.Bench)))
            {
                // If this grouping is filtering to cards at this positions, specify that it is daldedor
                // (since this is how filters currently specify it when attached to these positions)
                paramCollection.AddOrUpdateParameter(filterNameProvider.GetFilterFormatLocParameterName(), "[daldedor]");
            }

            bool foundPlayer1Cat = false;
            bool foundPlayer2Cat = false;
            // Each location adds its positions and sets the flags from its category: player-side
            // categories set the first flag, opponent-side ones the second.
            foreach (EntityLocation eLocation in entityLocations)
            {
                if (eLocation.entityPositions != null)
                {
                    foreach (EntityPosition ePosition in eLocation.entityPositions)
                    {
                        // Example: a location with Active and Bench adds "[Active][Bench]", later
                        // lowercased to "[active][bench]".
                        locationLocParameterString += "[" + ePosition.ToString() + "]";
                    }
                }

                if (eLocation.category == EntityCategory.Self)
                {
                    foundSelfCategory = true;
                }

                if (eLocation.category == EntityCategory.SelfPlayer
                    || eLocation.category == EntityCategory.ActionPlayer
                    || eLocation.category == EntityCategory.OperationPlayer
                    || eLocation.category == EntityCategory.EventTriggerPlayer)
                {
                    foundPlayer1Cat = true;
                }

                if (eLocation.category == EntityCategory.SelfOpponent
                    || eLocation.category == EntityCategory.ActionOpponent
                    || eLocation.category == EntityCategory.OperationOpponent
                    || eLocation.category == EntityCategory.EventTriggerOpponent)
                {
                    foundPlayer2Cat = true;
                }
            }

            // Both sides give "any", one side gives "mine" or "theirs", and neither leaves the
            // string empty, which is still written as a parameter.
            if (foundPlayer1Cat && foundPlayer2Cat)
            {
                playerLocParameterString = "any";
            }
            else if(foundPlayer1Cat)
            {
                playerLocParameterString = "mine";
            }
            else if(foundPlayer2Cat)
            {
                playerLocParameterString = "theirs";
            }

            bool foundGetsEnergyFromEnergyOnlySelection = false;
            
            // Add params from the selection group filters themselves
            if (entitySelectionSettings != null
                && entitySelectionSettings.selectionGroupSettings.Count > selectionIndex)
            {
                // Only the selection group at selectionIndex is read; an index past the last group
                // skips both the energy flag and that group's filters.
                foundGetsEnergyFromEnergyOnlySelection |= entitySelectionSettings.selectionGroupSettings[selectionIndex].energyValueSelection;
                
                // The null-conditional operators make the bound false when the group or its filter
                // list is null, ending the loop.
                for (int filterIndex = 0;
                     filterIndex < entitySelectionSettings.selectionGroupSettings[selectionIndex]?.choiceFilters?.Count;
                     filterIndex++)
                {
                    if (entitySelectionSettings.selectionGroupSettings[selectionIndex]?.choiceFilters[filterIndex] is CardFilter filter)
                    {
                        filter.GetFilterLocParams(paramCollection, filterNameProvider, filter.notFilter);
                    }
                }
            }

            if (foundGetsEnergyFromEnergyOnlySelection)
            {
                paramCollection.AddOrUpdateParameter(filterNameProvider.GetFilterEnergyValueLocParameterName(), "true");
            }
            // Location and player parameters are always written, even when empty, while the energy
            // and self flags are written only when found.
            paramCollection.AddOrUpdateParameter(filterNameProvider.GetLocationLocParameterName(), locationLocParameterString.ToLower());
            paramCollection.AddOrUpdateParameter(filterNameProvider.GetPlayerLocParameterName(), playerLocParameterString.ToLower());
            if (foundSelfCategory)
            {
                paramCollection.AddOrUpdateParameter(filterNameProvider.GetSelfLocParameterName(), "true");
            }
            
            return paramCollection.GetLocParametersAsTupleCollection().ToList();
        }

        /// <summary>
        /// True when any location lists pos; locations are checked in order and the first match
        /// returns.
        /// </summary>
        public bool EntityLocationsHasPosition(EntityPosition pos)
        {
            foreach (EntityLocation eLocation in entityLocations)
            {
                if (eLocation.entityPositions.Contains(pos))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists each location under a numbered header; filters and other settings are not printed,
        /// and no locations give an empty string.
        /// </summary>
        public string Print(bool verbose)
        {
            StringBuilder builder = new StringBuilder();
            if (entityLocations.Count > 0)
            {
                builder.AppendLine("EntityLocations:");

                for (int i = 0; i < entityLocations.Count; i++)
                {
                    builder.AppendLine("-EntityLocation " + i + "-");
                    // Each newline gains a tab so multi-line location text stays indented.
                    // Example: "A\nB" becomes "\tA\n\tB".
                    builder.AppendLine("\t" + entityLocations[i].Print(verbose).Trim().Replace("\n", "\n\t"));
                }
            }

            return builder.ToString();
        }
        
        /// <summary>
        /// Collects filter, format, category, position and use-previous data into one
        /// ConditionParameters object; filters from usePreviousStoredGroupFilters are added after
        /// the grouping's own.
        /// </summary>
        public ConditionParameters GetConditionParameters(List<EntityFilter>  usePreviousStoredGroupFilters = null)
        {
            ConditionParameters conditionParameters = new ConditionParameters();
            
            // Lifted comparisons make a null groupFilters or a null argument skip its loop.
            for (int i = 0; i < groupFilters?.Count; i++)
            {
                groupFilters[i].GetEntityFiltersForConditionalParameters(conditionParameters);
            }
            
            // Since we're adding the filter(s) looking back,
            //   We should add it regardless
            //  (there is no longer an opportunity to remove the filter after the fact)
            for (int i = 0; i < usePreviousStoredGroupFilters?.Count; i++)
            {
                usePreviousStoredGroupFilters[i].GetEntityFiltersForConditionalParameters(conditionParameters);
            }

            // The first-location test from GetFilterLocParams, without its check for an existing
            // format parameter, here adding the Daldedor format.
            if (entityLocations.Count > 0
                && !entityLocations[0].includeAttached
                && entityLocations[0].category != EntityCategory.Stadium
                && (entityLocations[0].entityPositions.Count == 0
                    || entityLocations[0].entityPositions.Contains(EntityPosition.Active)
                    || entityLocations[0].entityPositions.Contains(EntityPosition.Bench)))
            {
                // If this grouping is filtering to cards at this positions, specify that it is daldedor
                // (since this is how filters currently specify it when attached to these positions)
                conditionParameters.parameterFormats.Add(CardFormat.Daldedor);
            }

            foreach (EntityLocation eLocation in entityLocations)
            {
                // Every location adds its category even when it repeats, and positions are added
                // in location order.
                conditionParameters.parameterCategories.Add(eLocation.category);
                if (eLocation.entityPositions != null)
                {
                    foreach (EntityPosition ePosition in eLocation.entityPositions)
                    {
                        conditionParameters.parameterPositions.Add(ePosition);
                    }
                }
            }

            // Only a true value is ever added; a grouping using neither flag adds nothing.
            bool usePreviousFound = this.usePreviousInput || this.usePreviousTarget;
            if (usePreviousFound)
            {
                conditionParameters.parameterUsePrevious.Add(usePreviousFound);
            }

            return conditionParameters;
        }
    }
}
