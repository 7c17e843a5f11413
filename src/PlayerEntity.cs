/*
 * Represents a player on the board. It counts per-match battle statistics, exposes the actions
 * granted by its applied status effects, and computes supporter, energy-attach and bench limits
 * from the board's active ModifyPlayerLimits effects. The limits feed a hash cached on the entity,
 * and GetEventsTriggered raises an EntityModified event when that hash changes, which the
 * operation's trigger scan queues after each action. CacheBenchDiscardInfoIntoState writes into
 * board metadata which player discards first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    [Serializable]
    public class PlayerEntity : MatchEntity
    {
        [JsonProperty]
        public string userName { get; private set; } = "";

        /// <summary>
        /// The bench limit used when no effect modifies or sets it.
        /// </summary>
        [JsonIgnore]
        private const int DEFAULT_BENCH_LIMIT = 5;

        [JsonProperty]
        internal int actionCount { get; private set; }

        [JsonProperty]
        internal int lastTurnPlayed { get; private set; }

        /// <summary>
        /// Per-match counters keyed by battle flag; the player's match mode is stored here as well,
        /// under PlayerMatchMode.
        /// </summary>
        [JsonProperty]
        public Dictionary<MatchBattleFlag, uint> battleFlagCounts = new Dictionary<MatchBattleFlag, uint>();

        /// <summary>
        /// 1 for player 1, 2 otherwise.
        /// </summary>
        internal int playerNumber => isPlayer1 ? 1 : 2;

        /// <summary>
        /// Used by JSON deserialization; battleFlagCounts starts from its field initializer and is
        /// then filled from the JSON.
        /// </summary>
        [JsonConstructor]
        public PlayerEntity() { }
        public PlayerEntity(string userName, string userID, bool isPlayer1, MatchMode matchMode = MatchMode.Standard)
            : base(userID, isPlayer1, isPlayer1 ? BoardPos.Player1Active : BoardPos.Player2Active)
        {
            this.userName = userName;
            battleFlagCounts = new Dictionary<MatchBattleFlag, uint>();
            // The match mode is cast to uint to fit the counter dictionary.
            battleFlagCounts.Add(MatchBattleFlag.PlayerMatchMode, (uint)matchMode);
        }

        internal void SetLastTurnPlayed(int lastTurn)
        {
            lastTurnPlayed = lastTurn;
        }

        /// <summary>
        /// Increments Match Data by the passed delta.
        /// </summary>
        /// <param name="delta">If delta is less than 0, no operation is done.</param>
        public void IncrementMatchData(MatchBattleFlag battleFlag, int delta)
        {
            // A zero delta still creates the key with a count of 0.
            if (delta < 0) return;
            if (battleFlagCounts.ContainsKey(battleFlag))
            {
                battleFlagCounts[battleFlag]+= (uint)delta;
            }
            else
            {
                battleFlagCounts.Add(battleFlag, (uint)delta);
            }
        }

        /// <summary>
        /// A missing flag reads as 0.
        /// </summary>
        public uint GetMatchBattleFlagData(MatchBattleFlag battleFlag)
        {
            return battleFlagCounts.GetValueOrDefault(battleFlag);
        }

        /// <returns> the total number of card played</returns>
        public int GetTotalCardsPlayed()
        {
            // Sums the seven card-played counters as uint and casts the total to int.
            uint total = 0;
            total += battleFlagCounts.GetValueOrDefault(MatchBattleFlag.CardsPlayedBasicEnergy);
            total += battleFlagCounts.GetValueOrDefault(MatchBattleFlag.CardsPlayedSpecialEnergy);
            total += battleFlagCounts.GetValueOrDefault(MatchBattleFlag.CardsPlayedDaldedor);
            total += battleFlagCounts.GetValueOrDefault(MatchBattleFlag.CardsPlayedSupporter);
            total += battleFlagCounts.GetValueOrDefault(MatchBattleFlag.CardsPlayedTool);
            total += battleFlagCounts.GetValueOrDefault(MatchBattleFlag.CardsPlayedStadium);
            total += battleFlagCounts.GetValueOrDefault(MatchBattleFlag.CardsPlayedItem);
            return (int)total;
        }

        /// <summary>
        /// get the total number of energy played(both special and basic). The count is all time and doesn't care if the player still have the energy on the board.
        /// </summary>
        public int GetEnergyPlayed()
        {
            uint total = 0;
            total += battleFlagCounts.GetValueOrDefault(MatchBattleFlag.CardsPlayedBasicEnergy);
            total += battleFlagCounts.GetValueOrDefault(MatchBattleFlag.CardsPlayedSpecialEnergy);
            return (int)total;
        }

        /// <summary>
        /// A player's only actions are those granted by its applied status effects.
        /// </summary>
        public override List<MatchAction> GetAllActions()
        {
            List<MatchAction> actions = new List<MatchAction>();

            actions.AddRange(GetTriggeredActions());

            return actions;
        }

        /// <summary>
        /// Returns just this player when any of its actions has the given source ID, otherwise an
        /// empty array.
        /// </summary>
        public override IEnumerable<MatchEntity> GetEntitiesThatOwnAction(string actionSourceId)
        {
            return GetAllActions().Any(action => action.actionSourceID == actionSourceId)
                ? new MatchEntity[]{this}
                : Array.Empty<MatchEntity>();
        }

        /// <summary>
        /// Collects the triggered action of every applied status effect that is a
        /// MatchActionEffects; other effects add nothing.
        /// </summary>
        public List<MatchAction> GetTriggeredActions()
        {
            var actions = new List<MatchAction>();
            foreach (var statusEffect in appliedStatusEffects)
            {
                if (statusEffect.statusEffect is MatchActionEffects matchActionEffects)
                {
                    actions.Add(matchActionEffects.triggeredAction);
                }
            }

            return actions;
        }

        /// <summary>
        /// Folds the bench, energy and supporter limits into a hash, compares it with
        /// lastCheckedState, and always stores the new hash. A stored value of 0 means no previous
        /// state, so the first check only records and reports no change. Later checks report true
        /// once per change, since the new hash becomes the baseline.
        /// </summary>
        public bool IsStateChangedFromLastStateAndCacheNewState(StateInformation stateInformation)
        {
            var hash = 23;
            hash += GenerateSimpleHashCode(GetBenchLimit(stateInformation), hash);
            hash += GenerateSimpleHashCode(GetEnergyLimit(stateInformation), hash);
            hash += GenerateSimpleHashCode(GetSupporterLimit(stateInformation), hash);
            if (lastCheckedState == 0)
            {
                lastCheckedState = hash;
                return false;
            }

            var changedState = hash != lastCheckedState;
            lastCheckedState = hash;
            return changedState;
        }

        /// <summary>
        /// Starts from 1 and adds every ModifySupporterLimit value, but the first SetSupporterLimit
        /// met returns its value at once and discards everything else; for example, +1 and +1 give
        /// 3, while a set to 0 anywhere in the list gives 0.
        /// </summary>
        public int GetSupporterLimit(StateInformation stateInformation)
        {
            int supporterLimit = 1;
            var allBoardEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyPlayerLimits), this, stateInformation);
            foreach (var effect in allBoardEffects)
            {
                if (effect.statusEffect is ModifyPlayerLimits checkLimit)
                {
                    switch (checkLimit.effectTag)
                    {
                        case ModifyPlayerLimits.EffectTag.ModifySupporterLimit:
                            supporterLimit += checkLimit.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(effect.appliedByEntityID), this, stateInformation);
                            break;
                        case ModifyPlayerLimits.EffectTag.SetSupporterLimit:
                            return checkLimit.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(effect.appliedByEntityID), this, stateInformation);
                    }
                }
            }

            return supporterLimit;
        }

        /// <summary>
        /// Same rule as the supporter limit, for energy attachments: base 1 plus modifiers, unless
        /// a set effect is met, which wins outright.
        /// </summary>
        public int GetEnergyLimit(StateInformation stateInformation)
        {
            int energyLimit = 1;
            var allBoardEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyPlayerLimits), this, stateInformation);
            foreach (var effect in allBoardEffects)
            {
                if (effect.statusEffect is ModifyPlayerLimits checkLimit)
                {
                    switch (checkLimit.effectTag)
                    {
                        case ModifyPlayerLimits.EffectTag.ModifyAttachEnergyLimit:
                            energyLimit += checkLimit.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(effect.appliedByEntityID), this, stateInformation);
                            break;
                        case ModifyPlayerLimits.EffectTag.SetAttachEnergyLimit:
                            return checkLimit.GetIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(effect.appliedByEntityID), this, stateInformation);
                    }
                }
            }

            return energyLimit;
        }

        /// <summary>
        /// Starts from 5 plus every ModifyBenchLimit value; if any SetBenchLimit effect exists, the
        /// lowest set value replaces the result entirely. For example, +3 alone gives 8, while +3
        /// with sets of 4 and 2 gives 2.
        /// </summary>
        public int GetBenchLimit(StateInformation stateInformation)
        {
            int benchLimit = DEFAULT_BENCH_LIMIT;
            // int.MaxValue marks that no set effect has been found.
            int maxBenchCountSetByEffects = int.MaxValue;

            var allBoardEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyPlayerLimits), this, stateInformation);

            foreach (var effect in allBoardEffects)
            {
                if (effect.statusEffect is ModifyPlayerLimits checkLimit)
                {
                    var originEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(effect.appliedByEntityID);
                    switch (checkLimit.effectTag)
                    {
                        case ModifyPlayerLimits.EffectTag.ModifyBenchLimit:
                            benchLimit += checkLimit.GetIntValue(originEntity, this, stateInformation);
                            break;
                        case ModifyPlayerLimits.EffectTag.SetBenchLimit:
                            var setValue = checkLimit.GetIntValue(originEntity, this, stateInformation);
                            if (setValue < maxBenchCountSetByEffects)
                            {
                                maxBenchCountSetByEffects = setValue;
                            }
                            break;
                    }
                }
            }

            return maxBenchCountSetByEffects == int.MaxValue ? benchLimit : maxBenchCountSetByEffects;
        }

        /// <summary>
        /// Writes BenchLimitDiscardPriority on the board entity for this player's limit effects. A
        /// modify effect writes only while no set effect has been seen earlier in the list, and
        /// each set effect lower than any seen before writes again, so the last write wins. Handle
        /// calls this for each player after every action, and both players write the same board
        /// key, so the later player's effects can overwrite the earlier player's value.
        /// </summary>
        public void CacheBenchDiscardInfoIntoState(StateInformation stateInformation)
        {
            int maxBenchCountSetByEffects = int.MaxValue;

            var allBoardEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyPlayerLimits), this, stateInformation);

            foreach (var effect in allBoardEffects)
            {
                if (effect.statusEffect is ModifyPlayerLimits checkLimit)
                {
                    var originEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(effect.appliedByEntityID);
                    // if there are multiple bench limit modifiers, the bench limit should be the lowest one
                    // eg. set bench limit to 2, modify bench limit +1, and then set bench limit back to 2

                    switch (checkLimit.effectTag)
                    {
                        case ModifyPlayerLimits.EffectTag.ModifyBenchLimit:
                            if (maxBenchCountSetByEffects == int.MaxValue)
                            {
                                // if maxBenchCountSetByEffects is not set, we need to use the default value.
                                var retrieveDefault = checkLimit.GetIntValue(originEntity, this, stateInformation);
                                int discardPriority = EvaluatePlayerToDiscardFirst(stateInformation, checkLimit, originEntity);
                                stateInformation.matchOperation.workingBoard.boardEntity.SetMetaData(MetaDataKey.BenchLimitDiscardPriority, discardPriority);
                            }
                            break;
                        case ModifyPlayerLimits.EffectTag.SetBenchLimit:
                            var setValue = checkLimit.GetIntValue(originEntity, this, stateInformation);
                            if (setValue < maxBenchCountSetByEffects)
                            {
                                maxBenchCountSetByEffects = setValue;
                                int discardPriority = EvaluatePlayerToDiscardFirst(stateInformation, checkLimit, originEntity);
                                stateInformation.matchOperation.workingBoard.boardEntity.SetMetaData(MetaDataKey.BenchLimitDiscardPriority, discardPriority);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when the effect names no first-choice player, otherwise 1 or 2 depending on
        /// whether EntityLocation.ShouldUseP1 picks player 1 relative to the origin entity.
        /// </summary>
        private static int EvaluatePlayerToDiscardFirst(StateInformation stateInformation, ModifyPlayerLimits modifyPlayerLimits, MatchEntity originEntity)
        {
            int discardPriority = 0;
            if (modifyPlayerLimits.firstChoicePlayer != EntityCategoryPlayerSubset.NONE)
            {
                discardPriority = EntityLocation.ShouldUseP1(originEntity, stateInformation, modifyPlayerLimits.firstChoicePlayer)
                    ? 1
                    : 2; // use player number instead of boardPos
            }

            return discardPriority;
        }

        /// <summary>
        /// Snapshot of the player's current limits for ExtraMatchOperationData.
        /// </summary>
        public ExtraPlayerEntityData GetExtraPlayerData(StateInformation stateInformation)
        {
            return new ExtraPlayerEntityData
            {
                userName = userName,
                supporterLimit = GetSupporterLimit(stateInformation),
                energyLimit = GetEnergyLimit(stateInformation),
                benchLimit = GetBenchLimit(stateInformation)
            };
        }
        
        /// <summary>
        /// Raises one EntityModified event when the limits hash changed, tagged with the GUID of
        /// the parent of the head action in the operation's queue, so it needs a non-empty queue;
        /// otherwise it defers to the base entity. Each call updates the cached hash, so a change
        /// is reported only once.
        /// </summary>
        public override IReadOnlyCollection<MatchEvent> GetEventsTriggered(StateInformation stateInformation)
        {
            if (IsStateChangedFromLastStateAndCacheNewState(stateInformation))
            {
                return new[]
                {
                    new MatchEvent
                    {
                        triggerEntity = this,
                        triggerActionID = stateInformation.matchOperation.operationActionQueue[0].parentAction.actionGuid,
                        matchEventType = MatchEventType.EntityModified,
                        triggerEntityID = entityID,
                    }
                };
            }
            return base.GetEventsTriggered(stateInformation);
        }
    }
}
