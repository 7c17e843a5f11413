/*
 * Builds and resolves a choice of where damage counters move or land, for a given action. The main
 * constructor wraps the source and target cards into From, To and Final records, with one Final
 * record per distinct entity. It then turns the settings into concrete limits, replacing the ALL
 * marker (-1) with counts or totals. The Final records carry each entity's current and new counter
 * counts, and they are the only shared state that changes. PerformAutoSelection, AISelection and
 * the random fulfiller used on timeout write newDamageCounters into them, and Validate checks the
 * net changes against the resolved limits.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MatchLogic
{
	/// <summary>
	/// A damage-counter selection. The constructor that takes settings must run before the limits
	/// mean anything, because SetMinMaxAmounts fills every limit property from them.
	/// </summary>
	[Serializable]
	public class DamageSelection : VariableSelection
	{
		/// <summary>
		/// The original* fields keep each setting exactly as it resolved, before ALL is replaced,
		/// so SetDamageLocParams can report the raw values. They are JSON-ignored, so a
		/// deserialized instance has them all at zero.
		/// </summary>
		[JsonIgnoreAttribute]
		private int originalMinSourceSelectionCount;

		[JsonIgnoreAttribute]
		private int originalMaxSourceSelectionCount;

		[JsonIgnoreAttribute]
		private int originalMinTargetSelectionCount;

		[JsonIgnoreAttribute]
		private int originalMaxTargetSelectionCount;

		[JsonIgnoreAttribute]
		private int originalMinMovableDamageTotal;

		[JsonIgnoreAttribute]
		private int originalMaxMovableDamageTotal;

		/// <summary>
		/// ALL is the -1 marker a setting uses to mean "everything available". ZERO is the value a
		/// limit takes when its setting is null.
		/// </summary>
		[JsonIgnoreAttribute]
		internal const int ALL = -1;
		internal const int ZERO = 0;

		/// <summary>
		/// The four selection counts are resolved in SetMinMaxAmounts. A max of ALL becomes the
		/// number of listed sources or targets, and a min of ALL then copies that resolved max.
		/// </summary>
		[JsonProperty]
		public int minSourceSelectionCount { get; private set; }

		[JsonProperty]
		public int maxSourceSelectionCount { get; private set; }

		[JsonProperty]
		public int minTargetSelectionCount { get; private set; }

		[JsonProperty]
		public int maxTargetSelectionCount { get; private set; }

		[JsonProperty]
		public int minMovableDamageTotal { get; private set; }               //Total damage in all source entities must eventually be at least this amount

		[JsonProperty]
		public int maxMovableDamageTotal { get; private set; }                //Total will stop incrementing in UI when total destination damage reaches this amount.  Won't matter after that point.

		[JsonProperty]
		public int minSendDamageSingle { get; private set; }                 // At least this much damage must be sent from a single source entity in case damage is being sent out from all source entities

		/// <summary>
		/// Unlike the other limits, this one is left at ALL (-1) when the setting says so. Validate
		/// and AISelection test for ALL themselves.
		/// </summary>
		[JsonProperty]
		public int maxSendDamageSingle { get; private set; }                 // Only up to this amount of damage can be sent out of a single source entity in case damage is being sent out from all source entities.

		[JsonProperty]
		public int minRecvDamageSingle { get; private set; }                // At least this much damage must be at any given time to a single destination entity

		/// <summary>
		/// An ALL setting here is replaced by the resolved maxMovableDamageTotal.
		/// </summary>
		[JsonProperty]
		public int maxRecvDamageSingle { get; private set; }                // No more than this damage can be at any given time to a single destination entity

		/// <summary>
		/// Both increments are forced to 1 when their setting is zero or ALL. The random fulfiller
		/// moves minDamageIncrement counters per step.
		/// </summary>
		[JsonProperty]
		public int minDamageIncrement { get; private set; }                // Damage can only be sent in whole chunks to a single entity meaning min damage send is the smallest amount of damage that can be sent to a single target from a single source entity.

		[JsonProperty]
		public int maxDamageIncrement { get; private set; }                // Damage can only be sent in whole chunks to a single entity meaning max damage send is the largest amount of damage that can be sent to a single target from a single source entity.

		/// <summary>
		/// Copied straight from the settings. In AISelection it lets every listed source be tried,
		/// instead of stopping at maxSourceSelectionCount.
		/// </summary>
		[JsonProperty]
		public bool isUnlimited { get; private set; }

		/// <summary>
		/// Taken from the current action's actionReferenceId. The random fulfiller uses it only in
		/// its log messages.
		/// </summary>
		[JsonProperty]
		public string sourceActionGuid { get; private set; }
		
		/// <summary>
		/// All three lists start out as empty read-only collections, so an instance built by the
		/// parameterless or two-list constructor can still be iterated.
		/// </summary>
		[JsonProperty]
		public ReadOnlyCollection<DamageSelectionFrom> fromDamageSelections { get; private set; } = new ReadOnlyCollection<DamageSelectionFrom>(new List<DamageSelectionFrom>());

		[JsonProperty]
		public ReadOnlyCollection<DamageSelectionTo> toDamageSelections { get; private set; } = new ReadOnlyCollection<DamageSelectionTo>(new List<DamageSelectionTo>());

		/// <summary>
		/// Holds one entry per distinct entity across sources and targets. It is the only list
		/// whose entries are changed, through their public newDamageCounters field.
		/// </summary>
		[JsonProperty]
		public ReadOnlyCollection<DamageSelectionFinal> finalDamageSelections {get; private set; } = new ReadOnlyCollection<DamageSelectionFinal>(new List<DamageSelectionFinal>());

		/// <summary>
		/// Used by JSON deserialization; every limit stays zero and every list stays empty until
		/// Json.NET fills them.
		/// </summary>
		[JsonConstructor]
		public DamageSelection()
		{
		}

		public bool IsAll(int value)
		{
			return value == ALL;
		}

		/// <summary>
		/// ReadOnlyCollection wraps the passed lists rather than copying them, so later changes to
		/// those lists show through. toDamageSelections stays empty and no limits are computed
		/// here.
		/// </summary>
		public DamageSelection(IList<DamageSelectionFinal> finalDamageSelections, IList<DamageSelectionFrom> fromDamageSelections)
		{
            this.finalDamageSelections = new ReadOnlyCollection<DamageSelectionFinal>(finalDamageSelections);
            this.fromDamageSelections = new ReadOnlyCollection<DamageSelectionFrom>(fromDamageSelections);
        }

        /// <summary>
        /// Every entry of fromEntities and toEntities must be a CardEntity, or the casts below
        /// throw InvalidCastException.
        /// </summary>
        public DamageSelection(MatchEntity selfEntity, StateInformation stateInformation, DamageSelectionSettings damageSelectionSettings, List<MatchEntity> fromEntities, List<MatchEntity> toEntities)
        {
            var tempDamageFrom = new List<DamageSelectionFrom>();
            var tempDamageTo = new List<DamageSelectionTo>();
            var tempFinalDamage = new List<DamageSelectionFinal>();
            // Falls back to the enum default when there is no state or no current action.
            subActionType = stateInformation?.currentAction?.GetSubActionType(-1) ?? default(SubAction.SubActionType);
            sourceActionGuid = stateInformation?.currentAction?.actionReferenceId;

            //Set up our from.  We should track the origin of all Counters that we need to move so we know where they needed to start to count back 
            variableSelectionSettings = damageSelectionSettings;
            foreach (var entry in fromEntities)
            {
                tempDamageFrom.Add(new DamageSelectionFrom((CardEntity)entry));
                // An entity that is both a source and a target gets only one Final record. For
                // example, from [A,B] and to [B,C] give Final [A,B,C].
                if (!tempFinalDamage.Any(x => x.entityID.Equals(entry.entityID)))
                {
                    tempFinalDamage.Add(new DamageSelectionFinal((CardEntity)entry));
                }
            }

            //Set up the to, that's our destination for damage.  if we have 0 currently at an entity it should be listed as well as every other entity so we can add counters someplace
            foreach (var entry in toEntities)
            {
                tempDamageTo.Add(new DamageSelectionTo((CardEntity)entry));
                if (!tempFinalDamage.Any(x => x.entityID.Equals(entry.entityID)))
                {
                    tempFinalDamage.Add(new DamageSelectionFinal((CardEntity)entry));
                }
            }

            //Damage lists shouldn't have changed from their original form, so read only should still be fine here.
            fromDamageSelections = new ReadOnlyCollection<DamageSelectionFrom>(tempDamageFrom);
            toDamageSelections = new ReadOnlyCollection<DamageSelectionTo>(tempDamageTo);
            finalDamageSelections = new ReadOnlyCollection<DamageSelectionFinal>(tempFinalDamage);


            // The order matters: SetDamageLocParams runs last because it reads the original values
            // and the receive limits that SetMinMaxAmounts computes.
            SetMinMaxAmounts(selfEntity, stateInformation);
            DetermineCardFocus(selfEntity, stateInformation);
            DetermineSelectionPlayer(selfEntity, stateInformation);
            SetSelectionMethod(selfEntity, stateInformation);
            SetDamageLocParams(selfEntity, stateInformation, toEntities);
        }

        /// <summary>
        /// Resolves each setting against the self entity and state into a concrete limit. It
        /// substitutes for ALL and zero, then caps the totals when too few targets exist.
        /// </summary>
        private void SetMinMaxAmounts(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // If the settings object is not a DamageSelectionSettings, this cast yields null and
            // the first GetValue access throws.
            DamageSelectionSettings damageSelectionSettings = variableSelectionSettings as DamageSelectionSettings;

            // Counters being moved
            originalMaxSourceSelectionCount = damageSelectionSettings.maxSourceSelectionCount?.GetValue(selfEntity, stateInformation) ?? ZERO;
            // The max is resolved before the min because a min of ALL copies the resolved max. For
            // example, max ALL with 3 sources gives 3, and min ALL then gives 3 too.
            maxSourceSelectionCount = originalMaxSourceSelectionCount;
            if (maxSourceSelectionCount == ALL)
            {
                maxSourceSelectionCount = fromDamageSelections.Count;
            }

            originalMinSourceSelectionCount = damageSelectionSettings.minSourceSelectionCount?.GetValue(selfEntity, stateInformation) ?? ZERO;
            minSourceSelectionCount = originalMinSourceSelectionCount;
            if (minSourceSelectionCount == ALL)
            {
                minSourceSelectionCount = maxSourceSelectionCount;
            }


            // Targets we're moving counters to.
            originalMaxTargetSelectionCount = damageSelectionSettings.maxRecvTargetCount?.GetValue(selfEntity, stateInformation) ?? ZERO;
            // Targets are resolved the same way as sources, but against the To list count.
            maxTargetSelectionCount = originalMaxTargetSelectionCount;
            if (maxTargetSelectionCount == ALL)
            {
                maxTargetSelectionCount = toDamageSelections.Count;
            }

            originalMinTargetSelectionCount = damageSelectionSettings.minRecvTargetCount?.GetValue(selfEntity, stateInformation) ?? ZERO;
            minTargetSelectionCount = originalMinTargetSelectionCount;
            if (minTargetSelectionCount == ALL)
            {
                minTargetSelectionCount = maxTargetSelectionCount;
            }


            // Total damage in source entities
            originalMaxMovableDamageTotal = damageSelectionSettings.maxMovableDamageTotal?.GetValue(selfEntity, stateInformation) ?? ZERO;
            maxMovableDamageTotal = originalMaxMovableDamageTotal;
            // A total of ALL becomes the sum of the current counters on all sources. For example,
            // sources holding 2 and 3 counters give 5.
            if (maxMovableDamageTotal == ALL)
            {
                maxMovableDamageTotal = ZERO;
                // Set up our from.  We should track the origin of all Counters that we need to move so we know where they needed to start to count back 
                foreach (var entry in fromDamageSelections)
                {
                    // The main constructor adds a Final record for every source, so First finds a
                    // match there. First throws rather than returning null when no record matches.
                    var tempFinalDamage = finalDamageSelections.First(x => x.entityID.Equals(entry.entityID));
                    if (tempFinalDamage != null)
                    {
                        maxMovableDamageTotal += tempFinalDamage.currentDamageCounters;
                    }
                }
            }

            originalMinMovableDamageTotal = damageSelectionSettings.minMovableDamageTotal?.GetValue(selfEntity, stateInformation) ?? ZERO;
            minMovableDamageTotal = originalMinMovableDamageTotal;
            // An ALL minimum makes the selection move exactly the resolved maximum total.
            if (minMovableDamageTotal == ALL)
            {
                minMovableDamageTotal = maxMovableDamageTotal;
            }


            // Counters sent from source to target
            maxSendDamageSingle = damageSelectionSettings.maxSendDamageSingle?.GetValue(selfEntity, stateInformation) ?? ZERO;

            // A min of ALL copies maxSendDamageSingle, which may itself still be ALL (-1).
            minSendDamageSingle = damageSelectionSettings.minSendDamageSingle?.GetValue(selfEntity, stateInformation) ?? ZERO;
            if (minSendDamageSingle == ALL)
            {
                minSendDamageSingle = maxSendDamageSingle;
            }

            // Counters sent from source to target
            maxRecvDamageSingle = damageSelectionSettings.maxRecvDamageSingle?.GetValue(selfEntity, stateInformation) ?? ZERO;
            // This relies on maxMovableDamageTotal having been resolved above. A per-target cap of
            // ALL lets one target take the whole movable total.
            if (maxRecvDamageSingle == ALL)
            {
                maxRecvDamageSingle = maxMovableDamageTotal;
            }

            minRecvDamageSingle = damageSelectionSettings.minRecvDamageSingle?.GetValue(selfEntity, stateInformation) ?? ZERO;
            if (minRecvDamageSingle == ALL)
            {
                minRecvDamageSingle = maxRecvDamageSingle;
            }

            maxDamageIncrement = damageSelectionSettings.maxDamageIncrement?.GetValue(selfEntity, stateInformation) ?? ZERO;
            // Zero and ALL both fall back to an increment of one counter.
            if (maxDamageIncrement==ZERO || maxDamageIncrement == ALL)
            {
                maxDamageIncrement = 1;
            }

            minDamageIncrement = damageSelectionSettings.minDamageIncrement?.GetValue(selfEntity, stateInformation) ?? ZERO;
            if (minDamageIncrement == ZERO || minDamageIncrement == ALL)
            {
                minDamageIncrement = 1;
            }

            // When the required target count exceeds the targets available, both totals are capped
            // by what the available targets can take. For example, 2 targets with maxRecv 3 cap a
            // max total of 10 to 6, and minRecv 1 caps a min total of 4 to 2.
            if (minTargetSelectionCount > toDamageSelections.Count)
            {
                if (maxMovableDamageTotal > toDamageSelections.Count*maxRecvDamageSingle)
                {
                    maxMovableDamageTotal = toDamageSelections.Count * maxRecvDamageSingle;
                }

                if(minMovableDamageTotal > toDamageSelections.Count * minRecvDamageSingle)
                {
                    minMovableDamageTotal = toDamageSelections.Count * minRecvDamageSingle;
                }
            }

            isUnlimited = damageSelectionSettings.isUnlimited;
        }

        /// <summary>
        /// Each Final record's net change is positive when the entity gained counters and negative
        /// when it lost them. Losses add to totalDamageTaken and gains add to totalDamageSent. For
        /// example, A going 5→3 and B going 0→2 give 2 taken and 2 sent. Each total must stay
        /// within maxMovableDamageTotal, and the method returns false at the first breach.
        /// </summary>
        public override bool Validate()
        {
            int totalDamageTaken = 0;
            int totalDamageSent = 0;
            foreach (DamageSelectionFinal damageCounterChange in finalDamageSelections)
            {
                int netChange = damageCounterChange.NetChange();
                // The per-target cap is checked on every Final record, sources included.
                if (netChange > maxRecvDamageSingle)
                {
                    PelnetorServiceLogger.Log(String.Format("Invalid DamageCounter placement. Difference of {0} is greater than maximum amount a target can receive {1}", netChange, maxRecvDamageSingle), PelnetorServiceLogger.LogLevel.ERROR);
                    return false;
                }

                // This is skipped when the send cap is ALL. Otherwise a loss larger than the cap
                // fails: a net change of -4 against maxSend 3 returns false.
                if (maxSendDamageSingle != ALL && netChange < maxSendDamageSingle * -1)
                {
                    PelnetorServiceLogger.Log(String.Format("Invalid DamageCounter placement. Difference of {0} is greater than maximum amount a target can send {1}", netChange, maxSendDamageSingle), PelnetorServiceLogger.LogLevel.ERROR);
                    return false;
                }

                if (netChange < 0)
                {
                    totalDamageTaken += (netChange * -1);
                }
                else
                {
                    totalDamageSent += netChange;
                }
            }

            if (totalDamageTaken > maxMovableDamageTotal)
            {
                PelnetorServiceLogger.Log(String.Format("Invalid DamageCounter placement. Total Damage taken from entities of {0} is greater than maximum able to be moved {1}", totalDamageTaken, maxMovableDamageTotal), PelnetorServiceLogger.LogLevel.ERROR);
                return false;
            }

            if (totalDamageSent > maxMovableDamageTotal)
            {
                PelnetorServiceLogger.Log(String.Format("Invalid DamageCounter placement. Total Damage entities received of {0} is greater than maximum able to be moved {1}", totalDamageSent, maxMovableDamageTotal), PelnetorServiceLogger.LogLevel.ERROR);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when it resolved or skipped the selection itself, and false when a player
        /// must choose.
        /// </summary>
        public override bool PerformAutoSelection(StateInformation stateInformation)
        {
            // With nothing movable, no counters change, but the operation is still marked in
            // progress.
            if (maxMovableDamageTotal == 0)
            {
                //Noop, but lets progress operation
                stateInformation.matchOperation.status = OperationStatus.InProgress;
                return true;
            }

            //Check if auto select is enabled for the right player if person has priority
            if (forPlayer1 && !stateInformation.matchOperation.p1UseAutoSelect)
            {
                return false;
            }

            if (!forPlayer1 && !stateInformation.matchOperation.p2UseAutoSelect)
            {
                return false;
            }

            // Any selectable source means the player has to pick, so auto selection declines.
            if (maxSourceSelectionCount > 0)
            {
                return false;
            }

            //Auto select only valid if min number entity for something to move to matches number entity (which means we must send all of the counters to all potential targets).
            if (minMovableDamageTotal < maxMovableDamageTotal)
            {
                return false;
            }

            // When both the per-target amount and the target count are fixed, auto selection
            // proceeds only if no more targets are listed than must be chosen.
            if (minRecvDamageSingle == maxRecvDamageSingle && minTargetSelectionCount == maxTargetSelectionCount)
            {
                if (toDamageSelections.Count > maxTargetSelectionCount)
                {
                    return false;
                }
            }
            else
            {
                // Otherwise a non-negative max is replaced by 1, so auto selection proceeds only
                // when at most one target is listed.
                int targetSelectionCount = maxTargetSelectionCount;
                if (targetSelectionCount >= 0)
                {
                    targetSelectionCount = 1;
                }
                if (toDamageSelections.Count > targetSelectionCount)
                {
                    return false;
                }
            }

            int sendDamageToOne = maxRecvDamageSingle;
            if (sendDamageToOne == ALL)
            {
                sendDamageToOne = maxMovableDamageTotal;
            }

            // Adds the same amount to every Final record, including any that belong to sources.
            // For example, a single target with maxRecv 3 gains 3 counters.
            foreach (var finalDamage in finalDamageSelections)
            {
                finalDamage.newDamageCounters +=  sendDamageToOne; 
            }

            stateInformation.matchOperation.status = OperationStatus.InProgress;
            return true;
        }

        /// <summary>
        /// Hands this selection to a random fulfiller, which works through a
        /// ReparentDamageConstraintEvaluator built on it and a system random number source.
        /// </summary>
        public override void TimeOutAutoSelection()
        {
            // The time has elapsed, just pick something random to make a selection, or require a min movement total if we can.
            RandomDamageSelectionFulfiller selectionFulfiller
                = new RandomDamageSelectionFulfiller(new ReparentDamageConstraintEvaluator(this), new SystemRandomNumberGenerator());

            selectionFulfiller.MakeSelection(this);
        }

        /// <summary>
        /// A new Random is created on each call, and both branches write only to the
        /// newDamageCounters of the Final records.
        /// </summary>
        public override void AISelection(MatchBoard board)
        {
            Random rand = new Random();
            // In the target list there is always at least one target and every entity is placed on the target list
            // So what we need to do is identify if there are any in the source list, if there are none we then
            // need to randomly select a fixed number of targets to add damage to based on our min, max and totals.
            // If there are some in the source side we need to distribute the damage between the sources and targets.
            if (fromDamageSelections.Count == 0)
            {
                // The copy lets chosen targets be removed without touching the selection's own
                // list. Each chosen target gets min(maxRecv, remaining). For example, total 5,
                // maxRecv 2, minRecv 2 and up to 3 targets give 2 and 2, then stop because 1
                // remaining is below 2.
                var damageTargets = new List<DamageSelectionTo>(toDamageSelections);
                int newDamage = maxMovableDamageTotal;
                int maxSendScalar =  maxRecvDamageSingle;
                int minSendScalar = minRecvDamageSingle;

                for (int i = 0; i < maxTargetSelectionCount; ++i)
                {
                    if (newDamage == 0 || newDamage < minSendScalar || damageTargets.Count == 0)
                    {
                        break;
                    }
                    int randomTargetPosition = rand.Next(0, damageTargets.Count);
                    var damageSelectionTarget = finalDamageSelections.FirstOrDefault(x => x.entityID == damageTargets[randomTargetPosition].entityID);
                    // A target without a Final record is not removed, and it still uses up one of
                    // the maxTargetSelectionCount passes.
                    if (damageSelectionTarget != null)
                    {
                        var actualDamage = Math.Min(maxSendScalar, newDamage);
                        damageSelectionTarget.newDamageCounters += actualDamage;
                        newDamage -= actualDamage;
                        damageTargets.RemoveAt(randomTargetPosition);
                    }
                }
            }
            else
            {
                var damageFroms = new List<DamageSelectionFrom>(fromDamageSelections);
                var damageTargets = new List<DamageSelectionTo>(toDamageSelections);
                int newDamage = maxMovableDamageTotal;
                // An ALL send cap lets one source send up to the whole movable total.
                int maxSendScalar = maxSendDamageSingle;
                if (maxSendScalar == ALL)
                {
                    maxSendScalar = maxMovableDamageTotal;
                }
                int minSendScalar = minSendDamageSingle;

                int maxSources = maxSourceSelectionCount;
                // isUnlimited ignores maxSourceSelectionCount and tries every listed source once.
                if(isUnlimited)
                {
                    maxSources = damageFroms.Count;
                }

                for (int i = 0; i < maxSources; ++i)
                {
                    // The loop stops once nothing is left to move, the remainder is below the
                    // minimum send, or either candidate list is empty.
                    if (newDamage == 0 || newDamage < minSendScalar || damageFroms.Count == 0 || damageTargets.Count == 0)
                    {
                        break;
                    }

                    int randomSourcePosition = rand.Next(0, damageFroms.Count);
                    
                    // The source's counters come from the live board entity, not from its Final
                    // record, so moves made earlier in this loop are not subtracted.
                    MatchEntity tempmatch = board.GetEntityByID(damageFroms[randomSourcePosition].entityID);
                    CardEntity sourceCard = tempmatch as CardEntity;
                    if(null != sourceCard && sourceCard.damageCounters >= minSendScalar )
                    {
                        int randomTargetPosition = rand.Next(0, damageTargets.Count);
                        // The lookup rejects a target that is the source itself. In that case
                        // nothing moves, but the source is still removed below.
                        var damageSelectionTarget = finalDamageSelections.FirstOrDefault(x => x.entityID == damageTargets[randomTargetPosition].entityID && x.entityID != sourceCard.entityID);
                        if (damageSelectionTarget != null)
                        {
                            // The amount is capped by the source's counters, the send cap and the
                            // remainder. For example, 4 counters, cap 3 and remainder 5 move 3.
                            int actualDamage = Math.Min(Math.Min(sourceCard.damageCounters, maxSendScalar), newDamage);
                            damageSelectionTarget.newDamageCounters += actualDamage;
                            var damageSelectionSource = finalDamageSelections.FirstOrDefault(x => x.entityID == sourceCard.entityID);
                            if (damageSelectionSource != null)
                            {
                                damageSelectionSource.newDamageCounters -= actualDamage;
                            }
                            newDamage -= actualDamage;

                            damageTargets.RemoveAt(randomTargetPosition);
                        }
                    }

                    // Each pass removes the chosen source whether or not it sent anything, so each
                    // source is tried at most once.
                    damageFroms.RemoveAt(randomSourcePosition);
                }
            }
        }

        /// <summary>
        /// Builds name/value string pairs describing the limits and the target side, then passes
        /// them to SetParams.
        /// </summary>
        private void SetDamageLocParams(MatchEntity parentEntity, StateInformation stateInformation, List<MatchEntity> toEntities)
        {
            List<Tuple<string, string>> paramList = new List<Tuple<string, string>>();
            // These use the original values, so an ALL source_max is passed on as "-1".
            paramList.Add(new Tuple<string, string>("target_min", originalMinTargetSelectionCount.ToString()));
            // A target max of ALL is reported as the original movable total instead of -1.
            if(originalMaxTargetSelectionCount != ALL)
            {
                paramList.Add(new Tuple<string, string>("target_max", originalMaxTargetSelectionCount.ToString()));
            }
            else
            {
                paramList.Add(new Tuple<string, string>("target_max", originalMaxMovableDamageTotal.ToString()));
            }

            paramList.Add(new Tuple<string, string>("source_min", originalMinSourceSelectionCount.ToString()));
            paramList.Add(new Tuple<string, string>("source_max", originalMaxSourceSelectionCount.ToString()));

            // When the current sub-action is ApplyDamage, both damage values are multiplied by
            // ten. Otherwise the counter values are passed unchanged.
            if (stateInformation?.currentAction?.GetCurrentSubAction().subAction is ApplyDamage)
            {
                paramList.Add(new Tuple<string, string>("damage_min", (minRecvDamageSingle*10).ToString()));
                paramList.Add(new Tuple<string, string>("damage_max", (maxRecvDamageSingle*10).ToString()));
            }
            else
            {
                paramList.Add(new Tuple<string, string>("damage_min", minRecvDamageSingle.ToString()));
                paramList.Add(new Tuple<string, string>("damage_max", maxRecvDamageSingle.ToString()));
            }

            // target_player is relative to the selecting side: all targets belonging to player 1
            // read as "mine" for player 1 and "theirs" for player 2. An empty target list also
            // satisfies All and takes this branch.
            if (toEntities.All(x => x.isPlayer1) == true)
            {
                paramList.Add(new Tuple<string, string>("target_player", forPlayer1 ? "mine" : "theirs"));
            }
            else if(toEntities.All(x => !x.isPlayer1))
            {
                paramList.Add(new Tuple<string, string>("target_player", forPlayer1 ? "theirs" : "mine"));
            }
            else
            {
                paramList.Add(new Tuple<string, string>("target_player", "any"));
            }
            paramList.Add(new Tuple<string, string>("in_play_status", "in"));

            SetParams(paramList, parentEntity, stateInformation);
        }

        /// <summary>
        /// The parameters are ignored, and the method is always the ReparentDamage one.
        /// </summary>
        public void SetSelectionMethod(MatchEntity parentEntity, StateInformation stateInformation)
        {
            selectionMethod = VariableSelectionSettings.SelectionMethod.ReparentDamage;
        }

        /// <summary>
        /// Concatenates the ids from all three lists without removing duplicates, so a source
        /// appears at least twice: once from the From list and once from its Final record.
        /// </summary>
        internal override List<string> GetReferencedEntities()
        {
            List<string> allEntities = new List<string>();
            foreach (var entity in fromDamageSelections)
            {
                allEntities.Add(entity.entityID);
            }

            foreach (var entity in toDamageSelections)
            {
                allEntities.Add(entity.entityID);
            }

            foreach (var entity in finalDamageSelections)
            {
                allEntities.Add(entity.entityID);
            }

            return allEntities;
        }
        /// <summary>
        /// Dispatches on the active sub-action's type. For DamageCounters, the handler edits
        /// actionModifications through ref. For Damage, the handler's return value replaces the
        /// list. Any other type leaves it unchanged.
        /// </summary>
        public override void MatchInputUpdateSimulation(MatchOperation operation, StateInformation stateInformation, ref List<ActionModification> actionModifications)
        {
            if (operation.GetCurrentAction().GetActiveSubAction().GetSubActionType() == SubAction.SubActionType.DamageCounters)
            {
                MoveDamageCounters.HandleDragDamageCounterSelection(this, operation.GetCurrentAction().parentAction, operation.GetCurrentAction().parentEntity, stateInformation, ref actionModifications, true);
            }
            else if (operation.GetCurrentAction().GetActiveSubAction().GetSubActionType() == SubAction.SubActionType.Damage)
            {
                actionModifications = ApplyDamage.HandleDragDamageSelection(this, operation.GetCurrentAction().GetActiveSubAction() as ApplyDamage, operation.GetCurrentAction().parentAction, operation.GetCurrentAction().parentEntity, stateInformation, true);
            }
        }
    }

    //
    // Summary:
    //     This class serves as a selection wrapper for a given Card entity.
    [Serializable]
    public class DamageSelectionFinal
    {
        [JsonProperty]
        public string entityID { get; private set; }
        [JsonProperty]
        public int currentDamageCounters { get; private set; }
        /// <summary>
        /// A public mutable field that the selection routines write to. It starts equal to
        /// currentDamageCounters, so the net change begins at zero.
        /// </summary>
        [JsonProperty]
        public int newDamageCounters;

        [JsonConstructor]
        public DamageSelectionFinal()
        {
        }

        /// <summary>
        /// Snapshots the card's counters at construction. Later board changes do not update
        /// currentDamageCounters.
        /// </summary>
        public DamageSelectionFinal(CardEntity cardEntity)
        {
            entityID = cardEntity.entityID;
            currentDamageCounters = cardEntity.damageCounters;
            newDamageCounters = this.currentDamageCounters;
        }

        /// <summary>
        /// Returns the gain (positive) or loss (negative). For example, current 2 and new 5 give
        /// +3.
        /// </summary>
        public int NetChange()
        {
            return newDamageCounters - currentDamageCounters;
        }
    }

    //
    // Summary:
    //     Acts as a range based on the min and max damage counters per source of damage.
    [Serializable]
    public class DamageSelectionSettings : VariableSelectionSettings
    {
        /// <summary>
        /// Read only by AISelection, through the isUnlimited copy on DamageSelection.
        /// </summary>
        [JsonProperty]
        public bool isUnlimited;

        /// <summary>
        /// Each value is resolved through GetValue against the self entity and state, where -1
        /// means ALL. A field set to null counts as zero in SetMinMaxAmounts.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal minSourceSelectionCount = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal maxSourceSelectionCount = new NumberVariableTotal();

        /// <summary>
        /// minRecvTargetCount and maxRecvTargetCount feed minTargetSelectionCount and
        /// maxTargetSelectionCount.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal minRecvTargetCount = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal maxRecvTargetCount = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal minMovableDamageTotal = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal maxMovableDamageTotal = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal minSendDamageSingle = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal maxSendDamageSingle = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal minRecvDamageSingle = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal maxRecvDamageSingle = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal minDamageIncrement = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal maxDamageIncrement = new NumberVariableTotal();

        [JsonConstructor]
        public DamageSelectionSettings()
        {
        }
    }

    //
    // Summary:
    //     This class serves as a selection wrapper for a given Card entity.
    [Serializable]
    public class DamageSelectionTo
    {
        /// <summary>
        /// Holds only the id of a card that may receive counters. Matching against Final records is
        /// done by this id.
        /// </summary>
        [JsonProperty]
        public string entityID { get; private set; }

        [JsonConstructor]
        public DamageSelectionTo()
        {
        }

        public DamageSelectionTo(CardEntity cardEntity)
        {
            entityID = cardEntity.entityID;
        }
    }

    // Summary
    //     This class serves as a selection wrapper for a given Card entity.
    [Serializable]
    public class DamageSelectionFrom
    {
        /// <summary>
        /// Holds only the id of a card that counters may be taken from.
        /// </summary>
        [JsonProperty]
        public string entityID { get; private set; }

        [JsonConstructor]
        public DamageSelectionFrom()
        {
        }

        public DamageSelectionFrom(CardEntity cardEntity)
        {
            entityID = cardEntity.entityID;
        }
    }

    /// <summary>
    /// Fills a DamageSelection at random while a constraint evaluator tracks the running totals and
    /// decides which sources and targets remain valid.
    /// </summary>
    public class RandomDamageSelectionFulfiller : ISelectionFulfiller<DamageSelection>
    {
        private ReparentDamageConstraintEvaluator _constraintEvaluator;
        private IRandomNumberGenerator _randomNumberGenerator;

        public RandomDamageSelectionFulfiller(ReparentDamageConstraintEvaluator constraintEvaluator, IRandomNumberGenerator randomNumberGenerator)
        {
            // Both dependencies are required, and a null one throws ArgumentNullException.
            _randomNumberGenerator = randomNumberGenerator ?? throw new ArgumentNullException("randomNumberGenerator");
            _constraintEvaluator = constraintEvaluator ?? throw new ArgumentNullException("constraintEvaluator");
        }

        //This becomes a little more complicated since the results of reparenting aren't all random, and we have some level of fixed targets
        public void MakeSelection(DamageSelection selection)
        {
            PerformRandomSelection(_constraintEvaluator, _randomNumberGenerator, selection);
        }

        /// <summary>
        /// Acts only when the evaluator reports the moved total below its minimum and minimum
        /// constraints apply. Otherwise the selection is left untouched.
        /// </summary>
        private void PerformRandomSelection(ReparentDamageConstraintEvaluator constraintEvaluator, IRandomNumberGenerator randomNumberGenerator, DamageSelection selection)
        {
            if(constraintEvaluator.IsTotalMovedDamageUnderMinRequirement && constraintEvaluator.DoesSelectionEnforceAnyMinDamageMovementConstraints)
            {
                // Working copies let pruning and removal happen without changing the selection's
                // own lists.
                List<DamageSelectionFrom> availableDamageSources = new List<DamageSelectionFrom>(selection.fromDamageSelections);
                List<DamageSelectionTo> availableDamageTargets = new List<DamageSelectionTo>(selection.toDamageSelections);

                // The overlap check only logs an error for each entity that is both source and
                // target. It does not stop the loop below.
                if (selection.minRecvDamageSingle > 1)   //MOVE damage only works if multiple units can receive damage.
                {
                    //First, evaluate whether the target list and the source is exactly the same, since if it is, nothing can be moved, we need to add damage.
                    HashSet<string> targetDamageGuil = new HashSet<string>();

                    foreach(DamageSelectionTo target in availableDamageTargets)
                    {
                        targetDamageGuil.Add(target.entityID);
                    }

                    foreach(DamageSelectionFrom source in availableDamageSources)
                    {
                        if(targetDamageGuil.Contains(source.entityID))
                        {
                            PelnetorServiceLogger.Log("[DamageSelection.PerformRandomSelection] Damage Selection for action with Guid " + selection.sourceActionGuid + ": Entity with id " + source.entityID+ " is both a damage target and a damage source. This will send damage back and forth forever.", PelnetorServiceLogger.LogLevel.ERROR);
                        }
                    }
                }

                // Each pass prunes the lists through the evaluator, takes minDamageIncrement
                // counters from a random source, and adds them to a random target. The loop ends
                // when the evaluator reports the minimums met or when a list runs out.
                while (!constraintEvaluator.AreMinimumConstraintsSatisfied())
                {
                    constraintEvaluator.RemoveInvalidSourcesFromList(availableDamageSources);
                    constraintEvaluator.RemoveInvalidDestinationsFromList(availableDamageTargets);

                    int randomPosInSourceList = -1;
                    int numSources = availableDamageSources.Count;
                    // With no valid source but also no listed sources at all, the pass skips
                    // removal and only adds damage to a target.
                    if (numSources > 0)
                    {
                        randomPosInSourceList = randomNumberGenerator.GetNextInteger(0, numSources);
                        string sourceEid = availableDamageSources[randomPosInSourceList].entityID;
                        constraintEvaluator.AccountForRemovedDamage(sourceEid, selection.minDamageIncrement);

                        // A source is removed from the target candidates for all later passes, so
                        // it never receives counters it gave up.
                        int invalidTargetIndex = availableDamageTargets.FindIndex((DamageSelectionTo target) =>
                        {
                            return target.entityID.Equals(sourceEid);
                        });

                        if (invalidTargetIndex > -1)
                        {
                            availableDamageTargets.RemoveAt(invalidTargetIndex);
                            if (availableDamageTargets.Count <= 0)
                            {
                                //Damage is still left to apply but we have no more damage targets
                                PelnetorServiceLogger.Log("[DamageSelection.PerformRandomSelection] Damage Selection for action with Guid " + selection.sourceActionGuid + ": Damage is still left to apply but we have no more damage targets.", PelnetorServiceLogger.LogLevel.ERROR);
                            }
                        }
                    }
                    else if(selection.fromDamageSelections.Count > 0)
                    {
                        //We have additional work to do but no times left.  Return since we've done as much as we can
                        PelnetorServiceLogger.Log("[DamageSelection.PerformRandomSelection] Damage Selection for action with Guid " + selection.sourceActionGuid + ": Damage is still left to apply but we have no more valid damage sources. Breaking early after moving as much damage as possible", PelnetorServiceLogger.LogLevel.ERROR);
                        return;
                    }

                    // With no target left, whatever has already been recorded stays as the result.
                    if(availableDamageTargets.Count == 0)
                    {
                        PelnetorServiceLogger.Log("[DamageSelection.PerformRandomSelection] Damage Selection for action with Guid " + selection.sourceActionGuid + ": Damage is still left to apply but we have no more valid damage targets. Breaking early after moving as much damage as possible.", PelnetorServiceLogger.LogLevel.ERROR);
                        return;
                    }

                    int randomTargetPosition = randomNumberGenerator.GetNextInteger(0, (availableDamageTargets.Count));
                    string targetEid = availableDamageTargets[randomTargetPosition].entityID;
                    constraintEvaluator.AccountForAddedDamage(targetEid, selection.minDamageIncrement);
                }
            }
        }
    }
}
