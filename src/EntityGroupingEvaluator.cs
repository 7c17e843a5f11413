/*
 * Turns an operation variable holding semicolon-separated, bracketed entity IDs back into the
 * matching entities on the working board.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    public class EntityGroupingEvaluator
    {
        public IEnumerable<MatchEntity> GetSavedEntities(string savedVariableName, MatchOperation matchOperation)
        {
            string unparsedStoredVariables = matchOperation.GetVariable<string>(savedVariableName);
            // A missing or empty variable yields an empty sequence rather than null.
            if (string.IsNullOrEmpty(unparsedStoredVariables))
            {
                return Array.Empty<MatchEntity>();
            }

            List<MatchEntity> entities = new List<MatchEntity>();
            // Example: "[a];[b];;" splits into "[a]" and "[b]" because empty pieces are dropped,
            // and trimming gives "a" and "b"; any ID not found on the board is skipped.
            string[] parsedUnparsedStoredVariableIDs = unparsedStoredVariables.Split(';', StringSplitOptions.RemoveEmptyEntries);
            foreach (string unparsedStoredVariableID in parsedUnparsedStoredVariableIDs)
            {
                MatchEntity entity = matchOperation.workingBoard.GetEntityByID(unparsedStoredVariableID.TrimStart('[').TrimEnd(']'));
                if (entity != null)
                {
                    entities.Add(entity);
                }
            }

            return entities;
        }
    }
}
