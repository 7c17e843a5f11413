/*
 * Picks one position from a set by looking each up in a fixed rank table, where the lower rank
 * wins. The only public entry point uses the table for where a taken prize may be moved instead.
 * The input set is stored in a field for the helper to read, so it stays on the instance after the
 * call.
 */
using System.Collections.Generic;

namespace MatchLogic.Utils
{
    public class EntityPositionPriorityChooser
    {
        private IEnumerable<EntityPosition> _entityPositions;
        
        /// <summary>
        /// A lower number means a higher priority: Hand beats Deck, which beats DeckBottom, then
        /// Discard, then LostZone.
        /// </summary>
        private readonly Dictionary<EntityPosition, int> _prizeTakenMovementOverridePriority = new()
        {
            {EntityPosition.Hand, 0},
            {EntityPosition.Deck, 1},
            {EntityPosition.DeckBottom, 2},
            {EntityPosition.Discard, 3},
            {EntityPosition.LostZone, 4}
        };

        public EntityPosition GetPriorityForPrizeTakenOverrideMovement(IEnumerable<EntityPosition> entityPositions)
        {
            _entityPositions = entityPositions;
            return GetPriority(_prizeTakenMovementOverridePriority);
        }

        private EntityPosition GetPriority(Dictionary<EntityPosition, int> priorityComparer)
        {
            var entityPosToMove = EntityPosition.NONE;

            // A null input, or an empty set, returns NONE.
            if (_entityPositions != null)
            {
                var bestPriorityValue = int.MaxValue;
                foreach (var entityPosition in _entityPositions)
                {
                    int positionPriority;
                    if (priorityComparer.ContainsKey(entityPosition))
                    {
                        positionPriority = priorityComparer[entityPosition];
                    }
                    else
                    {
                        // A position missing from the table gets the table size (5 here). It ranks
                        // after every listed position, but it can still win when no listed
                        // position is offered.
                        positionPriority = priorityComparer.Count;
                    }

                    // Strict less-than keeps the first of equal ranks. Example: for {Discard,
                    // Hand, Deck}, Discard sets 3, Hand's 0 replaces it and Deck's 1 does not, so
                    // Hand is returned.
                    if (positionPriority < bestPriorityValue)
                    {
                        bestPriorityValue = positionPriority;
                        entityPosToMove = entityPosition;
                    }
                }
            }

            return entityPosToMove;
        }
    }
}
