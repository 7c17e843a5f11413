/*
 * Matches cards whose name begins with the trainer name followed by "'s ", so "X" matches "X's Y"
 * but not "X Y".
 */
using System;

namespace MatchLogic
{
    public class BelongsToTrainerFilterEvaluator : ICardFilterEvaluator
    {
        private readonly string _trainerName;

        public BelongsToTrainerFilterEvaluator(string trainerName)
        {
            _trainerName = trainerName;
        }

        public bool CardMatchesFilter(CardEntity comparisonCardEntity)
        {
            return comparisonCardEntity.cardName.StartsWith(_trainerName + "'s ", StringComparison.InvariantCulture);
        }
    }
}
