/*
 * Base state for match entities: owner, side, board position and identity, plus two per-entity
 * stores that game rules read and write. Applied status effects live in a list that can be
 * filtered by activity, runtime type, application type and conditions. Those effects are activated
 * as the current player changes and expired by UpdateStatusEffectDuration, and removals made
 * through RemoveStatusEffect notify OnStatusEffectRemoved. Metadata is a dictionary of per-key
 * entry lists, each entry stamped with the turn and player that set it: SetMetaData decides
 * whether a write replaces, appends or accumulates, GetMetaData reads back from the newest end,
 * and UpdateMetaDataDuration expires timed entries. All timing uses the board entity's own
 * TotalTurnCount and GameCurrentPlayer metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Text;
using System.Security.Cryptography;

namespace MatchLogic
{
    [Serializable]
    public abstract class MatchEntity
    {
        /// <summary>
        /// Side flag compared by OwnedBySamePlayer and used to match appliers against
        /// GameCurrentPlayer; ChangeOwner updates it together with ownerPlayerId, but SetOwner
        /// changes only the id.
        /// </summary>
        [JsonProperty]
        public bool isPlayer1;
        /// <summary>
        /// Identifier; IsPrivate checks whether it contains "PRIVATE", and ToLogString logs only
        /// the text before its first dash.
        /// </summary>
        [JsonProperty]
        [DefaultValue("PRIVATE")]
        public string entityID;
        [JsonProperty]
        [DefaultValue(BoardPos.Player1Hand)]
        public BoardPos currentPos;
        [JsonProperty]
        public string ownerPlayerId { get; private set; } = "";

        #region Entity State Effects
        /// <summary>
        /// Live list of effects on this entity; GetAllAppliedStatusEffects hands out this same
        /// instance, so callers see later additions and removals until ClearAllStatusEffects swaps
        /// in a new list.
        /// </summary>
        [JsonProperty]
        protected List<AppliedStatusEffect> appliedStatusEffects;
        /// <summary>
        /// Per key, a list of entries in write order (oldest first); the readers walk it from the
        /// end, so the last element is the newest.
        /// </summary>
        [JsonProperty]
        protected Dictionary<MetaDataKey, List<MetaData>> entityMetaData;

        /// <summary>
        /// Raised only by RemoveStatusEffect and the removal helpers that route through it; expiry
        /// in UpdateStatusEffectDuration and ClearAllStatusEffects do not raise it.
        /// </summary>
        [JsonIgnore]
        public Action<MatchEntity, AppliedStatusEffect> OnStatusEffectRemoved;

        [JsonProperty]
        public int lastCheckedState { get; protected set; }
        /// <summary>
        /// Keyed by the effect type's ToString() name, holding the list last recorded for that type
        /// by UpdateLastStateOfAppliedEffectsTypeWithIncomingList.
        /// </summary>
        [JsonProperty]
        protected Dictionary<string, List<AppliedStatusEffect>> lastStateOfAppliedEffects = new Dictionary<string, List<AppliedStatusEffect>>();

        /// <summary>
        /// Cache keyed by effect type; InvalidateAllCachedEffects and
        /// InvalidateAllCachedEffectsOfType drop its entries all at once or by type.
        /// </summary>
        [NonSerialized]
        public Dictionary<Type, List<AppliedStatusEffect>> cachedAppliedEffectList = new Dictionary<Type, List<AppliedStatusEffect>>();
        #endregion

        public abstract List<MatchAction> GetAllActions();

        public abstract IEnumerable<MatchEntity> GetEntitiesThatOwnAction(string actionSourceId);

        /// <summary>
        /// The base returns a shared empty array, so entities that trigger no events need not
        /// override this.
        /// </summary>
        public virtual IReadOnlyCollection<MatchEvent> GetEventsTriggered(StateInformation stateInformation)
        {
            return Array.Empty<MatchEvent>();
        }

        /// <summary>
        /// Json.NET calls this before populating members, so the generated GUID and the empty
        /// collections remain only for members the JSON does not supply.
        /// </summary>
        [JsonConstructor]
        protected MatchEntity()
        {
            appliedStatusEffects = new List<AppliedStatusEffect>();
            entityMetaData = new Dictionary<MetaDataKey, List<MetaData>>();
            entityID = Guid.NewGuid().ToString(); //if we're using the default constructor instead then we're just going to make one up.
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the entity gets a fresh GUID as its id and
        /// its empty collections from there.
        /// </summary>
        protected MatchEntity(string ownerPlayerGuid, bool isPlayer1, BoardPos currentPos)
            : this()
        {        
            this.isPlayer1 = isPlayer1;
            this.ownerPlayerId = ownerPlayerGuid;
            this.currentPos = currentPos;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so it creates both collections itself;
        /// new fields initialised there need the same here.
        /// </summary>
        protected MatchEntity(string entityID, string ownerPlayerGuid, bool isPlayer1, BoardPos currentPos)
        {        
            this.isPlayer1 = isPlayer1;
            this.ownerPlayerId = ownerPlayerGuid;
            this.currentPos = currentPos;

            appliedStatusEffects = new List<AppliedStatusEffect>();
            entityMetaData = new Dictionary<MetaDataKey, List<MetaData>>();

            this.entityID = entityID;
        }

        /// <summary>
        /// Combines a state counter and a stat value: currentState 3 and statValue 10 give 3 * 31 +
        /// 10 = 103. In the default unchecked context large values wrap instead of throwing.
        /// </summary>
        protected int GenerateSimpleHashCode(int statValue, int currentState)
        {
            return (currentState * 31) + statValue;
        }

        /// <summary>
        /// Gives the same int for the same GUID text whatever its surrounding whitespace or letter
        /// case, by SHA-256 hashing the trimmed, lowercased UTF-8 bytes and reading the first four
        /// digest bytes as an Int32 in the machine's byte order. Unlike string.GetHashCode, the
        /// result does not vary between process runs.
        /// </summary>
        internal int GenerateHashFromGuid(string guid)
        {
            //Lowercase the whole string to normalize, in case we lookg up with a different case.
            string guidLower = guid.Trim().ToLowerInvariant();

            byte[] data = Encoding.UTF8.GetBytes(guidLower);
            int hashCode;
            using (SHA256 sha256 = SHA256.Create())
            {
                hashCode = BitConverter.ToInt32(sha256.ComputeHash(data), 0);
            }
            return hashCode;
        }

        /// <summary>
        /// The base only moves the entity; the state information and the swap flag are there for
        /// overriding entities.
        /// </summary>
        internal virtual void SetPosition(BoardPos toPos, StateInformation stateInformation, bool swapAttachmentsDamageEffectsMetadataAndMovementHistory = false)
        {
            currentPos = toPos;
        }
        internal virtual void ChangeOwner(string ownerPlayerGuid, bool player1)
        {
            isPlayer1 = player1;
            ownerPlayerId = ownerPlayerGuid;
        }

        /// <summary>
        /// Unlike ChangeOwner, this leaves isPlayer1 untouched, so the side flag can disagree with
        /// the new owner id.
        /// </summary>
        internal virtual void SetOwner(string ownerPlayerGuid)
        {
            ownerPlayerId = ownerPlayerGuid;
        }

        #region GameState Blackboards

        internal void AddStatusEffect(AppliedStatusEffect appliedStatusEffect)
        {
            // No duplicate check: adding the same effect twice stores it twice, and each
            // RemoveStatusEffect call then removes one occurrence.
            appliedStatusEffects.Add(appliedStatusEffect);//assmue the effect is not already there I guess?
        }

        internal void AddStatusEffects(List<AppliedStatusEffect> appliedStatusEffectList)
        {
            appliedStatusEffects.AddRange(appliedStatusEffectList);
        }

        /// <summary>
        /// Only string values are supported: each call appends "[value]" to the text currently read
        /// for the key, separated by ';'. With stored "[a]" and value b the new text is "[a];[b]".
        /// Other types are logged and nothing is stored.
        /// </summary>
        internal void UpdateLatestMetaDataEntry<T>(MetaDataKey metaDataKey, T value, bool appliedByP1 = false, StateInformation stateInformation = null, PlayerDuration duration = PlayerDuration.UntilCanceled) 
        {
            if (typeof(T) == typeof(string))
            {
                string valueString;
                if(!HasMetaData(metaDataKey))
                {
                    valueString = $"[{value}]";
                }
                else
                {
                    var currentString = GetMetaData<string>(metaDataKey);
                    currentString += $"{';'}[{value}]";
                    valueString = currentString;
                }
                // With the default UntilCanceled duration SetMetaData replaces the key's list, so
                // the whole joined text lives in a single entry.
                SetMetaData(metaDataKey, valueString, appliedByP1, stateInformation, duration);
            }
            else
            {
                PelnetorServiceLogger.Log($"Unable to update meta data {metaDataKey.ToString()}, type of {typeof(T)} is not supported.", PelnetorServiceLogger.LogLevel.ERROR);
            }
        }   

        /// <summary>
        /// Stores a value under a key in one of four ways, chosen by duration and key: replace the
        /// list, keep only the newest timed write, add to the same turn's damage total, or append
        /// to a history.
        /// </summary>
        internal void SetMetaData(MetaDataKey metaDataKey, object value, bool appliedByP1 = false, StateInformation stateInformation = null, PlayerDuration duration = PlayerDuration.UntilCanceled)
        {
            if (!entityMetaData.ContainsKey(metaDataKey))
                entityMetaData.Add(metaDataKey, new List<MetaData>());

            var metaData = new MetaData();
            metaData.value = value;
            metaData.remainingDuration = duration;

            // UntilCanceled entries skip this block, so they keep turnApplied 0 and
            // appliedByPlayer1 false, and the else branch replaces the key's list with the single
            // new entry.
            if (duration != PlayerDuration.UntilCanceled)
            {
                // Timed entries are stamped with the board's TotalTurnCount; without state
                // information they get -1, which UpdateMetaDataDuration then measures turn gaps
                // from.
                metaData.turnApplied = stateInformation != null ? stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount) : -1;
                metaData.appliedByPlayer1 = appliedByP1;

                switch (metaDataKey)
                {                
                    // Damage keys accumulate per turn: a write in the same turn as the latest
                    // entry adds to it, and a write in another turn replaces the list. Example: 20
                    // then 30 in turn 4 leave one entry of 50; 10 in turn 5 then resets it to 10.
                    case MetaDataKey.CardPreviousDamageApplied:
                    case MetaDataKey.CardPreviousDamageRecv:
                    case MetaDataKey.CardPreviousDamageRecvThisTurn:
                        var existingList = entityMetaData[metaDataKey];
                        if (existingList == null || existingList.Count == 0)
                        {
                            entityMetaData[metaDataKey] = new List<MetaData> { metaData };
                            return;
                        }
                        var recentEntry = existingList.Last();
                        if (recentEntry.turnApplied != metaData.turnApplied)
                        {
                            entityMetaData[metaDataKey] = new List<MetaData> { metaData };
                            return;
                        }
                        int val = 0;
                        if (recentEntry.value is int)
                        {
                            val += (int)recentEntry.value;
                        }
                        else
                        {
                            // A stored value that is not a boxed int, such as a long read back
                            // from JSON into object, is converted first.
                            val += (int)Convert.ChangeType(recentEntry.value, typeof(int));
                        }
                        // The incoming value is unboxed directly, so it must be a boxed int here;
                        // the new entry itself is discarded and only its amount is folded into the
                        // latest one.
                        recentEntry.value = val + (int)metaData.value;

                        return;
                    // These keys keep only the newest timed write, replacing any earlier entries
                    // whatever their turn.
                    case MetaDataKey.CardPrevBoardPosTurn:
                    case MetaDataKey.CardEvolveThisTurn:
                    case MetaDataKey.CardHealThisTurn:
                    case MetaDataKey.PlayerPrizesTakenLastTurn:
                    case MetaDataKey.PlayerLastUsedAttack:
                    case MetaDataKey.PlayerLastUsedAttackID:
                    case MetaDataKey.CardsPlayedFromHandThisTurn:
                    case MetaDataKey.PlayerLastUsedAttackerID:
                    case MetaDataKey.EntityTriggeredActionsThisTurn:
                    case MetaDataKey.PlayerCardsHealedThisTurn:
                    case MetaDataKey.EntityTriggeredActionsProcessedThisTurn:
                        entityMetaData[metaDataKey] = new List<MetaData> { metaData };
                        return;
                    default:
                        // Any other key keeps a history of timed writes, which the readers and
                        // UpdateMetaDataDuration work through by turnApplied.
                        entityMetaData[metaDataKey].Add(metaData);
                        break;
                }
            }
            else
                entityMetaData[metaDataKey] = new List<MetaData> { metaData };
        }

        /// <summary>
        /// Only int and string are supported; any other T returns default(T). A
        /// turnAppliedThreshold of -1 means no turn filter.
        /// </summary>
        public T GetMetaData<T>(MetaDataKey metaDataKey, int turnAppliedThreshold = -1, bool onlyGetLatest = true)
        {
            var returnValue = default(T);
            if (typeof(T) == typeof(int))
            {
                returnValue = (T) Convert.ChangeType(GetIntMetaData(metaDataKey, onlyGetLatest, turnAppliedThreshold), typeof(T));
            }
            else if (typeof(T) == typeof(string))
            {
                returnValue = (T)Convert.ChangeType(GetStringMetaData(metaDataKey, onlyGetLatest, turnAppliedThreshold), typeof(T));
            }

            return returnValue;
        }

        public List<string> GetAllStringMetaData(MetaDataKey metaDataKey)
        {
            List<string> listOfEntryStrings = new List<string>();
            if (entityMetaData.TryGetValue(metaDataKey, out var metaDataList))
            {
                foreach(var metaData in metaDataList)
                {
                    string stringValue;
                    if(metaData.TryGetStringValue(out stringValue))
                    {
                        listOfEntryStrings.Add(stringValue);
                    }
                }
            }
            return listOfEntryStrings;
        }

        //Work backwards, getting all of the entries in the last turn
        private int GetIntMetaData(MetaDataKey metaDataKey, bool onlyGetLatest, int turnAppliedThreshold)
        {
            // Walks from the newest entry. With onlyGetLatest it stops at the first older entry
            // whose turnApplied is not strictly greater than the one just read, so with entries
            // appended in turn order only the newest is read. Example with turns [3,5,5] and
            // values [1,2,4]: onlyGetLatest gives 4; onlyGetLatest false with threshold 5 gives 4
            // + 2 = 6; no filter gives 7. A missing key gives 0.
            int intMetaData = 0;
            if (entityMetaData.TryGetValue(metaDataKey, out var metaDataList))
            {
                int lastTurn = int.MinValue;
                for (int i = metaDataList.Count - 1; i >= 0; i--)
                {
                    var entry = metaDataList[i];
                    // The first entry compares against int.MinValue, so it is always read, also
                    // when stamped -1.
                    if (onlyGetLatest && entry.turnApplied <= lastTurn ||
                        turnAppliedThreshold != -1 && entry.turnApplied < turnAppliedThreshold)
                    {
                        break;
                    }
                    lastTurn = entry.turnApplied;
                    int value;
                    if(entry.TryGetIntValue(out value))
                    {
                        intMetaData += value;
                    }
                    else
                    {
                        // One unconvertible entry makes the whole result 0 rather than a partial
                        // sum.
                        return 0;
                    }
                }
            }

            return intMetaData;
        }
        //Work backwards, getting all of the entries in the last turn
        private string GetStringMetaData(MetaDataKey metaDataKey, bool onlyGetLatest, int turnAppliedThreshold)
        {
            // Same walk and stopping rules as GetIntMetaData, but values are joined newest first
            // with ';': entries "a" then "b" read together give "b;a". A missing key gives an
            // empty string.
            string stringMetaData = string.Empty;
            if (entityMetaData.ContainsKey(metaDataKey))
            {
                var metaData = entityMetaData[metaDataKey];

                int lastTurn = int.MinValue;
                for (int i = metaData.Count - 1; i >= 0; i--)
                {
                    var entry = metaData[i];
                    if (onlyGetLatest && entry.turnApplied <= lastTurn ||
                        turnAppliedThreshold != -1 && entry.turnApplied < turnAppliedThreshold)
                    {
                        break;
                    }
                    lastTurn = entry.turnApplied;            

                    if (!string.IsNullOrEmpty(stringMetaData))
                        stringMetaData += ";";

                    string stringValue;
                    if(entry.TryGetStringValue(out stringValue))
                    {
                        stringMetaData += stringValue;
                    }
                    else
                    {
                        // An unconvertible entry discards everything read so far.
                        return string.Empty;
                    }
                }
            }

            return stringMetaData;
        }
        public bool HasMetaData(MetaDataKey metaDataKey, int ignoreDataAppliedBeforeThisTurn = -1)
        {
            // Here a key whose list was emptied by UpdateMetaDataDuration counts as absent.
            if (ignoreDataAppliedBeforeThisTurn < 0) // No filtering needed, if the key exists return true.
            {
                if (entityMetaData.ContainsKey(metaDataKey) && entityMetaData[metaDataKey].Count > 0)
                {
                    return true;
                }
            }
            else // Iterate over the keys, returning true only if any key's turnApplied is after the ignored turn.
            {
                // Only entries with turnApplied strictly greater than the given turn count;
                // UntilCanceled entries written by SetMetaData carry turnApplied 0, so they never
                // pass this filter.
                if (entityMetaData.ContainsKey(metaDataKey))
                {
                    foreach (var statusEffect in entityMetaData[metaDataKey])
                    {
                        if (statusEffect.turnApplied > ignoreDataAppliedBeforeThisTurn)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Drops the key's whole history; a missing key is a no-op.
        /// </summary>
        public void ClearMetaData(MetaDataKey metaDataKey)
        {
            if (entityMetaData.ContainsKey(metaDataKey))
            {
                entityMetaData.Remove(metaDataKey);
            }
        }

        /// <summary>
        /// Expires timed entries whose duration appears in playerDurationsToUpdate and returns
        /// every key that lost at least one entry, each listed once. Keys stay in the dictionary
        /// even when their list becomes empty.
        /// </summary>
        public List<MetaDataKey> UpdateMetaDataDuration(BoardEntity boardEntity, List<PlayerDuration> playerDurationsToUpdate)
        {
            var toRemove = new List<MetaDataKey>();

            // Only the lists are mutated, never the dictionary, so enumerating Keys is not
            // invalidated by the removals below.
            foreach (var key in entityMetaData.Keys)
            {
                var metaDataList = entityMetaData[key];
                // Walks backwards so a removal does not shift entries still to be visited.
                for (int i = metaDataList.Count - 1; i >= 0; --i)
                {
                    var metaData = metaDataList[i];
                    var duration = metaData.remainingDuration;
                    if (duration != PlayerDuration.UntilCanceled)
                    {
                        // Check if the metaData's duration is in the list of durations we should update. If it is not, we should do nothing for this metaData
                        if (playerDurationsToUpdate.Contains(duration))
                        {
                            var currentTurnCount = boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount);
                            var turnApplied = metaData.turnApplied;
                            // UntilEndOfThisTurn expires on its first matching update;
                            // UntilEndOfNextTurn once the turn count is two past the stamp, e.g.
                            // stamped 4 and expired at 6 but not at 5.
                            if (duration == PlayerDuration.UntilEndOfNextTurn && currentTurnCount - turnApplied >= 2 ||
                                duration == PlayerDuration.UntilEndOfThisTurn)
                            {
                                toRemove.Add(key);
                                metaDataList.Remove(metaData);
                            }
                            else if (boardEntity != null)
                            {
                                var currentPlayer = boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer);
                                // The applier's own turn: GameCurrentPlayer 1 pairs with
                                // appliedByPlayer1 true, and 2 with false.
                                if ((metaData.appliedByPlayer1 && currentPlayer == 1) || (!metaData.appliedByPlayer1 && currentPlayer == 2))
                                {
                                    // My-turn durations expire at the first matching update during
                                    // the applier's turn, with no turn-gap check.
                                    if (duration == PlayerDuration.UntilBeforeEndOfMyTurn || duration == PlayerDuration.UntilAfterEndOfMyTurn)
                                    {
                                        // We are now before or after the end of the turn during which the meta data was applied (0 turns have passed for this meta data).
                                        toRemove.Add(key);
                                        metaDataList.Remove(metaData);
                                    }
                                    else if ((duration == PlayerDuration.UntilBeforeEndOfMyNextTurn || duration == PlayerDuration.UntilAfterEndOfMyNextTurn) && currentTurnCount - turnApplied >= 2)
                                    {
                                        toRemove.Add(key);
                                        metaDataList.Remove(metaData);
                                    }
                                }
                                else if (duration == PlayerDuration.UntilBeforeEndOfOpponentNextTurn || duration == PlayerDuration.UntilAfterEndOfOpponentNextTurn)
                                {
                                    if (currentTurnCount - turnApplied >= 2)
                                    {
                                        toRemove.Add(key);
                                        metaDataList.Remove(metaData);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            toRemove = toRemove.Distinct().ToList();

            return toRemove;
        }

        /// <summary>
        /// Update the status effect activations based on changes of the board state like a change in the current player.
        /// </summary>
        /// <param name="boardEntity"></param> The current version of the board entity to fetch persistent metadata needed for evaluation.
        /// <returns></returns>
        public List<AppliedStatusEffect> UpdateStatusEffectActivation(BoardEntity boardEntity)
        {
            var toActivate = new List<AppliedStatusEffect>();

            for (var i = appliedStatusEffects.Count - 1; i >= 0; --i)
            {
                var appliedEffect = appliedStatusEffects[i];
                if (appliedEffect.activated) 
                    continue;

                var currentPlayer = boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer);
                switch (appliedEffect.statusEffect.activation)
                {
                    // the effect should be activated when player1 is acting and the effect was applied by player1 or when player2 is acting and the effect was applied by player2
                    case StatusEffectActivation.OnMyNextTurn 
                        when currentPlayer == 1 && appliedEffect.appliedByPlayer1 ||
                             currentPlayer == 2 && !appliedEffect.appliedByPlayer1:
                        appliedEffect.activated = true;
                        toActivate.Add(appliedEffect);
                        break;

                    // the effect should be activated when player1 is acting and the effect was applied by player2 or when player2 is acting and the effect was applied by player1
                    case StatusEffectActivation.OnOpponentNextTurn 
                        when currentPlayer == 1 && !appliedEffect.appliedByPlayer1 ||
                             currentPlayer == 2 && appliedEffect.appliedByPlayer1:
                        appliedEffect.activated = true;
                        toActivate.Add(appliedEffect);
                        break;
                }
            }
            
            return toActivate;
        }

        #endregion
        #region General Statuses and Effects

        /// <summary>
        /// Applies the same duration rules as UpdateMetaDataDuration to status effects; expired
        /// effects are removed by index and returned, and OnStatusEffectRemoved is not raised for
        /// them.
        /// </summary>
        public List<AppliedStatusEffect> UpdateStatusEffectDuration(BoardEntity boardEntity, List<PlayerDuration> playerDurationsToUpdate)
        {
            var expired = new List<AppliedStatusEffect>();

            // Walks backwards so RemoveAt does not shift effects still to be visited.
            for (int i = appliedStatusEffects.Count - 1; i >= 0; --i)
            {
                var appliedEffect = appliedStatusEffects[i];
                var duration = appliedEffect.remainingDuration;
                if (appliedEffect.remainingDuration != PlayerDuration.UntilCanceled)
                {
                    // Check if the applied effect's duration is in the list of durations we should update. If it is not, we should do nothing for this effect
                    if (!playerDurationsToUpdate.Contains(duration))
                    {
                        continue;
                    }
                    var currentTurnCount = boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount);
                    var turnApplied = appliedEffect.turnApplied;
                    if (duration == PlayerDuration.UntilEndOfNextTurn && currentTurnCount - turnApplied >= 2 ||
                        duration == PlayerDuration.UntilEndOfThisTurn)
                    {
                        expired.Add(appliedEffect);
                        appliedStatusEffects.RemoveAt(i);
                    }
                    else if (boardEntity != null)
                    {
                        var currentPlayer = boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer);
                        if ((appliedEffect.appliedByPlayer1 && currentPlayer == 1) || (!appliedEffect.appliedByPlayer1 && currentPlayer == 2))
                        {
                            if (duration == PlayerDuration.UntilBeforeEndOfMyTurn || duration == PlayerDuration.UntilAfterEndOfMyTurn)
                            {
                                expired.Add(appliedEffect);
                                appliedStatusEffects.RemoveAt(i);
                            }
                            else if ((duration == PlayerDuration.UntilBeforeEndOfMyNextTurn || duration == PlayerDuration.UntilAfterEndOfMyNextTurn) && currentTurnCount - turnApplied >= 2)
                            {
                                expired.Add(appliedEffect);
                                appliedStatusEffects.RemoveAt(i);
                            }
                        }
                        else if (duration == PlayerDuration.UntilBeforeEndOfOpponentNextTurn || duration == PlayerDuration.UntilAfterEndOfOpponentNextTurn)
                        {
                            if (currentTurnCount - turnApplied >= 2)
                            {
                                expired.Add(appliedEffect);
                                appliedStatusEffects.RemoveAt(i);
                            }
                        }
                    }
                }
            }
            return expired;
        }


        /// <summary>
        /// Returns the live list, not a copy; changes made through it affect this entity.
        /// </summary>
        public List<AppliedStatusEffect> GetAllAppliedStatusEffects()
        {
            return appliedStatusEffects;   
        }

        /// <summary>
        /// The is-pattern also matches subclasses of SpecialConditionEffect; the first one with the
        /// given tag answers true.
        /// </summary>
        public bool HasSpecialConditionEffect(SpecialConditionEffect.EffectTag specialConditionEffectTag)
        {
            foreach (AppliedStatusEffect effect in appliedStatusEffects)
            {
                if (effect.statusEffect is SpecialConditionEffect condition && condition.effectTag == specialConditionEffectTag)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The base ignores the state information and returns the same live list as the
        /// parameterless overload.
        /// </summary>
        public virtual List<AppliedStatusEffect> GetAllAppliedStatusEffects(StateInformation stateInformation)
        {
            return appliedStatusEffects;
        }

        /// <summary>
        /// Skips effects without a statusEffect. With forClientVisuals, inactive effects still
        /// reach the condition check, and effects that ask to override visual conditions are judged
        /// by those instead of their affect conditions.
        /// </summary>
        public virtual List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntity(StateInformation stateInformation, bool forClientVisuals = false, bool checkIfOutOfPlay = true, bool includeDisabled = false)
        {
            List<AppliedStatusEffect> filteredList = new List<AppliedStatusEffect>(this.appliedStatusEffects.Count);

            foreach (AppliedStatusEffect appliedEffect in this.appliedStatusEffects)
            {
                if (appliedEffect.statusEffect == null) continue;   

                if (appliedEffect.IsEffectActive(includeDisabled) || forClientVisuals) //We don't care if the source card itself is disabled when determining client visual effect options
                {
                    bool satisfiesConditions;
                    if (forClientVisuals && appliedEffect.statusEffect.ShouldOverrideVisualConditions()) //If we are determining this for something visual to the client, we might want to check its visual conditions
                    {
                        satisfiesConditions = appliedEffect.statusEffect.SatisfiesVisualConditions(this, stateInformation);
                    }
                    else
                    {
                        satisfiesConditions = appliedEffect.statusEffect.SatisfiesAffectConditions(this, stateInformation);
                    }

                    if (satisfiesConditions)
                    {
                        filteredList.Add(appliedEffect);
                    }    
                }
            }

            return filteredList;
        }

        public List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntityByType<T>(StateInformation stateInformation, bool checkIfOutOfPlay = true, bool includeInactiveEffects = false) where T : StatusEffect
        {
            return GetStatusEffectsOriginatingFromEntityByType(typeof(T), stateInformation, checkIfOutOfPlay, includeInactiveEffects);
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses of effectType are not returned. Each
        /// candidate is first registered in stateInformation.runningEffectChecks; Add returning
        /// false means the effect is already being evaluated further up the call chain, so it is
        /// skipped and condition checks that query effects again do not loop on it.
        /// </summary>
        public virtual List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntityByType(Type effectType, StateInformation stateInformation, bool checkIfOutOfPlay = true, bool includeInactiveEffects = false)
        {
            List<AppliedStatusEffect> filteredList = new List<AppliedStatusEffect>(this.appliedStatusEffects.Count);

            foreach(AppliedStatusEffect appliedEffect in this.appliedStatusEffects)
            {
                if (appliedEffect.IsEffectActive() || includeInactiveEffects)
                {
                    if (appliedEffect.statusEffect.GetType() == effectType && stateInformation.runningEffectChecks.Add(appliedEffect))
                    {
                        filteredList.Add(appliedEffect);
                    }
                }
            }


            //Run these after all of the instances of the type are there, otherwise if we are remove duplicates from some conditions and the effects youre checking were already added... you might lose it.            
            for (int i = filteredList.Count - 1; i >= 0; i--)
            {
                var anEffect = filteredList[i];
                if (anEffect.statusEffect.SatisfiesAffectConditions(this, stateInformation) == false)
                {
                    stateInformation.runningEffectChecks.Remove(anEffect);
                    filteredList.Remove(anEffect);
                }
            }

            // Effects that survived are released here. Effects dropped above by their
            // conditions were released when dropped.
            foreach (AppliedStatusEffect appliedEffect in filteredList)
            {
                stateInformation.runningEffectChecks.Remove(appliedEffect);
            }

            return filteredList;
        }

        /// <summary>
        /// Uses exact application-type equality and checks affect conditions inline; unlike the
        /// by-type variant it does not register effects in runningEffectChecks.
        /// </summary>
        public virtual List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntityByApplicationType(StatusEffectApplicationType statusEffectApplicationType, StateInformation stateInformation, bool checkIfOutOfPlay = true)
        {
            List<AppliedStatusEffect> filteredList = new List<AppliedStatusEffect>(this.appliedStatusEffects.Count);

            foreach (AppliedStatusEffect appliedEffect in this.appliedStatusEffects)
            {
                if (appliedEffect.IsEffectActive() && 
                    appliedEffect.statusEffect.statusEffectApplicationType == statusEffectApplicationType &&
                    appliedEffect.statusEffect.SatisfiesAffectConditions(this, stateInformation))
                {
                    filteredList.Add(appliedEffect);
                }
            }

            return filteredList;
        }

        #endregion

        #region Match Logging

        /// <summary>
        /// Used in the ActionWriter
        /// </summary>
        /// <returns></returns>
        public virtual string ToLogString()
        {
            //Note: This function only returns a description of the card. It does not include the state information or level info(for cards)
            var entityClassName = this.GetType().ToString().Substring(this.GetType().ToString().IndexOf("."));
            // The type name above keeps everything from its first '.', dot included. An entityID
            // such as "ab12-cd34" is logged as "ab12"; an id without a dash is logged whole.
            var dashIndex = this.entityID.IndexOf("-");
            var shortEntityID = dashIndex >= 0 ? this.entityID.Substring(0, dashIndex) : this.entityID;
            return $"Type:{entityClassName} Pos:{this.currentPos.ToString()} entityID:{shortEntityID}";
        }

        #endregion

        #region Removing and Clearing Status Effects

        /// <summary>
        /// Removes only the first effect with that effectID; with no match, RemoveStatusEffect
        /// receives null and reports false.
        /// </summary>
        public bool RemoveStatusEffectByEffectID(string effectID)
        {
            var toRemove = appliedStatusEffects.FirstOrDefault(effect => effect.effectID.Equals(effectID));
            return RemoveStatusEffect(toRemove);
        }

        public bool RemoveStatusEffectByType(Type statusEffectClass, int enumType)
        {
            // Requires both the exact effect class and the enum value from GetEffectEnumValue;
            // every match is removed, each raising OnStatusEffectRemoved.
            var appliedEffectsOfTypeToRemove = appliedStatusEffects.FindAll(effect => effect.statusEffect.GetType() == statusEffectClass && effect.statusEffect.GetEffectEnumValue() == enumType);
            return RemoveStatusEffects(appliedEffectsOfTypeToRemove);
        }

        public bool RemoveStatusEffectByType(Type statusEffectClass, int enumType, EntityCategoryPlayerSubset playerSubset, StateInformation stateInformation)
        {
            // Also requires MatchUtils.ApplicationPlayerMatches for the entity that applied the
            // effect.
            var appliedEffectsOfTypeToRemove = appliedStatusEffects.FindAll(effect => MatchUtils.ApplicationPlayerMatches(playerSubset, effect.appliedByEntityID, this, stateInformation) && effect.statusEffect.GetType() == statusEffectClass && effect.statusEffect.GetEffectEnumValue() == enumType);
            return RemoveStatusEffects(appliedEffectsOfTypeToRemove);
        }

        internal bool RemoveStatusEffectsByApplicationType(StatusEffectApplicationType statusEffectApplicationType, EntityCategoryPlayerSubset playerSubset, StateInformation stateInformation)
        {
            List<AppliedStatusEffect> appliedEffectsOfTypeToRemove;
            // NONE skips the player filter, so only the application type decides.
            if (playerSubset == EntityCategoryPlayerSubset.NONE)
            {
                appliedEffectsOfTypeToRemove = appliedStatusEffects.FindAll(effect => MatchUtils.DoesStatusEffectApplicationTypeMatch(statusEffectApplicationType, effect.statusEffect.statusEffectApplicationType));
            }
            else
            {
                appliedEffectsOfTypeToRemove = appliedStatusEffects.FindAll(effect => MatchUtils.ApplicationPlayerMatches(playerSubset, effect.appliedByEntityID, this, stateInformation) && MatchUtils.DoesStatusEffectApplicationTypeMatch(statusEffectApplicationType, effect.statusEffect.statusEffectApplicationType));
            }
            return RemoveStatusEffects(appliedEffectsOfTypeToRemove);

        }

        /// <summary>
        /// Uses |= rather than ||, so every effect is still attempted after one succeeds. The
        /// callers here pass lists built by FindAll, separate from appliedStatusEffects, so
        /// removing while enumerating them is fine.
        /// </summary>
        public bool RemoveStatusEffects(IEnumerable<AppliedStatusEffect> toRemove)
        {
            var removedAny = false;
            foreach (AppliedStatusEffect effect in toRemove)
            {
                removedAny |= RemoveStatusEffect(effect);
            }
            return removedAny;
        }

        /// <summary>
        /// The one place that raises OnStatusEffectRemoved, and only when something was actually
        /// removed.
        /// </summary>
        public bool RemoveStatusEffect(AppliedStatusEffect toRemove)
        {
            var removedEffect = appliedStatusEffects.Remove(toRemove);
            if (removedEffect)
            {
                OnStatusEffectRemoved?.Invoke(this, toRemove);
            }

            return removedEffect;
        }

        /// <summary>
        /// Swaps in a new list without raising OnStatusEffectRemoved; lists obtained earlier
        /// through GetAllAppliedStatusEffects keep their old contents.
        /// </summary>
        public void ClearAllStatusEffects()
        {
            appliedStatusEffects = new List<AppliedStatusEffect>();
        }

        #endregion

        #region Removing/Clearing Cached Effects

        public void InvalidateAllCachedEffects()
        {
            cachedAppliedEffectList.Clear();
        }

        public void InvalidateAllCachedEffectsOfType<T>()
        {
            if (cachedAppliedEffectList.ContainsKey(typeof(T)))
            {
                cachedAppliedEffectList.Remove(typeof(T));
            }
        }

        #endregion

        #region Meta Data

        public void ClearAllMetaData()
        {
            // Swaps in a new dictionary; an entity that shared the old one through
            // OverwriteMetaData keeps it.
            entityMetaData = new Dictionary<MetaDataKey, List<MetaData>>();
        }

        public void OverwriteMetaData(MatchEntity copy)
        {
            // Shares the same dictionary instance rather than copying it, so later metadata writes
            // on either entity are seen by both.
            this.entityMetaData = copy.entityMetaData;
        }

        #endregion

        #region EntityState

        public bool IsOutOfPlay()
        {        
            return MatchUtils.IsOutOfPlay(this.currentPos);
        }

        public bool IsInPlay()
        {
            return !IsOutOfPlay();
        }

        public virtual bool IsPrivate(bool isActionOutcome = false, string playerID = "")
        {
            // The base decides from entityID alone; the parameters are there for overriding
            // entities.
            return entityID.Contains("PRIVATE");
        }

        public bool OwnedBySamePlayer(bool otherEntityIsOwnedByPlayer1)
        {
            return this.isPlayer1 == otherEntityIsOwnedByPlayer1;
        }

        #endregion
        #region StatusEffec Checks

        /// <summary>
        /// True when an effect with the same effectID is in the list last recorded for that
        /// effect's type.
        /// </summary>
        public bool WasThisEffectAppliedInTheLastState(AppliedStatusEffect appliedStatusEffect)
        {
            return lastStateOfAppliedEffects.TryGetValue(appliedStatusEffect.statusEffect.GetType().ToString(), out List<AppliedStatusEffect> statusEffectList) &&
                   statusEffectList.FirstOrDefault(effect => effect.effectID == appliedStatusEffect.effectID) != null;
        }

        /// <summary>
        /// Stores the given list instance itself; an empty list removes the type instead, so later
        /// lookups for it answer false.
        /// </summary>
        public void UpdateLastStateOfAppliedEffectsTypeWithIncomingList(Type statusEffectClass, List<AppliedStatusEffect> comparedListOfStatusEffects)
        {
            if (comparedListOfStatusEffects.Count > 0)
            {
                lastStateOfAppliedEffects[statusEffectClass.ToString()] = comparedListOfStatusEffects;
            }
            else
            {
                lastStateOfAppliedEffects.Remove(statusEffectClass.ToString());
            }
        }

        #endregion
    }
}
