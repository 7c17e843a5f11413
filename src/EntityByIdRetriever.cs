/*
 * Exposes entity lookup by ID through IEntityByIdRetriever by forwarding each call to the
 * MatchBoard given at construction.
 */
namespace MatchLogic
{
    public class EntityByIdRetriever : IEntityByIdRetriever
    {
        private readonly MatchBoard _matchBoard;

        public EntityByIdRetriever(MatchBoard matchBoard)
        {
            _matchBoard = matchBoard;
        }

        public MatchEntity GetEntityById(string id)
        {
            return _matchBoard.GetEntityByID(id);
        }
    }
}
