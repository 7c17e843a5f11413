/*
 * Tracks a player's in-progress redistribution of damage counters between cards and answers which
 * cards may still send or receive and whether the minimum rules hold. The constructor indexes
 * every final-damage record of the selection by entity ID and resets its new count to its current
 * count, so afterwards a card whose current count exceeds its new count has sent damage, and one
 * whose new count exceeds its current count has received it. Callers report each move through
 * AccountForRemovedDamage on the sender and AccountForAddedDamage on the receiver; only the add
 * raises the running total. The query methods then compare these per-card deltas and that total
 * against the selection's limits, where a non-positive limit usually means no limit and
 * isUnlimited turns off the total and source-count caps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    /// <summary>
    /// Provides constraint evaluation for damage distribution selections.
    /// </summary>
    public class ReparentDamageConstraintEvaluator : SelectionConstraintEvaluator<DamageSelection>
    {
        /// <summary>
        /// Sum of every amount passed to AccountForAddedDamage since construction;
        /// AccountForRemovedDamage never lowers it.
        /// </summary>
        private int totalMovedDC;
        /// <summary>
        /// Holds the same record objects as Selection.finalDamageSelections, so writing
        /// newDamageCounters through this map changes the selection itself; if two records share an
        /// entity ID the later one wins.
        /// </summary>
        private Dictionary<string, DamageSelectionFinal> damageStateQuickAccess = new Dictionary<string, DamageSelectionFinal>();

        /// <summary>
        /// Indexing first and then zeroing the deltas leaves every tracked card with no sent or
        /// received damage and a total of 0.
        /// </summary>
        public ReparentDamageConstraintEvaluator(DamageSelection selection) : base(selection)
        {
            InitializeTrackingVariables(selection);
            InitializeFinalDamageToCurrent(selection);
        }

        /// <summary>
        /// True when fromDamageSelections is empty, so no card offers counters to move and every
        /// added counter is new damage.
        /// </summary>
        public bool IsAttachingNewDamage
        {
            get { return !DoesSelectionProvideAnyCardsAsDamageSources; }
        }

        private bool DoesSelectionProvideAnyCardsAsDamageSources
        {
            get { return Selection.fromDamageSelections.Count > 0; }
        }

        public override bool AreMinimumConstraintsSatisfied()
        {
            // All four minimums must hold; evaluation stops at the first one that fails.
            return IsMinTotalDamageConditionMet()
                && IsMinSenderConditionMet()
                && IsMinSentDamageConditionMetForAllCards()
                && IsMinReceivedDamageConditionMetForAllCards();
        }

        public bool IsThereAnyDamageLeftToDistribute()
        {
            // True only when the selection has no total minimum and the total cap has been
            // reached, the same test as UserHasNoRemainingDistributableDamage.
            return Selection.minMovableDamageTotal == 0 && IsMaxTotalMovedDamageLimitReached();
        }

        public bool MustUserDistributeAllDamageCounters
        {
            // A min and max total of, say, 3 and 3 means exactly 3 counters have to be moved.
            get { return Selection.minMovableDamageTotal == Selection.maxMovableDamageTotal; }
        }

        public void AccountForRemovedDamage(string eid, int DC)
        {
            // this function assumes that removing damage is required
            // and therefore, does not check which card is a sender / receiver at this point
            // counting the adds takes care of constraints checking
            DamageSelectionFinal damageStateForCard = GetDamageStateForEntity(eid);
            // GetDamageStateForEntity logs and rethrows for an untracked eid, so an unknown card
            // aborts the call instead of being skipped.
            if (damageStateForCard != null)
            {
                damageStateForCard.newDamageCounters -= DC;
            }
        }

        public void AccountForAddedDamage(string eid, int DC)
        {
            // Example: moving 1 counter from A (current 3) to B (current 0) means a removal
            // leaving A at 2, then this add leaving B at 1 and the total at 1.
            totalMovedDC += DC;

            DamageSelectionFinal damageStateForCard = GetDamageStateForEntity(eid);
            if (damageStateForCard != null)
            {
                damageStateForCard.newDamageCounters += DC;
            }
        }

        /// <summary>
        /// Lazy iterator: the checks run while the caller enumerates, so they see the counters as
        /// they are at that moment.
        /// </summary>
        public IEnumerable<string> GetCardsWithDistributableDamage(string ignoredParentIdentifier)
        {
            // the assumption being that if we have reached a total damage constraint, there aren't any distributable damage counters left
            if (IsMaxTotalMovedDamageLimitReached())
            {
                yield break;
            }

            // Once the source-count cap is reached, only cards that have already sent may keep
            // sending, which keeps the number of senders from growing.
            bool shouldIgnoreUnmodifiedSenders = IsMaxTotalSourceSelectionsLimitReached();

            foreach (DamageSelectionFrom damageSource in Selection.fromDamageSelections)
            {
                // don't consider self's send options
                if (ShouldIgnoreSender(damageSource, ignoredParentIdentifier)) continue;

                string possibleSenderEID = damageSource.entityID;
                if (shouldIgnoreUnmodifiedSenders)
                {
                    if (!HasEntitySentDamage(possibleSenderEID))
                    {
                        continue;
                    }
                }

                // make sure that the source has distributable damage left
                if (!IsMaxSendLimitReachedFor(damageSource))
                {
                    yield return possibleSenderEID;
                }
            }
        }

        /// <summary>
        /// A null or empty ignoredID excludes nothing; otherwise the match is an exact string
        /// comparison.
        /// </summary>
        private bool ShouldIgnoreSender(DamageSelectionFrom damageSource, string ignoredID)
        {
            return !string.IsNullOrEmpty(ignoredID) && damageSource.entityID.Equals(ignoredID);
        }

        /// <summary>
        /// Filters the caller's list in place, keeping only sources that can still send a full
        /// minimum increment.
        /// </summary>
        public void RemoveInvalidSourcesFromList(List<DamageSelectionFrom> damageSources)
        {
            int minIncrement = Selection.minDamageIncrement;

            // if we can't send the minIncrement amount, remove from the list
            for (int i = 0; i < damageSources.Count; i++)
            {

                var selectionEID = damageSources[i].entityID;
                var selectionState = GetDamageStateForEntity(selectionEID);

                if (selectionState != null)
                {
                    // Counters this card has already given away; for a card that has gained
                    // counters this comes out negative.
                    int previousSent = selectionState.currentDamageCounters - selectionState.newDamageCounters;

                    // if we can't send the minIncrement amount without going over the max constraint, remove from list
                    bool cannotSendMoreDamageDueToMaxSingleSendableDamageConstraint = SelectionHasMaxSingleSendableDamageConstraint()
                        && (previousSent + minIncrement) > Selection.maxSendDamageSingle;

                    // or if we just don't have the damage to send in the first place
                    bool lessThanMinNotPossibleToSend = selectionState.newDamageCounters < minIncrement;

                    // Either reason removes the card; sources with no tracked record are never
                    // reached here because the lookup throws first.
                    if (cannotSendMoreDamageDueToMaxSingleSendableDamageConstraint || lessThanMinNotPossibleToSend)
                    {
                        damageSources.RemoveAt(i);
                        // Stepping back keeps the item that shifted into slot i from being
                        // skipped.
                        i--; // next item is shifted down
                    }
                }
            }
        }

        public void RemoveInvalidDestinationsFromList(List<DamageSelectionTo> damageTargets)
        {
            int minIncrement = Selection.minDamageIncrement;
            // if we can't receive the minIncrement amount without going over the max constraint, remove from the list
            for (int i = 0; i < damageTargets.Count; i++)
            {
                var selectionEID = damageTargets[i].entityID;
                var selectionState = GetDamageStateForEntity(selectionEID);
                if (selectionState != null)
                {
                    // Counters already received plus one more minimum increment. Example: current
                    // 1, new 2, increment 1 gives 2, which is kept under a cap of 2 and removed
                    // under a cap of 1.
                    var receivedFromUs = (selectionState.newDamageCounters - selectionState.currentDamageCounters) + minIncrement;
                    // A negative per-card receive cap means no cap, so nothing is removed.
                    if (Selection.maxRecvDamageSingle >= 0 && receivedFromUs > Selection.maxRecvDamageSingle)
                    {
                        // remove from list
                        damageTargets.RemoveAt(i);
                        i--; // next item is shifted down
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors GetCardsWithDistributableDamage for receivers, again evaluated lazily during
        /// enumeration.
        /// </summary>
        public IEnumerable<string> GetEntityIDsForValidDamageReceivers(string distributingParentID)
        {

            if (IsMaxTotalMovedDamageLimitReached())
            {
                yield break;
            }

            // After the receiver-count cap is hit, only cards that already received damage stay
            // eligible.
            bool skipUnmodifiedReceivers = IsMaxReceiverLimitReached();

            foreach (DamageSelectionTo damageTarget in Selection.toDamageSelections)
            {
                // don't consider self's to options
                if (!string.IsNullOrEmpty(distributingParentID) && distributingParentID.Equals(damageTarget.entityID)) continue;

                // if we already hit the max ignore unmodified receivers
                if (skipUnmodifiedReceivers)
                {
                    if (!HasEntityReceivedDamage(damageTarget))
                    {
                        continue;
                    }
                }
                // possible receiver is not full and is not us, so return this entity as a possible selection
                if (!IsMaxReceiveLimitReachedFor(damageTarget))
                {
                    yield return damageTarget.entityID;
                }
            }
        }

        /// <summary>
        /// Starts from the sender's new count and narrows it by the total cap and the per-card send
        /// cap, taking the smaller. Example: total cap 4 with 1 moved gives 3; send cap 2 with 1
        /// already sent gives 1; the result is 1.
        /// </summary>
        public int GetRemainingDistributableDamageForSender(string senderID)
        {
            int totalDistributableDamageForSender = GetDamageStateForEntity(senderID).newDamageCounters;

            // With neither cap set, or an unlimited selection, the sender may hand out everything
            // it now holds.
            if (DoesSelectionHaveNoMaxConstraints())
            {
                return totalDistributableDamageForSender;
            }

            // Without a total cap this falls back to the sender's own counters so it does not
            // narrow the minimum.
            int distributableDamageLeftFromTotal = SelectionHasMaxTotalMovableDamageConstraint()
                ? Selection.maxMovableDamageTotal - totalMovedDC
                : totalDistributableDamageForSender;

            int distributableDamageLeftFromCard = SelectionHasMaxSingleSendableDamageConstraint()
                ? Selection.maxSendDamageSingle - GetNumDamageCountersSentBy(senderID)
                : totalDistributableDamageForSender;

            return Math.Min(distributableDamageLeftFromTotal, distributableDamageLeftFromCard);

        }

        public bool IsTotalMovedDamageUnderMinRequirement
        {
            get { return totalMovedDC < Selection.minMovableDamageTotal; }
        }

        /// <summary>
        /// Any non-zero value counts as a constraint, including negative ones.
        /// </summary>
        public bool DoesSelectionEnforceAnyMinDamageMovementConstraints
        {
            get { return Selection.minTargetSelectionCount != 0 || Selection.minRecvDamageSingle != 0 || Selection.minSendDamageSingle != 0; }
        }

        public bool HasOurSingleAllowedSourceExhaustedItsDistributableDamage(string currentDistributingSourceID)
        {
            // Only for a limited selection that allows exactly one source, and only once that
            // source's new count has dropped to 0.
            return !Selection.isUnlimited
                && Selection.maxSourceSelectionCount == 1
                && GetDamageStateForEntity(currentDistributingSourceID).newDamageCounters == 0;
        }

        /// <summary>
        /// Bundles what a distribution step needs for one sender: how much it can still give and
        /// the allowed step sizes.
        /// </summary>
        public (int remainingDamageForSender, int minIncrement, int maxIncrement) GetDistributionDetailsForSender(string senderID)
        {
            return (GetRemainingDistributableDamageForSender(senderID),
                    Selection.minDamageIncrement,
                    Selection.maxDamageIncrement);
        }

        private bool SelectionHasMaxTotalMovableDamageConstraint()
        {
            // Zero counts as a cap here, while the limit-reached checks further down need a
            // positive value.
            return Selection.maxMovableDamageTotal >= 0;
        }

        private bool SelectionHasMaxSingleSendableDamageConstraint()
        {
            return Selection.maxSendDamageSingle >= 0;
        }

        private DamageSelectionFinal GetDamageStateForEntity(string eid)
        {
            // A missing key is logged and rethrown, so callers never receive null for an untracked
            // entity.
            try
            {
                return damageStateQuickAccess[eid];
            }
            catch (Exception e)
            {
                PelnetorServiceLogger.Log(
                    $"ReparentDamageMenu: damageStateQuickAccess does not contain tracked damage for {eid}! " +
                    $"This should never happen since all damage states accessed by EID in this context should be " +
                    $"present in finalDamageSelections.\nCaught exception:\n{e}",
                    PelnetorServiceLogger.LogLevel.ERROR);
                throw;
            }
        }

        private void InitializeFinalDamageToCurrent(DamageSelection damageSelection)
        {
            foreach (DamageSelectionFinal damageCounter in damageSelection.finalDamageSelections)
            {
                // Setting new equal to current makes every sent and received delta start at zero.
                damageCounter.newDamageCounters = damageCounter.currentDamageCounters;
            }
        }

        private void InitializeTrackingVariables(DamageSelection damageSelection)
        {
            // Clearing first means a repeated call cannot leave records from an earlier selection
            // in the map.
            damageStateQuickAccess.Clear();
            foreach (var damageCounter in damageSelection.finalDamageSelections)
            {
                damageStateQuickAccess[damageCounter.entityID] = damageCounter;
            }
            totalMovedDC = 0;
        }

        // return the damaged delta
        private int GetNumDamageCountersSentBy(string eid)
        {
            // Example: current 4, new 1 gives 3 sent; a card that gained counters has a negative
            // difference, which is clamped to 0. Reads the map directly, so an unknown eid throws
            // without logging.
            DamageSelectionFinal finalDamage = damageStateQuickAccess[eid];
            // if the current is more than the new, this card must have sent damage
            return Math.Max(0, finalDamage.currentDamageCounters - finalDamage.newDamageCounters);
        }

        // return the healed delta
        private int GetNumDamageCountersReceivedBy(string eid)
        {
            DamageSelectionFinal finalDamage = damageStateQuickAccess[eid];
            // Example: current 1, new 3 gives 2 received; a card that only sent damage yields 0.
            return Math.Max(0, finalDamage.newDamageCounters - finalDamage.currentDamageCounters);
        }

        private bool HasEntityReceivedDamage(string eid)
        {
            return GetNumDamageCountersReceivedBy(eid) > 0;
        }

        private bool HasEntityReceivedDamage(DamageSelectionTo receiverData)
        {
            return HasEntityReceivedDamage(receiverData.entityID);
        }

        private bool HasEntitySentDamage(string eid)
        {
            return GetNumDamageCountersSentBy(eid) > 0;
        }

        private bool HasEntitySentDamage(DamageSelectionFrom senderData)
        {
            return HasEntitySentDamage(senderData.entityID);
        }

        private int NumReceiversAddedTo
        {
            get
            {
                // Scans the whole receiver list each time it is read.
                return Selection.toDamageSelections.Count(HasEntityReceivedDamage);
            }
        }

        private int NumSendersSentFrom
        {
            get { return Selection.fromDamageSelections.Count(HasEntitySentDamage); }
        }

        private bool IsMinTotalDamageConditionMet()
        {
            // A minimum of zero or less is always met.
            if (Selection.minMovableDamageTotal <= 0)
            {
                return true;
            }
            return totalMovedDC >= Selection.minMovableDamageTotal;
        }

        private bool IsMinSenderConditionMet()
        {
            if (Selection.minSourceSelectionCount <= 0)
            {
                return true;
            }
            return NumSendersSentFrom >= Selection.minSourceSelectionCount;
        }

        private bool IsMinSentDamageConditionMetForAllCards()
        {
            // optimization - if we don't have this constraint, don't bother doing the dictionary lookup
            if (Selection.minSendDamageSingle <= 0)
            {
                return true;
            }

            // Counts senders that gave at least the per-card minimum and more than zero. Example:
            // minimum 2 with senders that sent 2, 1 and 0 counts 1.
            int numCardsThatCheckOut = Selection.fromDamageSelections.Count(validSource =>
            {
                int damageSent = GetNumDamageCountersSentBy(validSource.entityID);
                return damageSent >= Selection.minSendDamageSingle && damageSent > 0;
            });

            // The qualifying count must also fall within the source-count bounds; a max of zero or
            // less leaves the upper bound open.
            return numCardsThatCheckOut >= Selection.minSourceSelectionCount &&
                   (Selection.maxSourceSelectionCount <= 0 || numCardsThatCheckOut <= Selection.maxSourceSelectionCount);
        }

        private bool IsMinReceivedDamageConditionMetForAllCards()
        {
            // Skipped only when no total, per-receiver or receiver-count minimum is set.
            if (Selection.minMovableDamageTotal <= 0 && Selection.minRecvDamageSingle <= 0 && Selection.minTargetSelectionCount <= 0)
            {
                return true;
            }

            // A receiver counts only if it got more than zero and at least the per-card minimum;
            // with that minimum at zero or less, any positive receipt counts.
            int numCardsThatCheckOut = Selection.toDamageSelections.Count(validDest =>
            {
                int damageReceived = GetNumDamageCountersReceivedBy(validDest.entityID);
                return damageReceived >= Selection.minRecvDamageSingle && damageReceived > 0;
            });

            // The receiver-count bounds apply the same way as the source-count bounds for senders.
            return numCardsThatCheckOut >= Selection.minTargetSelectionCount &&
                   (Selection.maxTargetSelectionCount <= 0 || numCardsThatCheckOut <= Selection.maxTargetSelectionCount);
        }

        public bool IsMaxReceiverLimitReached()
        {
            // A receiver-count cap of zero or less is never reached.
            if (Selection.maxTargetSelectionCount <= 0)
            {
                return false;
            }
            return NumReceiversAddedTo >= Selection.maxTargetSelectionCount;
        }

        private bool IsMaxReceiveLimitReachedFor(string receiverEntityID)
        {
            // A per-card receive cap of zero or less is treated as no cap.
            if (Selection.maxRecvDamageSingle <= 0)
            {
                return false;
            }

            return GetNumDamageCountersReceivedBy(receiverEntityID) >= Selection.maxRecvDamageSingle;
        }

        private bool IsMaxReceiveLimitReachedFor(DamageSelectionTo damageReceiver)
        {
            return IsMaxReceiveLimitReachedFor(damageReceiver.entityID);
        }

        private bool IsMaxSendLimitReachedFor(string senderEntityID)
        {
            // A per-card send cap of zero or less is treated as no cap.
            if (Selection.maxSendDamageSingle <= 0)
            {
                return false;
            }

            return GetNumDamageCountersSentBy(senderEntityID) >= Selection.maxSendDamageSingle;
        }

        private bool IsMaxSendLimitReachedFor(DamageSelectionFrom damageSender)
        {
            return IsMaxSendLimitReachedFor(damageSender.entityID);
        }

        public bool IsMaxTotalMovedDamageLimitReached()
        {
            // A total cap of zero or less, or an unlimited selection, is never reached.
            if (Selection.maxMovableDamageTotal <= 0 || Selection.isUnlimited)
            {
                return false;
            }
            return totalMovedDC >= Selection.maxMovableDamageTotal;
        }

        private bool IsMaxTotalSourceSelectionsLimitReached()
        {
            // Counts distinct senders, not counters; an unlimited selection ignores this cap.
            if (Selection.maxSourceSelectionCount <= 0 || Selection.isUnlimited)
            {
                return false;
            }
            return NumSendersSentFrom >= Selection.maxSourceSelectionCount;
        }

        private bool DoesSelectionHaveNoMaxConstraints()
        {
            // True when both the per-card send cap and the total cap equal DamageSelection.ALL, or
            // when the selection is unlimited.
            return (Selection.maxSendDamageSingle == DamageSelection.ALL
                   && Selection.maxMovableDamageTotal == DamageSelection.ALL)
                   || Selection.isUnlimited;
        }

        private int GetRemainingNumDistributableDamage(string cardEntityID)
        {
            // Linear search over the selection's records; First throws if no record has that
            // entity ID.
            return Selection.finalDamageSelections.First(d => d.entityID == cardEntityID).newDamageCounters;
        }

        public bool UserHasNoRemainingDistributableDamage()
        {
            // Same test as IsThereAnyDamageLeftToDistribute.
            return Selection.minMovableDamageTotal == 0 && IsMaxTotalMovedDamageLimitReached();
        }
    }
}
