/*
 * Default IUserDataNumberProvider; GetInstance builds a new provider on each call rather than
 * sharing one, and it reads the first bench-discard player from board metadata.
 */
namespace MatchLogic
{
    public class UserDataNumberProvider : IUserDataNumberProvider
    {
        private UserDataNumberProvider()
        {
        }
        
        public static UserDataNumberProvider GetInstance()
        {
            return new UserDataNumberProvider();
        }

        public int GetFirstBenchDiscardPlayer(MatchBoard matchBoard)
        {
            var firstBenchDiscardPlayerValue = matchBoard.boardEntity.GetMetaData<int>(MetaDataKey.BenchLimitDiscardPriority, -1, true);
            // A stored 0 falls back to the current player's number; any other stored value is
            // returned unchanged.
            if (firstBenchDiscardPlayerValue == 0)
            {
                return matchBoard.GetCurrentPlayer().playerNumber;
            }
            return firstBenchDiscardPlayerValue;
        }
    }
}
