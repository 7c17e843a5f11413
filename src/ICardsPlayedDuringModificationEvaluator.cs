/*
 * Returns the card entities a player played during a modification, choosing the player by a
 * Player1 flag.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface ICardsPlayedDuringModificationEvaluator
{
    public IEnumerable<CardEntity> GetCardsPlayedByPlayerDuringModification(bool ownerPlayerIsPlayer1, MatchBoard matchBoard);
}
