/*
 * Resolves the position of the attacker last used by the parent entity's own player.
 */
using JetBrains.Annotations;

namespace MatchLogic
{
    public class PlayerLastTurnAttackerLocationTranslator : EntityLocationTranslator
    {
        private readonly MatchBoard _matchBoard;
        private readonly MatchEntity _parentEntity;

        public PlayerLastTurnAttackerLocationTranslator(MatchEntity parentEntity, MatchBoard matchBoard)
        {
            _matchBoard = matchBoard;
            _parentEntity = parentEntity;
        }

        [CanBeNull] protected override MatchEntity EntityToGetPositionOf
        {
            get
            {
                // Looked up on every access, so it reflects the current board. The player here is
                // on the same side as the parent entity.
                var player = _parentEntity.isPlayer1 ? _matchBoard.player1 : _matchBoard.player2;
                var lastAttackerID =
                    player.GetMetaData<string>(MetaDataKey.PlayerLastUsedAttackerID, -1, true);
                // A null or empty stored ID gives no entity instead of a lookup.
                return !string.IsNullOrEmpty(lastAttackerID) ? _matchBoard.GetEntityByID(lastAttackerID) : null;
            }
        }
    }
}
