/*
 * Result of evaluating one sub-action: any newly branched outcomes plus, for each outcome that
 * continues, the index to resume at. The two single-outcome constructors create no new outcomes
 * and one mapping, while the general constructor stores both sequences as given.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    public class SubActionOutcome
    {
        public IEnumerable<ActionOutcome> NewOutcomes { get; }
        public IEnumerable<ActionOutcomeIndexMapping> OutcomeToNextIndexMapping { get; }

        /// <summary>
        /// Advances by one: index 3 maps the outcome to 4 with no offset adjustment.
        /// </summary>
        public SubActionOutcome(ActionOutcome currentOutcome, int currentSubActionIndex)
            : this(Array.Empty<ActionOutcome>(),
                new ActionOutcomeIndexMapping[]
                {
                    new(currentOutcome, currentSubActionIndex + 1, false)
                })
        {
        }

        public SubActionOutcome(ActionOutcome currentOutcome, int nextIndex, bool adjustForSubActionOffset)
            : this(Array.Empty<ActionOutcome>(),
                new ActionOutcomeIndexMapping[]
                {
                    new(currentOutcome, nextIndex, adjustForSubActionOffset)
                })
        {
        }

        public SubActionOutcome(IEnumerable<ActionOutcome> newOutcomes, IEnumerable<ActionOutcomeIndexMapping> outcomeToNextIndexMapping)
        {
            NewOutcomes = newOutcomes;
            OutcomeToNextIndexMapping = outcomeToNextIndexMapping;
        }
    }
}
