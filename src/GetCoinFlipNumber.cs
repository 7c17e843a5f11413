/*
 * Reads how many heads were flipped, or tails when heads is false, from the coin-flip
 * modifications recorded on the match operation. Modifications are matched to the current action
 * by process ID or to the operation's selected action by GUID. They can then be filtered by action
 * type and by who flipped. With onlyLatest, the last match is used whether or not it is final;
 * otherwise the final matches are summed. Each modification used gets headsCountWasUsed set to the
 * heads flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using JetBrains.Annotations;

using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    public class GetCoinFlipNumber : NumberVariable {
        [JsonProperty]
        public bool heads;

        [JsonProperty]
        public ActionType requiredActionType;

        [JsonProperty, DefaultValue(true)]
        public bool checkIfCoinsWereFlippedBySelf = true;

        [JsonProperty, DefaultValue(true)]
        public bool onlyLatest = true;

        [JsonProperty, DefaultValue(true)]
        public bool useCurrentAction = true;

        [JsonConstructor]
        public GetCoinFlipNumber() { }

        /// <summary>
        /// With the check on and a card as self, a flip counts only if the modification originated
        /// from the card or its current parent; a non-card self or a disabled check accepts any
        /// flip.
        /// </summary>
        internal bool IsCoinFlipModFlippedBySelf([NotNull] MatchEntity selfEntity, ActionModification actionModification) {
            if (checkIfCoinsWereFlippedBySelf) {
                if (selfEntity is CardEntity card) {
                    return card.entityID == actionModification?.actionOriginEntityID || card.currentParentEntityID == actionModification?.actionOriginEntityID;
                }
            }

            return true;
        }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation) {
            CoinFlipModification coinFlipModification = null;
            List<ActionModification> actionModifications = stateInformation.matchOperation.actionModifications;
            if (useCurrentAction) {
                var currentAction = stateInformation.matchOperation.GetCurrentAction();
                if (onlyLatest) {
                    coinFlipModification = actionModifications.FindLast(modification => {
                        // The required type is checked against the parent action's type, so an
                        // action without a parent passes only when no type is required.
                        var currentActionType = currentAction.parentAction?.actionType ?? ActionType.NONE;
                        if (modification.actionProcessID == currentAction.actionProcessID) {
                            if (requiredActionType == ActionType.NONE || currentActionType == requiredActionType) {
                                if (modification is CoinFlipModification) {
                                    return IsCoinFlipModFlippedBySelf(selfEntity, modification);
                                }
                            }
                        }

                        return false;
                    }) as CoinFlipModification;
                } else {
                    // Sums over all final flips of the current action; like the latest-only path
                    // the parent action's type is NONE when there is no parent.
                    var actionId = currentAction.actionProcessID;
                    var headsCount = 0;
                    foreach (var modification in actionModifications) {
                        if (modification is CoinFlipModification cfMod && modification.actionProcessID == actionId) {
                            if (requiredActionType == ActionType.NONE || requiredActionType == (currentAction.parentAction?.actionType ?? ActionType.NONE)) {
                                if (cfMod.isFinal && IsCoinFlipModFlippedBySelf(selfEntity, modification)) {
                                    // Tails are the flips minus the heads, so 3 flips with 1 heads
                                    // add 2 when heads is false.
                                    headsCount += heads ? cfMod.headsCount : cfMod.flipResults.Length - cfMod.headsCount;
                                    cfMod.headsCountWasUsed = heads;
                                }
                            }
                        }
                    }

                    return new CoinFlipVariableValue(headsCount, heads);
                }
            } else {
                MatchAction originAction = stateInformation.matchOperation.operationSelectedAction;
                // With no selected action there is nothing to match, so the count is 0.
                if (originAction == null) {
                    return new CoinFlipVariableValue(0, heads);
                }

                if (onlyLatest) {
                    // When a type is required, a match also needs that type on the selected action
                    // and a flip by self. With no type required, only the GUID and the
                    // modification kind are checked, so the self check is skipped.
                    coinFlipModification = actionModifications.FindLast(modification => requiredActionType != ActionType.NONE ? modification is CoinFlipModification && modification.actionGUID == originAction.actionGuid && originAction.actionType == requiredActionType && IsCoinFlipModFlippedBySelf(selfEntity, modification) : modification.actionGUID == originAction.actionGuid && modification is CoinFlipModification) as CoinFlipModification;
                } else {
                    var headsCount = 0;
                    foreach (var modification in actionModifications) {
                        if (modification is CoinFlipModification cfMod && modification.actionGUID == originAction.actionGuid) {
                            if (requiredActionType == ActionType.NONE || requiredActionType == originAction.actionType) {
                                if (cfMod.isFinal && IsCoinFlipModFlippedBySelf(selfEntity, modification)) {
                                    headsCount += heads ? cfMod.headsCount : cfMod.flipResults.Length - cfMod.headsCount;
                                    cfMod.headsCountWasUsed = heads;
                                }
                            }
                        }
                    }

                    return new CoinFlipVariableValue(headsCount, heads);
                }
            }

            // The latest match reports its own count; without one the result is 0.
            if (coinFlipModification != null) {
                coinFlipModification.headsCountWasUsed = heads;
                return new CoinFlipVariableValue(heads ? coinFlipModification.headsCount : coinFlipModification.flipResults.Length - coinFlipModification.headsCount, heads);
            }

            return new CoinFlipVariableValue(0, heads);
        }
    }
}
