/*
 * Represents a pending choice of moving cards from their current parent entities to new ones. The
 * constructor records source and target parent IDs, turns each movable card into a ReparentOption,
 * resolves the numeric bounds from ReparentSelectionSettings, and then sets focus, the selecting
 * player, the selection method and the localization parameters, in that order. A response consists
 * of filling newParentEntityID on the options, by player input, PerformAutoSelection,
 * TimeOutAutoSelection or AISelection. Validate checks those assignments against the targets and
 * bounds, and GetSelection, GetTargets and the result modification read them back. In the
 * settings, -1 means as many as are available.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;
using System.Linq;

namespace MatchLogic
{
    [System.Serializable]
    public class ReparentSelection: VariableSelection
    {
        /// <summary>
        /// GetLocId returns this when there are no options to move.
        /// </summary>
        public const string NoValidCardsLocId = "battle_select_no_valid_cards_press_done";
        [JsonIgnore]
        private int originalMinReparented, originalMaxReparented, originalMinSource, originalMaxSource, originalMinTargets, originalMaxTargets;
        
        [JsonIgnore]
        public bool allSimilarCardParent = false; // if all the reparent options are of the same cardArchId & attached to the same things

        [JsonProperty] public int minReparentedOptions { get; private set; } // the minimum number of cards to reparent, in total
        [JsonProperty] public int maxReparentedOptions { get; private set; } // the maximum number of cards to reparent, in total
        /// <summary>
        /// The private minimum bounds are JsonIgnore, so on a deserialized instance they keep their
        /// default of 0. Only the constructing instance has them resolved.
        /// </summary>
        [JsonIgnore] private int minSelectionParents { get; set; } // the minimum number of different parents to move cards off of
        [JsonProperty] public int maxSelectionParents { get; private set; } // the maximum number of different parents to move cards off of
        [JsonIgnore] private int minSentPerParent { get; set; } // the minimum number of different cards sent off per parent
        [JsonProperty] public int maxSentPerParent { get; private set; } // the maximum number of different cards sent off per parent
        [JsonIgnore] private int minTargets { get; set; } // the minimum number of parents to move into
        [JsonProperty] public int maxTargets { get; private set; } // the maximum number of parents to move into

        [JsonProperty] public int maxRecvPerTarget { get; private set; } // the maximum number of cards to receive per target parent

        [JsonProperty] public bool autoComplete { get; private set; } // whether to automatically select cards to reparent
        [JsonProperty] public bool unlimitedReparent { get; private set; } // whether to allow unlimited reparenting per card source

        /// <summary>
        /// These are read-only lists of entity IDs. AISelection works on copies of them.
        /// </summary>
        [JsonProperty] public ReadOnlyCollection<string> fromParents { get; private set; } = new ReadOnlyCollection<string>(new List<string>());
        [JsonProperty] public ReadOnlyCollection<string> toParents { get; private set; } = new ReadOnlyCollection<string>(new List<string>());
        [JsonProperty] public List<ReparentOption> reparentOptions { get; private set; } = new List<ReparentOption>();
        [DefaultValue(AttachType.Energy)]
        [JsonProperty]
        public AttachType attachType;

        [JsonConstructor]
        public ReparentSelection()
        {

        }

        /// <summary>
        /// Precondition: every entity in the three lists is cast to CardEntity, so a non-card
        /// entity throws InvalidCastException. The ID lists and options are built before
        /// SetMinMaxAmounts, which reads their counts.
        /// </summary>
        public ReparentSelection(MatchEntity selfEntity, StateInformation stateInformation,
           ReparentSelectionSettings reparentSelectionSettings, List<MatchEntity> toParentEntities, List<MatchEntity> fromParentEntities,
           List<MatchEntity> reparentEntities,  EntityGrouping attachmentGrouping, EntityGrouping toGrouping, AttachType attachType)
        {
            var fromParentIDs = new List<string>();
            var toParentIDs = new List<string>();
            this.reparentOptions = new List<ReparentOption>();
            this.attachType = attachType;

            subActionType = stateInformation.currentAction.GetSubActionType(-1);
            variableSelectionSettings = reparentSelectionSettings;

            foreach (CardEntity entity in fromParentEntities)
            {
                fromParentIDs.Add(entity.entityID);
            }
            foreach (CardEntity entity in toParentEntities)
            {
                toParentIDs.Add(entity.entityID);
            }

            // Compares every option with the first one's archetype and current parent. A single
            // option gives true, and no options leave the field false.
            if (reparentEntities.Any())
            {
                // get more details on archetype if card entities
                string archetypeId = (reparentEntities[0] as CardEntity)?.cardArchetypeID;
                string parentEntityId = (reparentEntities[0] as CardEntity)?.currentParentEntityID;
                allSimilarCardParent = reparentEntities.All(x => {
                    var cardEnt = x as CardEntity;
                    return cardEnt?.cardArchetypeID == archetypeId && cardEnt?.currentParentEntityID == parentEntityId;
                });
            }

            foreach (var entity in reparentEntities)
            {
                reparentOptions.Add(new ReparentOption((CardEntity)entity));
            }

            this.fromParents = new ReadOnlyCollection<string>(fromParentIDs);
            this.toParents = new ReadOnlyCollection<string>(toParentIDs);

            // The order matters: the bounds need the options and parent lists set above, and
            // SetReparentLocParams runs last so it sees both the original and the resolved bounds
            // and the selecting player.
            SetMinMaxAmounts(selfEntity, stateInformation);
            DetermineCardFocus(selfEntity, stateInformation);
            DetermineSelectionPlayer(selfEntity, stateInformation);
            SetSelectionMethod();
            SetReparentLocParams(
                selfEntity, stateInformation, attachmentGrouping, toGrouping, reparentEntities);
        }

        /// <summary>
        /// Options with an empty destination count as left in place and are not counted. Every
        /// other destination must be one of toParents, and the count is then checked against the
        /// bounds, where a max of -1 means no upper limit. For example, with three options, min 1
        /// and max 2, two valid assignments pass, while a third fails as too many.
        /// </summary>
        public override bool Validate()
        {
            var reparentedCards = 0;
            if (!reparentOptions.All(reparentOption =>
            {
                if (string.IsNullOrEmpty(reparentOption.newParentEntityID))
                {
                    return true; // this is just for when we don't want to move this one card
                }
                reparentedCards++;
                return toParents.Any((parentCardEntityID) =>
                {
                    return reparentOption.newParentEntityID == parentCardEntityID;
                });
            }))
            {
                PelnetorServiceLogger.Log("response not found in options");
                return false;
            }

            if (reparentedCards < minReparentedOptions)
            {
                PelnetorServiceLogger.Log("not enough reparents");
                return false;
            }

            if (reparentedCards > maxReparentedOptions && maxReparentedOptions != -1)
            {
                PelnetorServiceLogger.Log("too many reparents");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true and marks the operation in progress only when the selecting player has
        /// auto-select on and the choice is forced. That means either there are no options, or
        /// there is exactly one target, at most one source, and either min is at least the option
        /// count or all options are similar and min equals max. For example, four similar options
        /// with one target and min = max = 2 send the first two options to that target.
        /// </summary>
        public override bool PerformAutoSelection(StateInformation stateInformation)
        {
            if (forPlayer1 && !stateInformation.matchOperation.p1UseAutoSelect)
            {
                return false;
            }
            if (!forPlayer1 && !stateInformation.matchOperation.p2UseAutoSelect)
            {
                return false;
            }

            // if there isn't exactly one target, normal selection should handle it
            if (toParents.Count != 1 && reparentOptions.Count > 0)
            {
                return false;
            }

            // if there's more than one source, normal selection should handle it
            if (fromParents.Count > 1 && reparentOptions.Count > 0)
            {
                return false;
            }

            // automatically select when we must send off every option we have
            // when there are different cards on the field, 
            //   we don't want it to just automatically select
            if (!allSimilarCardParent && minReparentedOptions < reparentOptions.Count)
            {
                return false;
            }

            // automatically select if the min and max are equal
            if(minReparentedOptions != maxReparentedOptions && minReparentedOptions < reparentOptions.Count)
            {
                return false;
            }

            // Options are assigned in list order, all to the single target, stopping at
            // maxReparentedOptions.
            for (var i = 0; i < reparentOptions.Count && i < maxReparentedOptions; i++)
            {
                reparentOptions[i].SetNewParentEntityID(toParents[0]);
            }

            stateInformation.matchOperation.status = OperationStatus.InProgress;
            return true;
        }

        /// <summary>
        /// Fills the first minReparentedOptions options in order, moving to the next target after
        /// maxRecvPerTarget assignments, and stops early when targets run out. For example, min 3,
        /// maxRecvPerTarget 2 and targets A and B give A, A, B. A maxRecvPerTarget of 0 or 1 sends
        /// one card per target. SetMinMaxAmounts caps the min at the option count, so the indexing
        /// stays within the options.
        /// </summary>
        public override void TimeOutAutoSelection()
        {
            // otherwise, we'll populate with the min amount of choices
            var nextTargetSelection = 0;
            var currentSelections = 0;
            for (var i = 0; i < minReparentedOptions && nextTargetSelection < toParents.Count; i++)
            {
                reparentOptions[i].SetNewParentEntityID(toParents[nextTargetSelection]);
                currentSelections++;
                
                // go to next target if needed
                if (currentSelections >= maxRecvPerTarget)
                {
                    nextTargetSelection++;
                    currentSelections = 0;
                }
            }
        }

        /// <summary>
        /// Uses a new system random generator. The overload below accepts any
        /// IRandomNumberGenerator, so the choice can be driven by another source.
        /// </summary>
        public override void AISelection(MatchBoard board)
        {
            AISelection(new SystemRandomNumberGenerator());
        }

        public void AISelection(IRandomNumberGenerator random)
        {
            var fromParentsCopy = new List<string>(this.fromParents);
            var toParentsCopy = new List<string>(this.toParents);

            var isNoChoiceFromParentSelection = fromParentsCopy.Count == 0;
            var remainingAssignedSlots = maxReparentedOptions;

            // With no source parents, cards are picked directly. Each round chooses a random
            // remaining option and a random remaining target and removes both, so every target
            // receives at most one card. It stops after maxReparentedOptions assignments or when
            // options or targets run out. For example, 3 options, 2 targets and max 3 give two
            // assignments.
            if (isNoChoiceFromParentSelection)
            {
                var reparentOptionsCopy = new List<ReparentOption>(reparentOptions); // from where the cards inside is/will-be
                var reparentCardCount = reparentOptions.Count;
                for (int assignmentTypeIndex = 0; assignmentTypeIndex < reparentCardCount; assignmentTypeIndex++)
                {
                    if (remainingAssignedSlots == 0 || toParentsCopy.Count == 0 || reparentOptionsCopy.Count == 0)
                    {
                        break; // we're done
                    }

                    var reparentCardPos = random.GetNextInteger(0, reparentOptionsCopy.Count);
                    // The copied list only tracks which options remain, and the matching entry in
                    // reparentOptions is looked up by entity ID and updated.
                    var reparentOption = reparentOptions.FirstOrDefault(x => x.entityID == reparentOptionsCopy[reparentCardPos].entityID);
                    if (reparentOption != null)
                    {
                        var toChoicePos = random.GetNextInteger(0, toParentsCopy.Count);
                        reparentOption.SetNewParentEntityID(toParentsCopy[toChoicePos]);

                        remainingAssignedSlots--;
                        reparentOptionsCopy.RemoveAt(reparentCardPos);
                        toParentsCopy.RemoveAt(toChoicePos);
                    }
                }
            }
            else
            {
                // With source parents, each round picks a random remaining source and moves the
                // first option whose current parent is that source to a random remaining target
                // other than the source itself. The loop runs up to maxSelectionParents rounds, or
                // once per source when unlimitedReparent is set. It stops when no slots are left,
                // when fewer slots remain than minSentPerParent, or when sources or targets are
                // exhausted.
                var maxSourceCardLimit = minSentPerParent;
                var sourceParentEntityLimit = maxSelectionParents;
                if (unlimitedReparent)
                {
                    sourceParentEntityLimit = fromParentsCopy.Count;
                }
                for (var fromLeftOverTypeIndex = 0; fromLeftOverTypeIndex < sourceParentEntityLimit; fromLeftOverTypeIndex++)
                {
                    if (remainingAssignedSlots == 0 || remainingAssignedSlots < maxSourceCardLimit || fromParentsCopy.Count == 0 || toParentsCopy.Count == 0)
                    {
                        break;
                    }

                    // first pick one of all the top-level items to reparent
                    var fromCardEntityPos = random.GetNextInteger(0, fromParentsCopy.Count);
                    string randomChosenSource = fromParentsCopy[fromCardEntityPos];
                    var reparentOption = reparentOptions.FirstOrDefault(x => x.parentEntityID == randomChosenSource);
                    // A source with no matching option, or whose only remaining target is itself,
                    // is dropped without using a slot. The source is removed either way, so at
                    // most one card leaves each source.
                    if (reparentOption != null && toParentsCopy.Any(x => x != randomChosenSource))
                    {
                        // filter out the reparenting
                        //  in case a card is reparenting off of one card to another card
                        var noReparentedChoice = toParentsCopy.Except(new string[] { randomChosenSource }).ToList();

                        // then, choose a valid card
                        var toCardEntityPos = random.GetNextInteger(0, noReparentedChoice.Count);
                        string toCardEntity = noReparentedChoice[toCardEntityPos];
                        reparentOption.SetNewParentEntityID(toCardEntity);

                        // remove a slot (and remove from list)
                        remainingAssignedSlots--;
                        toParentsCopy.Remove(toCardEntity);
                    }
                    fromParentsCopy.RemoveAt(fromCardEntityPos);
                }
            }
        }

        /// <summary>
        /// Null settings evaluate to 0, and the originals are kept before -1 is substituted. For
        /// example, with 5 options, max -1 becomes 5, and min 7 is clamped to 5. The min is clamped
        /// before its -1 check, but Math.Min(-1, 5) is still -1, so a min of -1 then becomes
        /// Math.Min(5, max).
        /// </summary>
        private void SetMinMaxAmounts(MatchEntity selfEntity, StateInformation stateInformation)
        {
            ReparentSelectionSettings reparentSettings = (ReparentSelectionSettings)variableSelectionSettings;

            // set up max 
            maxReparentedOptions = originalMaxReparented = reparentSettings.maxReparentedOptions?.GetValue(selfEntity, stateInformation) ?? 0;
            originalMinReparented = (reparentSettings.minReparentedOptions?.GetValue(selfEntity, stateInformation)) ?? 0;
            this.minReparentedOptions = Math.Min(originalMinReparented, reparentOptions.Count);
            if (maxReparentedOptions == -1)
            {
                maxReparentedOptions = reparentOptions.Count;
            }
            if (minReparentedOptions == -1)
            {
                minReparentedOptions = Math.Min(reparentOptions.Count, maxReparentedOptions);
            }

            // The source, target and per-parent bounds follow the same pattern. A maxTargets of -1
            // is limited by both the target count and the resolved reparent maximum, so it must be
            // resolved after maxReparentedOptions.
            maxSelectionParents = originalMaxSource = reparentSettings.maxSelectionParents?.GetValue(selfEntity, stateInformation) ?? 0;
            if (maxSelectionParents == -1)
            {
                maxSelectionParents = fromParents.Count;
            }
            minSelectionParents = originalMinSource = (reparentSettings.minSelectionParents?.GetValue(selfEntity, stateInformation) ?? 0);
            if (minSelectionParents == -1)
            {
                minSelectionParents = Math.Min(fromParents.Count, maxSelectionParents);
            }

            maxTargets = originalMaxTargets = reparentSettings.maxTargets?.GetValue(selfEntity, stateInformation) ?? 0;
            if (maxTargets == -1)
            {
                maxTargets = Math.Min(toParents.Count, maxReparentedOptions);
            }
            minTargets = originalMinTargets = (reparentSettings.minTargets?.GetValue(selfEntity, stateInformation) ?? 0);
            if (minTargets == -1)
            {
                minTargets = Math.Min(maxTargets, toParents.Count);
            }

            maxSentPerParent = reparentSettings.maxSentPerParent?.GetValue(selfEntity, stateInformation) ?? 0;
            minSentPerParent = reparentSettings.minSentPerParent?.GetValue(selfEntity, stateInformation) ?? 0;
            if (maxSentPerParent == -1)
            {
                maxSentPerParent = reparentOptions.Count;
            }
            if (minSentPerParent == -1)
            {
                minSentPerParent = Math.Min(reparentOptions.Count, maxSentPerParent);
            }

            maxRecvPerTarget = reparentSettings.maxRecvPerTarget?.GetValue(selfEntity, stateInformation) ?? 0;
            if (maxRecvPerTarget == -1)
            {
                maxRecvPerTarget = reparentOptions.Count;
            }

            autoComplete = reparentSettings.autoComplete;
            unlimitedReparent = reparentSettings.unlimitedReparent;
        }

        /// <summary>
        /// Each max parameter reports the configured value, or the resolved value when the
        /// configured one was -1. Each min parameter always shows the configured value, which may
        /// itself be -1.
        /// </summary>
        private void SetReparentLocParams(
            MatchEntity parentEntity, StateInformation stateInformation,
            EntityGrouping attachmentGrouping, EntityGrouping toGrouping, List<MatchEntity> reparentEntities)
        {

            var locParams = new List<Tuple<string, string>>() {
                new Tuple<string, string>("target_min", originalMinTargets.ToString()),
                originalMaxTargets != -1
                    ? new Tuple<string, string>("target_max", originalMaxTargets.ToString())
                    : new Tuple<string, string>("target_max", this.maxTargets.ToString()),
                new Tuple<string, string>("attach_min", originalMinReparented.ToString()),
                originalMaxReparented != -1
                    ? new Tuple<string, string>("attach_max",  originalMaxReparented.ToString())
                    : new Tuple<string, string>("attach_max", this.maxReparentedOptions.ToString()),
                new Tuple<string, string>("source_min", originalMinSource.ToString()),
                originalMaxSource != -1
                    ? new Tuple<string, string>("source_max", originalMaxSource.ToString())
                    : new Tuple<string, string>("source_max", this.maxSelectionParents.ToString()),
            };

            // check to see if we can determine the player by the reparent entities
            if (reparentEntities.All(x => x.isPlayer1))
            {
                // target_player is "mine" when every movable card is on the selecting player's
                // side, "theirs" when all are on the other side, and "any" when they are mixed.
                // With no cards, All is true, so this first branch applies.
                locParams.Add(new Tuple<string, string>("target_player", forPlayer1 ? "mine" : "theirs"));
            }
            else if (reparentEntities.All(x => !x.isPlayer1))
            {
                locParams.Add(new Tuple<string, string>("target_player", forPlayer1 ? "theirs" : "mine"));
            }
            else
            {
                locParams.Add(new Tuple<string, string>("target_player", "any"));
            }

            locParams.Add(new Tuple<string, string>("in_play_status", "in"));

            SetParams(locParams, parentEntity, stateInformation);
        }

        public override string GetLocId()
        {
            // currently, this check is best used when there are no valid cards to move
            // thus, it doesn't make sense to have a timer on the UI
            if (!reparentOptions.Any())
            {
                return NoValidCardsLocId;
            }
            return base.GetLocId();
        }

        /// <summary>
        /// The mode that picks the cards themselves is used when fromParents is empty, and the
        /// destination-for-source mode otherwise. The same emptiness test chooses the branch in
        /// AISelection.
        /// </summary>
        public void SetSelectionMethod()
        {

            if (fromParents.Count == 0)
            {
                // no filters case
                selectionMethod = VariableSelectionSettings.SelectionMethod.SelectReparentEntitiesFromEntitySlots;
            }
            else
            {
                selectionMethod = VariableSelectionSettings.SelectionMethod.SelectReparentDestinationsFromEntityReparentSource;
            }
        }

        /// <summary>
        /// Lists the sources, then the targets, then the moving card IDs. An ID present in more
        /// than one list appears more than once.
        /// </summary>
        internal override List<string> GetReferencedEntities()
        {
            var referencedEntities = new List<string>();

            referencedEntities.AddRange(fromParents);
            referencedEntities.AddRange(toParents);

            foreach (var entity in reparentOptions)
            {
                referencedEntities.Add(entity.entityID);
            }

            return referencedEntities;
        }
        /// <summary>
        /// Returns the board entities for options given a destination other than their current
        /// parent, each entity once, in option order. Validate, by contrast, counts a move back to
        /// the same parent as reparented.
        /// </summary>
        internal List<MatchEntity> GetSelection(StateInformation stateInformation)
        {
            var selectedEntities = new List<MatchEntity>();
            foreach (var reparentOption in reparentOptions)
            {
                if (!reparentOption.newParentEntityID.Equals(reparentOption.parentEntityID) 
                    && !string.IsNullOrEmpty(reparentOption.newParentEntityID))
                {
                    var entity = stateInformation.matchOperation.workingBoard.GetEntityByID(reparentOption.entityID);
                    if (!selectedEntities.Contains(entity))
                    {
                        selectedEntities.Add(entity);
                    }
                }
            }

            return selectedEntities;
        }

        /// <summary>
        /// Applies the same filter as GetSelection but collects the destination entities from the
        /// given board, each once.
        /// </summary>
        internal List<MatchEntity> GetTargets(MatchBoard board)
        {
            var targetEntities = new List<MatchEntity>();
            foreach (var reparentOption in reparentOptions)
            {
                if (!string.Equals(reparentOption.newParentEntityID, reparentOption.parentEntityID)
                    && !string.IsNullOrEmpty(reparentOption.newParentEntityID))
                {
                    var entity = board.GetEntityByID(reparentOption.newParentEntityID);
                    if (!targetEntities.Contains(entity))
                    {
                        targetEntities.Add(entity);
                    }
                }
            }

            return targetEntities;
        }

        /// <summary>
        /// Hands the simulated input to AttachCards.HandleDragReParentSelection with the current
        /// action's parent action and entity, passing actionModifications by reference.
        /// </summary>
        public override void MatchInputUpdateSimulation(MatchOperation operation, StateInformation stateInformation, ref List<ActionModification> actionModifications)
        {
            AttachCards.HandleDragReParentSelection(this,
                operation.GetCurrentAction().parentAction, operation.GetCurrentAction().parentEntity,
                stateInformation, ref actionModifications, false);
        }

        /// <summary>
        /// The result carries reparentOptions, with their assigned destinations, together with the
        /// selecting player.
        /// </summary>
        public override SelectionResultModification GetSelectionResultModification(string actionGuid,
            string actionOriginEntityID, string actionProcessID, string subActionProcessID)
        {
            return new ReparentSelectionResultModification(this.reparentOptions, SelectingPlayer, 
                actionGuid, actionOriginEntityID, actionProcessID, subActionProcessID);
        }
    }
}
