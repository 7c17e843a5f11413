/*
 * Supplies random seeds tied to a match operation and records each new one in the operation's
 * previousSeeds list. When the operation is using Modc, seeds already recorded are handed back in
 * order through previousSeedPos before any new seed is made.
 */
using System;

namespace MatchLogic.Utils
{
    public class MatchOperationRandomSeedGenerator : IRandomSeedGenerator
    {
        private readonly MatchOperation _matchOperation;

        public MatchOperationRandomSeedGenerator(MatchOperation matchOperation)
        {
            _matchOperation = matchOperation;
        }
        
        public int GetRandomSeed()
        {
            var toReturn = 0;

            // Replay path: returns the seed at previousSeedPos and advances the position. Once the
            // list is used up, new seeds are built and appended.
            if (_matchOperation.UsingModc && _matchOperation.previousSeeds.Count > _matchOperation.previousSeedPos) {
                toReturn = _matchOperation.previousSeeds[_matchOperation.previousSeedPos];
                _matchOperation.previousSeedPos++;
                return toReturn;
            }
            
            toReturn += (int) _matchOperation.workingBoard.beginTime;
            toReturn += (int) _matchOperation.beginTime;

            // char.GetNumericValue gives a digit's value and -1 for a character with no numeric
            // value, so each such character lowers the sum by one.
            foreach (char idChar in _matchOperation.GetCurrentAction().actionProcessID.ToCharArray()) {
                toReturn += (int) char.GetNumericValue(idChar);
            }

            foreach (char idChar in _matchOperation.GetCurrentAction().actionProcessID.ToCharArray()) {
                toReturn += (int) char.GetNumericValue(idChar);
            }

            toReturn += _matchOperation.operationIndex;
            toReturn += _matchOperation.GetCurrentAction().GetCurrentProcessIndex();
            toReturn += _matchOperation.GetCurrentAction().GetRanSubActions();

            // The final term comes from an unseeded Random, so fresh seeds differ between runs.
            // Only the recorded list makes them repeatable.
            Random r = new Random();
            toReturn += r.Next(1, 1000);
            
            // Recording here is what the replay path above reads back.
            _matchOperation.previousSeeds.Add(toReturn);

            return toReturn;
        }
    }
}
