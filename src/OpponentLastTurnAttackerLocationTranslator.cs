/*
 * Resolves the position of the attacker last used by the opponent of the parent entity.
 */
using JetBrains.Annotations;

namespace MatchLogic
{
    public class OpponentLastTurnAttackerLocationTranslator : EntityLocationTranslator
    {
        private readonly MatchBoard _matchBoard;
        private readonly MatchEntity _parentEntity;

        public OpponentLastTurnAttackerLocationTranslator(MatchEntity parentEntity, MatchBoard matchBoard)
        {
            _matchBoard = matchBoard;
            _parentEntity = parentEntity;
        }
        
        [CanBeNull] protected override MatchEntity EntityToGetPositionOf
        {
            get
            {
                // Looked up on every access, so it reflects the current board. The player is the
                // one opposite the parent entity's side.
                var player = _parentEntity.isPlayer1 ? _matchBoard.player2 : _matchBoard.player1;
                var lastAttackerID =
                    player.GetMetaData<string>(MetaDataKey.PlayerLastUsedAttackerID, -1, true);
                // A null or empty stored ID gives no entity instead of a lookup.
                return !string.IsNullOrEmpty(lastAttackerID) ? _matchBoard.GetEntityByID(lastAttackerID) : null;
            }
        }
    }
}
